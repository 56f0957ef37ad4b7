using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// A value of the bencoded archive format: a number, a byte string, a list or a dictionary.
/// </summary>
internal abstract class DataValue
{
    /// <summary>
    /// Reads the value, its type marker included.
    /// </summary>
    internal abstract void Parse(BinaryReader reader);

    internal abstract void Write(Stream output);

    internal byte[] Encode()
    {
        using (MemoryStream output = new MemoryStream())
        {
            Write(output);
            return output.ToArray();
        }
    }

    protected static void WriteText(Stream output, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        output.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Reads ASCII digits, with an optional leading minus, up to the end byte.
    /// </summary>
    protected static long ReadNumber(BinaryReader reader, char end)
    {
        StringBuilder digits = new StringBuilder();
        for (char c = (char)ReadByte(reader); c != end; c = (char)ReadByte(reader))
        {
            if (!char.IsDigit(c) && !(c == '-' && digits.Length == 0))
                throw new ParseException("Unexpected character in a number: " + c);
            digits.Append(c);
        }
        if (digits.Length == 0)
            throw new ParseException("Empty number");
        return long.Parse(digits.ToString());
    }

    protected static byte ReadByte(BinaryReader reader)
    {
        try
        {
            return reader.ReadByte();
        }
        catch (EndOfStreamException)
        {
            throw new ParseException("Unexpected end of data");
        }
    }

    /// <summary>
    /// True, and the end marker read, when a list or dictionary ends here.
    /// </summary>
    protected static bool AtEnd(BinaryReader reader)
    {
        if (reader.PeekChar() != 'e')
            return false;
        reader.ReadByte();
        return true;
    }
}

internal sealed class LongValue : DataValue
{
    private long value;

    internal LongValue()
    {
    }

    internal LongValue(long value)
    {
        this.value = value;
    }

    internal long GetValue()
    {
        return value;
    }

    internal override void Parse(BinaryReader reader)
    {
        ReadByte(reader);
        value = ReadNumber(reader, 'e');
    }

    internal override void Write(Stream output)
    {
        WriteText(output, "i" + value + "e");
    }
}

/// <summary>
/// A byte string; as a dictionary key it sorts by its raw bytes, as the format wants.
/// </summary>
internal sealed class SortKey : DataValue, IComparable<SortKey>
{
    private byte[] data;

    internal SortKey()
    {
    }

    internal SortKey(string text)
        : this(Encoding.UTF8.GetBytes(text))
    {
    }

    internal SortKey(byte[] data)
    {
        this.data = data;
    }

    public static explicit operator SortKey(string text)
    {
        return new SortKey(text);
    }

    public override string ToString()
    {
        return Encoding.UTF8.GetString(data);
    }

    internal override void Parse(BinaryReader reader)
    {
        long length = ReadNumber(reader, ':');
        data = reader.ReadBytes((int)length);
        if (data.Length != length)
            throw new ParseException("Unexpected end of data");
    }

    internal override void Write(Stream output)
    {
        WriteText(output, data.Length + ":");
        output.Write(data, 0, data.Length);
    }

    public int CompareTo(SortKey other)
    {
        for (int i = 0; i < data.Length && i < other.data.Length; i++)
        {
            if (data[i] != other.data[i])
                return data[i] - other.data[i];
        }
        return data.Length - other.data.Length;
    }
}

internal sealed class NodeList : DataValue
{
    private readonly List<DataValue> items = new List<DataValue>();

    internal void Add(DataValue item)
    {
        items.Add(item);
    }

    internal List<DataValue> GetItems()
    {
        return items;
    }

    internal override void Parse(BinaryReader reader)
    {
        ReadByte(reader);
        while (!AtEnd(reader))
            items.Add(NodeReader.Read(reader));
    }

    internal override void Write(Stream output)
    {
        WriteText(output, "l");
        foreach (DataValue item in items)
            item.Write(output);
        WriteText(output, "e");
    }
}

/// <summary>
/// A dictionary, kept and written in the order of its keys.
/// </summary>
internal sealed class SerializableDictionary : DataValue
{
    private readonly SortedDictionary<SortKey, DataValue> entries = new SortedDictionary<SortKey, DataValue>();

    internal void Add(SortKey key, DataValue value)
    {
        entries.Add(key, value);
    }

    internal void Add(KeyValuePair<SortKey, DataValue> entry)
    {
        entries.Add(entry.Key, entry.Value);
    }

    /// <summary>
    /// The value under a key, or null.
    /// </summary>
    internal DataValue Get(string key)
    {
        DataValue value;
        return entries.TryGetValue(new SortKey(key), out value) ? value : null;
    }

    internal override void Parse(BinaryReader reader)
    {
        ReadByte(reader);
        while (!AtEnd(reader))
        {
            SortKey key = NodeReader.Read(reader) as SortKey;
            if (key == null)
                throw new ParseException("A dictionary key must be a string");
            entries[key] = NodeReader.Read(reader);
        }
    }

    internal override void Write(Stream output)
    {
        WriteText(output, "d");
        foreach (KeyValuePair<SortKey, DataValue> entry in entries)
        {
            entry.Key.Write(output);
            entry.Value.Write(output);
        }
        WriteText(output, "e");
    }
}

internal sealed class ParseException : Exception
{
    internal ParseException(string message)
        : base(message)
    {
    }
}
