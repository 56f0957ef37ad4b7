/*
 * Wraps one FileStream opened with the caller's mode, access and share flags. PeekByte reads one
 * byte and seeks back, so the next ReadByte returns it. After Dispose the stream is null and every
 * call throws.
 */
using System;
using System.IO;

internal sealed class FileReader : IDisposable
{
	private FileStream stream=null;

	internal FileReader(string name,FileMode fMode, FileAccess fAccess
		, FileShare share)
	{
		stream=new FileStream(name, fMode, fAccess, share);
	}
	
	internal int PeekByte()
	{
		// return -1 at the last byte
		if (stream.Position==stream.Length-1)
		{
			return -1;
		}
		// if not, read forward
		int ch=stream.ReadByte();
		// restore back
		if (ch!=-1)
		{
			stream.Seek(-1, SeekOrigin.Current);
		}
		return ch;
	}
	
	internal int ReadByte()
	{
		return stream.ReadByte();
	}

	internal int ReadBytes(byte[] array, int st, int offSet)
	{
		// st is passed as the array offset and offSet as the byte count; the return is the number
		// of bytes read, 0 at end of file.
		return stream.Read(array,st,offSet);
	}

	public void Dispose()
	{
		stream.Close();
		stream=null;
	}
}
