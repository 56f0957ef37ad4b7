using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NUnit.Framework;

[TestFixture]
public class ArchiveTests : TempFolderFixture
{
    [Test]
    public void DecodingStreamReadsAFileMadeByBzip2()
    {
        string path = Path.Combine(folder, "sample.txt");
        StringBuilder text = new StringBuilder();
        Random random = new Random(3);
        for (int i = 0; i < 30000; i++)
            text.Append("word" + random.Next(500) + (i % 13 == 0 ? "\n" : " "));
        File.WriteAllText(path, text.ToString());
        Process.Start(new ProcessStartInfo("bzip2", "-k " + path) { UseShellExecute = false }).WaitForExit();
        MemoryStream output = new MemoryStream();
        using (DecodingStream bzip2 = new DecodingStream(File.OpenRead(path + ".bz2")))
            bzip2.CopyTo(output);
        Assert.AreEqual(File.ReadAllBytes(path), output.ToArray());
    }

    [Test]
    public void ExtractReadsAProtectedArchiveMadeByCreateArchive()
    {
        string audio = Path.Combine(folder, "talk.wav");
        File.WriteAllBytes(audio, new byte[300000]);
        string archivePath = Path.Combine(folder, "talk.jst");
        Converter.CreateArchive(audio, archivePath, new string[] { "first", "second" }, true);
        Assert.AreNotEqual((byte)'d', File.ReadAllBytes(archivePath)[0]);

        Assert.AreEqual(audio, Archive.Extract(archivePath));
        Archive archive = new Archive();
        archive.Load(archivePath);
        Assert.AreEqual(new string[] { "first", "second" }, archive.GetFileNames());
        Assert.AreEqual(300000, archive.GetEntries()[0].GetLength());
    }

    [Test]
    public void ADamagedArchiveIsRefused()
    {
        string audio = Path.Combine(folder, "talk.wav");
        File.WriteAllBytes(audio, new byte[1000]);
        string archivePath = Path.Combine(folder, "talk.jst");
        Converter.CreateArchive(audio, archivePath, new string[] { "first" }, false);
        byte[] data = File.ReadAllBytes(archivePath);
        Array.Resize(ref data, data.Length / 2);
        File.WriteAllBytes(archivePath, data);
        Assert.Throws<ParseException>(() => new Archive().Load(archivePath));
    }
}
