/// <summary>
/// Holds one entry's compressed size, local header offset and CRC. SetCrc32 keeps only the low 32
/// bits, so an int of -1 read from a stream is stored as 4294967295.
/// </summary>
internal sealed class ZipEntryInfo 
{
  private long compressedSize;
  private long localHeaderOffset;
  private long crc32;

  //
  // Constructors
  //
  public ZipEntryInfo()
  {
  }

  internal long GetLocalHeaderOffset() 
  { return localHeaderOffset; }
  internal void SetLocalHeaderOffset(long value) 
  { localHeaderOffset = value; }

  internal long GetCompressedSize() 
  { return compressedSize; }
  internal void SetCompressedSize(long value) 
  { compressedSize = value; }

  internal long GetCrc32()
  { return crc32; }
  internal void SetCrc32(long value)
  { crc32 = value & 0xffffffffL; }
}
