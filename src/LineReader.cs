using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// The lines of a text, each with its line break, as DiffEngine compares them and
/// PatchXmlCodec joins them back.
/// </summary>
internal sealed class LineReader : ILineSource
{
    private readonly List<string> lines = new List<string>();

    internal LineReader(TextReader reader)
    {
        StringBuilder line = new StringBuilder();
        int c;
        while ((c = reader.Read()) >= 0)
        {
            line.Append((char)c);
            if (c == '\n')
            {
                lines.Add(line.ToString());
                line.Length = 0;
            }
        }
        // The last line gets its line break too, so every line ends in one.
        if (line.Length > 0)
            lines.Add(line.Append('\n').ToString());
    }

    internal List<string> GetLines()
    {
        return lines;
    }

    internal SortableKey GetEntry(int index)
    {
        return new SortableKey(lines[index]);
    }

    public int Length()
    {
        return lines.Count;
    }

    public IComparable GetAsChar(int index)
    {
        return GetEntry(index);
    }
}
