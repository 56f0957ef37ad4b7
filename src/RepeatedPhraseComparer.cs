sealed internal partial class RepeatedPhrase
{
    sealed private partial class LengthComparer
    {
        /// <summary>
        /// Longest phrase first, so the longer matches are tried before their parts.
        /// </summary>
        public int Compare(object x, object y)
        {
            return ((RepeatedPhrase)y).label.Length.CompareTo(((RepeatedPhrase)x).label.Length);
        }
    }
}
