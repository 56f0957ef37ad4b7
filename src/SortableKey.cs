using System;

/// <summary>
/// Orders by string hash code, which is not stable across runtimes or processes; equal hashes
/// compare equal even when the names differ.
/// </summary>
internal sealed class SortableKey : IComparable
{
    internal string name;
    internal int hashCode;

    internal SortableKey(string value)
    {
        name = value.Replace(StringResources.LookupString(1782620942), StringResources.LookupString(1782660942));
        // The hash is taken from the original value, before the replacement applied to name.
        hashCode = value.GetHashCode();
    }

    public int CompareTo(object other)
    {
        return hashCode.CompareTo(((SortableKey)other).hashCode);
    }
}
