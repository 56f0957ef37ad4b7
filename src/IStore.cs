/// <summary>
/// Turns a name into the form a store keeps it under.
/// </summary>
internal interface IStore
{
    string TransformName(string name);
}

/// <summary>
/// Opens the data of a zip entry from a path.
/// </summary>
internal interface StreamSourceBase
{
    System.IO.Stream OpenStream(FileInfoRecord info, string path);
}

internal static class PathUtil
{
    /// <summary>
    /// Removes a drive ("C:") or UNC ("\\server\share") root from the front of a path; the
    /// separator after it stays.
    /// </summary>
    internal static string RemovePathRoot(string path)
    {
        char[] separators = { '\\', '/' };
        if (path.Length > 1 && path[1] == ':')
            return path.Substring(2);
        if (path.StartsWith(@"\\") || path.StartsWith("//"))
        {
            int server = path.IndexOfAny(separators, 2);
            int share = server < 0 ? -1 : path.IndexOfAny(separators, server + 1);
            return share < 0 ? string.Empty : path.Substring(share);
        }
        return path;
    }
}
