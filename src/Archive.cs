using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads an archive file that Converter writes: its header texts, its announce names and the
/// files it describes. A protected file (Converter's protect flag) is decrypted through FileIo,
/// as Converter encrypts it.
/// </summary>
internal sealed class Archive
{
    private SerializableDictionary root;

    internal void Load(string path)
    {
        byte[] data = File.ReadAllBytes(path);
        // A plain archive starts with its dictionary's marker.
        if (data.Length == 0 || data[0] != 'd')
            data = FileIo.ReadProtectedFile(path);
        root = NodeReader.Read(data) as SerializableDictionary;
        if (root == null)
            throw new ParseException("An archive holds a dictionary");
    }

    internal string GetDescription()
    {
        return GetText(root, "created by");
    }

    internal string GetComment()
    {
        return GetText(root, "comment");
    }

    /// <summary>
    /// The names Converter was given (AddFileName), in their order.
    /// </summary>
    internal string[] GetFileNames()
    {
        List<string> names = new List<string>();
        NodeList groups = root.Get("announce-list") as NodeList;
        if (groups == null)
        {
            names.Add(GetText(root, "announce"));
        }
        else
        {
            foreach (DataValue group in groups.GetItems())
            {
                foreach (DataValue name in ((NodeList)group).GetItems())
                    names.Add(name.ToString());
            }
        }
        return names.ToArray();
    }

    /// <summary>
    /// The files described: one for an archive of a file, else each file of the folder under its
    /// path within the folder.
    /// </summary>
    internal ArchiveEntry[] GetEntries()
    {
        SerializableDictionary info = (SerializableDictionary)root.Get("info");
        NodeList content = info.Get("content") as NodeList;
        if (content == null)
            return new ArchiveEntry[] { new ArchiveEntry(GetText(info, "name"), ((LongValue)info.Get("length")).GetValue()) };
        List<ArchiveEntry> entries = new List<ArchiveEntry>();
        foreach (DataValue item in content.GetItems())
        {
            SerializableDictionary file = (SerializableDictionary)item;
            List<string> segments = new List<string>();
            foreach (DataValue segment in ((NodeList)file.Get("path")).GetItems())
                segments.Add(segment.ToString());
            entries.Add(new ArchiveEntry(string.Join(Path.DirectorySeparatorChar.ToString(), segments.ToArray()), ((LongValue)file.Get("length")).GetValue()));
        }
        return entries.ToArray();
    }

    /// <summary>
    /// Loads the archive at path and gives the path of what it describes, in the archive's folder.
    /// </summary>
    internal static string Extract(string path)
    {
        Archive archive = new Archive();
        archive.Load(path);
        SerializableDictionary info = (SerializableDictionary)archive.root.Get("info");
        return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), GetText(info, "name"));
    }

    private static string GetText(SerializableDictionary dictionary, string key)
    {
        DataValue value = dictionary.Get(key);
        return value == null ? string.Empty : value.ToString();
    }
}

/// <summary>
/// One file an archive describes.
/// </summary>
internal sealed class ArchiveEntry
{
    private readonly string name;
    private readonly long length;

    internal ArchiveEntry(string name, long length)
    {
        this.name = name;
        this.length = length;
    }

    internal string GetName()
    {
        return name;
    }

    internal long GetLength()
    {
        return length;
    }
}
