using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Writes a zip archive to a stream: for each entry a local header, its deflated data and a data
/// descriptor; at the end the central directory and its end record.
/// </summary>
internal sealed class Dispatcher : DeflateStreamWriter
{
    private readonly LittleEndianStream output;
    private readonly List<FileInfoRecord> entries = new List<FileInfoRecord>();
    private readonly List<long> headerOffsets = new List<long>();
    private FileInfoRecord current;
    private Crc32Calculator crc;
    private long dataStart;
    private byte[] comment;
    private bool finished;

    internal Dispatcher(Stream stream)
        : this(new LittleEndianStream(stream))
    {
    }

    private Dispatcher(LittleEndianStream output)
        : base(output, new CompressionLevelOption(-1, true))
    {
        this.output = output;
        output.SetOwnsStream(true);
    }

    internal void SetComment(string text)
    {
        comment = CodePageEncoding.EncodeText(text);
    }

    internal void SetLevel(int level)
    {
        sink.SetLevel(level);
    }

    internal void PutNextEntry(FileInfoRecord entry)
    {
        CloseEntry();
        // Bit 3: the CRC and sizes follow the data.
        entry.SetFlags(8);
        entry.SetMethod(8);
        headerOffsets.Add(output.Position);
        WriteHeader(entry, -1);
        dataStart = output.Position;
        crc = new Crc32Calculator();
        entry.SetSize(0);
        sink.Reset();
        current = entry;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (current == null)
            throw new InvalidOperationException("No open entry");
        crc.Update(buffer, offset, count);
        current.SetSize(current.GetSize() + count);
        base.Write(buffer, offset, count);
    }

    private void CloseEntry()
    {
        if (current == null)
            return;
        FlushInternal();
        current.SetCrc(crc.GetValue());
        current.SetCompressedSize(output.Position - dataStart);
        output.WriteZip64ExtraField(current);
        entries.Add(current);
        current = null;
    }

    internal void Finish()
    {
        if (finished)
            return;
        CloseEntry();
        long start = output.Position;
        for (int i = 0; i < entries.Count; i++)
            WriteHeader(entries[i], headerOffsets[i]);
        output.WriteEndOfCentralDirectory(entries.Count, output.Position - start, start, comment);
        output.Flush();
        finished = true;
    }

    public override void Close()
    {
        Finish();
        if (GetCloseBaseStream())
            output.Close();
    }

    /// <summary>
    /// A local header where offset is negative, else the central directory's header of an entry
    /// whose local header starts at offset.
    /// </summary>
    private void WriteHeader(FileInfoRecord entry, long offset)
    {
        bool central = offset >= 0;
        byte[] name = CodePageEncoding.EncodeText(entry.GetName());
        output.WriteInt32(central ? 0x02014b50 : 0x04034b50);
        if (central)
            output.WriteInt16(20);
        output.WriteInt16(20);
        output.WriteInt16(entry.GetFlags());
        output.WriteInt16(entry.GetMethod());
        output.WriteInt32(entry.GetDosTime());
        output.WriteInt32(central ? (int)entry.GetCrc() : 0);
        output.WriteInt32(central ? (int)entry.GetCompressedSize() : 0);
        output.WriteInt32(central ? (int)entry.GetSize() : 0);
        output.WriteInt16(name.Length);
        output.WriteInt16(0);
        if (central)
        {
            // Comment length, disk number, internal and external attributes, header offset.
            output.WriteInt16(0);
            output.WriteInt16(0);
            output.WriteInt16(0);
            output.WriteInt32(0);
            output.WriteInt32((int)offset);
        }
        output.Write(name, 0, name.Length);
    }
}
