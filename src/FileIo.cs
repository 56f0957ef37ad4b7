/*
 * Static helpers that encrypt and decrypt files and strings with Cipher, always keyed by ApplyKey.
 * Files use the CR16bit key size and strings use Cipher's default, so data must be decoded by the
 * matching Read or Unprotect method. Failures while reading a file are logged with its path and
 * rethrown.
 */
using System;
using System.IO;

	internal sealed class FileIo
	{
		public FileIo()
		{
		}

        internal static void WriteProtectedFile(byte[] data, string filepath)
        {
            byte[] td = TransformBytes(data);

            FileStream fs = null;
            try
            {
                // FileMode.Create overwrites an existing file.
                fs = new FileStream(filepath, FileMode.Create);
                fs.Write(td, 0, td.Length);
            } 
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fs != null)
                {
                    try { fs.Close(); } catch (Exception) { }
                }
            }
        }

        internal static byte [] TransformBytes(byte[] data)
        {
			Cipher cipher = new Cipher(Cipher.KeySize.CR16bit);
            ApplyKey(cipher);

			return cipher.Encrypt(data);
        }

        /// <summary>
        /// Reads the whole file in 4096-byte chunks and decrypts it in one call. A null result from
        /// Decrypt becomes a NullReferenceException naming the file.
        /// </summary>
        internal static byte [] ReadProtectedFile(string filepath)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);

                MemoryStream baos = new MemoryStream(4096);
                Cipher cipher = new Cipher(Cipher.KeySize.CR16bit);
                ApplyKey(cipher);

                int n;
                byte[] buffer = new byte[4096];
                do 
                {
                    n = fs.Read(buffer, 0, 4096);
                    if (n != 0)
                    {
                        baos.Write(buffer, 0, n);
                    }
                } while (n > 0);

				byte [] data = cipher.Decrypt(baos.ToArray());
                if (data == null)
                {
                    throw new NullReferenceException(filepath + StringResources.LookupString(1782599672));
                }

                return data;
            } 
            catch (Exception ex)
            {
                Logger.LogError(StringResources.LookupString(1782676043) + filepath, ex);
                throw ex;
            }
            finally
            {
                if (fs != null)
                {
                    try { fs.Close(); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Sets the fixed key that every method in the class uses, so all of them share it.
        /// </summary>
        private static void ApplyKey(Cipher cipher)
        {
            byte[] key = System.Text.Encoding.ASCII.GetBytes("CIPHER_KEY_PLACEHOLDER");
			cipher.SetKey(System.Text.Encoding.ASCII.GetString(key));
        }

		internal static String ProtectString(String input)
		{
			Cipher cipher = new Cipher();
            ApplyKey(cipher);

			return cipher.Encrypt(input);
		}

		internal static String UnprotectString(String input)
		{
			Cipher cipher = new Cipher();
            ApplyKey(cipher);

			return cipher.Decrypt(input);
        }
    }
