using System.Collections.Generic;

/// <summary>
/// One line of a reference text: its words, the break that ends it, and the number of words
/// before it in the whole text.
/// </summary>
internal sealed class LyricWordGroup
{
    private readonly string[] words;
    private readonly string separator;
    private int firstWordIndex;

    private LyricWordGroup(string[] words, string separator)
    {
        this.words = words;
        this.separator = separator;
    }

    /// <summary>
    /// Splits a text into its non-empty lines, and each line into its words.
    /// </summary>
    internal static LyricWordGroup[] Split(string text)
    {
        List<LyricWordGroup> groups = new List<LyricWordGroup>();
        string[] lines = text.Replace("\r\n", "\n").Split('\n');
        int wordCount = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string[] lineWords = lines[i].Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (lineWords.Length == 0)
                continue;
            LyricWordGroup group = new LyricWordGroup(lineWords, i < lines.Length - 1 ? "\n" : string.Empty);
            group.firstWordIndex = wordCount;
            wordCount += lineWords.Length;
            groups.Add(group);
        }
        return groups.ToArray();
    }

    internal string[] Words()
    {
        return words;
    }

    internal string Separator()
    {
        return separator;
    }

    internal string Text()
    {
        return string.Join(" ", words);
    }

    internal int FirstWordIndex()
    {
        return firstWordIndex;
    }

    internal void FirstWordIndex(int value)
    {
        firstWordIndex = value;
    }
}
