/*
 * Lines up two key strings, one built from word groups and one from subtitle lines, and stores the
 * result as two strings of equal length. BuildAlignment runs an Alignment over the keys and pads
 * the unaligned prefix and suffix with '-' so both strings keep the same length. GetNextCorrection
 * then shifts the '_' separators until they meet and drops columns that are '-' in both strings.
 * FindMatchStart and MergeEntries read the stored pair by character position, while ExtractLetters
 * and IsBoundary work on any string they are given.
 */
using System;
using System.Collections;
using System.Text;

internal sealed class AlignedStrings {
#region Fields 

   private string firstText;

   private string secondText;

#endregion Fields 

#region Constructors 

   /// <summary>
   /// Callers read the two strings as parallel columns, so input of unequal length throws.
   /// </summary>
   internal AlignedStrings( string quranText, string busyWords ) {
      if (quranText.Length != busyWords.Length)
         throw new ArgumentException("String Lengths do not conform, Text and Numbers must be of equal lengths");
      this.firstText = quranText;
      this.secondText = busyWords;
   }

   internal string GetFirstText() {
      return firstText;
   }
   internal string GetSecondText() {
      return secondText;
   }

   protected internal static AlignedStrings BuildAlignment( LyricWordGroup[] verses, SubtitleLine[] ownWords ) {
      StringBuilder keyBuilder = new StringBuilder(100);

      // Each key token is followed by '_', so first-word indices 3 and 7 give "3_7_". Subtitle
      // lines with a null search key are left out of the second key.
      for (int t = 0; t < verses.Length; t++) {
         keyBuilder.Append(verses[t].FirstWordIndex()).Append('_');
      }
      string rightSide = keyBuilder.ToString().ToUpper();
      keyBuilder.Remove(0, keyBuilder.Length);
      for (int j = 0; j < ownWords.Length; j++)
         if (ownWords[j].SearchKey() != null)
            keyBuilder.Append(ownWords[j].SearchKey()).Append('_');
      string leftSide = keyBuilder.ToString().ToUpper();

      Alignment alignStrings = new Alignment(
         rightSide
         , leftSide
         , StringResources.LookupString(1782624824)
      );

      alignStrings.Align();

      // FirstStart and SecondStart give where the aligned stretch begins in rightSide and
      // leftSide, and right and left below give where it ends.
      int reciterIndex = alignStrings.FirstStart();
      int busyIndex = alignStrings.SecondStart();
      // The characters left after removing the looked-up string are counted as characters of
      // rightSide, so start plus count minus one is the index of the last aligned one: a start of
      // 4 with 6 such characters gives 9.
      int right = reciterIndex + alignStrings.AlignedFirst().Replace(StringResources.LookupString(1782709640), string.Empty).Length - 1;
      int left = busyIndex + alignStrings.AlignedSecond().Replace(StringResources.LookupString(1782709640), string.Empty).Length - 1;
      StringBuilder alignedCandidate = new StringBuilder(alignStrings.AlignedFirst());
      StringBuilder alignedSegment = new StringBuilder(alignStrings.AlignedSecond());

      // Restores each key's text before the aligned stretch and pads the shorter prefix at its
      // front. For example, reciterIndex 5 and busyIndex 2 give marching 3, so the candidate gets
      // five characters and the segment gets "---" plus two characters.
      if (reciterIndex > 0 || busyIndex > 0) {
         int marching = reciterIndex-busyIndex;
         string preBusy, preReciter;
         if (marching >= 0) {
            preReciter = rightSide.Substring(0, reciterIndex);
            preBusy = new string('-', marching) + leftSide.Substring(0, busyIndex);
         } else {
            preBusy = leftSide.Substring(0, busyIndex);
            preReciter = new string('-', -marching) + rightSide.Substring(0, reciterIndex);
         }
         alignedSegment.Insert(0, preBusy);
         alignedCandidate.Insert(0, preReciter);
      }

      int postBusy = leftSide.Length-left-1;
      int postReciter = rightSide.Length-right-1;
      // Appends the tails after each stretch and pads the shorter one at its end. For example,
      // postReciter 4 and postBusy 2 give marching 2, so two '-' follow the segment's tail.
      if (postBusy > 0 || postReciter > 0) {
         string busyCorrection, reciterCorrection;
         int marching = postReciter-postBusy;
         if  (marching >= 0) {
            reciterCorrection = rightSide.Substring(right+1);
            busyCorrection = leftSide.Substring(left+1) + new string('-', marching);
         } else {
            busyCorrection = leftSide.Substring(left+1);
            reciterCorrection = rightSide.Substring(right+1) + new string('-', -marching);
         }
         alignedSegment.Append(busyCorrection);
         alignedCandidate.Append(reciterCorrection);
      }

      GetNextCorrection(alignedCandidate, alignedSegment);
      return new AlignedStrings(alignedCandidate.ToString().ToLower(), alignedSegment.ToString().ToLower());
   }
   /// <summary>
   /// Cleans the Alignment Result.
   /// </summary>
   /// <param name="candidate"></param>
   /// <param name="segment"></param>
   /// <returns>True if any corrections were made.</returns>
   private static bool GetNextCorrection(StringBuilder candidate, StringBuilder segment) {
      int found = 0;
      for (int cI = 0; cI < candidate.Length; cI++) {
         // Where the candidate has a '_' that the segment lacks, scan right. A common character
         // resumes the scan there, and another candidate '_' resumes it just before that '_'. A
         // segment '_' at i inserts i - cI dashes before the candidate's '_' and after the
         // segment's, so both separators land in column i. For example, cI 3 and i 5 insert two
         // dashes, and the scan goes on from 7.
         if (candidate[cI] == '_' && segment[cI] != '_') { // search next align point that is common
            for (int i = cI+1; i < candidate.Length; i++) { // by avoiding underscore symbol
               if (candidate[i] == segment[i]) {
                  cI = i;
                  break;
               } else if (candidate[i] == '_'){
                  cI = i-1;
                  break;
               } else if (segment[i] == '_'){
                  int forward = i-cI ;
                  string sforw = new string('-', forward );
                  candidate.Insert(cI, sforw);
                  segment.Insert(i+1, sforw);
                  cI = i+forward;
                  found++ ;
                  break;
               }
            }
         }
      }

      // Mirrors the first pass with the roles swapped, so a separator that only the segment has is
      // moved right to meet the candidate's next one.
      for (int i = 0; i < candidate.Length; i++) { // now the reverse
         if (segment[i] == '_' && candidate[i] != '_') { // search next align point that is common
            for (int j = i+1; j < candidate.Length; j++) { // by avoiding underscore symbol
               if (candidate[j] == segment[j]) {
                  i = j;
                  break;
               } else if (segment[j] == '_'){
                  i = j-1;
                  break;
               } else if (candidate[j] == '_'){
                  int forward = j-i ;
                  string sforw = new string('-', forward );
                  segment.Insert(i, sforw);
                  candidate.Insert(j+1, sforw);
                  i = j+forward;
                  found++ ;
                  break;
               }
            }
         }
      }

      // A column that is '-' in both strings is removed from both, and i steps back so the
      // character that slides into place is checked too.
      for (int i = 0; i < candidate.Length; i++) 
         if (candidate[i] == '-' && segment[i] == '-') {
            candidate.Remove(i,1);
            segment.Remove(i,1);
            i--;
            found++;
         }

      if (found > 0)
         return true;
      return false;
   }

   /// <summary>
   /// Returns the largest i at or before index where firstText from i to index begins with s, after
   /// both have the same two looked-up strings removed. It returns -1 if no i matches. Each step
   /// moves one character toward the front, so the first hit is the nearest start. index must lie
   /// inside firstText.
   /// </summary>
   internal int FindMatchStart(string s, int index) {
      string subB;
      string beginSearchFor = s.Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), string.Empty);
      for (int i = index; i >= 0; i--) {
         subB = firstText.Substring(i, index-i+1);
         if (0==subB.Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), string.Empty).IndexOf(beginSearchFor))
            return i;
      }
      return -1;
   }

#endregion Constructors 

#region Methods 

   /// <summary>
   /// Collects up to neededLength letters between pos and bound, inclusive, skipping non-letters. A
   /// backward read is reversed at the end so the result keeps text order. For example, "ab c-d"
   /// with pos 5, bound 0 and a need of 3 collects d, c, b and returns "bcd".
   /// </summary>
   protected internal static string ExtractLetters(
      string spottedText, 
      int pos, 
      int bound, 
      int neededLength, 
      bool extendForward
   ){
      StringBuilder traceBuilder = new StringBuilder(20);
      if (extendForward) {
         if (bound < pos)
            throw new ArgumentException("bound smaller than pos, try again.");
         for (int i = pos; i < spottedText.Length && i <= bound; i++) {
            if (char.IsLetter(spottedText[i]))
               traceBuilder.Append(spottedText[i]);
            // The length is checked after the append, so a neededLength of zero or less still lets
            // a letter at pos through.
            if (traceBuilder.Length >= neededLength)
               break;
         }
      }else{
         if (bound > pos)
            throw new ArgumentException("bound larger than pos, try again.");
         for (int i = pos; i >= 0 && i >= bound; i--) {
            if (char.IsLetter(spottedText[i]))
               traceBuilder.Append(spottedText[i]);
            if (traceBuilder.Length >= neededLength)
               break;
         }
         for (int i = 0; i < traceBuilder.Length/2; i++) {
            char buf = traceBuilder[i];
            traceBuilder[i]= traceBuilder[traceBuilder.Length-i-1];
            traceBuilder[traceBuilder.Length-i-1] = buf;
         }
      }
      return traceBuilder.ToString();
   }

   /// <summary>
   /// A line is joined with the next one when EndsWithinWord is true for it, the next line's span
   /// of firstText has no letters, and the combined letters resemble the matching stretch of
   /// secondText. Null entries are skipped, and the list is changed in place.
   /// </summary>
   protected internal static void MergeEntries( AlignedStrings alignment, System.Collections.ArrayList ownWords ) {
      for (int i = 0; i < ownWords.Count; i++) {
         SubtitleLine word =  (SubtitleLine) ownWords[i] ;
         if (word != null) {
            int bInd = word.CharStart();
            string partial = TextHelper.KeepLetters(alignment.firstText.Substring(bInd, word.CharEnd()-bInd+1));
            if (partial.Length > 0)
               if (word.EndsWithinWord(alignment)) {
                  int nextIndex = i+1;
                  // When the current segment is the last one, i+1 is past the end of the list and
                  // there is no next segment.
                  SubtitleLine next = nextIndex < ownWords.Count ? (SubtitleLine) ownWords[nextIndex] : null;
                  if (next != null) {
                     string nextPartial = alignment.firstText.Substring(next.CharStart(), next.CharEnd()-next.CharStart()+1);
                     if (TextHelper.KeepLetters(nextPartial).Length <= 0) {
                        int eInd = next.CharEnd();
                        // The second looked-up string is replaced by a placeholder while Trim
                        // runs, and the placeholder is removed afterwards.
                        string foldedTrace = alignment.firstText.Substring(bInd, eInd-bInd+1).Replace(StringResources.LookupString(1782709640), string.Empty).Replace(StringResources.LookupString(1782700482), "failword").Trim();
                        foldedTrace = foldedTrace.Replace("failword",string.Empty);

                        string telltail = TextHelper.KeepLetters(alignment.secondText.Substring(word.ParentIndex(), next.BlockIndex()-word.ParentIndex()+1));
                        // A similarity of at least 0.8 merges the next line into this one.
                        // Removing it and stepping i back makes the loop test the merged line
                        // against its new neighbour.
                        if (TextHelper.ComputeSimilarity(foldedTrace.Replace(StringResources.LookupString(1782700482), string.Empty), telltail) >= 0.8) {
                           word.MergeWithLine(next);
                           ownWords.RemoveAt(nextIndex);
                           i--;
                        }
                     }
                  }
               }
         }
      }
   }

   /// <summary>
   /// A '_', the first position and the last position always count as boundaries. A letter counts
   /// only if no letter stands between it and the previous '_' or the start. A non-letter counts if
   /// either side, up to a '_' or the string's end, has no letter. In "_ab-cd_", 'a' is a boundary,
   /// but 'b' and '-' are not.
   /// </summary>
   protected internal static bool IsBoundary( int index, string alignment ) {
      if (alignment[index] == '_')
         return true;
      if (index == 0 || index == alignment.Length-1) // anyway can not check for further letters
         return true;
      if (char.IsLetter(alignment[index])) {
         for (int i = index-1; i >= 0; i--) {
            if (i == 0)
               return true;
            if (char.IsLetter(alignment[i]))
               return false;
            if (alignment[i] == '_')
               return true;
         }
      }else{
         for (int i = index-1; i >= 0; i--) {
            if (i == 0)
               return true;
            if (char.IsLetter(alignment[i]))
               break;
            if (alignment[i] == '_')
               return true;
         }
      }
      int fwrdIndex = index+1;
      while(true) {
         if (char.IsLetter(alignment[fwrdIndex]))
            return false;
         if (alignment[fwrdIndex] == '_')
            return true;
         if (fwrdIndex == alignment.Length-1)
            return true;
         fwrdIndex++;
      }
   }
#endregion Methods 
}
