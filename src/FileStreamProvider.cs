/*
 * Opens a file for reading at the given path, giving back null instead of a stream when the path
 * is null.
 */
using System.IO;

internal sealed class FileStreamProvider : StreamSourceBase
{
  internal FileStreamProvider()
  {
  }

  public Stream OpenStream(FileInfoRecord info, string path)
  {
    Stream stream = null;
    if (path != null)
    {
      stream = File.OpenRead(path);
    }
    return stream;
  }
}
