/*
 * Wraps a stream and adds little-endian integer reads and writes, plus helpers that write the ZIP
 * end-of-central-directory and Zip64 records and read a Zip64 extra field. Every byte-level read
 * and write goes to the wrapped stream, and the Stream overrides simply forward to it. The wrapper
 * closes the inner stream only when it owns it. The path constructor opens a read-write FileStream
 * and takes ownership, while the stream constructor leaves ownership off unless SetOwnsStream
 * turns it on.
 */
using System;
using System.IO;

#pragma warning disable 1591

/**
 * The Zip output stream class.
 */
internal sealed class LittleEndianStream : Stream 
{
  private bool ownsStream;
  private Stream baseStream;
  /// <summary>
  /// FileMode.Open requires the file to exist already; the wrapper owns the resulting stream, so
  /// Close closes the file.
  /// </summary>
  internal LittleEndianStream(string path) 
  {
    baseStream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
    this.ownsStream = true;
  }

  /// <summary>
  /// The caller keeps ownership, so Close leaves this stream open unless SetOwnsStream(true) is
  /// called first.
  /// </summary>
  internal LittleEndianStream(Stream stream) 
  {
    baseStream = stream;
  }

  internal bool GetOwnsStream()
  { return ownsStream; }
  internal void SetOwnsStream(bool value) 
  { ownsStream = value; }

  // Stream overrides
  public sealed override bool CanRead { get { return baseStream.CanRead; } }
  public sealed override bool CanSeek { get { return baseStream.CanSeek; } }
  public sealed override bool CanTimeout { get { return baseStream.CanTimeout; } }
  public sealed override long Length { get { return baseStream.Length; } }
  public sealed override long Position { get { return baseStream.Position; } set { baseStream.Position = value; } }
  public sealed override bool CanWrite { get { return baseStream.CanWrite; } }
  public sealed override void Flush() { baseStream.Flush(); }
  public sealed override long Seek(long offset, SeekOrigin origin) 
  {
    return baseStream.Seek(offset, origin);
  }
  public sealed override void SetLength(long value) 
  { baseStream.SetLength(value); }
  public sealed override int Read(byte[] buffer, int offset, int count) 
  {
    return baseStream.Read(buffer, offset, count);
  }
  public sealed override void Write(byte[] buffer, int offset, int count) 
  {
    baseStream.Write(buffer, offset, count);
  }

  public sealed override void Close() 
  {
    // baseStream is cleared before the inner close, so a second Close sees null and closes nothing
    // again.
    Stream inner = baseStream;
    baseStream = null;
    if (ownsStream && inner != null) 
    {
      ownsStream = false;
      inner.Close();
    }
  }

  /// <summary>
  /// Scans backward for a four-byte little-endian value, from endPosition - minLength down to at
  /// most maxScan bytes earlier, but not below 0. For example, endPosition 100, minLength 22 and
  /// maxScan 10 try offsets 78 down to 68, which is 11 attempts. It returns -1 when nothing matches
  /// or when endPosition is below minLength.
  /// </summary>
  internal long FindSignature(int signature, long endPosition, int minLength, int maxScan)
  {
    long pos = endPosition - minLength;
    if (pos < 0L)
    {
      return -1L;
    }
    long minPos = Math.Max(pos - maxScan, 0L);

    do
    {
      if (pos < minPos)
      {
        return -1L;
      }
      // Seeks to pos and then steps pos back one byte, so each retry starts one byte earlier and
      // ReadInt32 reads the four bytes at that spot.
      Seek(pos--, SeekOrigin.Begin);
    }
    while (ReadInt32() != signature);
    // On a match, Position is four bytes past the start of the signature, so the caller continues
    // reading right after it.
    return Position;
  }

  internal void WriteZip64EndRecord(long entryCount, long centralDirSize, long centralDirOffset) 
  {
    // The record's start offset in the wrapped stream is kept so the locator written after it can
    // point back to it.
    long recordStart = baseStream.Position;
    this.WriteInt32(101075792);
    this.WriteInt64(44L);
    this.WriteInt16(45);
    this.WriteInt16(45);
    this.WriteInt32(0);
    this.WriteInt32(0);
    this.WriteInt64(entryCount);
    this.WriteInt64(entryCount);
    this.WriteInt64(centralDirSize);
    this.WriteInt64(centralDirOffset);
    
    this.WriteInt32(117853008);
    this.WriteInt32(0);
    this.WriteInt64(recordStart);
    this.WriteInt32(1);
  }

  internal void WriteEndOfCentralDirectory(long entryCount, long centralDirSize, long centralDirOffset, byte[] comment)
  {
    // A value past a classic field's width makes this method write the Zip64 record first. The
    // classic fields below are then filled with all-ones; for example, 70000 entries are written
    // as 65535 in both count fields.
    if (entryCount >= 65535L || centralDirOffset >= 4294967295L || centralDirSize >= 4294967295L)
    {
      this.WriteZip64EndRecord(entryCount, centralDirSize, centralDirOffset);
    }

    this.WriteInt32(101010256);
    this.WriteInt16(0);
    this.WriteInt16(0);
    if (entryCount >= 65535L)
    {
      this.WriteUInt16(ushort.MaxValue);
      this.WriteUInt16(ushort.MaxValue);
    }
    else
    {
      this.WriteInt16((short)entryCount);
      this.WriteInt16((short)entryCount);
    }

    if (centralDirSize >= 4294967295L)
    {
      this.WriteUInt32(uint.MaxValue);
    }
    else
    {
      this.WriteInt32((int)centralDirSize);
    }

    if (centralDirOffset >= 4294967295L)
    {
      this.WriteUInt32(uint.MaxValue);
    }
    else
    {
      this.WriteInt32((int)centralDirOffset);
    }

    int commentLength = comment != null ? comment.Length : 0;

    // This check runs after the earlier fields are written, so a comment longer than 65535 bytes
    // throws once those bytes are already in the stream.
    if (commentLength > 65535)
    {
      throw new InvalidModeException(string.Format("Comment length {0} too long", commentLength));
    }
    else
    {
      this.WriteInt16(commentLength);

      if (commentLength > 0)
      {
        Write(comment, 0, comment.Length);
      }
    }
  }

  internal int ReadUInt16() 
  {
    int b1 = baseStream.ReadByte();
    if (b1 < 0) 
    {
      throw new System.IO.EndOfStreamException();
    }
    int b2 = baseStream.ReadByte();
    if (b2 < 0) 
    {
      throw new System.IO.EndOfStreamException();
    }
    // The first byte read is the low byte: bytes 0x34 then 0x12 give 0x1234.
    return b1 | (b2 << 8);
  }

  internal int ReadInt32() 
  {
    // C# evaluates operands left to right, so the first two bytes read form the low half.
    return ReadUInt16() | (ReadUInt16() << 16);
  }

  internal long ReadInt64() 
  {
    // The uint cast stops a negative low half from sign-extending across the high 32 bits.
    return (uint)ReadInt32 () | ((long)ReadInt32() << 32);
  }

  internal void WriteInt16(int value)
  {
    baseStream.WriteByte ( (byte)(value & 0xff) );
    baseStream.WriteByte ( (byte)((value >> 8) & 0xff) );
  }

  internal void WriteUInt16(ushort value) 
  {
    baseStream.WriteByte ( (byte)(value & 0xff));
    baseStream.WriteByte ( (byte)(value >> 8));
  }

  internal void WriteInt32(int value)
  {
    // value >> 16 keeps sign bits above the low 16, but WriteInt16 masks each byte, so exactly
    // four bytes are written.
    WriteInt16(value);
    WriteInt16(value >> 16);
  }

  internal void WriteUInt32 (uint value) 
  {
    WriteUInt16( (ushort)(value & 0xffff));
    WriteUInt16( (ushort)(value >> 16));
  }

  internal void WriteInt64(long value)
  {
    WriteInt32((int)value);
    WriteInt32((int)(value >> 32));
  }

  internal void WriteUInt64(ulong value) 
  {
    WriteUInt32( (uint) (value & 0xffffffffUL));
    WriteUInt32( (uint)(value >> 32));
  }

  /// <summary>
  /// Writes only when the bit value 8 of GetFlags() is set. Returns the bytes written: 24 with
  /// RequiresZip64(), 16 without, 0 when skipped.
  /// </summary>
  internal int WriteZip64ExtraField (FileInfoRecord fileEntry) 
  {
    if (fileEntry == null) 
    {
      throw new ArgumentNullException("flieEntry");
    }

    int numBytesWritten = 0;

    if ((fileEntry.GetFlags() & 8) != 0) 
    {
      this.WriteInt32(134695760);
      this.WriteInt32((int)fileEntry.GetCrc());
      numBytesWritten += 8;
      if (fileEntry.RequiresZip64()) 
      {
        this.WriteInt64(fileEntry.GetCompressedSize());
        this.WriteInt64(fileEntry.GetSize());
        numBytesWritten += 16;
      }
      else 
      {
        // Without Zip64 the sizes are cast to int, so only their low 32 bits are written.
        this.WriteInt32((int)fileEntry.GetCompressedSize());
        this.WriteInt32((int)fileEntry.GetSize());
        numBytesWritten += 8;
      }
    }
    return numBytesWritten;
  }

  internal void ReadZip64ExtraField (bool zip64, ZipEntryInfo entry)
  {
    int signature = ReadInt32();

    if (signature != 134695760)
    {
      throw new InvalidModeException("Missing central directory file header signature");
    }
    else
    {
      entry.SetCrc32(ReadInt32());

      // With zip64 each value takes eight bytes. Otherwise it takes four, read through uint so
      // that values of 2^31 and above stay positive.
      if (zip64)
      {
        entry.SetLocalHeaderOffset(this.ReadInt64());
        entry.SetCompressedSize(this.ReadInt64());
      }
      else
      {
        entry.SetLocalHeaderOffset((uint)this.ReadInt32());
        entry.SetCompressedSize((uint)this.ReadInt32());
      }
    }
  }
}
