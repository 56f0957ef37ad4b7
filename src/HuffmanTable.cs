using System.Linq;

/// <summary>
/// A canonical Huffman code of the deflate format, built from its code lengths and decoded bit by
/// bit from a BitReader.
/// </summary>
internal sealed class HuffmanTable
{
    private const int MaxBits = 15;
    private readonly int[] counts = new int[MaxBits + 1];
    private readonly int[] symbols;

    /// <summary>
    /// The fixed literal/length code: 0-143 take 8 bits, 144-255 9, 256-279 7, 280-287 8.
    /// </summary>
    internal static readonly HuffmanTable FixedLiterals = new HuffmanTable(FixedLiteralLengths());
    internal static readonly HuffmanTable FixedDistances = new HuffmanTable(Enumerable.Repeat((byte)5, 30).ToArray());

    internal HuffmanTable(byte[] codeLengths)
    {
        symbols = new int[codeLengths.Length];
        foreach (byte length in codeLengths)
            counts[length]++;
        counts[0] = 0;
        int left = 1;
        int[] offsets = new int[MaxBits + 2];
        for (int bits = 1; bits <= MaxBits; bits++)
        {
            left = (left << 1) - counts[bits];
            if (left < 0)
                throw new DecoderException("Over-subscribed Huffman code");
            offsets[bits + 1] = offsets[bits] + counts[bits];
        }
        for (int symbol = 0; symbol < codeLengths.Length; symbol++)
        {
            if (codeLengths[symbol] != 0)
                symbols[offsets[codeLengths[symbol]]++] = symbol;
        }
    }

    private static byte[] FixedLiteralLengths()
    {
        byte[] lengths = new byte[288];
        for (int symbol = 0; symbol < lengths.Length; symbol++)
            lengths[symbol] = (byte)(symbol < 144 ? 8 : symbol < 256 ? 9 : symbol < 280 ? 7 : 8);
        return lengths;
    }

    /// <summary>
    /// Decodes one symbol, or returns -1 when the input ends first (nothing is used then).
    /// </summary>
    internal int Decode(BitReader input)
    {
        int code = 0, first = 0, index = 0;
        for (int bits = 1; bits <= MaxBits; bits++)
        {
            int peeked = input.PeekBits(bits);
            if (peeked < 0)
                return -1;
            code |= (peeked >> (bits - 1)) & 1;
            int count = counts[bits];
            if (code - first < count)
            {
                input.ConsumeBits(bits);
                return symbols[index + code - first];
            }
            index += count;
            first = (first + count) << 1;
            code <<= 1;
        }
        throw new DecoderException("Invalid Huffman code");
    }
}
