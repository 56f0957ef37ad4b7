internal sealed partial class VersionCompareControl
{
    private sealed partial class MatchRow
    {
        internal int GetFirstIndex()
        {
            return firstIndex;
        }

        internal int GetSecondIndex()
        {
            return secondIndex;
        }

        internal string GetDifference()
        {
            return difference;
        }
    }
}
