/// <summary>
/// The CRC-32 that bzip2 streams carry: polynomial 0x04C11DB7 taken highest bit first, starting
/// from all ones and inverted at the end.
/// </summary>
internal sealed class Crc32Checksum : Checksum
{
    private static readonly uint[] Table = BuildTable();
    private uint crc = uint.MaxValue;

    private static uint[] BuildTable()
    {
        uint[] table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n << 24;
            for (int k = 0; k < 8; k++)
                c = (c & 0x80000000) != 0 ? (c << 1) ^ 0x04c11db7 : c << 1;
            table[n] = c;
        }
        return table;
    }

    public long Value
    {
        get { return ~crc; }
    }

    public void Reset()
    {
        crc = uint.MaxValue;
    }

    public void Update(int bval)
    {
        crc = (crc << 8) ^ Table[((crc >> 24) ^ bval) & 0xff];
    }
}
