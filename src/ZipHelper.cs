/*
 * Static helpers that compress single buffers or files, build multi-entry archives from file
 * lists, and read archives back into parallel lists of entry names and contents. Archive writing
 * goes through Dispatcher: PutNextEntry for each FileInfoRecord, Write its bytes, then Finish
 * before Close. Reading goes through ZipArchiveReader, where GetNextEntry returns null after the
 * last entry and the copy loops stop when Read returns zero or less. ReadZipEntriesFromPath and
 * ExtractFirstEntry open a file and hand it to ReadZipEntries. Files that fail to open or read
 * while an archive is being built are logged and left out, and the rest of the archive is still
 * written.
 */
using System;
using System.IO;

internal sealed class ZipHelper
{
    public ZipHelper() { }

    /// <summary>
    /// Compress the given file using the specified compression algorithm.
    /// </summary>
    /// <param name="uncompressedFile">Uncompressed (denormalised) file.</param>
    /// <param name="compressedFile">Compressed (normalised) file.</param>
    internal static void CompressFile(string uncompressedFile, string compressedFile)
    {
        // Declared outside the try so the finally block can close whichever of them was opened.
        FileStream inputFile = null;
        DeflateStreamWriter writer = null;

        try
        {
            inputFile = new FileStream(uncompressedFile, FileMode.Open);

            writer = new DeflateStreamWriter(new FileStream(compressedFile, FileMode.Create), new CompressionLevelOption(9), 131072);
            byte[] len = new byte[4096];

            // Copies the input in 4096-byte chunks until Read returns zero or less, so the file is
            // never loaded whole.
            while (true)
            {
                int count = inputFile.Read(len, 0, len.Length);

                if (count <= 0)
                {
                    break;
                }
                writer.Write(len, 0, count);
            }
        }
        catch (Exception e)
        {
            // Any failure while opening or copying reaches the caller wrapped in ArchiveException,
            // while errors during closing are swallowed.
            throw new ArchiveException(e);
        }
        finally
        {
            // Close all opened handles.
            if (writer != null)
            {
                try { writer.Close(); }
                catch (Exception e) { }
            }
            if (inputFile != null)
            {
                try { inputFile.Close(); }
                catch (Exception e) { }
            }
        }
    }

    /// <summary>
    /// Compress the given dataOfFile content.
    /// </summary>
    /// <param name="dataOfFile">Content of file.</param>
    /// <returns>Compressed Content</returns>
    internal static byte[] Compress(byte[] dataOfFile)
    {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        DeflateStreamWriter writer = new DeflateStreamWriter(memoryStream, new CompressionLevelOption(9), 131072);
        writer.Write(dataOfFile, 0, dataOfFile.Length);
        // Close comes before reading the result, and MemoryStream.ToArray still returns the
        // contents after the stream is closed.
        writer.Close();

        return memoryStream.ToArray();
    }

    /// <summary>
    /// Compress the given dataOfFile content using the specified file name in compression.
    /// </summary>
    /// <param name="dataOfFile">Content of file.</param>
    /// <param name="fileName">FileName</param>
    /// <param name="pathInArchive">Path where should have to add this file</param>
    /// <returns>Compressed Content</returns>
    internal static byte[] CompressWithEntry(byte[] dataOfFile, string fileName, string pathInArchive)
    {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        Dispatcher zipOutput = new Dispatcher(memoryStream);
        // The pathInArchive text is given to SetComment, and fileName alone names the entry.
        zipOutput.SetComment(pathInArchive);

        FileInfoRecord entry = new FileInfoRecord(fileName);
        entry.SetDateTime(System.DateTime.Now);
        // The entry gets the current local time and the uncompressed length before PutNextEntry is
        // called.
        entry.SetSize((long)dataOfFile.Length);

        zipOutput.PutNextEntry(entry);

        zipOutput.Write(dataOfFile, 0, dataOfFile.Length);
        // Finish and then Close, and only afterwards is the memory stream copied out.
        zipOutput.Finish();
        zipOutput.Close();

        return memoryStream.ToArray();
    }

    /// <summary>
    /// Decompress the given data.
    /// </summary>
    /// <param name="dataOfFile">Compressed (normalised) data.</param>
    /// <returns>Decompressed (denormalised) data</returns>
    internal static byte[] Decompress(byte[] dataOfFile)
    {
        System.IO.MemoryStream outStream = new System.IO.MemoryStream();

        // Gathers whatever the BufferedReadStream yields over the input bytes into outStream,
        // until Read returns zero or less.
        using (BufferedReadStream inputStream = new BufferedReadStream(new System.IO.MemoryStream(dataOfFile)))
        {
            byte[] sequence = new byte[4096];
            while (true)
            {
                int count = inputStream.Read(sequence, 0, sequence.Length);
                if (count <= 0)
                {
                    break;
                }
                outStream.Write(sequence, 0, count);
            }
            inputStream.Close();
        }
        return outStream.ToArray();
    }

    /// <summary>
    /// Decompress the first entry of the given file into the given location.
    /// </summary>
    /// <param name="input">File with compressed (normalised) data.</param> 
    /// <param name="tempLocation">Folder for the denormalised file</param>
    /// <returns>Extracted file name</returns>
    internal static string ExtractFirstEntry(string input, string tempLocation)
    {
        FileStream fos = null;
        try
        {
            // These lists collect every kept entry of the archive, though only the first one is
            // written out.
            System.Collections.Generic.List<byte[]> list = new System.Collections.Generic.List<byte[]>();
            System.Collections.Generic.List<string> nameList = new System.Collections.Generic.List<string>();

            // Only the first name and content are used. Entries that ReadZipEntries skips by name
            // suffix never count as first, and an archive with no kept entries makes nameList[0]
            // throw ArgumentOutOfRangeException.
            ReadZipEntriesFromPath(input, list, nameList);
            string outputPath = tempLocation + StringResources.LookupString(1782700581) + nameList[0];

            // The resolved base folder gets a trailing separator so the prefix test cannot match a
            // sibling folder whose name merely begins with the same text. Without it, a base of
            // C:\t would also prefix C:\tmp\x.
            string baseFolder = Path.GetFullPath(tempLocation + StringResources.LookupString(1782700581));
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            string fullOutputPath = Path.GetFullPath(outputPath);
            // The entry name must resolve to a path strictly inside the base folder. A name whose
            // parent-directory segments climb out, or one that resolves to the folder itself,
            // raises IOException before any file is created. The comparison ignores case.
            if (!fullOutputPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) || fullOutputPath.Length <= baseFolder.Length)
            {
                throw new IOException("Archive entry lies outside the target folder: " + nameList[0]);
            }

            // The file is created at the joined outputPath, which the check above has shown
            // resolves inside the folder, and an existing file there is overwritten.
            fos = new FileStream(outputPath, FileMode.Create, FileAccess.Write);
            fos.Write(list[0], 0, list[0].Length);

            // The returned value is the joined path, not the resolved full path.
            return outputPath;
        }
        catch (System.Exception e)
        {
            // Rethrown as is, and the finally block still closes the output file.
            throw e;
        }
        finally
        {
            if (fos != null)
                try { fos.Close(); }
                catch (System.Exception e) { }
        }
    }

    /// <summary>
    /// Compress the given files using the specified compression algorithm and store in one file.
    /// </summary>
    /// <param name="compressedFile">Target file </param>
    /// <param name="fileList">File names, which have to compress.</param>
    /// <param name="infoList">Optional data stored as an additional entry.</param>
    internal static void WriteZipArchiveWithData(string compressedFile, string[] fileList, byte[] infoList)
    {
        Dispatcher zipOutput = null;

        try
        {
            zipOutput = new Dispatcher(System.IO.File.Create(compressedFile));

            zipOutput.SetLevel(7);

            foreach (string item in fileList)
            {
                System.IO.FileStream input = null;

                try
                {
                    // Each file is loaded whole into a buffer of its length before its entry is
                    // written.
                    input = System.IO.File.OpenRead(item);
                    LogWriter.WriteLog(StringResources.LookupString(1782694575) + item);
                    byte[] infoData = new byte[input.Length];

                    input.Read(infoData, 0, infoData.Length);

                    // Only the file name is kept as the entry name, so two inputs with the same
                    // name in different folders produce duplicate entry names.
                    FileInfoRecord entry = new FileInfoRecord(System.IO.Path.GetFileName(item));

                    zipOutput.PutNextEntry(entry);

                    zipOutput.Write(infoData, 0, infoData.Length);
                }
                catch (System.Exception ex)
                {
                    // A file that cannot be opened, read or written is logged with its stack trace
                    // and skipped, and the remaining files are still added.
                    Logger.LogError(StringResources.LookupString(1782694555) + item, ex.StackTrace);
                }
                finally
                {
                    try { input.Close(); }
                    catch (System.Exception e) { }
                }
            }

            // When infoList is given, it is stored last under a fixed entry name, after all the
            // files.
            if (infoList != null)
            {
                FileInfoRecord newHelpEntry = new FileInfoRecord(StringResources.LookupString(1782694533));

                zipOutput.PutNextEntry(newHelpEntry);
                zipOutput.Write(infoList, 0, infoList.Length);
            }

            // Finish must run before Close. If adding the extra entry throws, the exception
            // propagates and the finally block still closes the output.
            zipOutput.Finish();
        }
        catch (System.Exception e)
        {
            throw e;
        }
        finally
        {
            if (zipOutput != null)
                try { zipOutput.Close(); }
                catch (System.Exception e) { }
        }
    }

    /// <summary>
    /// Compress the given files using the specified compression algorithm and store in one file.
    /// </summary>
    /// <param name="compressedFile">Target file </param>
    /// <param name="fileList">File names, which have to compress.</param>
    internal static void CreateZipArchive(string compressedFile, string[] fileList)
    {
        // Same steps as WriteZipArchiveWithData, without the extra entry.
        Dispatcher zipOutput = null;

        try
        {
            zipOutput = new Dispatcher(System.IO.File.Create(compressedFile));

            zipOutput.SetLevel(7);

            foreach (string item in fileList)
            {
                System.IO.FileStream input = null;

                try
                {
                    input = System.IO.File.OpenRead(item);
                    LogWriter.WriteLog(StringResources.LookupString(1782694575) + item);
                    byte[] infoData = new byte[input.Length];

                    input.Read(infoData, 0, infoData.Length);
                    FileInfoRecord entry = null;
                    entry = new FileInfoRecord(System.IO.Path.GetFileName(item));

                    zipOutput.PutNextEntry(entry);
                    zipOutput.Write(infoData, 0, infoData.Length);
                }
                catch (System.Exception ex)
                {
                    Logger.LogError(StringResources.LookupString(1782694555) + item, ex.StackTrace);
                }
                finally
                {
                    try { input.Close(); }
                    catch (System.Exception e) { }
                }
            }

            zipOutput.Finish();
        }
        catch (System.Exception e)
        {
            throw e;
        }
        finally
        {
            if (zipOutput != null)
                try { zipOutput.Close(); }
                catch (System.Exception e) { }
        }
    }


    /// <summary>
    /// Compress the given files using the specified compression algorithm and store in one file.
    /// </summary>
    /// <param name="compressedFile">Target file </param>
    /// <param name="fileList">File names, which have to compress.</param>
    internal static void CreateZipArchiveToPath(string compressedFile, string[] fileList)
    {
        Dispatcher zipOutput = null;
        // The whole archive is built in this memory stream, and nothing reaches compressedFile
        // unless Finish completes.
        System.IO.MemoryStream cachedDataInMemory = new System.IO.MemoryStream(16448);

        try
        {
            zipOutput = new Dispatcher(cachedDataInMemory);

            zipOutput.SetLevel(7);

            foreach (string item in fileList)
            {
                System.IO.FileStream input = null;

                try
                {
                    input = System.IO.File.OpenRead(item);
                    LogWriter.WriteLog(StringResources.LookupString(1782694575) + item);
                    byte[] infoData = new byte[input.Length];
                    input.Read(infoData, 0, infoData.Length);
                    FileInfoRecord entry = null;

                    // The extension test runs on the lowercased path, so it matches any letter
                    // case. Such files are renamed to their base name plus another fixed suffix,
                    // and all others keep their file name.
                    if (item.ToLower().EndsWith(StringResources.LookupString(1782700346)))
                        entry = new FileInfoRecord(System.IO.Path.GetFileNameWithoutExtension(item) + StringResources.LookupString(1782694642));
                    else
                        entry = new FileInfoRecord(System.IO.Path.GetFileName(item));

                    zipOutput.PutNextEntry(entry);
                    zipOutput.Write(infoData, 0, infoData.Length);
                }
                catch (System.Exception ex)
                {
                    Logger.LogError(StringResources.LookupString(1782694555) + item, ex.StackTrace);
                }
                finally
                {
                    try { input.Close(); }
                    catch (System.Exception e) { }
                }
            }

            zipOutput.Finish();

            // The finished bytes go to FileIo.WriteProtectedFile rather than being written to the
            // file directly.
            FileIo.WriteProtectedFile(cachedDataInMemory.ToArray(), compressedFile);
        }
        catch (System.Exception e)
        {
            throw e;
        }
        finally
        {
            if (zipOutput != null)
                try { zipOutput.Close(); }
                catch (System.Exception e) { }
        }
    }

    /// <summary>
    /// Uncompress the data from the given stream and populate the data in two list (content and file path).
    /// Entries with a certain name suffix are skipped.
    /// </summary> 
    /// <param name="input">Stream.</param>
    /// <param name="list">Extracted content (byte array).</param>
    /// <param name="nameList">Extracted content file path.</param>
    internal static void ReadZipEntries(System.IO.Stream input, System.Collections.Generic.List<byte[]> list, System.Collections.Generic.List<string> nameList)
    {
        // Both lists must be non-null. They are appended to rather than cleared, and they stay
        // parallel, so index i in each refers to the same entry.
        if (list == null || nameList == null)
        {
            throw new NullReferenceException(StringResources.LookupString(1782694639));
        }

        ZipArchiveReader inputStream = null;
        try
        {
            //Process the zip
            inputStream = new ZipArchiveReader(input);
            FileInfoRecord entry;
            while ((entry = inputStream.GetNextEntry()) != null)
            {
                System.IO.MemoryStream outStream = new System.IO.MemoryStream(4192);
                // Entries whose name ends with a fixed suffix are skipped, and neither their name
                // nor their content is added.
                if (entry.GetName().EndsWith(StringResources.LookupString(1782694614)) == false)
                {
                    nameList.Add(entry.GetName());

                    int size = 2048;

                    byte[] sequence = new byte[2048];

                    while (true)
                    {
                        // Copies the current entry in 2048-byte chunks until Read returns zero or
                        // less.
                        size = inputStream.Read(sequence, 0, sequence.Length);

                        if (size <= 0)
                        {
                            break;
                        }

                        outStream.Write(sequence, 0, size);
                    }

                    list.Add(outStream.ToArray());
                }
            }
        }
        catch (System.Exception e)
        {
            throw e;
        }
        finally
        {
            // The reader is closed even after an exception, and errors while closing are
            // swallowed.
            if (inputStream != null)
                try { inputStream.Close(); inputStream = null; }
                catch (System.Exception e) { }
        }
    }

    /// <summary>
    /// Uncompress the data in given file and populate the data in two list (content and file path)
    /// </summary>
    /// <param name="inputFile">File with data.</param>
    /// <param name="list">Extracted content (byte array).</param>
    /// <param name="nameList">Extracted content file path.</param>
    internal static void ReadZipEntriesFromPath(string inputFile, System.Collections.Generic.List<byte[]> list, System.Collections.Generic.List<string> nameList)
    {
        if (list == null || nameList == null)
        {
            throw new NullReferenceException(StringResources.LookupString(1782694639));
        }

        System.IO.FileStream inputStream = null;

        try
        {
            //Process the zip
            inputStream = System.IO.File.OpenRead(inputFile);

            // The file stream is closed in the finally block below once ReadZipEntries returns or
            // throws.
            ReadZipEntries(inputStream, list, nameList);
        }
        catch (System.Exception e)
        {
            throw e;
        }
        finally
        {
            if (inputStream != null)
                try { inputStream.Close(); inputStream = null; }
                catch (System.Exception e) { }
        }
    }
}
