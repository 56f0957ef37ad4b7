using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads several files as one stream, in reverse ordinal-sorted name order.
/// </summary>
internal sealed class ChainedFileReader : IDisposable
{
    private List<string> files;
    private int nextIndex;
    private FileStream current;

    internal ChainedFileReader(List<string> fileList)
    {
        // The caller's list is sorted and reversed in place, not copied.
        files = fileList;
        files.Sort();
        files.Reverse();
        current = new FileStream(fileList[nextIndex++], FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    internal int Read(byte[] buffer, int offset, int count)
    {
        int total = 0;
        // Keeps reading across file boundaries until count bytes are filled; a short return means
        // every file is exhausted.
        while (total != count)
        {
            int read = current.Read(buffer, offset + total, count - total);
            total += read;
            if (read == 0)
            {
                if (nextIndex >= files.Count)
                {
                    return total;
                }
                current.Close();
                current.Dispose();
                current = null;
                current = new FileStream(files[nextIndex++], FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }
        return total;
    }

    public void Dispose()
    {
        current.Close();
        current.Dispose();
        current = null;
    }
}
