using System;

internal enum DiffMode
{
    SHORTEST_MATCH,
    LONGEST_MATCH,
    Thorough
}

internal enum HunkKind
{
    NoChange,
    Replace,
    DeleteSource,
    AddDestination
}

/// <summary>
/// The state of a match search (RangeTracker.GetKind); a match is also called matched.
/// </summary>
internal enum RangeKind
{
    NoMatch,
    Match,
    Matched = Match,
    PartialMatch
}

/// <summary>
/// A sequence DiffEngine compares, element by element.
/// </summary>
internal interface ILineSource
{
    int Length();

    IComparable GetAsChar(int index);
}

/// <summary>
/// One span of a difference: where it starts in the destination and in the source, how long it
/// is and what happened to it.
/// </summary>
internal sealed class DiffHunk : IComparable
{
    private readonly int destinationIndex;
    private readonly int sourceIndex;
    private int length;
    private readonly HunkKind kind;

    private DiffHunk(HunkKind kind, int destinationIndex, int sourceIndex, int length)
    {
        this.kind = kind;
        this.destinationIndex = destinationIndex;
        this.sourceIndex = sourceIndex;
        this.length = length;
    }

    internal static DiffHunk CreateNoChange(int destinationIndex, int sourceIndex, int length)
    {
        return new DiffHunk(HunkKind.NoChange, destinationIndex, sourceIndex, length);
    }

    internal static DiffHunk CreateReplace(int destinationIndex, int sourceIndex, int length)
    {
        return new DiffHunk(HunkKind.Replace, destinationIndex, sourceIndex, length);
    }

    internal static DiffHunk CreateDeleteSource(int sourceIndex, int length)
    {
        return new DiffHunk(HunkKind.DeleteSource, -1, sourceIndex, length);
    }

    internal static DiffHunk CreateAddDestination(int destinationIndex, int length)
    {
        return new DiffHunk(HunkKind.AddDestination, destinationIndex, -1, length);
    }

    internal int GetDestinationIndex()
    {
        return destinationIndex;
    }

    internal int GetSourceIndex()
    {
        return sourceIndex;
    }

    internal int GetLength()
    {
        return length;
    }

    internal HunkKind GetKind()
    {
        return kind;
    }

    internal void AddLength(int count)
    {
        length += count;
    }

    public int CompareTo(object other)
    {
        return destinationIndex.CompareTo(((DiffHunk)other).destinationIndex);
    }
}

/// <summary>
/// DiffEngine's match search state for each destination position, made when first asked for.
/// </summary>
internal sealed class DiffTable
{
    private readonly RangeTracker[] trackers;

    internal DiffTable(int length)
    {
        trackers = new RangeTracker[length];
    }

    internal RangeTracker GetByIndex(int index)
    {
        if (trackers[index] == null)
            trackers[index] = new RangeTracker();
        return trackers[index];
    }
}
