using System;
using System.IO;

/// <summary>
/// The filling of the input buffer, and the reads that take bytes from it directly.
/// </summary>
internal sealed partial class WriteBuffer
{
    internal int GetRawLength()
    {
        return rawLength;
    }

    internal byte[] GetRawData()
    {
        return rawData;
    }

    internal int GetAvailable()
    {
        return available;
    }

    internal void SetAvailable(int value)
    {
        available = value;
    }

    /// <summary>
    /// Reads the next part of the stream into the buffer, as much as it holds.
    /// </summary>
    internal void Fill()
    {
        rawLength = 0;
        int count;
        while (rawLength < rawData.Length && (count = inputStream.Read(rawData, rawLength, rawData.Length - rawLength)) > 0)
            rawLength += count;
        clearTextLength = rawLength;
        available = clearTextLength;
    }

    /// <summary>
    /// Hands the bytes not read yet to the inflater.
    /// </summary>
    internal void SetInflaterInput(BufferReader inflater)
    {
        if (available > 0)
        {
            inflater.SetInput(clearText, clearTextLength - available, available);
            available = 0;
        }
    }

    /// <summary>
    /// Copies up to length bytes, filling the buffer when it is empty; 0 at the end of the stream.
    /// </summary>
    internal int ReadRawBuffer(byte[] output, int offset, int length)
    {
        if (available <= 0)
            Fill();
        int count = Math.Min(length, available);
        Array.Copy(clearText, clearTextLength - available, output, offset, count);
        available -= count;
        return count;
    }

    internal int ReadLeByte()
    {
        byte[] one = new byte[1];
        if (ReadRawBuffer(one, 0, 1) == 0)
            throw new EndOfStreamException("Unexpected end of the archive");
        return one[0];
    }

    internal int ReadLeShort()
    {
        return ReadLeByte() | (ReadLeByte() << 8);
    }

    internal int ReadLeInt()
    {
        return ReadLeShort() | (ReadLeShort() << 16);
    }
}
