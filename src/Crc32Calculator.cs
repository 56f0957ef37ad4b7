/// <summary>
/// The CRC-32 of zip and gzip (reflected polynomial 0xEDB88320): a running value for a stream,
/// and the one-byte step on its own.
/// </summary>
internal sealed class Crc32Calculator
{
    private static readonly uint[] Table = BuildTable();
    private uint crc;

    private static uint[] BuildTable()
    {
        uint[] table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
            table[n] = c;
        }
        return table;
    }

    /// <summary>
    /// One step of the register, without the pre- and post-inversion of a whole CRC.
    /// </summary>
    internal static uint Update(uint value, byte b)
    {
        return Table[(value ^ b) & 0xff] ^ (value >> 8);
    }

    internal long GetValue()
    {
        return crc;
    }

    internal void Update(int b)
    {
        crc = ~Update(~crc, (byte)b);
    }

    internal void Update(byte[] buffer, int offset, int count)
    {
        uint value = ~crc;
        for (int i = offset; i < offset + count; i++)
            value = Update(value, buffer[i]);
        crc = ~value;
    }
}
