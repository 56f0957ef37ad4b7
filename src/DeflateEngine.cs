using System;

/// <summary>
/// The strategy CompressionLevelOption hands to its engine.
/// </summary>
internal enum FlushMode
{
    Default
}

/// <summary>
/// The deflater's engine under CompressionLevelOption: finds repeated strings (LZ77 over a 32 KiB
/// window, hash chains searched deeper at higher levels) and writes them as fixed-Huffman blocks,
/// or stored blocks at level 0, into the pending BitWriter. It keeps the Adler-32 of its input.
/// </summary>
internal sealed class DeflateEngine
{
    private const int WindowSize = 1 << 15;
    private const int WindowMask = WindowSize - 1;
    private const int MinMatch = 3;
    private const int MaxMatch = 258;
    private const int MinLookahead = MaxMatch + MinMatch + 1;
    private const int MaxDistance = WindowSize - MinLookahead;
    private const int HashSize = 1 << 15;
    /// <summary>
    /// The pending buffer is drained before each call and holds 4096 bytes; a symbol takes at most
    /// 31 bits, so this many symbols (or one stored block of StoredBlockSize) always fit.
    /// </summary>
    private const int SymbolsPerCall = 800;
    private const int StoredBlockSize = 2048;

    private static readonly int[] LengthBase = new int[29];
    private static readonly int[] LengthExtra = new int[29];
    private static readonly int[] DistanceBase = new int[30];
    private static readonly int[] DistanceExtra = new int[30];

    private readonly BitWriter pending;
    private readonly Adler32Checksum adler = new Adler32Checksum();
    private readonly byte[] window = new byte[2 * WindowSize];
    // Chain links hold a position plus one, so zero ends a chain.
    private readonly int[] head = new int[HashSize];
    private readonly int[] prev = new int[WindowSize];
    private int strStart;
    private int lookahead;
    private bool blockOpen;
    private byte[] input;
    private int inputOffset;
    private int inputEnd;
    private long totalIn;
    private int level;
    private FlushMode strategy;

    static DeflateEngine()
    {
        int length = MinMatch;
        for (int code = 0; code < 28; code++)
        {
            LengthExtra[code] = code < 8 ? 0 : (code >> 2) - 1;
            LengthBase[code] = length;
            length += 1 << LengthExtra[code];
        }
        LengthBase[28] = MaxMatch;
        int distance = 1;
        for (int code = 0; code < 30; code++)
        {
            DistanceExtra[code] = code < 4 ? 0 : (code >> 1) - 1;
            DistanceBase[code] = distance;
            distance += 1 << DistanceExtra[code];
        }
    }

    internal DeflateEngine(BitWriter pending)
    {
        this.pending = pending;
    }

    internal void Reset()
    {
        strStart = lookahead = inputOffset = inputEnd = 0;
        input = null;
        blockOpen = false;
        totalIn = 0;
        Array.Clear(head, 0, head.Length);
        Array.Clear(prev, 0, prev.Length);
        adler.Reset();
    }

    internal int GetAdler()
    {
        return (int)adler.Value;
    }

    internal void ResetAdler()
    {
        adler.Reset();
    }

    internal long GetTotalIn()
    {
        return totalIn;
    }

    internal bool NeedsInput()
    {
        return inputOffset == inputEnd;
    }

    internal void SetInput(byte[] buffer, int offset, int count)
    {
        if (inputOffset < inputEnd)
            throw new InvalidOperationException("Old input was not completely processed");
        input = buffer;
        inputOffset = offset;
        inputEnd = offset + count;
    }

    internal void SetLevel(int newLevel)
    {
        level = newLevel;
    }

    internal void SetStrategy(FlushMode newStrategy)
    {
        strategy = newStrategy;
    }

    internal void SetDictionary(byte[] dictionary, int offset, int length)
    {
        adler.Update(dictionary, offset, length);
        if (length > MaxDistance)
        {
            offset += length - MaxDistance;
            length = MaxDistance;
        }
        Array.Copy(dictionary, offset, window, strStart, length);
        for (int i = 0; i + MinMatch <= length; i++)
            Insert(strStart + i);
        strStart += length;
    }

    /// <summary>
    /// Compresses what the window holds, up to a pending buffer's worth. Returns true when it wrote
    /// output; false when it needs input, or once it has closed the blocks for a flush or finish.
    /// </summary>
    internal bool Deflate(bool flush, bool finish)
    {
        FillWindow();
        bool lastInput = (flush || finish) && inputOffset == inputEnd;
        int symbols = 0;
        if (level == 0)
        {
            if (lookahead >= StoredBlockSize || (lastInput && lookahead > 0))
            {
                WriteStoredBlock(Math.Min(lookahead, StoredBlockSize));
                return true;
            }
        }
        else
        {
            int maxChain = 1 << level;
            while (symbols < SymbolsPerCall && (lookahead >= MinLookahead || (lastInput && lookahead > 0)))
            {
                int distance = 0;
                int length = lookahead >= MinMatch ? FindMatch(maxChain, out distance) : 0;
                if (length >= MinMatch)
                {
                    WriteMatch(length, distance);
                    for (int i = 1; i < length; i++)
                    {
                        if (lookahead - i >= MinMatch)
                            Insert(strStart + i);
                    }
                }
                else
                {
                    length = 1;
                    OpenBlock();
                    WriteSymbol(window[strStart]);
                }
                strStart += length;
                lookahead -= length;
                symbols++;
            }
            if (symbols > 0)
                return true;
        }
        if (!lastInput || lookahead > 0)
            return false;
        if (blockOpen)
        {
            WriteSymbol(256);
            blockOpen = false;
        }
        if (finish)
        {
            // An empty last block.
            pending.WriteBits(3, 3);
            WriteSymbol(256);
        }
        else
        {
            // An empty stored block puts the output on a byte boundary.
            pending.WriteBits(0, 3);
            pending.FlushBits();
            pending.WriteUInt16(0);
            pending.WriteUInt16(0xffff);
        }
        return false;
    }

    private void FillWindow()
    {
        if (strStart >= 2 * WindowSize - MinLookahead)
        {
            Array.Copy(window, WindowSize, window, 0, WindowSize);
            strStart -= WindowSize;
            for (int i = 0; i < HashSize; i++)
                head[i] = Math.Max(head[i] - WindowSize, 0);
            for (int i = 0; i < WindowSize; i++)
                prev[i] = Math.Max(prev[i] - WindowSize, 0);
        }
        int count = Math.Min(2 * WindowSize - strStart - lookahead, inputEnd - inputOffset);
        if (count > 0)
        {
            Array.Copy(input, inputOffset, window, strStart + lookahead, count);
            adler.Update(input, inputOffset, count);
            inputOffset += count;
            totalIn += count;
            lookahead += count;
        }
    }

    private int Hash(int position)
    {
        return ((window[position] << 10) ^ (window[position + 1] << 5) ^ window[position + 2]) & (HashSize - 1);
    }

    private void Insert(int position)
    {
        int hash = Hash(position);
        prev[position & WindowMask] = head[hash];
        head[hash] = position + 1;
    }

    /// <summary>
    /// Finds the longest earlier string that matches at strStart, then enters strStart in the
    /// chains.
    /// </summary>
    private int FindMatch(int maxChain, out int distance)
    {
        int limit = Math.Min(MaxMatch, lookahead);
        int best = 0;
        distance = 0;
        for (int link = head[Hash(strStart)]; link > 0 && maxChain-- > 0; link = prev[(link - 1) & WindowMask])
        {
            int candidate = link - 1;
            if (strStart - candidate > MaxDistance)
                break;
            int length = 0;
            while (length < limit && window[candidate + length] == window[strStart + length])
                length++;
            if (length > best)
            {
                best = length;
                distance = strStart - candidate;
                if (length == limit)
                    break;
            }
        }
        Insert(strStart);
        return best;
    }

    private void OpenBlock()
    {
        if (!blockOpen)
        {
            // Not the last block; fixed Huffman codes.
            pending.WriteBits(2, 3);
            blockOpen = true;
        }
    }

    private void WriteMatch(int length, int distance)
    {
        OpenBlock();
        int code = LengthBase.Length - 1;
        while (LengthBase[code] > length)
            code--;
        WriteSymbol(257 + code);
        pending.WriteBits(length - LengthBase[code], LengthExtra[code]);
        code = DistanceBase.Length - 1;
        while (DistanceBase[code] > distance)
            code--;
        WriteCode(code, 5);
        pending.WriteBits(distance - DistanceBase[code], DistanceExtra[code]);
    }

    /// <summary>
    /// Writes a literal/length symbol in the fixed code.
    /// </summary>
    private void WriteSymbol(int symbol)
    {
        if (symbol < 144)
            WriteCode(0x30 + symbol, 8);
        else if (symbol < 256)
            WriteCode(0x190 + symbol - 144, 9);
        else if (symbol < 280)
            WriteCode(symbol - 256, 7);
        else
            WriteCode(0xc0 + symbol - 280, 8);
    }

    /// <summary>
    /// Huffman codes go out highest bit first, while the writer takes the lowest bit first.
    /// </summary>
    private void WriteCode(int code, int length)
    {
        int reversed = 0;
        for (int i = 0; i < length; i++)
            reversed |= ((code >> i) & 1) << (length - 1 - i);
        pending.WriteBits(reversed, length);
    }

    private void WriteStoredBlock(int length)
    {
        if (blockOpen)
        {
            WriteSymbol(256);
            blockOpen = false;
        }
        pending.WriteBits(0, 3);
        pending.FlushBits();
        pending.WriteUInt16(length);
        pending.WriteUInt16(~length);
        pending.WriteBytes(window, strStart, length);
        strStart += length;
        lookahead -= length;
    }
}
