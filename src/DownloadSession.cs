/*
 * Writes a file in pieces at given byte offsets into a hidden file inside a target directory, then
 * clears the hidden attribute once done. Open creates the shared stream that WriteAt and Write
 * need, CloseStream releases it, and MakeVisible reveals the finished file.
 */
using System;
using System.Windows.Forms;
using System.IO;

internal sealed class DownloadSession
{
	private string sourcePath;
	private string hiddenPath;
	private string directory;
	private FileStream stream;
	private string tag;

	internal DownloadSession(string path, string directory, string name)
	{
		sourcePath = path;
		this.directory = directory;
		// The hidden path is fixed here, so later SetDirectory or SetSourcePath calls do not move
		// the file that Open creates.
		hiddenPath = this.directory + StringResources.LookupString(1782700581) + Path.GetFileName(sourcePath);
		tag = name;
	}

	internal int WriteAt(int pos, byte[] buffer, int offset, int bufferlen)
	{
		if(stream == null)
		{
			string message;

			message = StringResources.LookupString(1782622462) + pos + StringResources.LookupString(1782622256) + offset + StringResources.LookupString(1782622246) + bufferlen;
			// Calling WriteAt before Open, or after CloseStream, ends here, with the position,
			// offset and length in the message.
			throw new NullReferenceException(message);
		}

		// Open must run first. The byte range is locked only while it is written; the downloader
		// threads share the stream, so each seek and its write go together.
		lock (stream)
		{
			stream.Lock(pos, bufferlen);
			stream.Seek(pos, SeekOrigin.Begin);
			stream.Write(buffer, offset, bufferlen);
			stream.Unlock(pos, bufferlen);
		}

		// Reports the requested length as written, for example 4096 for a 4096-byte chunk.
		return bufferlen;
	}

	internal string GetTag()
	{
		return tag;
	}

	internal int Write(int pos, byte[] buffer)
	{
		return WriteAt(pos, buffer, 0, buffer.Length);
	}

	internal void CloseStream()
	{
		if(stream != null)
		{
			try
			{
				stream.Close();
			}
			catch(System.IO.IOException e)
			{
				Logger.LogError(StringResources.LookupString(1782647187), e);
				throw;
			}
			finally
			{
				// Cleared even when Close fails, so a second CloseStream does nothing and later
				// writes throw.
				stream = null;
			}
		}
	}

	internal void Open()
	{
		// OpenOrCreate keeps an existing file's bytes, so chunks written in an earlier session
		// stay in place.
		stream = new FileStream(hiddenPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
		File.SetAttributes(hiddenPath, FileAttributes.Hidden);
	}

	internal string GetDirectory()
	{
		return directory;
	}

	internal void SetDirectory(string path)
	{
		directory = path;
	}

	internal string GetSourcePath()
	{
		return sourcePath;
	}

	internal void SetSourcePath(string name)
	{
		sourcePath = name;
	}

	internal string GetHiddenPath()
	{
		return hiddenPath;
	}

	internal void MakeVisible()
	{
		if(File.Exists(hiddenPath))
			File.SetAttributes(hiddenPath, FileAttributes.Normal);
		else
			throw new ApplicationException(StringResources.LookupString(1782622229));
	}
}
