using System;
using System.Text;
using System.Collections;

/// <summary>
/// A container containing the blank leaders and clean tailers information.
/// </summary>
sealed internal partial class RepeatedPhrase : IComparable {
    /// <summary>
    /// The corresponding sentence.
    /// </summary>
    private String label;
    /// <summary>
    /// A 2D array with size m, 2, where m is the number of blank leaders.
    /// The first column contain the starting position of the blank leader (inclusive)
    /// and the last column contend the ending position (inclusive).
    /// </summary>
    private int[,] sectionPairs;
    /// <summary>
    /// A 2D array with size m, 2, where m is the number of clean tailers.
    /// The first column contain the starting position of the clean tailer (inclusive)
    /// and the last column contend the ending position (inclusive).
    /// </summary>
    private int[,] categoryPairs;
    /// <summary>
    /// Starts at -1 but the constructor always overwrites it, so callers never see -1 after
    /// construction.
    /// </summary>
    private int partCount = -1;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="sentence">The orgiinal sentence.</param>
    /// <param name="cleanTailers">The clean tailers.</param>
    /// <param name="blankLeaders">The blank leaders.</param>
    internal RepeatedPhrase(String sentence, int[,] cleanTailers, int[,] blankLeaders) {
        label = sentence;
        sectionPairs = blankLeaders;
        categoryPairs = cleanTailers;
        // Every character of the looked-up string acts as a separator, and adjacent separators
        // yield empty tokens that are counted too. A null sentence throws here.
        partCount = label.Split(StringResources.LookupString(1782698645).ToCharArray()).Length;
    }

    /// <summary>
    /// Return the number of tokens in the sentence.
    /// </summary>
    internal int PartCount() {
        return partCount;
    }

    /// <summary>
    /// Returns the original sentence.
    /// </summary>
    /// <returns></returns>
    internal String GetLabel() {
        return label;
    }

    /// <summary>
    /// Returns the 2D blank leader array.
    /// </summary>
    /// <returns></returns>
    internal int[,] GetSectionPairs() {
        return sectionPairs;
    }

    /// <summary>
    /// Set the blank leader array.
    /// </summary>
    /// <param name="value"></param>
    internal void SetSectionPairs(int[,] value) {
        sectionPairs = value;
    }

    /// <summary>
    /// Returns the 2D clean tailer array.
    /// </summary>
    /// <returns></returns>
    internal int[,] GetCategoryPairs() {
        return categoryPairs;
    }

    /// <summary>
    /// Set the clean tailer array.
    /// </summary>
    /// <param name="value"></param>
    internal void SetCategoryPairs(int[,] value) {
        categoryPairs = value;
    }

    /// <summary>
    /// Returns the information about this record.
    /// </summary>
    /// <param name="dictionary">The dicitionary.</param>
    /// <param name="dictionary2ndColumn">The dicitionary.</param>
    /// <returns></returns>
    internal String BuildDescription(LyricWordGroup[] dictionary, SubtitleLine[] dictionary2ndColumn) {
        StringBuilder sb = new StringBuilder(20);
        sb.Append(StringResources.LookupString(1782602747)).Append(label).Append(StringResources.LookupString(1782701049));
        // Only the start position of each pair is used as an index, so every start must be a valid
        // index into the dictionary array.
        for(int i = 0; i < sectionPairs.GetLength(0); i++) {
            sb.Append(StringResources.LookupString(1782602740)).Append(sectionPairs[i, 0]).Append(StringResources.LookupString(1782702016)).Append(sectionPairs[i, 1]);
            sb.Append(StringResources.LookupString(1782702025) + dictionary[sectionPairs[i, 0]].Text()).Append(StringResources.LookupString(1782701049));
        }
        // Same rule as above, but the starts of these pairs index into the second dictionary.
        for(int i = 0; i < categoryPairs.GetLength(0); i++) {
            sb.Append(StringResources.LookupString(1782602722)).Append(categoryPairs[i, 0]).Append(StringResources.LookupString(1782702016)).Append(categoryPairs[i, 1]);
            sb.Append(StringResources.LookupString(1782702025)).Append(dictionary2ndColumn[categoryPairs[i, 0]].RawText()).Append(StringResources.LookupString(1782701049));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Sort with length.
    /// </summary>
    internal static void SortByLength(RepeatedPhrase[] records) {
        // Sorts the passed array in place; the caller's array is reordered.
        LengthComparer comp = new LengthComparer();
        Array.Sort(records, comp);
    }

    /// <summary>
    /// Tells whether the list holds a record with the given sentence.
    /// </summary>
    /// <param name="sentence">The sentence to look for.</param>
    /// <param name="phrases">The list of records.</param>
    /// <returns>True if a record with the same sentence is found.</returns>
    internal static bool ContainsLabel(String sentence, ArrayList phrases) {
        // A null list or a null sentence returns false instead of throwing.
        if(phrases==null)
            return false;
        if(sentence==null)
            return false;
        for(int i = 0; i < phrases.Count; i++) {
            // Every element must be a RepeatedPhrase, or the cast throws InvalidCastException.
            RepeatedPhrase phrase = (RepeatedPhrase)phrases[i];
            // String.Equals(String) is ordinal and case-sensitive, so sentences that differ only
            // in case do not match.
            if(sentence.Equals(phrase.label))
                return true;
        }
        return false;
    }

    /// <summary>
    /// The comparer.
    /// </summary>
    /// <param name="anotherObject"></param>
    /// <returns></returns>
    public int CompareTo(Object anotherObject) {
        // Records are ordered by sentence length only. Two different sentences of equal length
        // compare as 0, and a null argument fails the type test and throws.
        if(anotherObject is RepeatedPhrase) {
            RepeatedPhrase sa = (RepeatedPhrase)anotherObject;
            return label.Length.CompareTo(sa.label.Length);
        }
        else {
            throw new ArgumentException(StringResources.LookupString(1782602710));
        }
    }

    // The comparer for array Sort().
    sealed private partial class LengthComparer : IComparer {
        // default constructor
        public LengthComparer() {
        }
    }
}
