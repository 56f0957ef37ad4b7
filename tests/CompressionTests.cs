using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using NUnit.Framework;

[TestFixture]
public class CompressionTests : TempFolderFixture
{
    /// <summary>
    /// Text with repeats, then random bytes: matches, literals and a window that slides.
    /// </summary>
    private static byte[] SampleData()
    {
        MemoryStream data = new MemoryStream();
        byte[] text = Encoding.UTF8.GetBytes(string.Join(" ", new string[] { "<line start=\"1.5\">", "the quick brown fox", "</line>" }));
        for (int i = 0; i < 4000; i++)
            data.Write(text, 0, text.Length - (i % 7));
        byte[] noise = new byte[70000];
        new Random(7).NextBytes(noise);
        data.Write(noise, 0, noise.Length);
        return data.ToArray();
    }

    private static byte[] Inflate(Stream compressed)
    {
        MemoryStream output = new MemoryStream();
        using (DeflateStream inflater = new DeflateStream(compressed, CompressionMode.Decompress))
            inflater.CopyTo(output);
        return output.ToArray();
    }

    [Test]
    public void CompressThenDecompressGivesTheInputBack()
    {
        byte[] data = SampleData();
        byte[] compressed = ZipHelper.Compress(data);
        Assert.Less(compressed.Length, data.Length);
        Assert.AreEqual(data, ZipHelper.Decompress(compressed));
        // Another inflater reads the raw deflate data between the zlib header and checksum.
        Assert.AreEqual(data, Inflate(new MemoryStream(compressed, 2, compressed.Length - 6)));
    }

    [Test]
    public void DecompressReadsAZlibStreamMadeElsewhereAndChecksItsAdler()
    {
        byte[] data = SampleData();
        MemoryStream zlib = new MemoryStream();
        zlib.WriteByte(0x78);
        zlib.WriteByte(0x9c);
        using (DeflateStream deflater = new DeflateStream(zlib, CompressionLevel.Optimal, true))
            deflater.Write(data, 0, data.Length);
        uint a = 1, b = 0;
        foreach (byte value in data)
        {
            a = (a + value) % 65521;
            b = (b + a) % 65521;
        }
        uint adler = (b << 16) | a;
        zlib.Write(new byte[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
        byte[] stream = zlib.ToArray();
        Assert.AreEqual(data, ZipHelper.Decompress(stream));

        stream[stream.Length - 1] ^= 1;
        Assert.Throws<DecoderException>(() => ZipHelper.Decompress(stream));
    }

    [Test]
    public void ZipWrittenByZipHelperIsReadBackByItAndByAnotherReader()
    {
        string first = Path.Combine(folder, "a.xml");
        string second = Path.Combine(folder, "b.bin");
        File.WriteAllText(first, "<doc>" + new string('x', 5000) + "</doc>");
        File.WriteAllBytes(second, SampleData());
        string zip = Path.Combine(folder, "out.zip");
        ZipHelper.CreateZipArchive(zip, new string[] { first, second });

        List<byte[]> contents = new List<byte[]>();
        List<string> names = new List<string>();
        ZipHelper.ReadZipEntriesFromPath(zip, contents, names);
        Assert.AreEqual(new string[] { "a.xml", "b.bin" }, names.ToArray());
        Assert.AreEqual(File.ReadAllBytes(second), contents[1]);

        using (ZipArchive archive = ZipFile.OpenRead(zip))
        {
            Assert.AreEqual(2, archive.Entries.Count);
            MemoryStream entry = new MemoryStream();
            using (Stream data = archive.Entries[1].Open())
                data.CopyTo(entry);
            Assert.AreEqual(File.ReadAllBytes(second), entry.ToArray());
        }
    }

    [Test]
    public void ZipHelperReadsAZipMadeElsewhere()
    {
        string zip = Path.Combine(folder, "other.zip");
        byte[] data = SampleData();
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (Stream entry = archive.CreateEntry("one.txt").Open())
                entry.Write(data, 0, data.Length);
            using (Stream entry = archive.CreateEntry("two.txt", CompressionLevel.NoCompression).Open())
                entry.Write(data, 0, 100);
        }
        List<byte[]> contents = new List<byte[]>();
        List<string> names = new List<string>();
        ZipHelper.ReadZipEntriesFromPath(zip, contents, names);
        Assert.AreEqual(new string[] { "one.txt", "two.txt" }, names.ToArray());
        Assert.AreEqual(data, contents[0]);
        Assert.AreEqual(100, contents[1].Length);

        // A central directory's time field carries the flags of all its times but only the
        // modification time, in seconds from 1970-01-01 UTC: here 86400.
        ExtendedTimestamp time = new ExtendedTimestamp();
        time.Import(new byte[] { 3, 0x80, 0x51, 1, 0 }, 0, 5);
        Assert.AreEqual(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), time.ModifiedTime().ToUniversalTime());
    }

    [Test]
    public void GzipDecompressionStreamReadsAFileMadeByGzip()
    {
        string path = Path.Combine(folder, "sample.txt");
        byte[] data = SampleData();
        File.WriteAllBytes(path, data);
        Process.Start(new ProcessStartInfo("gzip", "-9 " + path) { UseShellExecute = false }).WaitForExit();
        MemoryStream output = new MemoryStream();
        using (GzipDecompressionStream gzip = new GzipDecompressionStream(File.OpenRead(path + ".gz")))
            gzip.CopyTo(output);
        Assert.AreEqual(data, output.ToArray());
    }

    [Test]
    public void FileCodecRoundTripsAndRefusesADamagedFile()
    {
        string path = Path.Combine(folder, "doc.dat");
        byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><doc><line>one</line></doc>");
        FileCodec.WriteDecodedFile(xml, path);
        Assert.AreNotEqual(xml, File.ReadAllBytes(path));
        Assert.AreEqual(xml, FileCodec.ReadDecodedFile(path));

        byte[] stored = File.ReadAllBytes(path);
        Array.Resize(ref stored, stored.Length - 3);
        File.WriteAllBytes(path, stored);
        Assert.Throws<PackageFormatException>(() => FileCodec.ReadDecodedFile(path));
    }

    [Test]
    public void FileIoProtectsAndUnprotectsKeepingTheLength()
    {
        string path = Path.Combine(folder, "log.dat");
        byte[] data = Encoding.UTF8.GetBytes("entry one\nentry two\n");
        FileIo.WriteProtectedFile(data, path);
        Assert.AreEqual(data.Length, new FileInfo(path).Length);
        Assert.AreNotEqual(data, File.ReadAllBytes(path));
        Assert.AreEqual(data, FileIo.ReadProtectedFile(path));
        Assert.AreEqual("text", FileIo.UnprotectString(FileIo.ProtectString("text")));
    }
}
