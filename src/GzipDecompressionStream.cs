/*
 * Reads gzip data. On the first Read it checks and skips the header, then lets the base
 * BufferedReadStream decompress and feeds every returned byte into a running CRC-32. When the base
 * state reports finished, it reads the 8-byte trailer and compares the stored CRC and stored
 * length with what was produced. After that, every Read returns 0. Malformed input raises
 * CorruptDataException and truncated input raises EndOfStreamException.
 */
using System;

internal sealed class GzipDecompressionStream : BufferedReadStream
{
    /// <summary>
    /// Set only after the trailer has been read and matched.
    /// </summary>
    protected bool isFinished;
    private bool headerRead;

    /// <summary>
    /// Uses a buffer of 0x1000 = 4096 bytes.
    /// </summary>
    internal GzipDecompressionStream(System.IO.Stream stream) : this(stream, 0x1000)
    {
    }

    /// <summary>
    /// Running CRC-32 over the decompressed output, compared against the trailer at the end.
    /// </summary>
    protected Crc32Calculator crc = new Crc32Calculator();

    internal GzipDecompressionStream(System.IO.Stream stream, int bufferSize) : base(stream, new BufferReader(true), bufferSize)
    {
    }

    /// <summary>
    /// The trailer is checked in the same call that exhausts the compressed data. A mismatch
    /// therefore surfaces on the Read that returns the last bytes, not on a later call.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (!headerRead)
        {
            ReadHeader();
        }
        if (isFinished)
        {
            return 0;
        }
        int read = base.Read(buffer, offset, count);
        if (read > 0)
        {
            crc.Update(buffer, offset, read);
        }
        if (ReadState.IsFinished())
        {
            ReadFooter();
        }
        return read;
    }

    /// <summary>
    /// Follows the gzip header layout: ID bytes 31 and 139, method 8 (deflate), a flags byte whose
    /// top three bits must be clear, six fixed bytes, then the optional parts the flags select.
    /// Header bytes feed a separate CRC that is used only by the optional header check.
    /// </summary>
    private void ReadHeader()
    {
        Crc32Calculator headerCrc = new Crc32Calculator();
        int magic = BaseStream.ReadByte();
        if (magic < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        headerCrc.Update(magic);
        if (magic != 31)
        {
            throw new CorruptDataException(StringResources.LookupString(1782624215));
        }
        magic = BaseStream.ReadByte();
        if (magic < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        if (magic != 139)
        {
            throw new CorruptDataException(StringResources.LookupString(1782624031));
        }
        headerCrc.Update(magic);
        int method = BaseStream.ReadByte();
        if (method < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        if (method != 8)
        {
            throw new CorruptDataException(StringResources.LookupString(1782624089));
        }
        headerCrc.Update(method);
        int flags = BaseStream.ReadByte();
        if (flags < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        headerCrc.Update(flags);
        if ((flags & 0xe0) != 0)
        {
            throw new CorruptDataException(StringResources.LookupString(1782623917));
        }
        // The six fixed bytes are the modification time, extra flags and OS byte, all read and
        // discarded.
        for (int i = 0; i < 6; i++)
        {
            int headerByte = BaseStream.ReadByte();
            if (headerByte < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            headerCrc.Update(headerByte);
        }
        if ((flags & 4) != 0)
        {
            for (int j = 0; j < 2; j++)
            {
                int subfieldByte = BaseStream.ReadByte();
                if (subfieldByte < 0)
                {
                    throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
                }
                headerCrc.Update(subfieldByte);
            }
            if (BaseStream.ReadByte() < 0 || BaseStream.ReadByte() < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            int extraLengthHigh = BaseStream.ReadByte();
            int extraLengthLow = BaseStream.ReadByte();
            if (extraLengthHigh < 0 || extraLengthLow < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            headerCrc.Update(extraLengthHigh);
            headerCrc.Update(extraLengthLow);
            for (int extraLength = (extraLengthHigh << 8) | extraLengthLow, k = 0; k < extraLength; k++)
            {
                int extraByte = BaseStream.ReadByte();
                if (extraByte < 0)
                {
                    throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
                }
                headerCrc.Update(extraByte);
            }
        }
        // Name field: read up to and including its zero terminator, which also enters the CRC.
        // Reaching end of stream first throws.
        if ((flags & 8) != 0)
        {
            int nameByte;
            while ((nameByte = BaseStream.ReadByte()) > 0)
            {
                headerCrc.Update(nameByte);
            }
            if (nameByte < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            headerCrc.Update(nameByte);
        }
        // Comment field, read the same way as the name.
        if ((flags & 16) != 0)
        {
            int commentByte;
            while ((commentByte = BaseStream.ReadByte()) > 0)
            {
                headerCrc.Update(commentByte);
            }
            if (commentByte < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            headerCrc.Update(commentByte);
        }
        // Compares the two stored bytes with the low 16 bits of the CRC over the header bytes fed
        // to headerCrc.
        if ((flags & 2) != 0)
        {
            int storedCrc = BaseStream.ReadByte();
            if (storedCrc < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            int storedCrcLow = BaseStream.ReadByte();
            if (storedCrcLow < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            storedCrc = (storedCrc << 8) | storedCrcLow;
            if (storedCrc != ((int)headerCrc.GetValue() & 0xffff))
            {
                throw new CorruptDataException(StringResources.LookupString(1782623992));
            }
        }
        // Set only on success, so later Read calls skip straight to decompression.
        headerRead = true;
    }

    /// <summary>
    /// The base may have read past the compressed data into its buffer, so the trailer starts with
    /// the unread tail of that buffer and only the rest comes from BaseStream. With 3 bytes left in
    /// the buffer, 3 are copied and the loop reads the other 5. It loops because Read may return
    /// fewer bytes than asked.
    /// </summary>
    private void ReadFooter()
    {
        byte[] trailer = new byte[8];
        int buffered = ReadState.RemainingBytes();
        if (buffered > 8)
        {
            buffered = 8;
        }
        System.Array.Copy(Buffer.GetRawData(), Buffer.GetRawLength() - ReadState.RemainingBytes(), trailer, 0, buffered);
        int missing = 8 - buffered;
        while (missing > 0)
        {
            int n = BaseStream.Read(trailer, 8 - missing, missing);
            if (n <= 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782623960));
            }
            missing = missing - n;
        }
        // Trailer bytes 0-3 hold the CRC-32, little-endian.
        int storedCrc = ((trailer[0] & 0xFF) | ((trailer[1] & 0xFF) << 8) | ((trailer[2] & 0xFF) << 16) | (trailer[3] << 24));
        if (storedCrc != (int)crc.GetValue())
        {
            throw new CorruptDataException(StringResources.LookupString(1782623942) +
            storedCrc + StringResources.LookupString(1782623772) + (int)crc.GetValue());
        }
        // Bytes 4-7 hold the output length modulo 2^32, so 5,000,000,000 output bytes must match a
        // stored 705,032,704.
        uint storedLength = (((uint)trailer[4] & 0xFF) | (((uint)trailer[5] & 0xFF) << 8) | (((uint)trailer[6] & 0xFF) << 16) | (((uint)trailer[7] & 0xFF) << 24));
        if ((ReadState.TotalOutput() & 0xffffffffL) != storedLength)
        {
            throw new CorruptDataException(StringResources.LookupString(1782623745));
        }
        isFinished = true;
    }
}
