using System;
using System.Text;

/// <summary>
/// A local alignment of two strings (Smith-Waterman: match 2, mismatch and gap -1): the best
/// matching parts of both, with the gap text where one has a character the other lacks, and
/// where each part starts.
/// </summary>
internal sealed class Alignment
{
    private readonly string first;
    private readonly string second;
    private readonly string gap;
    private string alignedFirst = string.Empty;
    private string alignedSecond = string.Empty;
    private int firstStart;
    private int secondStart;

    internal Alignment(string first, string second, string gap)
    {
        this.first = first;
        this.second = second;
        this.gap = gap;
    }

    internal void Align()
    {
        int[,] score = new int[first.Length + 1, second.Length + 1];
        int best = 0, bestI = 0, bestJ = 0;
        for (int i = 1; i <= first.Length; i++)
        {
            for (int j = 1; j <= second.Length; j++)
            {
                int value = Math.Max(0, score[i - 1, j - 1] + (first[i - 1] == second[j - 1] ? 2 : -1));
                value = Math.Max(value, Math.Max(score[i - 1, j] - 1, score[i, j - 1] - 1));
                score[i, j] = value;
                if (value > best)
                {
                    best = value;
                    bestI = i;
                    bestJ = j;
                }
            }
        }
        StringBuilder a = new StringBuilder();
        StringBuilder b = new StringBuilder();
        int x = bestI, y = bestJ;
        while (x > 0 && y > 0 && score[x, y] > 0)
        {
            if (score[x, y] == score[x - 1, y - 1] + (first[x - 1] == second[y - 1] ? 2 : -1))
            {
                a.Insert(0, first[--x]);
                b.Insert(0, second[--y]);
            }
            else if (score[x, y] == score[x - 1, y] - 1)
            {
                a.Insert(0, first[--x]);
                b.Insert(0, gap);
            }
            else
            {
                a.Insert(0, gap);
                b.Insert(0, second[--y]);
            }
        }
        alignedFirst = a.ToString();
        alignedSecond = b.ToString();
        firstStart = x;
        secondStart = y;
    }

    internal string AlignedFirst()
    {
        return alignedFirst;
    }

    internal string AlignedSecond()
    {
        return alignedSecond;
    }

    internal int FirstStart()
    {
        return firstStart;
    }

    internal int SecondStart()
    {
        return secondStart;
    }
}
