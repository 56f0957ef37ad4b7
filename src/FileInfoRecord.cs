using System;

/// <summary>
/// One entry of a zip archive: its name, time, sizes, CRC, flags and method.
/// </summary>
internal sealed class FileInfoRecord
{
    private readonly string name;
    private DateTime dateTime = DateTime.Now;
    private long size;
    private long compressedSize;
    private long crc;
    private int flags;
    private int method = 8;

    internal FileInfoRecord(string name)
    {
        this.name = name;
    }

    internal string GetName()
    {
        return name;
    }

    internal void SetDateTime(DateTime value)
    {
        dateTime = value;
    }

    /// <summary>
    /// The time in the MS-DOS form of the zip headers (two-second steps, years from 1980).
    /// </summary>
    internal int GetDosTime()
    {
        return ((dateTime.Year - 1980) << 25) | (dateTime.Month << 21) | (dateTime.Day << 16)
            | (dateTime.Hour << 11) | (dateTime.Minute << 5) | (dateTime.Second / 2);
    }

    internal long GetSize()
    {
        return size;
    }

    internal void SetSize(long value)
    {
        size = value;
    }

    internal long GetCompressedSize()
    {
        return compressedSize;
    }

    internal void SetCompressedSize(long value)
    {
        compressedSize = value;
    }

    internal long GetCrc()
    {
        return crc;
    }

    internal void SetCrc(long value)
    {
        crc = value & 0xffffffffL;
    }

    internal int GetFlags()
    {
        return flags;
    }

    internal void SetFlags(int value)
    {
        flags = value;
    }

    /// <summary>
    /// 8 for deflated, 0 for stored.
    /// </summary>
    internal int GetMethod()
    {
        return method;
    }

    internal void SetMethod(int value)
    {
        method = value;
    }

    internal bool RequiresZip64()
    {
        return size >= 0xffffffffL || compressedSize >= 0xffffffffL;
    }
}
