using System.Collections.Generic;

/// <summary>
/// A run of lines (StartIndex to EndIndex) with the recognised text it covers (Source), the
/// reference text aligned to it (Text), and whether the two agree well enough to bound a line.
/// </summary>
internal sealed class TextSegment
{
    private const double BoundarySimilarity = 0.666;

    internal int StartIndex;
    internal int EndIndex;
    internal bool IsBoundary;
    internal string Source = string.Empty;
    internal string Text = string.Empty;

    /// <summary>
    /// One segment per line from first to last, from a word alignment of the lines' recognised
    /// words (source) with reference words (text): each line takes as many source words as its
    /// recognised text holds, and the reference words aligned with them.
    /// </summary>
    internal static TextSegment[] Build(int first, int last, string[] source, string[] text, SubtitleLine[] lines)
    {
        List<TextSegment> segments = new List<TextSegment>();
        int position = 0;
        for (int i = first; i <= last; i++)
        {
            int words = lines[i].RawText() == null ? 0 : lines[i].RawText().Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
            List<string> sourceWords = new List<string>();
            List<string> textWords = new List<string>();
            for (; position < source.Length && (sourceWords.Count < words || i == last || source[position] == null); position++)
            {
                if (source[position] != null)
                    sourceWords.Add(source[position]);
                if (text[position] != null)
                    textWords.Add(text[position]);
            }
            TextSegment segment = new TextSegment();
            segment.StartIndex = i;
            segment.EndIndex = i;
            segment.Source = string.Join(" ", sourceWords.ToArray());
            segment.Text = string.Join(" ", textWords.ToArray());
            segment.IsBoundary = TextHelper.ComputeSimilarity(segment.Text, segment.Source) >= BoundarySimilarity;
            segments.Add(segment);
        }
        return segments.ToArray();
    }

    /// <summary>
    /// Joins neighbouring segments of one line into one. With rate set, a joined segment bounds
    /// its line when its texts agree; otherwise when every joined part did.
    /// </summary>
    internal static TextSegment[] Merge(TextSegment[] segments, SubtitleLine[] lines, LyricWordGroup[] groups, AlignedStrings alignment, bool rate)
    {
        List<TextSegment> merged = new List<TextSegment>();
        foreach (TextSegment segment in segments)
        {
            TextSegment previous = merged.Count > 0 ? merged[merged.Count - 1] : null;
            if (previous != null && previous.StartIndex == segment.StartIndex && previous.EndIndex == segment.EndIndex)
            {
                previous.Text = (previous.Text + " " + segment.Text).Trim();
                previous.Source = (previous.Source + " " + segment.Source).Trim();
                previous.IsBoundary = rate ? TextHelper.ComputeSimilarity(previous.Text, previous.Source) >= BoundarySimilarity : previous.IsBoundary && segment.IsBoundary;
            }
            else
            {
                merged.Add(segment);
            }
        }
        return merged.ToArray();
    }
}
