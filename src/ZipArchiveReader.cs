using System;
using System.IO;

/// <summary>
/// Reads a zip archive from a stream entry by entry, in the order of the local headers: each
/// entry's data inflated (or stored), its CRC checked at its end.
/// </summary>
internal sealed class ZipArchiveReader : BufferedReadStream
{
    private FileInfoRecord entry;
    private Crc32Calculator crc;
    private long storedLeft;
    private bool entryDone = true;

    internal ZipArchiveReader(Stream stream)
        : base(stream, new BufferReader(true))
    {
    }

    /// <summary>
    /// Skips what is left of the current entry and reads the next local header; null after the
    /// last entry.
    /// </summary>
    internal FileInfoRecord GetNextEntry()
    {
        byte[] rest = new byte[4096];
        while (Read(rest, 0, rest.Length) > 0)
        {
        }
        entry = null;
        if (Buffer.ReadLeInt() != 0x04034b50)
            return null;
        Buffer.ReadLeShort();
        int flags = Buffer.ReadLeShort();
        int method = Buffer.ReadLeShort();
        Buffer.ReadLeInt();
        long crcValue = Buffer.ReadLeInt();
        long compressedSize = Buffer.ReadLeInt() & 0xffffffffL;
        long size = Buffer.ReadLeInt() & 0xffffffffL;
        byte[] name = new byte[Buffer.ReadLeShort()];
        int extraLength = Buffer.ReadLeShort();
        for (int i = 0; i < name.Length; i++)
            name[i] = (byte)Buffer.ReadLeByte();
        for (int i = 0; i < extraLength; i++)
            Buffer.ReadLeByte();
        if ((flags & 1) != 0 || !(method == 8 || (method == 0 && (flags & 8) == 0)))
            throw new NotSupportedException("Encrypted or unknown entry data: " + CodePageEncoding.DecodeAllBytesWithFlags(flags, name));
        entry = new FileInfoRecord(CodePageEncoding.DecodeAllBytesWithFlags(flags, name));
        entry.SetFlags(flags);
        entry.SetMethod(method);
        entry.SetCrc(crcValue);
        entry.SetCompressedSize(compressedSize);
        entry.SetSize(size);
        storedLeft = compressedSize;
        ReadState.Reset();
        crc = new Crc32Calculator();
        entryDone = false;
        return entry;
    }

    /// <summary>
    /// Reads the current entry's data; 0 at its end.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (entryDone)
            return 0;
        int read;
        if (entry.GetMethod() == 0)
        {
            read = Buffer.ReadRawBuffer(buffer, offset, (int)Math.Min(count, storedLeft));
            if (read == 0 && storedLeft > 0)
                throw new EndOfStreamException("Unexpected end of the archive");
            storedLeft -= read;
        }
        else
        {
            read = base.Read(buffer, offset, count);
        }
        crc.Update(buffer, offset, read);
        if (entry.GetMethod() == 0 ? storedLeft == 0 : ReadState.IsFinished())
            FinishEntry();
        return read;
    }

    private void FinishEntry()
    {
        entryDone = true;
        if (entry.GetMethod() == 8)
            Buffer.SetAvailable(ReadState.RemainingBytes());
        if ((entry.GetFlags() & 8) != 0)
        {
            // The descriptor's signature is optional.
            long value = Buffer.ReadLeInt();
            if (value == 0x08074b50)
                value = Buffer.ReadLeInt();
            entry.SetCrc(value);
            entry.SetCompressedSize(Buffer.ReadLeInt() & 0xffffffffL);
            entry.SetSize(Buffer.ReadLeInt() & 0xffffffffL);
        }
        if (entry.GetCrc() != crc.GetValue())
            throw new CorruptDataException("CRC mismatch in " + entry.GetName());
    }
}
