/*
 * Wraps a stream and changes each byte by a small offset that depends on its position, adding the
 * offset on read and subtracting it on write, so bytes written through one instance read back
 * unchanged through a fresh instance over the same data. One counter, m_iPos, numbers every byte
 * read or written, starting at 1. The offsets cycle every four bytes, and from the 8001st byte
 * onward bytes pass through unchanged. EncodeBytes and DecodeBytes apply this to whole arrays
 * through a MemoryStream.
 */
using System;
using System.IO;

internal sealed class ShiftingStream {
    protected Stream baseStream;
    /// <summary>
    /// Shared by reads and writes on this instance, so encode and decode line up only when each
    /// starts from a new instance.
    /// </summary>
    private int m_iPos;

    internal ShiftingStream(Stream inStream) {
        baseStream = inStream;
    }

    private static int MAX_BYTE = 255;
    private static int MIN_BYTE = 256;

    internal int ReadShiftedByte() {
        int b = baseStream.ReadByte();
        int hash = 0;

        if (b < 0) {
            return -1;
        }

        m_iPos++;
        if (m_iPos > 8000) {
            return b;
        }

        // Positions 1, 2, 3 and 4 add 2, 3, 4 and 1, and the cycle then repeats.
        switch (m_iPos % 4) {
            case 0:
                hash = (b + 1);
                break;
            case 1:
                hash = (b + 2);
                break;
            case 2:
                hash = (b + 3);
                break;
            case 3:
                hash = (b + 4);
                break;
        }

        if (hash > MAX_BYTE) {
            // Wraps values past 255 back into byte range: a raw 254 at position 1 becomes 256 and
            // is returned as 0.
            return (hash - MIN_BYTE);
        }

        return hash;
    }

    internal int ReadBlock(byte[] buffer, int offset, int count) {
        if(buffer == null) {
            throw new ArgumentNullException("Null Exception");
        }

        if((offset < 0) || (offset > buffer.Length) || (count < 0) || ((offset + count) > buffer.Length) || ((offset + count) < 0)) {
            throw new IndexOutOfRangeException("Index Out Of Range Exception Offset:" + offset + " Count:" + count);
        }

        if(count == 0) {
            return 0;
        }

        // An end of stream on the first byte returns -1; later it ends the loop and the count read
        // so far is returned.
        int b = this.ReadShiftedByte();

        if(b == -1) {
            return -1;
        }

        buffer[offset] = (byte)b;

        int i = 1;
        
        for(; i < count; i++) {
            b = this.ReadShiftedByte();
            
            if(b == -1) {
                break;
            }

            buffer[offset + i] = (byte)b;
        }

        return i;
    }

    internal int ReadBlock(byte[] buffer) {
        return this.ReadBlock(buffer, 0, buffer.Length);
    }

    internal void WriteShiftedByte(byte inByte) {
        byte toWrite = 0;

        m_iPos++;

        if (m_iPos > 8000) {
            baseStream.WriteByte(inByte);
            return;
        }

        // Subtracts the same offset ReadShiftedByte adds at this position, and the byte cast wraps
        // below zero, so writing 0 at position 1 stores 254.
        switch (m_iPos % 4) {
            case 0:
                toWrite = (byte)(inByte - 1);
                break;
            case 1:
                toWrite = (byte)(inByte - 2);
                break;
            case 2:
                toWrite = (byte)(inByte - 3);
                break;
            case 3:
                toWrite = (byte)(inByte - 4);
                break;
        }

        baseStream.WriteByte(toWrite);
    }

    internal void WriteBlock(byte[] buffer, int offset, int count) {
        if (buffer == null) {
            throw new ArgumentNullException("Null Exception");
        }

        if ((offset < 0) || (offset > buffer.Length) || (count < 0) || ((offset + count) > buffer.Length) || ((offset + count) < 0)) {
            throw new IndexOutOfRangeException("Index Out Of Range Exception Offset:" + offset + " Count:" + count);
        }

        if (count == 0) {
            return;
        }

        int i;

        for(i = 0; i < count; i++) {
            this.WriteShiftedByte(buffer[offset + i]);
        }
    }

    internal void WriteBlock(byte[] buffer) {
        this.WriteBlock(buffer, 0, buffer.Length);
    }

    internal static byte[] EncodeBytes(byte[] inData) {
        MemoryStream inputStream = new MemoryStream(inData.Length);
        ShiftingStream outputStream = new ShiftingStream(inputStream);

        outputStream.WriteBlock(inData);

        // The encoded array has the same length as the input.
        return inputStream.ToArray();
    }

    internal static byte[] DecodeBytes(byte[] inData) {
        MemoryStream inputStream = new MemoryStream(inData);
        ShiftingStream outputStream = new ShiftingStream(inputStream);

        // The output is sized to the input and the count ReadBlock returns is not used; an empty
        // input gives an empty array.
        byte[] outData = new byte[inData.Length];

        outputStream.ReadBlock(outData);

        return outData;
    }
}
