using System;

/// <summary>
/// The inflater's 32 KiB sliding window: decoded bytes wait here until they are copied out, and
/// back-references copy from it.
/// </summary>
internal sealed class OutputWindow
{
    private const int WindowSize = 1 << 15;
    private const int WindowMask = WindowSize - 1;
    private byte[] window = new byte[WindowSize];
    private int windowEnd;
    private int windowFilled;

    internal void Write(int value)
    {
        if (windowFilled++ == WindowSize)
            throw new InvalidOperationException("Window full");
        window[windowEnd++] = (byte)value;
        windowEnd &= WindowMask;
    }

    internal void Repeat(int length, int distance)
    {
        if ((windowFilled += length) > WindowSize)
            throw new InvalidOperationException("Window full");
        int source = (windowEnd - distance) & WindowMask;
        while (length-- > 0)
        {
            window[windowEnd] = window[source];
            windowEnd = (windowEnd + 1) & WindowMask;
            source = (source + 1) & WindowMask;
        }
    }

    /// <summary>
    /// Copies up to length bytes of a stored block from the input; returns how many it copied.
    /// </summary>
    internal int CopyStored(BitReader input, int length)
    {
        length = Math.Min(Math.Min(length, WindowSize - windowFilled), input.GetRemainingBytes());
        int tail = WindowSize - windowEnd;
        int copied;
        if (length > tail)
        {
            copied = input.CopyBytes(window, windowEnd, tail);
            if (copied == tail)
                copied += input.CopyBytes(window, 0, length - tail);
        }
        else
        {
            copied = input.CopyBytes(window, windowEnd, length);
        }
        windowEnd = (windowEnd + copied) & WindowMask;
        windowFilled += copied;
        return copied;
    }

    internal void CopyDictionary(byte[] dictionary, int offset, int length)
    {
        if (windowFilled > 0)
            throw new InvalidOperationException("The dictionary must come before any output");
        if (length > WindowSize)
        {
            offset += length - WindowSize;
            length = WindowSize;
        }
        Array.Copy(dictionary, offset, window, 0, length);
        windowEnd = length & WindowMask;
    }

    internal int GetFreeSpace()
    {
        return WindowSize - windowFilled;
    }

    internal int GetAvailable()
    {
        return windowFilled;
    }

    /// <summary>
    /// Copies the oldest waiting bytes, at most length, into output; returns how many.
    /// </summary>
    internal int CopyOutput(byte[] output, int offset, int length)
    {
        int copyEnd = windowEnd;
        if (length > windowFilled)
            length = windowFilled;
        else
            copyEnd = (windowEnd - windowFilled + length) & WindowMask;
        int copied = length;
        int wrapped = length - copyEnd;
        if (wrapped > 0)
        {
            Array.Copy(window, WindowSize - wrapped, output, offset, wrapped);
            offset += wrapped;
            length = copyEnd;
        }
        Array.Copy(window, copyEnd - length, output, offset, length);
        windowFilled -= copied;
        return copied;
    }

    internal void Reset()
    {
        windowFilled = windowEnd = 0;
    }
}
