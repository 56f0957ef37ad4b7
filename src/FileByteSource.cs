/*
 * Loads a whole file into memory when constructed. It then exposes the file byte by byte through
 * ILineSource, each byte boxed as an IComparable for comparison.
 */
using System;
using System.IO;

	internal sealed class FileByteSource : ILineSource
	{
		internal FileByteSource(string path)
		{
            FileStream fs = null;
            BinaryReader br = null;

            try
            {
                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                // The length is cast to int, so the file must be smaller than 2 GB to be read
                // whole.
                int len = (int)fs.Length;
                br = new BinaryReader(fs);
                this.data = br.ReadBytes(len);
            } 
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (br != null)
                {
                    try { br.Close(); } catch (Exception) { }
                }
                if (fs != null)
                {
                    try { fs.Close(); } catch (Exception) { }
                }
            }
		}

        #region ILineSource implementation
        public int Length ()
        {
            return this.data.Length;
        }

        public IComparable GetAsChar (int i)
        {
            return this.data[i];
        }
        #endregion

        #region Private References
        private byte [] data;
        #endregion
	}
