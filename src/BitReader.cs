using System;

/// <summary>
/// The inflater's bit input: hands out the bits of the input bytes, lowest bit first, and keeps
/// at most a few whole bytes of look-ahead in its bit buffer.
/// </summary>
internal sealed class BitReader
{
    private byte[] window;
    private int windowStart;
    private int windowEnd;
    private uint buffer;
    private int bitsInBuffer;

    /// <summary>
    /// Returns the next count bits (at most 16) without using them, or -1 when the input holds
    /// fewer.
    /// </summary>
    internal int PeekBits(int count)
    {
        while (bitsInBuffer < count)
        {
            if (windowStart == windowEnd)
                return -1;
            buffer |= (uint)window[windowStart++] << bitsInBuffer;
            bitsInBuffer += 8;
        }
        return (int)(buffer & ((1u << count) - 1));
    }

    internal void ConsumeBits(int count)
    {
        buffer >>= count;
        bitsInBuffer -= count;
    }

    internal void AlignToByte()
    {
        buffer >>= bitsInBuffer & 7;
        bitsInBuffer &= ~7;
    }

    /// <summary>
    /// The whole bytes not used yet, those in the bit buffer included.
    /// </summary>
    internal int GetRemainingBytes()
    {
        return windowEnd - windowStart + (bitsInBuffer >> 3);
    }

    internal bool IsEndOfBuffer()
    {
        return windowStart == windowEnd;
    }

    internal void Reset()
    {
        buffer = 0;
        windowStart = windowEnd = bitsInBuffer = 0;
    }

    internal void SetBuffer(byte[] input, int index, int length)
    {
        if (windowStart < windowEnd)
            throw new InvalidOperationException("Old input was not completely processed");
        window = input;
        windowStart = index;
        windowEnd = index + length;
    }

    /// <summary>
    /// Copies whole bytes, on a byte boundary, into output; returns how many it copied.
    /// </summary>
    internal int CopyBytes(byte[] output, int offset, int length)
    {
        int count = 0;
        while (bitsInBuffer > 0 && length > 0)
        {
            output[offset++] = (byte)buffer;
            buffer >>= 8;
            bitsInBuffer -= 8;
            length--;
            count++;
        }
        int fromWindow = Math.Min(length, windowEnd - windowStart);
        Array.Copy(window, windowStart, output, offset, fromWindow);
        windowStart += fromWindow;
        return count + fromWindow;
    }
}
