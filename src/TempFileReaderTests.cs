/*
 * Checks that ChainedFileReader reads a list of files as one continuous byte stream. Before each
 * test, setup writes the same looked-up string to ten new temp files and keeps a one-file list
 * holding the first; after each test, teardown deletes all ten. The tests read with buffers of
 * different sizes and compare the bytes, decoded as ASCII, with the expected run of copies of that
 * string.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

[TestFixture]
sealed internal class TempFileReaderTests {
    private List<String> tempFiles;
    private List<String> singleFile;

        #region Additional test attributes

        // Creates the temporary files before each test.
        [SetUpAttribute()]
        public void CreateTempFiles() {
            tempFiles = new List<String>();
            for(int i = 0; i < 10; i++) {
                String file = Path.GetTempFileName();
                tempFiles.Add(file);
                // GetTempFileName creates an empty file, so appending leaves exactly one copy of
                // the string in each file.
                using(StreamWriter sw = File.AppendText(file)) {
                    sw.Write(StringResources.LookupString(1782648560));
                }
            }

            singleFile = new List<String>();
            // The path is shared with tempFiles, so teardown's loop over tempFiles also removes
            // this file.
            singleFile.Add(tempFiles[0]);
        }

        [TestAttribute]
        public void ReadsAllChunks() {
            ChainedFileReader aa = new ChainedFileReader(tempFiles);
            // The buffer length equals the string's Length, which matches its byte count only
            // while the text is single-byte ASCII.
            byte[] buffer = new byte[StringResources.LookupString(1782648560).Length];
            int temp1 = aa.Read(buffer, 0, buffer.Length);
            while(temp1>0) {
                // The whole buffer is decoded regardless of temp1, so this expects every Read to
                // return exactly one file's content.
                String temp2 = System.Text.Encoding.ASCII.GetString(buffer);
                Assert.AreEqual(temp2, StringResources.LookupString(1782648560));
                temp1 = aa.Read(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Exact same amount.
        /// </summary>
        [TestAttribute]
        public void ReadsWithLargeBuffer() {
            ChainedFileReader fis = new ChainedFileReader(singleFile);
            byte[] buffer = new byte[2*StringResources.LookupString(1782648560).Length];
            // The buffer is twice the file size, but only one file is chained, so the read should
            // stop at that file's length.
            int readed = fis.Read(buffer, 0, buffer.Length);
            Assert.AreEqual(readed, StringResources.LookupString(1782648560).Length, StringResources.LookupString(1782642887));
            String read = System.Text.Encoding.ASCII.GetString(buffer, 0, readed);
            Assert.AreEqual(read, StringResources.LookupString(1782648560), StringResources.LookupString(1782642734));
        }

        /// <summary>
        /// less than the whole file.
        /// </summary>
        [TestAttribute]
        public void ReadsWithHalfSizedBuffer() {
            ChainedFileReader fis = new ChainedFileReader(singleFile);
            byte[] buffer = new byte[StringResources.LookupString(1782648560).Length/2];
            // For a string of length 11 the buffer holds 5 bytes, and the read should fill it with
            // the first 5 characters.
            int readed = fis.Read(buffer, 0, buffer.Length);
            Assert.AreEqual(readed, buffer.Length, StringResources.LookupString(1782642887));
            String read = System.Text.Encoding.ASCII.GetString(buffer, 0, readed);
            Assert.AreEqual(read, StringResources.LookupString(1782648560).Substring(0, buffer.Length), StringResources.LookupString(1782642734));
        }

        /// <summary>
        /// Multiple files read.
        /// </summary>
        [TestAttribute]
        public void ReadsAcrossFiles() {
            String str = StringResources.LookupString(1782648560)+StringResources.LookupString(1782648560).Substring(0, StringResources.LookupString(1782648560).Length/2);
            ChainedFileReader fis = new ChainedFileReader(tempFiles);
            byte[] buffer = new byte[StringResources.LookupString(1782648560).Length+StringResources.LookupString(1782648560).Length/2];
            // A single read must cross the file boundary: one full copy from the first file, then
            // L/2 bytes of the second.
            int readed = fis.Read(buffer, 0, buffer.Length);
            Assert.AreEqual(readed, buffer.Length);
            Assert.AreEqual(str, System.Text.Encoding.ASCII.GetString(buffer, 0, readed));
        }

        public void ReadsConcatenatedContent() {
            StringBuilder sb = new StringBuilder(StringResources.LookupString(1782648560).Length*10);
            for(int i = 0; i < 10; i++) {
                sb.Append(StringResources.LookupString(1782648560));
            }
            byte[] buffer = new byte[StringResources.LookupString(1782648560).Length*10];
            ChainedFileReader fis = new ChainedFileReader(tempFiles);
            // A single Read is expected to return all ten files back to back.
            int bufferRead = fis.Read(buffer, 0, buffer.Length);
            Assert.AreEqual(sb.ToString(), System.Text.Encoding.ASCII.GetString(buffer, 0, bufferRead));
        }

        [TearDownAttribute()]
        public void DeleteTempFiles() {
            foreach(String f in tempFiles) {
                File.Delete(f);
            }
        }
    #endregion Additional test attributes
}
