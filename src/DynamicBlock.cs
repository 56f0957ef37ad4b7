using System;

/// <summary>
/// The header of a dynamic-Huffman deflate block: the code lengths of its literal/length and
/// distance codes, read across as many inputs as it takes.
/// </summary>
internal sealed class DynamicBlock
{
    private static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
    private int step;
    private int literalCount;
    private int codeLengthCount;
    private byte[] codeLengths;
    private byte[] codeLengthLengths = new byte[19];
    private HuffmanTable codeLengthTable;
    private int index;
    private int repeatSymbol = -1;

    /// <summary>
    /// Reads on where the last call stopped; true once the whole header is read.
    /// </summary>
    internal bool Decode(BitReader input)
    {
        if (step == 0)
        {
            int header = input.PeekBits(14);
            if (header < 0)
                return false;
            input.ConsumeBits(14);
            literalCount = (header & 0x1f) + 257;
            codeLengths = new byte[literalCount + ((header >> 5) & 0x1f) + 1];
            codeLengthCount = (header >> 10) + 4;
            step = 1;
        }
        if (step == 1)
        {
            for (; index < codeLengthCount; index++)
            {
                int length = input.PeekBits(3);
                if (length < 0)
                    return false;
                input.ConsumeBits(3);
                codeLengthLengths[CodeLengthOrder[index]] = (byte)length;
            }
            codeLengthTable = new HuffmanTable(codeLengthLengths);
            index = 0;
            step = 2;
        }
        while (index < codeLengths.Length)
        {
            if (repeatSymbol < 0)
            {
                int symbol = codeLengthTable.Decode(input);
                if (symbol < 0)
                    return false;
                if (symbol < 16)
                {
                    codeLengths[index++] = (byte)symbol;
                    continue;
                }
                if (symbol == 16 && index == 0)
                    throw new DecoderException("Repeat with no previous code length");
                repeatSymbol = symbol;
            }
            int extraBits = repeatSymbol == 16 ? 2 : repeatSymbol == 17 ? 3 : 7;
            int extra = input.PeekBits(extraBits);
            if (extra < 0)
                return false;
            input.ConsumeBits(extraBits);
            byte value = repeatSymbol == 16 ? codeLengths[index - 1] : (byte)0;
            int count = (repeatSymbol == 18 ? 11 : 3) + extra;
            if (index + count > codeLengths.Length)
                throw new DecoderException("Code lengths overrun the header");
            while (count-- > 0)
                codeLengths[index++] = value;
            repeatSymbol = -1;
        }
        return true;
    }

    internal HuffmanTable BuildLiteralTable()
    {
        byte[] lengths = new byte[literalCount];
        Array.Copy(codeLengths, lengths, literalCount);
        return new HuffmanTable(lengths);
    }

    internal HuffmanTable BuildDistanceTable()
    {
        byte[] lengths = new byte[codeLengths.Length - literalCount];
        Array.Copy(codeLengths, literalCount, lengths, 0, lengths.Length);
        return new HuffmanTable(lengths);
    }
}
