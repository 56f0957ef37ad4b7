/*
 * Keeps a flat byte array of records, each a 2-byte little-endian tag, then a 2-byte little-endian
 * data length, then that many data bytes, with the whole array capped at 65535 bytes. FindField
 * scans the records from the start and leaves a cursor at the data of the record it finds. The
 * Read methods, SkipBytes, GetFieldEnd and OpenFieldStream all work from that cursor, so FindField
 * has to succeed before they are called. Fields are written whole through AddField or WriteField,
 * which replace any record with the same tag by removing it and appending the new one at the end.
 * They can also be written piecewise between BeginWriteBuffer and EndWriteBuffer, whose Write
 * methods fill a staging MemoryStream.
 */
using System;

internal sealed class ExtraFieldBuffer : IDisposable
{
    /// <summary>
    /// Read cursor into zByt; zFieldStart and zFieldLength bound the data of the record last
    /// located by FindField.
    /// </summary>
    private int zArrIndex;
    private int zFieldStart;
    private int zFieldLength;

    /// <summary>
    /// Staging stream used between BeginWriteBuffer and EndWriteBuffer; null outside that span.
    /// </summary>
    private System.IO.MemoryStream zmMem;
    private byte[] zByt;

    internal ExtraFieldBuffer()
    {
        EnsureBuffer();
    }

    /// <summary>
    /// Keeps the given array itself, not a copy. AddField and RemoveField build new arrays instead
    /// of writing into the caller's array. A null argument gives an empty buffer.
    /// </summary>
    internal ExtraFieldBuffer(byte[] bytDa)
    {
        if (bytDa == null)
        {
            zByt = new byte[0];
            return;
        }
        zByt = bytDa;
    }

    /// <summary>
    /// Returns a copy so callers cannot alter the records, and throws if the array is longer than
    /// the 16-bit limit.
    /// </summary>
    internal byte[] ToByteArray()
    {
        if (GetLength() > 65535)
        {
            throw new InvalidModeException(StringResources.LookupString(1782674750));
        }
        return (byte[])zByt.Clone();
    }

    /// <summary>
    /// Replaces a missing or non-empty array with an empty one, so after the call the buffer holds
    /// no records.
    /// </summary>
    internal void EnsureBuffer()
    {
        if (zByt == null || zByt.Length != 0)
        {
            zByt = new byte[0];
        }
    }

    internal int GetLength()
    {
        return zByt.Length;
    }

    /// <summary>
    /// Returns a read-only stream over just the data of the first record with this tag, starting
    /// after its 4-byte header, or null if no such record fits in the array.
    /// </summary>
    internal System.IO.Stream OpenFieldStream(int type)
    {
        System.IO.Stream zStream = null;

        if (FindField(type))
        {
            zStream = new System.IO.MemoryStream(zByt, zArrIndex, zFieldLength, false);
        }

        return zStream;
    }

    private ExtraField GetField(short type)
    {
        ExtraField zInt = null;
        if (FindField(type))
        {
            zInt = CreateField(type, zByt, zFieldStart, zFieldLength);
        }
        return zInt;
    }

    /// <summary>
    /// Chooses the ExtraField subclass by tag: 0xA and 0x5455 get their own types and every other
    /// tag gets a GenericExtraField. The chosen object then imports its own data slice.
    /// </summary>
    static private ExtraField CreateField(short type, byte[] array, int pos, int length)
    {
        ExtraField field = null;
        switch (type)
        {
            case 0xA:
                field = new NtfsExtraField();
                break;
            case 0x5455:
                field = new ExtendedTimestamp();
                break;
            default:
                field = new GenericExtraField(type);
                break;
        }
        field.Import(array, pos, length);
        return field;
    }

    internal int GetFieldDataLength()
    {
        return zFieldLength;
    }

    internal int GetPosition()
    {
        return zArrIndex;
    }

    /// <summary>
    /// Returns how many bytes of the current record's data are still unread. With data starting at
    /// 4, length 10 and the cursor at 8, it gives 4 + 10 - 8 = 6. It throws when no located record
    /// data lies inside the array.
    /// </summary>
    internal int GetFieldEnd()
    {
        if (zFieldStart > zByt.Length || zFieldStart < 4)
        {
            throw new InvalidModeException(StringResources.LookupString(1782674704));
        }
        return zFieldStart + zFieldLength - zArrIndex;
    }

    /// <summary>
    /// Starting zTag at type - 1 forces at least one pass. The scan goes on while 4 header bytes
    /// remain, and skips the data of non-matching records by their length. A match counts only if
    /// its data fits in the array. Example: for records (tag 1, length 2) and (tag 7, length 0) in
    /// 10 bytes, FindField(7) reads 1/2, jumps to 6, then reads 7/0 and stops at 10, found with
    /// start 10 and length 0. On failure zFieldStart is the array length and zFieldLength is 0.
    /// </summary>
    internal bool FindField(int type)
    {
        zFieldStart = zByt.Length;
        zFieldLength = 0;
        zArrIndex = 0;
        int zIntType = zFieldStart;
        int zTag  = type - 1;
        while (zTag != type && zArrIndex < zByt.Length - 3)
        {
            zTag = ReadHeaderValue();
            zIntType = ReadHeaderValue();
            if (zTag != type)
            {
                zArrIndex += zIntType;
            }
        }
        bool zFound = (zTag == type) && !(zArrIndex + zIntType > zByt.Length);
        if (zFound)
        {
            zFieldStart = zArrIndex;
            zFieldLength = zIntType;
        }
        return zFound;
    }

    internal void WriteField(ExtraField field)
    {
        if (field == null)
        {
            throw new ArgumentNullException(StringResources.LookupString(1782674777));
        }
        this.AddField((int)field.ID, field.Export());
    }

    /// <summary>
    /// The size check counts an existing record with the same tag as already gone. For a 20-byte
    /// buffer holding tag 1 with 6 data bytes, adding 8 bytes for tag 1 needs 20 + 8 + 4 - (6 + 4)
    /// = 22 bytes. Because the new record is appended at the end, replacing a tag moves it last.
    /// Null data writes a header with length 0.
    /// </summary>
    internal void AddField(int type, byte[] daArray)
    {
        if (type > 65535 || type < 0)
        {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782674760));
        }
        int intLength = daArray == null ? 0 : daArray.Length;
        if (intLength > 65535)
        {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782674617), StringResources.LookupString(1782674601));
        }
        int zDataSize = zByt.Length + intLength + 4;
        if (FindField(type))
        {
            zDataSize -= GetFieldDataLength() + 4;
        }
        if (zDataSize > 65535)
        {
            throw new InvalidModeException(StringResources.LookupString(1782674750));
        }
        // RemoveField runs before the copy so that zByt is already the shrunk array, which leaves
        // exactly enough room behind it for the new header and data.
        RemoveField(type);
        byte[] zByte = new byte[zDataSize];
        zByt.CopyTo(zByte, 0);
        int written = zByt.Length;
        zByt = zByte;
        WriteHeaderValue(ref written, type);
        WriteHeaderValue(ref written, intLength);
        if (daArray != null)
        {
            daArray.CopyTo(zByte, written);
        }
    }

    /// <summary>
    /// Opens a fresh staging stream; the Write methods below use it and fail with a null reference
    /// if it was not opened.
    /// </summary>
    internal void BeginWriteBuffer()
    {
        zmMem = new System.IO.MemoryStream();
    }

    /// <summary>
    /// Turns everything written since BeginWriteBuffer into one record of the given tag through
    /// AddField, so the same size limits and replacement apply.
    /// </summary>
    internal void EndWriteBuffer(int type)
    {
        byte[] zByte = zmMem.ToArray();
        zmMem = null;
        this.AddField(type, zByte);
    }

    internal void WriteByteValue(byte data)
    {
        zmMem.WriteByte(data);
    }

    internal void WriteBytes(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(StringResources.LookupString(1782674885));
        }
        zmMem.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Little-endian: the low byte comes first.
    /// </summary>
    internal void WriteUInt16(int data)
    {
        zmMem.WriteByte((byte)data);
        zmMem.WriteByte((byte)(data >> 8));
    }

    /// <summary>
    /// Writes the low 16 bits, then the high 16 bits. The short cast changes only bits that
    /// WriteUInt16 discards, so 0x12345678 comes out as 78 56 34 12.
    /// </summary>
    internal void WriteUInt32(int data)
    {
        WriteUInt16((short)data);
        WriteUInt16((short)(data >> 16));
    }

    /// <summary>
    /// Writes the low 32 bits first, then the high 32 bits.
    /// </summary>
    internal void WriteUInt64(long data)
    {
        WriteUInt32((int)(data & 0xFFFFFFFFL));
        WriteUInt32((int)(data >> 32));
    }

    /// <summary>
    /// Cuts out the whole record, including its 4 header bytes, by joining the bytes before and
    /// after it. Returns false and leaves the array unchanged when the tag is absent.
    /// </summary>
    internal bool RemoveField(int type)
    {
        bool zFound = false;
        if (FindField(type))
        {
            zFound = true;
            int zRecordStart = zFieldStart - 4;
            byte[] daArray = new byte[zByt.Length - (GetFieldDataLength() + 4)];
            System.Array.Copy(zByt, 0, daArray, 0, zRecordStart);
            int zDataSize = zRecordStart + GetFieldDataLength() + 4;
            System.Array.Copy(zByt, zDataSize, daArray, zRecordStart, zByt.Length - zDataSize);
            zByt = daArray;
        }

        return zFound;
    }

    /// <summary>
    /// The bound check covers all 8 bytes before either half is read. C# evaluates left to right,
    /// so the first ReadUInt32 gives the low word, and the mask keeps its sign from spilling into
    /// the high half.
    /// </summary>
    internal long ReadUInt64()
    {
        EnsureReadable(8);
        return ReadUInt32() & 0xFFFFFFFF | (long)ReadUInt32() << 32;
    }

    /// <summary>
    /// Results with the top bit set come back negative because the value is an int.
    /// </summary>
    internal int ReadUInt32()
    {
        EnsureReadable(4);
        int integer = zByt[zArrIndex] + (zByt[zArrIndex + 1] << 8) + (zByt[zArrIndex + 2] << 16) + (zByt[zArrIndex + 3] << 24);
        zArrIndex += 4;
        return integer;
    }

    internal int ReadUInt16()
    {
        EnsureReadable(2);
        int integer = zByt[zArrIndex] + (zByt[zArrIndex + 1] << 8);
        zArrIndex += 2;
        return integer;
    }

    /// <summary>
    /// Unlike the other readers, this one reports the end of the record or the array by returning
    /// -1 instead of throwing.
    /// </summary>
    internal int ReadByteValue()
    {
        int integer = -1;
        if (zArrIndex < zByt.Length && zFieldStart + zFieldLength > zArrIndex)
        {
            integer = zByt[zArrIndex];
            zArrIndex++;
        }
        return integer;
    }

    internal void SkipBytes(int dataLength)
    {
        EnsureReadable(dataLength);
        zArrIndex += dataLength;
    }

    /// <summary>
    /// Throws unless a located record's data lies in the array past at least one header and at
    /// least length bytes remain before the end of that data.
    /// </summary>
    private void EnsureReadable(int length)
    {
        if (zFieldStart > zByt.Length || zFieldStart < 4)
        {
            throw new InvalidModeException(StringResources.LookupString(1782674704));
        }
        if (zArrIndex > zFieldStart + zFieldLength - length)
        {
            throw new InvalidModeException(StringResources.LookupString(1782674580));
        }
    }

    /// <summary>
    /// Bounded by the whole array rather than a record, because FindField uses it to walk the
    /// headers.
    /// </summary>
    private int ReadHeaderValue()
    {
        if (zArrIndex > zByt.Length - 2)
        {
            throw new InvalidModeException(StringResources.LookupString(1782674580));
        }
        int number = zByt[zArrIndex] + (zByt[zArrIndex + 1] << 8);
        zArrIndex += 2;
        return number;
    }

    /// <summary>
    /// Stores the low 16 bits little-endian at destPos and moves destPos past them.
    /// </summary>
    private void WriteHeaderValue(ref int destPos, int number)
    {
        zByt[destPos] = (byte)number;
        zByt[destPos + 1] = (byte)(number >> 8);
        destPos = destPos + 2;
    }

    /// <summary>
    /// Only the staging stream needs closing; the record array is plain memory.
    /// </summary>
    public void Dispose()
    {
        if (zmMem != null)
        {
            zmMem.Close();
        }
    }
}
