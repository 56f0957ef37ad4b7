/// <summary>
/// Reverses a byte cipher in place and returns the same array. A linear congruential generator,
/// seeded from the first three key bytes and the data length, supplies the keystream, and each
/// output byte also mixes in the previous encrypted byte.
/// </summary>
internal static class Decryptor
{
    public static byte[] Decrypt(byte[] roKeyData, byte[] rbEncoded)
    {
        // Calc key mods
        byte rbKey2 = roKeyData[1];
        int length = rbEncoded.Length;

        byte rbKey = (byte)(length + 11 ^ rbKey2 + 7);
        uint state = (roKeyData[0] | ((uint)roKeyData[2] << 8)) + ((uint)rbKey << 3);

        // decrypt remainder
        ushort key = 0;

        for (int iX = 0; iX < length; iX++)
        {
            if ((iX & 1) == 0)
            {
                // Each generator step yields 16 bits: an even index uses the low byte, and the
                // following index uses the high byte left by the shift below.
                state = state * 214013U + 2531011U;
                key = (ushort)(state >> 16);
            }
            byte localkey = (byte)key;

            key >>= 8;

            // Decrypt
            byte encoded = rbEncoded[iX];
            rbEncoded[iX] = (byte)(encoded ^ rbKey2 ^ rbKey + 3 ^ localkey);
            rbKey = encoded;
        }
        return rbEncoded;
    }
}
