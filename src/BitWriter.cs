/*
 * Collects output bytes in a fixed array, either as whole little- or big-endian values or as bit
 * fields. Bit fields are packed low bit first into a 32-bit accumulator, which is emitted two
 * bytes at a time. The bytes between start and end are pending, and ReadBytes and ToArray drain
 * them from the front.
 */
using System;

internal class BitWriter
{
    private byte[] buffer;
    private int start;
    private int end;
    private uint bits;
    private int bitCount;

    internal BitWriter()
        : this(4096)
    {
    }

    internal BitWriter(int size)
    {
        buffer = new byte[size];
    }

    internal void Reset()
    {
        start = end = bitCount = 0;
    }

    internal void WriteByte(int data)
    {
        // Byte writes bypass the bit accumulator, so while bits are pending, call FlushBits first
        // or these bytes land ahead of them.
        buffer[end++] = (byte)data;
    }

    internal void WriteUInt16(int data)
    {
        // Low byte first: 0x1234 writes 0x34 and then 0x12.
        buffer[end++] = (byte)data;
        buffer[end++] = (byte)(data >> 8);
    }

    internal void WriteUInt32(int data)
    {
        buffer[end++] = (byte)data;
        buffer[end++] = (byte)(data >> 8);
        buffer[end++] = (byte)(data >> 16);
        buffer[end++] = (byte)(data >> 24);
    }

    internal void WriteBytes(byte[] data, int offset, int length)
    {
        Array.Copy(data, offset, buffer, end, length);
        end += length;
    }

    internal int GetBitCount()
    {
        return bitCount;
    }

    internal void FlushBits()
    {
        if (bitCount > 0)
        {
            /* If there are any pending bits, then push
             * them to the pending buffer.
             */
            buffer[end++] = (byte)bits;
            if (bitCount > 8)
                buffer[end++] = (byte)(bits >> 8);
        }
        bits = 0;
        bitCount = 0;
    }

    internal void WriteBits(int b, int count)
    {
        // Nothing masks b, so it must have no bits set above count. Example: 10 pending bits plus
        // 9 new ones make 19, so two bytes are written and 3 bits remain.
        bits |= (uint)(b << bitCount);
        bitCount += count;

        if (bitCount >= 16)
        {
            buffer[end++] = (byte)bits;
            buffer[end++] = (byte)(bits >> 8);
            bits >>= 16;
            bitCount -= 16;
        }
    }

    internal void WriteUInt16BigEndian(int data)
    {
        buffer[end++] = (byte)(data >> 8);
        buffer[end++] = (byte)data;
    }


    internal bool IsEmpty()
    {
        return end == 0;
    }


    internal int ReadBytes(byte[] output, int offset, int length)
    {
        if (bitCount >= 8)
        {
            buffer[end++] = (byte)bits;
            bits >>= 8;
            bitCount -= 8;
        }
        // Asking for more than is pending returns everything and rewinds both indices. For
        // example, with 10 bytes pending and length 16 the call copies 10 and returns 10.
        if (length > end - start)
        {
            length = end - start;
            Array.Copy(buffer, start, output, offset, length);
            start = 0;
            end = 0;
        }
        else
        {
            Array.Copy(buffer, start, output, offset, length);
            start += length;
        }
        return length;
    }

    internal byte[] ToArray()
    {
        // Bits still in the accumulator are left out, so call FlushBits first to include them.
        byte[] result = new byte[end - start];
        Array.Copy(buffer, start, result, 0, result.Length);
        start = 0;
        end = 0;
        return result;
    }


}
