using System;

/// <summary>
/// Reads a single gzip member: checks the header before the first read, keeps a CRC-32 of the
/// decompressed bytes and checks the 8-byte trailer when decompression ends.
/// </summary>
internal sealed class GzipDecompressionStream : BufferedReadStream
{
    protected bool isFinished;
    private bool headerRead;

    internal GzipDecompressionStream(System.IO.Stream sm) : this(sm, 0x1000)
    {
    }

    protected Crc32Calculator crc = new Crc32Calculator();

    internal GzipDecompressionStream(System.IO.Stream sm, int i) : base(sm, new BufferReader(true), i)
    {
    }

    public override int Read(byte[] b, int o, int c)
    {
        // The header is parsed lazily, on the first Read.
        if (!headerRead)
        {
            ReadHeader();
        }
        if (isFinished)
        {
            return 0;
        }
        int i = base.Read(b, o, c);
        if (i > 0)
        {
            crc.Update(b, o, i);
        }
        // The trailer is checked in the same call that returned the last bytes, so a mismatch
        // throws from the call that delivers the final data.
        if (ReadState.IsFinished())
        {
            ReadFooter();
        }
        return i;
    }

    private void ReadHeader()
    {
        // Collects the header bytes as they are read, for the optional header checksum.
        Crc32Calculator tt = new Crc32Calculator();
        int id1 = BaseStream.ReadByte();
        if (id1 < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        tt.Update(id1);
        // Gzip requires 31 and 139 as identification bytes and 8 (deflate) as the method.
        if (id1 != 31)
        {
            throw new CorruptDataException(StringResources.LookupString(1782624215));
        }
        id1 = BaseStream.ReadByte();
        if (id1 < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        if (id1 != 139)
        {
            throw new CorruptDataException(StringResources.LookupString(1782624031));
        }
        tt.Update(id1);
        int id2 = BaseStream.ReadByte();
        if (id2 < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        if (id2 != 8)
        {
            throw new CorruptDataException(StringResources.LookupString(1782624089));
        }
        tt.Update(id2);
        int id3 = BaseStream.ReadByte();
        if (id3 < 0)
        {
            throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
        }
        tt.Update(id3);
        // The top three flag bits are reserved and must be zero.
        if ((id3 & 0xe0) != 0)
        {
            throw new CorruptDataException(StringResources.LookupString(1782623917));
        }
        // Modification time (4 bytes), extra flags and OS byte; not checked, only added to the
        // header checksum.
        for (int i = 0; i < 6; i++)
        {
            int id4 = BaseStream.ReadByte();
            if (id4 < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            tt.Update(id4);
        }
        if ((id3 & 4) != 0)
        {
            for (int j = 0; j < 2; j++)
            {
                int id5 = BaseStream.ReadByte();
                if (id5 < 0)
                {
                    throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
                }
                tt.Update(id5);
            }
            if (BaseStream.ReadByte() < 0 || BaseStream.ReadByte() < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            int id6 = BaseStream.ReadByte();
            int id7 = BaseStream.ReadByte();
            if (id6 < 0 || id7 < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            tt.Update(id6);
            tt.Update(id7);
            for (int e = (id6 << 8) | id7, f = 0; f < e; f++)
            {
                int id8 = BaseStream.ReadByte();
                if (id8 < 0)
                {
                    throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
                }
                tt.Update(id8);
            }
        }
        if ((id3 & 8) != 0)
        {
            int fd;
            // Zero-terminated name; the terminating zero also goes into the checksum, and end of
            // stream before it throws.
            while ((fd = BaseStream.ReadByte()) > 0)
            {
                tt.Update(fd);
            }
            if (fd < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            tt.Update(fd);
        }
        if ((id3 & 16) != 0)
        {
            int gd;
            while ((gd = BaseStream.ReadByte()) > 0)
            {
                tt.Update(gd);
            }
            if (gd < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            tt.Update(gd);
        }
        if ((id3 & 2) != 0)
        {
            int hc2 = BaseStream.ReadByte();
            if (hc2 < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            int hd4 = BaseStream.ReadByte();
            if (hd4 < 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782624233));
            }
            hc2 = (hc2 << 8) | hd4;
            if (hc2 != ((int)tt.GetValue() & 0xffff))
            {
                throw new CorruptDataException(StringResources.LookupString(1782623992));
            }
        }
        headerRead = true;
    }

    private void ReadFooter()
    {
        byte[] tx = new byte[8];
        // The inflater may leave the start of the trailer unconsumed in its input buffer; those
        // bytes come from the buffer's tail and the rest from the base stream. Example: 3 bytes
        // left buffered means 5 more are read. Buffered bytes past the first 8 are ignored.
        int dn = ReadState.RemainingBytes();
        if (dn > 8)
        {
            dn = 8;
        }
        System.Array.Copy(Buffer.GetRawData(), Buffer.GetRawLength() - ReadState.RemainingBytes(), tx, 0, dn);
        int lf = 8 - dn;
        while (lf > 0)
        {
            int n = BaseStream.Read(tx, 8 - lf, lf);
            if (n <= 0)
            {
                throw new System.IO.EndOfStreamException(StringResources.LookupString(1782623960));
            }
            lf = lf - n;
        }
        // The trailer is little-endian: CRC-32 first, then the length.
        int crcik = ((tx[0] & 0xFF) | ((tx[1] & 0xFF) << 8) | ((tx[2] & 0xFF) << 16) | (tx[3] << 24));
        if (crcik != (int)crc.GetValue())
        {
            throw new CorruptDataException(StringResources.LookupString(1782623942) +
            crcik + StringResources.LookupString(1782623772) + (int)crc.GetValue());
        }
        uint value = (((uint)tx[4] & 0xFF) | (((uint)tx[5] & 0xFF) << 8) | (((uint)tx[6] & 0xFF) << 16) | (((uint)tx[7] & 0xFF) << 24));
        // The stored length is the size modulo 2^32, so only the low 32 bits of the output count
        // are compared; 4 GiB plus 5 bytes matches a stored 5.
        if ((ReadState.TotalOutput() & 0xffffffffL) != value)
        {
            throw new CorruptDataException(StringResources.LookupString(1782623745));
        }
        // Set only after both checks pass; later reads then return 0.
        isFinished = true;
    }
}
