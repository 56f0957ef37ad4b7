using System;

/// <summary>
/// Aligns two word sequences globally (the longest common subsequence of their words, compared
/// without case): the results are both sequences with null where the other has a word of its own.
/// </summary>
internal sealed class SequenceAligner
{
    private readonly string[] first;
    private readonly string[] second;
    private string[] alignedFirst = new string[0];
    private string[] alignedSecond = new string[0];

    internal SequenceAligner(string[] first, string[] second)
    {
        this.first = first;
        this.second = second;
    }

    internal void Align()
    {
        int[,] common = new int[first.Length + 1, second.Length + 1];
        for (int i = first.Length - 1; i >= 0; i--)
        {
            for (int j = second.Length - 1; j >= 0; j--)
            {
                common[i, j] = Same(first[i], second[j]) ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
            }
        }
        System.Collections.Generic.List<string> a = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> b = new System.Collections.Generic.List<string>();
        int x = 0, y = 0;
        while (x < first.Length || y < second.Length)
        {
            if (x < first.Length && y < second.Length && Same(first[x], second[y]))
            {
                a.Add(first[x++]);
                b.Add(second[y++]);
            }
            else if (y == second.Length || (x < first.Length && common[x + 1, y] >= common[x, y + 1]))
            {
                a.Add(first[x++]);
                b.Add(null);
            }
            else
            {
                a.Add(null);
                b.Add(second[y++]);
            }
        }
        alignedFirst = a.ToArray();
        alignedSecond = b.ToArray();
    }

    private static bool Same(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    internal string[] AlignedFirst()
    {
        return alignedFirst;
    }

    internal string[] AlignedSecond()
    {
        return alignedSecond;
    }
}
