/*
 * Keeps a lyrics transcript as an array of timed lines plus one full text, built from given lines,
 * from an XML element, or by ParseLrc from bracket-stamped text with durations taken from the gaps
 * between start times. RealignLines, which Realign reaches after splitting the full text into word
 * groups, maps each line onto those groups. It collects words and phrases shared by both texts,
 * builds one character alignment, and gives each line character bounds in it. It then improves the
 * bounds and reference texts in ordered passes, rebuilds the reference texts of unmatched lines
 * from aligned segments, copies the original text back into the annotations and splits lines at
 * punctuation. Each pass reads indices written by the passes before it, and the lines field is
 * replaced several times, so callers should read GetLines again afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;


/// <summary>
/// A timed lyrics transcript: its lines and the text they were taken from.
/// </summary>
internal sealed class LyricsDocument
{
	/// <summary>
	/// Timed lines in play order. RealignLines, SplitAtPunctuation and SetLines swap in a new
	/// array, so a reference to an older array no longer follows this document.
	/// </summary>
	private SubtitleLine[]  lines;
	/// <summary>
	/// Full text after TextConverter.ReplaceNumbers. Realign splits it into word groups,
	/// FindSingleWords takes its distinct words, and RestoreOriginalText copies slices of it back
	/// into line annotations.
	/// </summary>
	private string fullText;

	/// <summary>
	/// The given text is kept, after number replacement, in place of what JoinLines would produce
	/// from the lines.
	/// </summary>
	internal LyricsDocument (SubtitleLine[] sentences, string text)
	{
		lines   = sentences;
		fullText = TextConverter.ReplaceNumbers(text);
	}
	/// <summary>
	/// Derives the full text by joining the line annotations with JoinLines.
	/// </summary>
	internal LyricsDocument (SubtitleLine[] sentences)
	{
		lines = sentences;
		fullText = TextConverter.ReplaceNumbers(JoinLines (lines));
	}

	/// <summary>
	/// Accepts only an element whose name equals the looked-up resource name and throws
	/// ApplicationException otherwise; each descendant element with the looked-up tag becomes a
	/// line through SubtitleLine.FromXml.
	/// </summary>
	internal LyricsDocument (XmlElement element)
	{
		if (element.Name.Equals (StringResources.LookupString (1782664638))) {
			XmlNodeList sentenceElements = element.GetElementsByTagName(StringResources.LookupString (1782689882));
			ArrayList sentencesList = new ArrayList (100);
			// Numbers every OptionsQuestion across all lines in document order, starting at 1; for
			// example, two questions in the first line and one in the third get 1, 2 and 3.
			int pendingIndex = 1;
			foreach (XmlNode node in sentenceElements) {
				SubtitleLine sentence = SubtitleLine.FromXml (node);
				for (int i = 0; i < sentence.Elements().Count; i++) {
					if (sentence.Elements()[i] is OptionsQuestion) {
						OptionsQuestion question = (OptionsQuestion) sentence.Elements()[i];
						question.PendingIndex = pendingIndex;
						pendingIndex++;
					}
				}
				sentencesList.Add (sentence);
			}
			SubtitleLine[] sentences = (SubtitleLine[]) sentencesList.ToArray (typeof (SubtitleLine));

			lines = sentences;
			fullText = TextConverter.ReplaceNumbers(JoinLines (lines));

			return;
		} else {
			throw new ApplicationException (StringResources.LookupString (1782672029));
		}		
	}

	/// <summary>
	/// Reads text of the form "[m:s]words[m:s]words", where each line's text runs up to the next
	/// '[' and any text before the first '[' is skipped. Malformed stamps throw. Out-of-order
	/// stamps are collected into exceptionMessage and make the method return null. On success
	/// exceptionMessage is null and the lines have their durations, gaps and cleaned annotations
	/// set.
	/// </summary>
	internal static LyricsDocument ParseLrc (string whopString, AudioConverter trackingProperties, out string exceptionMessage)
	{
		// Trimming lets the scan treat the last line's text as running to the true end of the
		// input, with no trailing whitespace.
		whopString = whopString.Trim ();

		List<SubtitleLine> sentenceList = new List<SubtitleLine>(10);


		// The loop index jumps from one '[' to the next; characters between the closing ']' and
		// the next '[' go into the line text, not through this check.
		for (int i = 0; i < whopString.Length; i++) {
			double time = 0;

			if (whopString[i] == '[') {
				int k;
				for (k = i+1; k < whopString.Length; k++) {
					if (whopString[k] == ']') {
						break;
					}
				}
				// A '[' with no later ']' throws instead of reading a partial stamp.
				if (k == whopString.Length) {
					throw new ApplicationException (StringResources.LookupString (1782671459));
				}
				string strTime = whopString.Substring (i + 1, k - i - 1);

				int sepIndex = strTime.IndexOf (':');
				// The stamp needs a colon with at least one character after it, so "[01:]" and
				// "[83]" are both rejected.
				if (sepIndex < 0 || sepIndex + 1 == strTime.Length){
					throw new ApplicationException (StringResources.LookupString (1782672311));
				}
				try {
					// For example, "[01:23.5]" splits at the colon into 1 and 23.5, giving 1 * 60
					// + 23.5 = 83.5 seconds.
					int minutes = int.Parse (strTime.Substring (0, sepIndex));
					double seconds = double.Parse (strTime.Substring (sepIndex + 1));
					time = minutes * 60 + seconds;
				} catch (FormatException) {
					throw new FormatException (StringResources.LookupString (1782672311));
				}
				StringBuilder sentence = new StringBuilder (50);
				// Steps past the ']' so that the text collected starts with the first character
				// after the stamp.
				k++;
				for (; k < whopString.Length; k++) {
					if (whopString[k] == '[') {
						break;
					} else {
						sentence.Append (whopString[k]);
					}
				}
				// Each line starts with only its start time and the track; duration and gap are
				// filled in after validation.
				SubtitleLine s = new SubtitleLine (time, trackingProperties);
				s.Annotation (sentence.ToString ());
				
				sentenceList.Add (s);
				// Text that runs to the end of the input ends the parse, since no further stamp
				// can follow.
				if (k == whopString.Length) {
					break;
				}
				i = k - 1;	//Substract 1 in order to move back one position to prepare for
							// for the next iteration using i++, which moves to the char
							// right before the next [  
			}
		}

		// Input with no bracket stamp at all throws ArgumentException rather than returning an
		// empty document.
		if (sentenceList.Count == 0) {
			throw new ArgumentException (StringResources.LookupString (1782672261));
		}
		
		//If the first sentences start time is not 0, then
		// add a sentence with start time 0 and duration
		// set to the original sentences start time.
	
		bool insertedOne = false;
		// The inserted line gets zero duration and a trailing gap equal to the first stamp; for
		// example, a first stamp of 4.2 yields a zero-length line at 0 followed by a 4.2 gap,
		// keeping the timeline covered from 0.
		if (sentenceList[0].StartTime() > 0) {
			SubtitleLine s = new SubtitleLine (0, trackingProperties);
			s.Duration (0d);
			s.TrailingGap (sentenceList[0].StartTime ());
			sentenceList.Insert (0, s);
			insertedOne = true;
		}

		//Validate the timestamps:
		int firstSentIndex = 0;
		// Validation and the duration pass start after the inserted line, so its zero duration and
		// its gap are not overwritten.
		if (insertedOne) {
			firstSentIndex = 1;
		}

        StringBuilder whoErrors = new StringBuilder();
        // Each line must start no later than the next one, and the last must start no later than
        // the track duration; equal start times pass. Every failure is appended, so all of them
        // are reported at once.
        for (int i = firstSentIndex; i < sentenceList.Count; i++)
        {
            if (i == sentenceList.Count - 1)
            {
                if (trackingProperties.Duration() - sentenceList[i].StartTime() < 0)
                {
                    whoErrors.Append(StringResources.LookupString (1782672339) + sentenceList[i].StartTime() +
                        StringResources.LookupString (1782672172) + sentenceList[i].Annotation() + StringResources.LookupString (1782672167) + trackingProperties.Duration() + StringResources.LookupString (1782672252));
                }
            }
            else
            {
                if (sentenceList[i + 1].StartTime() - sentenceList[i].StartTime() < 0)
                {
                    // The position reported is i + 2, the one-based place of the later line in the
                    // list, which counts the inserted line when there is one.
                    whoErrors.Append(StringResources.LookupString (1782672229) + (i + 2) + StringResources.LookupString (1782672223) + sentenceList[i + 1].StartTime() +
                                       StringResources.LookupString (1782672172) + sentenceList[i].Annotation() + StringResources.LookupString (1782672056) + sentenceList[i].StartTime() +
                                       StringResources.LookupString (1782698367) + sentenceList[i].Annotation() + StringResources.LookupString (1782701049));
                }
            }
        }

        if (whoErrors.Length > 0)
        {
            exceptionMessage = whoErrors.ToString();
            return null;
        }


		SubtitleLine[] sentences = sentenceList.ToArray ();
		// Each duration runs to the next start time, and the last runs to the track end; for
		// example, stamps 10 and 14.5 on a 20-second track give durations 4.5 and 5.5, both with
		// zero gap.
		for (int i = firstSentIndex; i < sentences.Length; i++) {
			if (i == sentences.Length - 1) {
				sentences[i].Duration (trackingProperties.Duration() - sentences[i].StartTime ());
				sentences[i].TrailingGap (0d);
			} else {
				sentences[i].Duration (sentences[i+1].StartTime () - sentences[i].StartTime ());
				sentences[i].TrailingGap (0d);
			}
		}
		// When FitToSignal returns true for a line after the first, the previous line's gap is
		// reset to this line's start minus the previous line's end; for example, previous start 10
		// with duration 4 and a current start of 14.6 give a gap of 0.6.
		for (int i = 0; i < sentences.Length; i++) {
			if (i == 0) {
				sentences[i].FitToSignal ();
			} else {
				if (sentences[i].FitToSignal ()) {
					sentences[i-1].TrailingGap (sentences[i].StartTime () - sentences[i-1].StartTime () - sentences[i-1].Duration ());
				}
			}

			sentences[i].Annotation (TextConverter.ReplaceNumbers(sentences[i].Annotation ()));	//Clean up the spaces
		
		}

		// The full text is joined from the annotations after they were cleaned in the loop above.
		string text = JoinLines (sentences);

        exceptionMessage = null;
		return new LyricsDocument (sentences, text);
	}
		  
	/// <summary>
	/// Concatenates the annotations and puts the looked-up separator between two non-null
	/// neighbours unless the first ends with it or the second starts with it. A null annotation
	/// adds a single space character, and the line before a null one gets no separator. An empty
	/// array returns an empty string.
	/// </summary>
	internal static string JoinLines (SubtitleLine[] sentences)
	{
		StringBuilder text = new StringBuilder (100);
		// Copy the text, sentence by sentence into one string, with a separator
		// unless one is already there at the end of a sentence or the start of the next one.
		for (int i = 0; i < sentences.Length; i++) {
			if (sentences[i].Annotation () != null) {
				text.Append (sentences[i].Annotation ());
				if (i < sentences.Length - 1) {
					if (sentences[i + 1].Annotation () != null) {
						if (!(sentences[i].Annotation ().EndsWith (StringResources.LookupString (1782698645))) &&
							!(sentences[i + 1].Annotation ().StartsWith (StringResources.LookupString (1782698645)))) {
							text.Append (StringResources.LookupString (1782698645));
						}
					}
				}
			} else {
				text.Append (' ');
			}
		}

		return text.ToString ();
	}
	  
	internal SubtitleLine[] GetLines ()
	{
		return lines;
	}

	/// <summary>
	/// Only the array is replaced; the full text is not recomputed from the new lines.
	/// </summary>
	internal void SetLines (SubtitleLine[] value)
	{
		lines = value;
	}

	internal string GetText ()
	{
		return fullText;
	}
	/// <summary>
	/// Counts the normalized words of every line with a non-empty annotation and divides by the
	/// summed durations of those same lines, truncating the result. For example, 30 words over 12
	/// seconds give 30 * 60 / 12 = 150. Lines with no annotation add neither words nor time.
	/// </summary>
	internal int EstimateWordsPerMinute ()
	{
		StringBuilder builder = new StringBuilder (500);
		double duration = 0.0;
		for (int i = 0; i < lines.Length; i++) {
			if (lines[i].Annotation () != null && lines[i].Annotation ().Length > 0) {
				builder.Append (lines[i].Annotation () + StringResources.LookupString (1782698645));
				duration += lines[i].Duration ();
			}
		}
		string[] _words = TextHelper.SplitNonBlank ( TextHelper.NormalizeWords (builder.ToString ()), StringResources.LookupString (1782698645).ToCharArray ());
		// With zero total duration the result is 0 whatever the word count, which avoids dividing
		// by zero.
		if (duration == 0.0) {
			return 0;
		}
		return (int)(_words.Length * 60.0 / duration);
	}

	/// <summary>
	/// Sets the same track on every line; a null track throws ArgumentNullException before any line
	/// is changed.
	/// </summary>
	internal void ApplyTiming (AudioConverter track)
	{
		if (track == null) {
			throw new ArgumentNullException (StringResources.LookupString (1782690308));
		}
		for (int i = 0; i < lines.Length; i++) {
			lines[i].Audio (track);
		}
	}

	/// <summary>
	/// Reads the track from the first line only, so an empty lines array throws
	/// IndexOutOfRangeException.
	/// </summary>
	internal AudioConverter GetTiming ()
	{
		return lines[0].Audio ();
	}

	/// <summary>
	/// Gives every line but the last a run of consecutive positions in the aligned texts. Each run
	/// starts one past the previous run's end and ends where MatchCharsInOrder finds the line's
	/// search key in the second text. Lines with null raw text are skipped and keep their bounds,
	/// and the last line takes whatever follows the last run. Later passes read CharStart and
	/// CharEnd against the first text and ParentIndex and BlockIndex against the second.
	/// </summary>
	private void InitializeCharBounds (SubtitleLine[] track_sentences, LyricWordGroup[] passages, AlignedStrings doublecheck)
	{
		int firstSentenceWordIndex = -1;

		for (int i = 0; i < track_sentences.Length - 1; i++) {
			if (track_sentences[i].RawText () != null) {
				int wordIndexToStart = firstSentenceWordIndex + 1;

				// A position that is '_' in both texts is a shared gap between words, so the line
				// starts one position later.
				if (doublecheck.GetSecondText()[wordIndexToStart] == '_' &&
					doublecheck.GetFirstText()[wordIndexToStart] == '_') {
					wordIndexToStart++;
				}
				int endIndex = -1;

				endIndex = TextHelper.MatchCharsInOrder (track_sentences[i].SearchKey (), wordIndexToStart, doublecheck.GetSecondText ());

				//If the last character found is not an underscore, extend the end over
				//following letters that are joined by an underscore or a dash.
				if (doublecheck.GetFirstText()[endIndex] != '_') {
					// The loop stops one short of the end so that endIndex + 1 stays inside the
					// second text.
					for (; endIndex < doublecheck.GetSecondText().Length - 1; endIndex++) {
						if (!((doublecheck.GetSecondText()[endIndex + 1] == '_') && (char.IsLetter (doublecheck.GetFirstText()[endIndex + 1]))) &&
							    !((doublecheck.GetSecondText()[endIndex + 1] == '-') && (char.IsLetter(doublecheck.GetFirstText()[endIndex + 1])))) {
							break;
						}
					}
				}

				// The first-text and second-text bounds start out identical here; later passes
				// move them apart.
				track_sentences[i].ParentIndex (wordIndexToStart);
				track_sentences[i].BlockIndex (endIndex);
				track_sentences[i].CharStart (wordIndexToStart);
				track_sentences[i].CharEnd (endIndex);

				firstSentenceWordIndex = endIndex;
			}
		}

		// The last sentence takes the rest of the aligned text.
		int lastIndex = firstSentenceWordIndex + 1;
		// If the previous runs already reach the last position, the last line's bounds are left as
		// they were.
		if (lastIndex < doublecheck.GetSecondText().Length) {
			//Skip over the space
			if (doublecheck.GetSecondText()[lastIndex] == '_' && lastIndex + 1 < doublecheck.GetSecondText().Length) {
				lastIndex++;
			}
			track_sentences[track_sentences.Length - 1].ParentIndex (lastIndex);
			track_sentences[track_sentences.Length - 1].BlockIndex (doublecheck.GetSecondText().Length - 1);
			track_sentences[track_sentences.Length - 1].CharStart (lastIndex);
			track_sentences[track_sentences.Length - 1].CharEnd (doublecheck.GetSecondText().Length - 1);
		}
	}

	/// <summary>
	/// Relocates lines whose aligned slice neither starts nor ends inside a word and whose
	/// first-text and second-text slices, each at least 6 characters, fuzzy-match. LocateInGroups
	/// gives the group and word where the line begins, and ResolveEndPosition then fixes where it
	/// ends. A result is kept only if its group is not before the previous line's first group,
	/// which keeps line starts in group order.
	/// </summary>
	private void RefineWithPhrases (AlignedStrings doublecheck, LyricWordGroup[] passages, RepeatedPhrase[] symbols)
	{
		for (int i = 0; i < lines.Length; i++) {
			if (lines[i].RawText () != null && lines[i].ParentIndex () >= 0) {
				string sentenceString = doublecheck.GetFirstText().Substring (lines[i].CharStart (), lines[i].CharEnd () - lines[i].CharStart () + 1);

				//Only do anything if this is going to help fix the bad sentence limits.
				if ((!lines[i].StartsWithinWord (doublecheck)) && (!lines[i].EndsWithinWord (doublecheck))) {
					string preStartAdjustedDoublecheckString = doublecheck.GetSecondText().Substring (lines[i].ParentIndex (), lines[i].BlockIndex () - lines[i].ParentIndex () + 1);
					// Slices under 6 characters are too short for the fuzzy match, so those lines
					// keep their current placement.
					if ((sentenceString.Length >= 6) && (preStartAdjustedDoublecheckString.Length >= 6)) {
						if (TextHelper.IsFuzzyMatch (sentenceString, preStartAdjustedDoublecheckString)) {
							// Passing the line's full word count makes LocateInGroups match the
							// whole line rather than a prefix of it.
							int[] order = LocateInGroups (doublecheck, passages, symbols, lines[i], 0, lines[i].Words ().Length);
							// The first line is always accepted, since it has no previous line to
							// compare against.
							if ((i <= 0) || (order[0] >= lines[i - 1].FirstLine ())) {
								lines[i].FirstLine (order[0]);
								lines[i].FirstWord (order[1]);

								lines[i].ResolveEndPosition (passages, doublecheck, lines, i);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Places lines that have bounds but no reference text onto group words. The anchor, made of
	/// the group index and character start of the latest line that begins a group, is passed to the
	/// locate calls. The start side is accepted when the opening letters of both texts are similar
	/// enough, or when the line's first word is the word expected after the previous line. The end
	/// side is checked the same way against the word expected before the next line.
	/// ResolvePositions then settles all lines.
	/// </summary>
	private void ExpandLineBounds (AlignedStrings doublecheck, LyricWordGroup[] passages)
	{
		int lastEndIndex = 0;
		int lastWordEndIndex = 0;

		for (int i = 0; i < lines.Length; i++) {
			if (lines[i] != null && lines[i].RawText () != null) {
				// Lines that already have a reference text are not moved; they only update the
				// anchor when they begin at word 0 of a group.
				if (lines[i].ReferenceText () != null) {
					//If it's the first one in its group, remember where it starts.
					if (lines[i].FirstWord () == 0) {
						lastEndIndex = lines[i].FirstLine ();
						lastWordEndIndex = lines[i].CharStart ();
					}
				} else if (lines[i].ParentIndex () >= 0) {
					// A slice with no letters in the first text gives nothing to compare, so the
					// line is left as it is.
					string comp = TextHelper.KeepLetters (doublecheck.GetFirstText().Substring (lines[i].CharStart (), lines[i].CharEnd () - lines[i].CharStart () + 1));
					if (comp.Length > 0) {
						// The start comparison passes the bounds in order with true, and the end
						// comparison below passes them reversed with false, so the two calls read
						// opposite ends of the line in each text.
						string ss = AlignedStrings.ExtractLetters (doublecheck.GetFirstText(), lines[i].CharStart (), lines[i].CharEnd (), 20, true);
						string dd = AlignedStrings.ExtractLetters (doublecheck.GetSecondText(), lines[i].ParentIndex (), lines[i].BlockIndex (), 20, true);		
						bool withinWord = lines[i].StartsWithinWord (doublecheck);

						if (! withinWord)
						{
							bool similar = TextHelper.IsSimilarEnough (ss, dd, true);
							if (similar)
							{
								lines[i].LocateFirstWordInLines (passages, doublecheck, lastWordEndIndex, lastEndIndex);
								if (lines[i].FirstWord () == 0) {
									lastEndIndex = lines[i].FirstLine ();
									lastWordEndIndex = lines[i].CharStart ();
								}
							}
							else if (i >= 1 && lines[i-1].LastLine() >= 0)
							{
								string nextWord;
								// If the previous line ended on the last word of its group, the
								// word expected next is the first word of the following group;
								// otherwise it is the next word in the same group.
								if (lines[i - 1].LastWord() == passages[lines[i - 1].LastLine()].Words().Length - 1)
								{
									nextWord = passages[lines[i - 1].LastLine() + 1].Words()[0];
								}
								else
								{
									nextWord = passages[lines[i - 1].LastLine()].Words()[lines[i - 1].LastWord() + 1];
								}
								// An exact match with the expected next word confirms the start
								// even though the letter comparison failed.
								if (lines[i].Words()[0].Equals(nextWord))
								{
									lines[i].LocateFirstWordInLines (passages, doublecheck, lastWordEndIndex, lastEndIndex);
									if (lines[i].FirstWord () == 0) {
										lastEndIndex = lines[i].FirstLine ();
										lastWordEndIndex = lines[i].CharStart ();
									}
								}
							}

							string endFirst, endSecond;
							endFirst    = AlignedStrings.ExtractLetters (doublecheck.GetFirstText(), lines[i].CharEnd(), lines[i].CharStart(), 20, false);
							endSecond     = AlignedStrings.ExtractLetters (doublecheck.GetSecondText(), lines[i].BlockIndex(), lines[i].ParentIndex(), 20, false);
							// The end check sits inside the start branch, so a line that starts
							// inside a word gets neither its start nor its end relocated here.
							withinWord = lines[i].EndsWithinWord (doublecheck);

							if (! withinWord)
							{
								similar = TextHelper.IsSimilarEnough (endFirst, endSecond, false);

								if (similar){
									lines[i].LocateLastWordInLines (passages, doublecheck, lastWordEndIndex, lastEndIndex);
								}
								else if ((i + 1 < lines.Length - 1) && (lines[i + 1].FirstLine() >= 0))
								{
									string compareString;
									// When the next line starts at word 0, the expected word is
									// the last word of the group before it; otherwise it is the
									// word just before the next line's first word.
									if (lines[i + 1].FirstWord() == 0)
									{
										compareString = passages[lines[i + 1].FirstLine() - 1].Words()[passages[lines[i + 1].FirstLine() - 1].Words().Length - 1];
									}
									else
									{
										compareString = passages[lines[i + 1].FirstLine()].Words()[lines[i + 1].FirstWord() - 1];
									}
									if (lines[i].Words()[lines[i].Words().Length-1].Equals(compareString))
									{
										lines[i].LocateLastWordInLines (passages, doublecheck, lastWordEndIndex, lastEndIndex);
									}
								}
							}
						}
							
					}
				}
			}
		}

		// Run once over all lines after every line has been relocated, so the positions are
		// settled together.
		SubtitleLine.ResolvePositions (lines, doublecheck, passages);
	}



	/// <summary>
	/// Returns the group index and word index where the line starts, or -1 and -1 when nothing
	/// matches. The letters of the first aligned text up to and including CharStart are compared
	/// with the text that would come before the line in the groups. Occurrences of a shared phrase
	/// equal to the line's first trace words are tried first; otherwise a linear scan over the
	/// group words is used.
	/// </summary>
	private int[] LocateInGroups (AlignedStrings fa, LyricWordGroup[] passages, RepeatedPhrase[] symbols, SubtitleLine sentence, int backtrack, int trace)
	{

		// A trace above the line's word count throws; a trace of 0 joins no words and gives an
		// empty prefix.
		if (trace > sentence.Words ().Length) {
			throw new ArgumentOutOfRangeException (StringResources.LookupString (1782672119));
		}
		//The first words of the sentence, joined without separators
		string sentSec = String.Join (string.Empty, sentence.Words (), 0, trace);
		//The aligned text up to the beginning of this sentence
		string doublecheckCompSec = fa.GetFirstText().Substring (0, sentence.CharStart () + 1);
		doublecheckCompSec = doublecheckCompSec.Replace (StringResources.LookupString (1782709640), string.Empty).Replace (StringResources.LookupString (1782700482), string.Empty);

		int passagesIndex = -1;
		int passageWordIndex = -1;

		//Search through the symbols for a symbol that matches the sentence segment
		// being tested
		for (int i = 0; i < symbols.Length; i++) {
			string symbtest = symbols[i].GetLabel().Replace(StringResources.LookupString (1782698645), string.Empty);

			// The length check screens out most phrases cheaply before the string comparison.
			if (symbtest.Length == sentSec.Length) {
				if (symbtest.Equals (sentSec)) {
					// Each row of the pair table gives a group index and a word index into the
					// passages, and the code tries one occurrence per row.
					for (int col = 0; col < symbols[i].GetSectionPairs().GetLength (0); col++) {
						StringBuilder spoke = new StringBuilder (100);

						//Build the text that precedes this occurrence of the symbol
						for (int j = 0; j < symbols[i].GetSectionPairs()[col, 0]; j++) {
							spoke.Append (passages[j].Text()).Append (StringResources.LookupString (1782700482));
						}
						spoke.Append (string.Join (StringResources.LookupString (1782700482), passages[symbols[i].GetSectionPairs()[col, 0]].Words(), 0, symbols[i].GetSectionPairs()[col , 1]));

						// The aligned prefix includes the character at CharStart, which is the
						// line's first letter, so the built text adds the phrase's first character
						// to compare like with like.
						spoke.Append (symbtest.Substring (0, 1));
						string spokeTest = TextHelper.KeepLettersDashUnderscore (spoke.ToString ()).Replace (StringResources.LookupString (1782700482), string.Empty);

						//If it matches the aligned text, use this occurrence.
						if (spokeTest.Equals (doublecheckCompSec)) {
							passagesIndex = symbols[i].GetSectionPairs()[col, 0];
							passageWordIndex = symbols[i].GetSectionPairs()[col, 1];
							break;
						}
					}
					if (passagesIndex >= 0) {		//If we found a result, get out of this loop
						break;
					}
				}
			}
		}
		//Linear search
		if (passagesIndex < 0) {
			string doublecheckCompSecStr = doublecheckCompSec.Replace (StringResources.LookupString (1782709640), string.Empty).Replace (StringResources.LookupString (1782700482), string.Empty);

			StringBuilder passageSegment = new StringBuilder (50);
			for (int i = 0; i < passages.Length; i++) {
				for (int j = 0; j < passages[i].Words().Length; j++) {
					// Words are appended without separators and the buffer is never reset, so it
					// grows across groups, and the result is the first word at which the whole
					// prefix appears in it.
					passageSegment.Append (passages[i].Words()[j]);
					string ps = TextHelper.KeepLettersDashUnderscore (passageSegment.ToString ()).Replace (StringResources.LookupString (1782700482), string.Empty);
					// An empty prefix is contained in any string, so it matches at the first word
					// of the first group that has words.
					if (ps.IndexOf (doublecheckCompSecStr) >= 0) {
						passagesIndex = i;
						passageWordIndex = j;
						break;
					}
				}
				if (passagesIndex >= 0) {
					break;
				}
			}
		}
		int[] output = new int[2];
		output[0] = passagesIndex;
		output[1] = passageWordIndex;
		return output;
	}


	/// <summary>
	/// Splits the full text into word groups, then realigns all lines against them.
	/// </summary>
	internal void Realign ()
	{
		LyricWordGroup[] passages = LyricWordGroup.Split(fullText);
		RealignLines (passages);
	}

	/// <summary>
	/// Flattens the words of every line with non-empty raw text and all group words into two lists,
	/// and aligns them with SequenceAligner.
	/// </summary>
	internal void CompareWordLists (LyricWordGroup[] passages)
	{
		ArrayList sentText = new ArrayList (100);

		//Copy all the words of the lines into one string array
		for (int i = 0; i < lines.Length; i++) {
			if (lines[i].RawText () != null && lines[i].RawText ().Length > 0) {
				sentText.AddRange (lines[i].Words ());
			}
		}
		string[] wordsOfTrack = (string[])sentText.ToArray (typeof (string));

		//Do the same, copying all of the words from the input text.
		ArrayList wordsOfPassages = new ArrayList (100);
		for (int i = 0; i < passages.Length; i++) {
			wordsOfPassages.AddRange (passages[i].Words());
		}
		string[] wordsOfPasg = (string[])wordsOfPassages.ToArray (typeof (string));

		SequenceAligner shortestArray = null;
		// The longer list is passed first; for example, 120 group words against 100 line words put
		// the group words first, and equal lengths put the line words first.
		if (wordsOfPasg.Length > wordsOfTrack.Length) {
			shortestArray = new SequenceAligner (wordsOfPasg, wordsOfTrack);
		} else {
			shortestArray = new SequenceAligner (wordsOfTrack, wordsOfPasg);
		}

		shortestArray.Align();
	}



	/// <summary>
	/// Runs the realignment passes in a fixed order, since each pass reads the bounds, group
	/// indices or reference texts written by the ones before it.
	/// </summary>
	internal void RealignLines (LyricWordGroup[] passages)
	{
		//Find single words shared by the input text and the lines.
		RepeatedPhrase[] symbols = FindSingleWords (passages, lines);
		//Find the longer phrases shared by both texts.
		RepeatedPhrase[] symbols2 = FindSharedPhrases (passages, lines, symbols);
		// Later code matches the line's SearchKey and RawText against the second aligned text and
		// builds the groups' text to compare against the first, so the second text carries the
		// line words and the first the group words.
		AlignedStrings doublecheck = AlignedStrings.BuildAlignment (passages, lines);

		// The bounds must be set before MergeEntries and the refining passes, which all read them.
		InitializeCharBounds (lines, passages, doublecheck);

		// MergeEntries works on a list copy, and the lines array is rebuilt from that list
		// afterwards.
		ArrayList timedSentences = new ArrayList (lines);
		AlignedStrings.MergeEntries (doublecheck, timedSentences);
		lines = (SubtitleLine[])timedSentences.ToArray (typeof (SubtitleLine));

		// The combined table is used, which holds the single words as well as the longer phrases.
		RefineWithPhrases (doublecheck, passages, symbols2);

		ExpandLineBounds (doublecheck, passages);

		// Runs before RealignUnmatched, which rebuilds only the lines whose reference text is null
		// at that point.
		SubtitleLine.CheckReferenceTexts (lines, doublecheck);

		RealignUnmatched (doublecheck, passages);

		// Where a line has a following line and a trailing gap above 0.2, a boundary word is moved
		// across the gap. A line ending on word 0 of a group of more than two words gives that
		// word to the next line. When the next line starts on the last word of its group, that
		// word moves back to this line, and the next line starts at the following group. Each move
		// needs the affected reference text to split into more than three parts.
		for (int i = 0; i < lines.Length; i++) {
			if (lines[i] != null) {
				if (i != lines.Length - 1 && lines[i + 1] != null){
					if (!(lines[i].TrailingGap () <= 0.2)) {
						if (lines[i].LastWord() == 0)
						{
							if (passages[lines[i].LastLine()].Words().Length > 2)
							{
								if (lines[i].ReferenceText().Split(StringResources.LookupString (1782698645).ToCharArray()).Length > 3)
								{
									// The group's first word is removed from the end of this
									// line's reference text and placed at the start of the next
									// line's.
									lines[i].ReferenceText(TextHelper.RemoveSuffix(lines[i].ReferenceText(), passages[lines[i].LastLine()].Words()[0]).Trim());
									
									// After losing that word, this line ends on the last word of
									// the previous group.
									lines[i].LastLine(lines[i].LastLine() - 1);
									lines[i].LastWord(passages[lines[i].LastLine()].Words().Length - 1);

									lines[i+1].FirstWord(0);
									lines[i+1].ReferenceText (passages[lines[i+1].FirstLine()].Words()[0] + StringResources.LookupString (1782698645) + lines[i+1].ReferenceText());
								}
							}
						}

						if (lines[i + 1].FirstLine() < passages.Length && lines[i + 1].FirstLine() >= 0)
						{
							if (lines[i + 1].FirstWord() == passages[lines[i+1].FirstLine()].Words().Length - 1)
							{
								if (passages[lines[i + 1].FirstLine()].Words().Length > 2)
								{
									if (lines[i + 1].ReferenceText().Split(StringResources.LookupString (1782698645).ToCharArray()).Length > 3)
									{
										// This line now ends on the last word of its group, and
										// the next line starts at word 0 of the following group.
										lines[i].ReferenceText(lines[i].ReferenceText() + StringResources.LookupString (1782698645) + passages[lines[i].LastLine()].Words()[lines[i+1].FirstWord()]);
										lines[i].LastWord(passages[lines[i].LastLine()].Words().Length - 1);

										lines[i+1].FirstLine(lines[i+1].FirstLine() + 1);
										lines[i+1].FirstWord(0);                
										// The next line's reference text is cut so that it begins
										// at the first occurrence of its new group's first word.
										int D1 = lines[i + 1].ReferenceText().IndexOf(passages[lines[i + 1].FirstLine()].Words()[0]);
										lines[i + 1].ReferenceText(lines[i + 1].ReferenceText().Substring(D1));
									}
								}
							}
						}
					}
				}
			}
		}


		ArrayList lineList = new ArrayList(lines);			//Convert the array to an ArrayList
		//Find any of them that have been set to null and remove them from the collection.
		for (int i = lineList.Count - 1; i >= 0; i--) {
			if (lineList[i] == null) {
				lineList.RemoveAt (i);
			}
		}
		lines = (SubtitleLine[])lineList.ToArray (typeof (SubtitleLine));		//Turn it back into an array

		// Every match of the looked-up pattern in a reference text is replaced with the separator,
		// the same rewrite RealignUnmatched applies to its segments.
		Regex r = new Regex (StringResources.LookupString (1782694506));
		for (int i = 0; i < lines.Length; i++) {
			if (lines[i] != null && lines[i].ReferenceText() != null) {
				lines[i].ReferenceText(r.Replace (lines[i].ReferenceText(), StringResources.LookupString (1782698645)));
			}
		}


		// Checked again because the boundary moves and the rewrite above changed reference texts.
		SubtitleLine.CheckReferenceTexts (lines, doublecheck);

		// The annotations must hold the restored original text before SplitAtPunctuation, which
		// cuts at punctuation found in the annotations.
		RestoreOriginalText ();

		SplitAtPunctuation ();

		// Lines already marked ignorable are left alone; only the others have their flag
		// recomputed.
		for (int i = 0; i < lines.Length; i++) {
			if ((lines[i] != null) && (!(lines[i].IsIgnorable()))) {
				lines[i].UpdateIgnorableFlag();
			}
		}
	}

	/// <summary>
	/// Splits a line at the first punctuation mark that has at least one letter after it. The head
	/// keeps the text up to and including the mark, and the tail gets the rest. Time is shared by
	/// letter count; for example, "Hello, world" over 3.0 has 10 letters with 5 after the comma, so
	/// the tail gets 1.5 and the head 1.5. The head gets zero gap and the tail keeps the original
	/// gap.
	/// </summary>
	private void SplitAtPunctuation ()
	{
		ArrayList wordMatching = new ArrayList (lines);
		//Split the lines that contain punctuation followed by more text.
		bool insertedNewSentence = false;
		for (int i = 0; i < wordMatching.Count; i++) {
			SubtitleLine theSentence = (SubtitleLine)wordMatching[i];
			if (theSentence != null) {
				if (theSentence.Annotation () != null) {
					for (int j = 0; j < theSentence.Annotation ().Length; j++) {
						if (theSentence.Annotation ()[j] == ',' || 
								theSentence.Annotation ()[j] == ':' || 
								theSentence.Annotation ()[j] == ';' || 
								theSentence.Annotation ()[j] == '.' || 
								theSentence.Annotation ()[j] == '!' || 
								theSentence.Annotation ()[j] == '?') {
							//Ensure that the string that follows the punct exists
							string tailLetters = theSentence.Annotation ().Substring (j + 1);
							tailLetters = TextHelper.KeepLetters (tailLetters);
							// A mark at the end of the text, or one followed only by spaces or
							// other marks, causes no split; for example, "Stop." and "Stop. !"
							// stay whole.
							if (j < theSentence.Annotation ().Length - 1 && tailLetters.Length > 0) {
								string letters = TextHelper.KeepLetters (theSentence.Annotation ());
								double tailDuration = theSentence.Duration () * ((double)tailLetters.Length / letters.Length);
								SubtitleLine head = new SubtitleLine (theSentence.StartTime (), theSentence.Duration () - tailDuration, 0, theSentence.Audio ());
								head.Annotation (theSentence.Annotation ().Substring (0, j + 1));
								// Reference texts are rebuilt from the split annotations, so both
								// halves are normalized the same way as the rest of the text.
								head.ReferenceText (TextHelper.NormalizeWords (head.Annotation ().Trim ()));
								head.Delimiter (theSentence.Annotation ()[j]);

								// The tail starts where the head ends, so together the two halves
								// cover the original line's span.
								SubtitleLine tail = new SubtitleLine (head.EndTime (), tailDuration, theSentence.TrailingGap(), theSentence.Audio ());
								tail.Annotation (theSentence.Annotation ().Substring (j + 1));
								tail.ReferenceText (TextHelper.NormalizeWords (tail.Annotation ().Trim ()));
								insertedNewSentence = true;
								wordMatching.RemoveAt (i);
								wordMatching.Insert (i, head);
								wordMatching.Insert (i + 1, tail);
								// After a split, the loop's own step goes on with the tail line, which
								// may be split again at its own next punctuation mark.
								break;
							}
						}
					}
				}
			}
		}
		// The array is replaced only when at least one split happened.
		if (insertedNewSentence == true) {
			lines = (SubtitleLine[])wordMatching.ToArray (typeof (SubtitleLine));
		}
	}


	/// <summary>
	/// Copies the original full text back into each line that has a reference text. Starting after
	/// the last consumed position, the lowercased text is grown one character at a time until its
	/// letters equal the letters of the line's reference text. The annotation then runs up to just
	/// before the next reference line's first character, so spaces and punctuation after a line
	/// stay with it. The last such line takes the rest, and lines without reference text keep their
	/// annotations.
	/// </summary>
	private void RestoreOriginalText ()
	{
		int lastIndex = -1;
		string lowercased_input_string = fullText.ToLower ();

		for (int i = 0; i < lines.Length; i++) {
			if (lines[ i] != null && lines[i].ReferenceText() != null && lines[i].ReferenceText().Length != 0) {
				if (i < lines.Length - 1) {
					int nextNonNullSentence = i + 1;
					for (; nextNonNullSentence < lines.Length; nextNonNullSentence++) {
						if (lines[nextNonNullSentence] != null
							&& lines[nextNonNullSentence].ReferenceText() != null 
							&& lines[nextNonNullSentence].ReferenceText().Length > 0) {
							break;
						}
					}
					if (nextNonNullSentence < lines.Length) {
						string wantedText = TextHelper.KeepLetters (lines[i].ReferenceText());
						StringBuilder tryout = new StringBuilder (20);
						int testerIndex = -1;
						int ntns_char_index = -1;
						//Find the wantedText starting at lastIndex in the
						//input text.  Once found, set tester to that point in the
						//inputText
						for (int j = lastIndex + 1; j < lowercased_input_string.Length; j++) {
							tryout.Append (lowercased_input_string[j]);
							string y = TextHelper.KeepLetters (tryout.ToString ());
							if (y.Equals (wantedText)) {
								testerIndex = j;
								break;
							}
						}
						if (testerIndex == -1) {
							throw new ServiceException (StringResources.LookupString (1782672082) + i + StringResources.LookupString (1782671923) + lowercased_input_string.Substring (lastIndex + 1));
						}


						// Holds the lowercased first character of the next reference line, which
						// marks where this line's annotation has to stop.
						char last_char_of_sentence_segment = lines[nextNonNullSentence].ReferenceText().ToLower()[0];
						//Find the first char of the next sentence.  There may be some whitespace between
						//the wantedText string and that char.
						for (int j = testerIndex+1; j < lowercased_input_string.Length; j++) {
							if (lowercased_input_string[j] == last_char_of_sentence_segment) {
								ntns_char_index = j;
								break;
							}
						}
						if (ntns_char_index == -1) {
							throw new ServiceException (StringResources.LookupString (1782672082) + nextNonNullSentence + StringResources.LookupString (1782671923) +
												lowercased_input_string.Substring (lastIndex + 1));
						}
						// For example, with "Hi there. Bye" and reference texts "hi there" and
						// "bye", the letters match at index 7 and 'b' is found at 10, so the
						// annotation is "Hi there. ", and position 9 becomes the new last consumed
						// position.
						testerIndex = ntns_char_index - 1;
						// In the other case the indices are logged and the annotation is emptied
						// instead of throwing.
						if (testerIndex - lastIndex >= 0) {
							lines[i].Annotation(fullText.Substring (lastIndex + 1, testerIndex - lastIndex));
						} else {
							string message = string.Format (StringResources.LookupString (1782671888),
											i, nextNonNullSentence, lines.Length, testerIndex,
											lastIndex, ntns_char_index, lines[i].ReferenceText(),
											lowercased_input_string.Substring (lastIndex + 1));
							Logger.LogError (StringResources.LookupString (1782670729), message);

							lines[i].Annotation(string.Empty);
						}

						lastIndex = testerIndex;
						// The loop jumps to the next reference line, so the lines skipped in
						// between keep their annotations.
						i = nextNonNullSentence - 1;
					} else {
						// With no later reference line, this line takes all the text that is left.
						lines[i].Annotation(fullText.Substring (lastIndex + 1));
					}
				} else {
					lines[i].Annotation(fullText.Substring (lastIndex + 1));
				}
			}
		}
	}


	/// <summary>
	/// Rebuilds reference texts for runs of consecutive lines that have raw text but no reference
	/// text. Each run is cut into aligned segments and merged. Single-line segments that fit their
	/// line are then assigned or joined with their neighbours. Segments with no letters on the line
	/// side are folded into the next segment, and whatever is still mixed is realigned word by
	/// word. Finally the text of each line's segments is written as its reference text.
	/// </summary>
	private void RealignUnmatched (AlignedStrings tempmaster, LyricWordGroup[] articles)
	{
		int startWord = -1;
		int endWord = -1;
		ArrayList segments = new ArrayList (5);

		for (int i = 0; i < lines.Length; i++) {
			if (lines[i].ReferenceText () == null && lines[i].RawText () != null) {
				if (startWord == -1) {
					startWord = i;
				}
			} else {
				if (startWord >= 0) {
					endWord = i - 1;
					//Here the segment deserving new search treatment has been identified
					ArrayList added = new ArrayList (15);
					added.AddRange (CollectSegments (lines, startWord, endWord, tempmaster));
					TextSegment[] collected = (TextSegment[])added.ToArray (typeof (TextSegment));
					TextSegment[] sentences = TextSegment.Merge (collected, lines, articles, tempmaster, false);
					startWord = -1;
					segments.AddRange (sentences);
				}
			}
		}
		// A run that reaches the last line has no matched line after it, so it is closed here.
		if (startWord >= 0) {
			ArrayList added = new ArrayList (15);
			added.AddRange (CollectSegments (lines, startWord, lines.Length - 1, tempmaster));
			TextSegment[] collected = (TextSegment[])added.ToArray (typeof (TextSegment));
			TextSegment[] sentences = TextSegment.Merge (collected, lines, articles, tempmaster, false);
			segments.AddRange (sentences);
		}

		// Applies the same looked-up pattern as RealignLines, so segment texts and sources use the
		// same separators as the reference texts.
		Regex periodPattern = new Regex (StringResources.LookupString (1782694506));
		for (int i = 0; i < segments.Count; i++) {
			TextSegment se = (TextSegment)segments[i];
			se.Text = periodPattern.Replace (se.Text, StringResources.LookupString (1782698645));
			se.Source = periodPattern.Replace (se.Source, StringResources.LookupString (1782698645));
		}

		for (int i = 0; i < segments.Count; i++) {
			if (segments[i] != null) {
				TextSegment current = (TextSegment)segments[i];
				string rawLetters = TextHelper.KeepLetters(lines[current.StartIndex].RawText());
				// Only single-line boundary segments whose source letters equal all the letters of
				// their line's raw text are assigned or joined here.
				if ((current.StartIndex == current.EndIndex) && (current.IsBoundary) && TextHelper.KeepLetters(current.Source).Equals(rawLetters))
				{
					int j = current.StartIndex;
					bool merged = false;
					// Joins backwards only while the line starts inside a word, the earlier
					// segment covers just the line before, that line has no reference text, and
					// the joined text and source are at least 0.666 similar.
					for (int b = i-1; b >= 0; b--)
					{
						if (!lines[j].StartsWithinWord (tempmaster))
						{
							break;
						}
						// The flag is set once the line is found to start inside a word, even if a
						// later check stops the join, and that keeps the line from the direct
						// assignment below.
						merged = true;
						TextSegment previous = (TextSegment)segments[b];
						int previousSentenceIndex = j-1;
						if ((lines[previousSentenceIndex] == null) || (previous == null) || (previous.StartIndex != previous.EndIndex)
							|| (previous.StartIndex != previousSentenceIndex) || (lines[previousSentenceIndex].ReferenceText() != null))
						{
							break;
						}
						// The earlier text is trimmed before joining, but the sources are joined
						// as they stand.
						string joinedText = previous.Text.Trim() + current.Text;
						string joinedSource = previous.Source + current.Source;
						if (!(TextHelper.ComputeSimilarity(joinedText, joinedSource) >= .666))
						{
							break;
						}
						current.Text = joinedText;
						current.Source = joinedSource;
						current.StartIndex = previousSentenceIndex;
						current.EndIndex = previousSentenceIndex;
						current.IsBoundary = true;
						segments[b] = null;
					}
					// Joins forwards under the same rules while the line ends inside a word, and
					// it can absorb a following segment that sits on the next line.
					for (int b = i+1; b < segments.Count; b++)
					{
						if (!lines[j].EndsWithinWord (tempmaster))
						{
							break;
						}
						merged = true;
						TextSegment next = (TextSegment)segments[b];
						if (next == null)
						{
							break;
						}
						int nextSentenceIndex = j+1;
						if ((GetLines()[nextSentenceIndex] == null)
							|| (next.StartIndex != next.EndIndex)
							|| (next.StartIndex != nextSentenceIndex)
							|| (lines[nextSentenceIndex].ReferenceText() != null))
						{
							break;
						}
						string joinedText = current.Text.Trim() + next.Text;
						string joinedSource = current.Source + next.Source;
						if (!(TextHelper.ComputeSimilarity(joinedText, joinedSource) >= .666))
						{
							break;
						}
						current.Text = joinedText;
						current.Source = joinedSource;
						current.EndIndex = nextSentenceIndex;
						current.StartIndex = j;
						current.IsBoundary = true;
						segments[b] = null;
					}

					// A segment that needed no join becomes its line's reference text directly,
					// and the segment is dropped from later steps.
					if (!merged)
					{
						lines[j].ReferenceText(current.Text);
						lines[j].ResolveStartPosition(articles, tempmaster, lines, j);
						segments[i] = null;
					}
				}
			}
		}

		//Remove any null segments.
		for (int i = segments.Count-1; i >= 0; i--) {
			if (segments[i] == null) {
				segments.RemoveAt (i);
			}
		}

		// Positions are settled after the direct assignments, before deciding which segments are
		// still needed.
		SubtitleLine.ResolvePositions (lines, tempmaster, articles);

		// Segments whose line now has a reference text are dropped.
		for (int i = 0; i < segments.Count; i++) {
			TextSegment segment = (TextSegment)segments[i];
			if (lines[segment.StartIndex].ReferenceText() != null) {
				segments[i] = null;
			}
		}

		//Remove any null segments...again.
		for (int k = segments.Count-1; k >= 0; k--) {
			if (segments[k] == null) {
				segments.RemoveAt (k);
			}
		}

		for (int i = 0; i < segments.Count; i++) {
			if (i != segments.Count - 1) {
				TextSegment s1 = (TextSegment)segments[i];
				TextSegment s2 = (TextSegment)segments[i + 1];
				if ((s2.StartIndex != s1.StartIndex) && s2.StartIndex <= s1.EndIndex + 1) {
					bool endsWithinWord = lines[s1.EndIndex].EndsWithinWord(tempmaster);
					if (endsWithinWord) {
						s2.Text = s1.Text + s2.Text;
						s2.Source = s1.Source + s2.Source;
						s2.StartIndex = s1.StartIndex;
						segments[i] = null;
					}
				}
			}
		}
		//Remove any null segments...again.
		for (int i = segments.Count - 1; i >= 0; i--) {
			if (segments[i] == null) {
				segments.RemoveAt (i);
			}
		}


		// A segment with no letters on the line side is folded into the next segment, whose text,
		// start index and boundary flag are recomputed.
		for (int i = 0; i < segments.Count; i++) {
			if (i == segments.Count - 1) {
				break;
			}
			TextSegment segment1 = (TextSegment)segments[i];
			if (TextHelper.KeepLetters(segment1.Source).Length == 0) {
				TextSegment segment2 = (TextSegment)segments[i+1];
				if (segment1.EndIndex != segment2.StartIndex) {
					int next_next_first_char = lines[segment2.StartIndex].CharStart () - 1;
					int z = next_next_first_char;
					string segmentLetters = TextHelper.KeepLetters (segment1.Text);
					// The scan moves backwards from just before the next line's start, so the
					// first hit is the shortest span holding exactly the segment's letters in the
					// first text and no letters in the second. The line boundary is then moved
					// there.
					for (; z >= lines[segment1.StartIndex].CharStart (); z--) {
						string secString = tempmaster.GetFirstText().Substring (z, next_next_first_char - z + 1);
						if (TextHelper.KeepLetters (secString).Equals (segmentLetters)) {
							string secondSecString = tempmaster.GetSecondText().Substring (z, next_next_first_char - z + 1);
							int letterCount = TextHelper.KeepLetters (secondSecString).Length;
							if (letterCount == 0) {
								lines[segment2.StartIndex].CharStart (z);
								lines[segment2.StartIndex].ParentIndex (z);
								lines[segment1.StartIndex].CharEnd (z - 1);
								lines[segment1.StartIndex].BlockIndex (z - 1);
								break;
							}
						}
					}
				}
				segment2.StartIndex = segment1.StartIndex;

				segment2.Text = periodPattern.Replace (segment1.Text + StringResources.LookupString (1782698645) + segment2.Text, StringResources.LookupString (1782698645));
				// The joined segment counts as a boundary only if its text and source are at least
				// 0.677 similar.
				if (TextHelper.ComputeSimilarity (segment2.Text,segment2.Source) < 0.677){
					segment2.IsBoundary = false;
				} else {
					segment2.IsBoundary = true;
				}

				segments[i] = null;
			}
		}
		//Remove any null segments...again.
		for (int i = segments.Count - 1; i >= 0; i--) {
			if (segments[i] == null) {
				segments.RemoveAt (i);
			}
		}


		//Last, handle the final segment
		if (segments.Count > 0) {
			TextSegment lastSegment = (TextSegment)segments[segments.Count - 1];
			if (segments.Count > 1 && TextHelper.KeepLetters(lastSegment.Source).Length == 0) {
				TextSegment segment1 = (TextSegment)segments[segments.Count-2];
				if (segment1.EndIndex != lastSegment.StartIndex) {
					int next_first_char = lines[segment1.EndIndex].CharStart () + 1;
					int r = next_first_char;

					StringBuilder firstTextPart = new StringBuilder (10);
					string segmentLetters = TextHelper.KeepLetters (lastSegment.Text);
					// The scan moves forward until the letters gathered from the first text equal
					// the last segment's letters with no letters in the second text, and the
					// boundary between the two lines is moved there.
					for (; r <= lines[lastSegment.EndIndex].CharEnd (); r++) {
						firstTextPart.Append (tempmaster.GetFirstText()[r]);
						if (TextHelper.KeepLetters (firstTextPart.ToString()).Equals (segmentLetters)) {
							string secondSecString = tempmaster.GetSecondText().Substring (next_first_char, r + 1 - next_first_char);
							int letterCount = TextHelper.KeepLetters (secondSecString).Length;
							if (letterCount == 0) {
								lines[segment1.EndIndex].CharEnd (r);
								lines[segment1.EndIndex].BlockIndex (r);
								lines[lastSegment.StartIndex].CharStart (r + 1);
								lines[lastSegment.StartIndex].ParentIndex (r + 1);
								break;
							}
						}
					}
				}
				// The earlier segment now covers the last one's lines, and its boundary flag is
				// recomputed with the same 0.677 threshold.
				segment1.EndIndex = lastSegment.EndIndex;
				segment1.Text = periodPattern.Replace (segment1.Text + StringResources.LookupString (1782698645) + lastSegment.Text, StringResources.LookupString (1782698645));
				if (TextHelper.ComputeSimilarity (segment1.Text,segment1.Source) < 0.677){
					segment1.IsBoundary = false;
				} else {
					segment1.IsBoundary = true;
				}

				segments[segments.Count-1] = null;
			}
		}
		//Remove any null segments...again.
		for (int i = segments.Count - 1; i >= 0; i--) {
			if (segments[i] == null) {
				segments.RemoveAt (i);
			}
		}

		// Single-line boundary segments are kept as they are. Any other segment starts a run that
		// extends until a boundary segment or a gap of more than one line. The run's source and
		// text words are aligned, and TextSegment.Build rebuilds segments across the run's lines.
		ArrayList segmentList = new ArrayList (10);
		for (int i = 0; i < segments.Count; i++) {
			TextSegment segment1 = (TextSegment)segments[i];
			if ((segment1.IsBoundary == true) && (segment1.StartIndex == segment1.EndIndex)) {
				segmentList.Add (segment1);
			} else {
				int si = i + 1;
				for (; si < segments.Count; si++) {
					
					TextSegment segment2=(TextSegment)segments[si];
					TextSegment segmentPrevious2 = (TextSegment)segments[si - 1];
					// Stepping back leaves si on the last segment that belongs to the run.
					if ((segment2.IsBoundary == true) || (segment2.StartIndex > segmentPrevious2.EndIndex + 1)) {
						si--;
						break;
					}
				}
				ArrayList addedStrings1 = new ArrayList (10);
				ArrayList addedStrings2 = new ArrayList (10);
				int firstIndex = -1;
				int lastIndex = -1;

				// If the run reached the end of the list without a break, si is pulled back to the
				// last valid index.
				if (si == segments.Count) {
					si--;
				}
				// A run of a single non-boundary segment on one line is kept and marked as a
				// boundary, since there is nothing to realign it against.
				if ((i == si) && segment1.StartIndex == segment1.EndIndex) {
					segment1.IsBoundary = true;
					segmentList.Add (segment1);
				} else {
					for (int jj = i; jj <= si; jj++) {
						TextSegment sentmt = (TextSegment)segments[jj];
                        if (jj == i)
                        {
                            firstIndex = sentmt.StartIndex;
                        }
                        if (jj == si)
                        {
	                        lastIndex = sentmt.EndIndex;
						}
                        addedStrings1.AddRange(sentmt.Source.Trim().Split(StringResources.LookupString (1782698645).ToCharArray()));
						addedStrings2.AddRange (sentmt.Text.Trim().Split(StringResources.LookupString (1782698645).ToCharArray()));
					}

					string[] sourceWords = (string[])addedStrings1.ToArray (typeof (string));
					string[] textWords = (string[])addedStrings2.ToArray (typeof (string));

					SequenceAligner aligner = null;
					// The longer list goes first, and the aligned outputs are swapped to match, so
					// Build always receives the aligned source words first and the aligned text
					// words second.
					if (textWords.Length > sourceWords.Length) {
						aligner = new SequenceAligner (textWords, sourceWords);
						aligner.Align();
						segmentList.AddRange (TextSegment.Build (firstIndex, lastIndex, aligner.AlignedSecond(), aligner.AlignedFirst(), lines));
					} else {
						aligner = new SequenceAligner (sourceWords, textWords);
						aligner.Align();
						segmentList.AddRange (TextSegment.Build (firstIndex, lastIndex, aligner.AlignedFirst(), aligner.AlignedSecond(), lines));
					}
					i = si;
				}
			}
		}
		TextSegment[] collectedSegments = (TextSegment[])segmentList.ToArray (typeof (TextSegment));
		// The final merge is called with true, unlike the merges of the first cut.
		TextSegment[] mergedSegments = TextSegment.Merge (collectedSegments, lines, articles, tempmaster, true);

		//Join the texts of consecutive segments of the same line into that line's reference text.
		for (int i = 0; i < mergedSegments.Length; i++) {
			StringBuilder joined = new StringBuilder (mergedSegments[i].Text);
			int k = 0;
			k = i + 1;
			for (; k < mergedSegments.Length; k++) {
				if (mergedSegments[k].StartIndex != mergedSegments[i].StartIndex) {
					lines[mergedSegments[i].StartIndex].ReferenceText (joined.ToString().Trim());
					// Setting i to k - 1 makes the loop step land on the first segment of the next
					// line.
					i = k-1;
					break;
				} else {
					joined.Append (StringResources.LookupString (1782698645)).Append (mergedSegments[k].Text);
				}
			}
			// When the run of segments reaches the end, the last line's text is written and the
			// loop ends; a single final segment is written the same way.
			if (k == mergedSegments.Length) {
				lines[mergedSegments[i].StartIndex].ReferenceText (joined.ToString().Trim());
				break;
			}
		}
	}


	/// <summary>
	/// Cuts each line from startSentence to endSentence into segments at positions where neither
	/// aligned text has a letter and both texts are at a boundary. Each segment runs from the
	/// previous cut, or from the line's CharStart for the first one, up to but not including the
	/// next cut. The rest of the line becomes a final segment. Text comes from the first aligned
	/// text and Source from the second.
	/// </summary>
	private ArrayList CollectSegments (SubtitleLine[] sentences, int startSentence, int endSentence, AlignedStrings dc)
	{
		ArrayList segmentsAdded = new ArrayList (10);

		int startChar = -1;
		for (int i = startSentence; i <= endSentence; i++) {
			// Reset for each line, so every line's first segment starts at its own CharStart.
			startChar = -1;
			//Cut the line's aligned text into phrases at the characters that are not letters
			// in either text and lie on a boundary.
			int j = lines[i].ParentIndex ();
			for (; j <= lines[i].BlockIndex (); j++) {

				// Cut points must satisfy all four checks; a letter in either text, or a
				// non-boundary position, keeps the phrase going.
				if (
					!(Char.IsLetter(dc.GetFirstText()[j])) && 
					!(Char.IsLetter(dc.GetSecondText()[j])) && 
					(AlignedStrings.IsBoundary (j,dc.GetFirstText())) &&
                    (AlignedStrings.IsBoundary (j,dc.GetSecondText())))
                {
                    if (startChar >= 0)
                    {
						//Use this character to start a new phrase
						int s = startChar;
                        int f = j;
						startChar = j;
                        // Two cuts with nothing between them produce no segment.
                        if (s != f)
                        {
							TextSegment segment = new TextSegment ();
							segment.StartIndex = i;
							segment.EndIndex = segment.StartIndex;

							string firstStr = dc.GetFirstText().Substring(s, f - s).Replace(StringResources.LookupString (1782709640), string.Empty).Replace(StringResources.LookupString (1782700482), StringResources.LookupString (1782698645));
							string secondStr = dc.GetSecondText().Substring(s, f - s).Replace(StringResources.LookupString (1782709640), string.Empty).Replace(StringResources.LookupString (1782700482), StringResources.LookupString (1782698645));
							segment.Text = NormalizeSpacing(firstStr);
							segment.Source = NormalizeSpacing(secondStr);

							string comp1 = firstStr.Replace(StringResources.LookupString (1782698645), string.Empty).Trim ();
							string comp2 = secondStr.Replace(StringResources.LookupString (1782698645), string.Empty).Trim ();
							// A compacted first-text string under 3 characters is never marked as
							// a boundary; otherwise a similarity of at least 0.66 is needed.
							if (comp1.Length < 3) {
								segment.IsBoundary = false;
							} else if (TextHelper.ComputeSimilarity (comp1, comp2) >= 0.66) {
								segment.IsBoundary = true;
							} else {							
								segment.IsBoundary = false;
							}

							segmentsAdded.Add (segment);
		                }
					} else {
						int s = lines[i].CharStart ();
                        int f = j;
						startChar = j;
                        if (s != f)
                        {
							TextSegment segment = new TextSegment ();
							segment.StartIndex = i;
							segment.EndIndex = segment.StartIndex;

							string firstStr = dc.GetFirstText().Substring(s, f - s).Replace(StringResources.LookupString (1782709640), string.Empty).Replace(StringResources.LookupString (1782700482), StringResources.LookupString (1782698645));
							string secondStr = dc.GetSecondText().Substring(s, f - s).Replace(StringResources.LookupString (1782709640), string.Empty).Replace(StringResources.LookupString (1782700482), StringResources.LookupString (1782698645));
							segment.Text = NormalizeSpacing(firstStr);
							segment.Source = NormalizeSpacing(secondStr);


							string comp1 = firstStr.Replace(StringResources.LookupString (1782698645), string.Empty).Trim ();
							string comp2 = secondStr.Replace(StringResources.LookupString (1782698645), string.Empty).Trim ();
							if (comp1.Length < 3) {
								segment.IsBoundary = false;
							} else if (TextHelper.ComputeSimilarity (comp1, comp2) >= 0.66) {
								segment.IsBoundary = true;
							} else {							
								segment.IsBoundary = false;
							}

							segmentsAdded.Add (segment);
		                }
					}
				}
			}

			// Add the rest of the line as its last phrase.
			if (! ((dc.GetFirstText()[j - 1] == '_' && dc.GetSecondText()[j-1] == '_'))) {

				int start;
				if (startChar == - 1) {
					start = lines[i].CharStart();
				} else {
					start = startChar;
				}
				// After the scan, j is one past BlockIndex, so the final segment ends on the
				// line's last aligned position; it is skipped when that position is a gap in both
				// texts.
				int end = j-1;
				string strU = dc.GetFirstText().Substring (start, end - start + 1).Replace(StringResources.LookupString (1782709640), string.Empty).Replace(StringResources.LookupString (1782700482), StringResources.LookupString (1782698645));
				string strs = dc.GetSecondText().Substring (start, end - start + 1).Replace(StringResources.LookupString (1782709640), string.Empty).Replace(StringResources.LookupString (1782700482), StringResources.LookupString (1782698645));
				TextSegment lastPhrase = new TextSegment ();
				lastPhrase.StartIndex = i;
				lastPhrase.EndIndex = lastPhrase.StartIndex;
				if (strU.Length > 0 && strU[0] == ' ') {
					lastPhrase.Text = strU.Substring (1);
				} else {
					lastPhrase.Text = strU;
				}
				if (strs.Length > 0 && strs[0] == ' ') {
					lastPhrase.Source = strs.Substring (1);
				} else {
					lastPhrase.Source = strs;
				}

				// The final segment's source always ends with the separator, like the sources that
				// NormalizeSpacing produces.
				if (!(lastPhrase.Source.EndsWith (StringResources.LookupString (1782698645)))){
					lastPhrase.Source += StringResources.LookupString (1782698645);
				}

				// The final segment uses the untrimmed strings and a stricter 0.75 threshold to
				// count as a boundary.
				if (TextHelper.ComputeSimilarity (strU, strs) >= 0.75) {
					lastPhrase.IsBoundary = true;
				} else {
					lastPhrase.IsBoundary = false;
				}
				segmentsAdded.Add (lastPhrase);
			}
		}

		return segmentsAdded;
	}

	/// <summary>
	/// Drops one leading space and makes sure there is exactly one trailing space unless the result
	/// is empty; for example, " ab" becomes "ab ", "ab " stays the same, and " " becomes "".
	/// </summary>
	private string NormalizeSpacing (string input)
	{
		if (input.Length == 0) {
			return input;
		}
		StringBuilder builder = new StringBuilder (input);
		if (builder[0] == ' ') {
			builder.Remove (0, 1);
		}
		if (builder.Length == 0) {
			return string.Empty;
		}
		if (!(builder[builder.Length - 1] == ' ')) {
			builder.Append (' ');
		}
		return builder.ToString ();
	}



	/// <summary>
	/// For each distinct word of the full text, records every group and word position where it
	/// occurs in the groups and every line and word position in the lines. Words that appear in no
	/// line are left out. The phrases are created with the line positions first and the group
	/// positions second, then sorted.
	/// </summary>
	private RepeatedPhrase[] FindSingleWords (LyricWordGroup[] passages, SubtitleLine[] sentences)
	{
		string[] splittedText = TextHelper.UniqueSortedWords (fullText);
		ArrayList phraseList = new ArrayList (splittedText.Length);

		for (int i = 0; i < splittedText.Length; i++) {
			ArrayList allpassages = new ArrayList (10);
			ArrayList allWordsOfPassages = new ArrayList (10);

			//Find every place of the word in the input text
			for (int j = 0; j < passages.Length; j++) {
				for (int k = 0; k < passages[j].Words().Length; k++) {
					// Matching is exact string equality, so the words must already be normalized
					// the same way on both sides.
					if (passages[j].Words()[k].Equals (splittedText[i])) {
						allpassages.Add (j);
						allWordsOfPassages.Add (k);
					}
				}
			}

			// Each row holds a group index and a word index within that group.
			int[,] outp = new int[allpassages.Count, 2];
			for (int j = 0; j < allpassages.Count; j++) {
				outp[j, 0] = (int)allpassages[j];
				outp[j, 1] = (int)allWordsOfPassages[j];
			}

			//Do the same for the sentences
			ArrayList addedTimeSentences = new ArrayList (10);
			ArrayList addedWordSentences = new ArrayList (10);

			for (int j = 0; j < sentences.Length; j++) {
				if (sentences[j].Words () != null) {
					for (int k = 0; k < sentences[j].Words ().Length; k++) {
						if (sentences[j].Words ()[k].Equals (splittedText[i])) {
							addedTimeSentences.Add (j);
							addedWordSentences.Add (k);
						}
					}
				}
			}
			//Only add the word if it exists in the sentences
			if (addedTimeSentences.Count != 0) {	
				int[,] done = new int[addedTimeSentences.Count, 2];
				for (int j = 0; j < addedTimeSentences.Count; j++) {
					done[j, 0] = (int)addedTimeSentences[j];
					done[j, 1] = (int)addedWordSentences[j];
				}
				phraseList.Add (new RepeatedPhrase (splittedText[i], done, outp));
			}
		}
		RepeatedPhrase[] found = (RepeatedPhrase[])phraseList.ToArray (typeof (RepeatedPhrase));
       // Sorts with the phrases' own comparison.
       System.Array.Sort(found);

		return found;
	}


	/// <summary>
	/// Flattens the group words and the line words into two arrays and records each group's and
	/// line's first flat index. From every line word it grows a phrase until the phrase no longer
	/// occurs among the group words, then records the phrase one word shorter, with at least two
	/// words. Each phrase's flat positions are turned back into index and word pairs. The result
	/// holds the given single words followed by these phrases, sorted together.
	/// </summary>
	private RepeatedPhrase[] FindSharedPhrases (LyricWordGroup[] passages, SubtitleLine[] sentences, RepeatedPhrase[] symbarray)
	{
		int wordCount = 0;

		//Set up an array of all the words in the input text, and set
		//the index of each passage's first word.
		for (int i = 0; i < passages.Length; i++) {
			// Groups with null words still get a start index but add no words, so they share their
			// start with the next group.
			passages[i].FirstWordIndex(wordCount);
			if (passages[i].Words() != null) {
				wordCount += passages[i].Words().Length;
			}
		}
		// The word count from the first pass gives the exact array size for the copy.
		string[] groupWords = new string[wordCount];

		wordCount = 0;
		for (int i = 0; i < passages.Length; i++) {
			if (passages[i].Words() != null) {
				for (int j = 0; j < passages[i].Words().Length; j++) {
					groupWords[wordCount] = passages[i].Words()[j];
					wordCount++;
				}
			}
		}

		//Set up an array of all the words in the lines, and set
		//the index of each line's first word.
		wordCount = 0;
		// Index stores each line's first flat word index, which is used below to turn flat
		// positions back into line and word pairs.
		for (int i = 0; i < lines.Length; i++) {
			lines[i].Index (wordCount);
			if (lines[i].Words () != null) {
				wordCount += lines[i].Words().Length;
			}
		}
		string[] lineWords = new string[wordCount];
		wordCount = 0;
		for (int i = 0; i < lines.Length; i++) {
			if (lines[i].Words () != null) {
				for (int j = 0; j < lines[i].Words().Length; j++) {
					lineWords[wordCount] = lines[i].Words()[j];
					wordCount++;
				}
			}
		}

		ArrayList phrases = new ArrayList (10);


		for (int i = 0; i < lineWords.Length; i++) {
			int[] matchIndexes=null;
			int[] groupMatches=null;
			int[] lineMatches=null;
			string[] phraseWords = null;
			for (int j = i + 1; j < lineWords.Length; j++) {
				phraseWords = new string[j - i + 1];
				Array.Copy (lineWords, i, phraseWords, 0, phraseWords.Length);
				// A phrase whose label is already recorded is not searched again; growth goes on
				// to the next length with the last search result kept.
				if (! RepeatedPhrase.ContainsLabel(string.Join (StringResources.LookupString (1782698645), phraseWords), phrases)) {
					int searchStart = 0;
					if (matchIndexes != null) {
						// The search resumes at the first match of the shorter phrase, since any
						// longer phrase that starts with it also occurs there.
						searchStart = matchIndexes[0];
					}
					matchIndexes = TextHelper.FindSequenceIndices (phraseWords, groupWords, searchStart, true);
					//Once the phrase no longer occurs in the input text, keep the phrase
					// one word shorter and record where it occurs.
					if (matchIndexes == null) {
						// When even the two-word phrase is missing from the group words, nothing
						// is recorded for this start; for example, line words "a b c d" with only
						// "a b c" in the groups record "a b c".
						if (j <= i + 1) {
							break;
						}
						phraseWords = new string[j - i];
						Array.Copy (lineWords, i, phraseWords, 0, phraseWords.Length);
						groupMatches = TextHelper.FindSequenceIndices (phraseWords, groupWords, 0, false);
						lineMatches = TextHelper.FindSequenceIndices (phraseWords, lineWords, 0, false);
						break;
					}
				}
			}

			// A phrase that is still found when the line words run out never fails the search, so
			// nothing is recorded for that start.
			if (groupMatches != null) {
				int[,] groupCoords = new int[groupMatches.Length, 2];
				int[,] lineCoords = new int[lineMatches.Length, 2];
				for (int j = 0; j < groupMatches.Length; j++) {
					for (int g = 0; g <= passages.Length; g++) {
						// A flat word index is turned back into a group and word pair, using the
						// first group whose start index is past it, or the end of the groups.
						if (g == passages.Length || passages[g].FirstWordIndex() > groupMatches[j]) {
							for (int prev = g - 1; prev >= 0; prev--) {
								if (passages[prev].Words() != null) {
									groupCoords[j,0] = prev;
									groupCoords[j,1] = groupMatches[j] - passages[prev].FirstWordIndex();
									break;
								}
							}
							break;
						}
					}
				}

				for (int m = 0; m < lineMatches.Length; m++) {
					for (int l = 0; l <= lines.Length; l++) {
						// Flat line positions are mapped back the same way as group positions,
						// using each line's Index and skipping lines that have no words.
						if (l == lines.Length || lines[l].Index () > lineMatches[m]) {
							for (int prevLine = l - 1; prevLine >= 0; prevLine--) {
								if (lines[prevLine].Words () != null) {
									lineCoords[m,0] = prevLine;
									lineCoords[m,1] = lineMatches[m]-lines[prevLine].Index();
									break;
								}
							}
							break;
						}
					}
				}
				// Line positions come first and group positions second, in the same order
				// FindSingleWords uses.
				RepeatedPhrase phrase = new RepeatedPhrase (string.Join (StringResources.LookupString (1782698645), phraseWords), lineCoords, groupCoords);

				phrases.Add(phrase);
			}
		}




		// The given single words are copied first and the new phrases after them, and the whole
		// array is then sorted.
		RepeatedPhrase[] all = new RepeatedPhrase[symbarray.Length+phrases.Count];


		RepeatedPhrase[] found = (RepeatedPhrase[])phrases.ToArray (typeof (RepeatedPhrase));
		phrases = null;

		Array.Copy (symbarray, 0, all, 0, symbarray.Length);
		Array.Copy (found, 0, all, symbarray.Length, found.Length);

       System.Array.Sort(all);
		return all;
	}
}
