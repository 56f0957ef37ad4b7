using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;

/// <summary>
/// Computes SHA1 checksums for files and byte arrays.
/// </summary>
internal sealed class HashHelper
{
	private static byte[] GetBytes
		(string ninjaCat)
	{
		// UnicodeEncoding is UTF-16 little-endian, so each char becomes two bytes.
		UnicodeEncoding encoding = new UnicodeEncoding();
		
		return encoding.GetBytes( ninjaCat );
	}
	
	/// <summary>
	/// Returns a file stream:.
	/// </summary>
	/// <param name="fileName">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="FileStream"/>
	/// </returns>
	private static FileStream OpenFile(string fileName)
	{
		return new FileStream(fileName, FileMode.Open, FileAccess.Read);
	}
	
	/// <summary>
	/// Get the SHA1 checksum for a file.
	/// </summary>
	/// <param name="fileName">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.String"/>
	/// </returns>
	internal static string ComputeFileHash(string fileName)
	{
		// Errors opening or reading the file reach the caller; this method does not return an
		// empty string for them.
		string returnValue = string.Empty;
		string placeholder = string.Empty;
		byte[] hashValue;
		FileStream fileStream = null;
		SHA1CryptoServiceProvider hasher = new SHA1CryptoServiceProvider();
		
		try
		{
			//open and read the file
			fileStream = OpenFile(fileName);
			hashValue = hasher.ComputeHash(fileStream);
			
			//convert the byte[] to a string
			placeholder = BitConverter.ToString(hashValue);
			// BitConverter gives "AB-CD-..."; removing the dashes leaves 40 uppercase hex
			// characters for a SHA1 hash.
			placeholder = placeholder.Replace("-", string.Empty);
			
			returnValue = placeholder;
		}
		catch(Exception e)
		{
			throw(e);
		}
		finally
		{
			if(fileStream != null)
			{
				// Errors on close are ignored so that an already computed hash is still returned.
				try
				{
					//close the file.
					fileStream.Close();
				}
				catch(Exception) {}
			}
		}
		return returnValue;
	}
	
	internal static string ComputeHash(byte[] fileBytes)
	{
		string returnValue = string.Empty;
		string placeholder = string.Empty;
		byte[] hashValue;
		SHA1CryptoServiceProvider hasher = new SHA1CryptoServiceProvider();

		try
		{
			//hash the bytes
			hashValue = hasher.ComputeHash(fileBytes);
			
			//convert the byte[] to a string
			returnValue = BitConverter.ToString(hashValue);
			returnValue = returnValue.Replace("-", string.Empty);
			
			placeholder = returnValue;
		}
		catch(Exception e)
		{
			// On failure the error is logged and shown, and an empty string is returned instead of
			// throwing.
			Logger.LogError("hashing problem", e);
			MessageBox.Show(e.Message, "Hashing Problem", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
		}
		return placeholder;
	}

}
