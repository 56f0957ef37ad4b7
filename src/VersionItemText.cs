internal sealed partial class VersionSelector
{
    private sealed partial class VersionItem
    {
        /// <summary>
        /// Shown in the version list.
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        public int Value
        {
            get { return version; }
        }

        /// <summary>
        /// The version and the one it was made from.
        /// </summary>
        internal string Tip()
        {
            return version + " <- " + parentVersion;
        }
    }
}
