using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using NUnit.Framework;

[TestFixture]
public class ModelTests : TempFolderFixture
{
    private static XmlElement Version(XmlDocument doc, params string[] lines)
    {
        XmlElement root = doc.CreateElement(StringResources.LookupString(1782664638));
        foreach (string text in lines)
        {
            XmlElement line = doc.CreateElement("line");
            line.InnerText = text;
            root.AppendChild(line);
        }
        return root;
    }

    private static XmlElement Patch(XmlDocument doc, XmlElement from, XmlElement to, int number, int baseNumber)
    {
        XmlElement patch = PatchXmlCodec.DiffElements(from, to, doc);
        patch.SetAttribute(StringResources.LookupString(1782687552), number.ToString());
        patch.SetAttribute(StringResources.LookupString(1782663675), baseNumber.ToString());
        return patch;
    }

    [Test]
    public void APatchChainRebuildsEachVersion()
    {
        XmlDocument doc = new XmlDocument();
        XmlElement first = Version(doc, "one", "two", "three", "four");
        XmlElement second = Version(doc, "one", "2", "three", "four", "five");
        XmlElement third = Version(doc, "zero", "one", "2", "four", "five");
        Assert.IsNull(PatchXmlCodec.DiffElements(first, first, doc));

        List<XmlElement> patches = new List<XmlElement>();
        patches.Add(Patch(doc, first, second, 2, 1));
        patches.Add(Patch(doc, second, third, 3, 2));
        string[] baseLines = PatchXmlCodec.SplitToLines(first);

        Assert.AreEqual(first.OuterXml, PatchXmlCodec.ResolveElementAt(1, patches, baseLines).OuterXml);
        Assert.AreEqual(second.OuterXml, PatchXmlCodec.ResolveElementAt(2, patches, baseLines).OuterXml);
        Assert.AreEqual(third.OuterXml, PatchXmlCodec.ResolveElementAt(3, patches, baseLines).OuterXml);
        Assert.Throws<ArgumentException>(() => PatchXmlCodec.ResolveElementAt(4, patches, baseLines));

        // A line added before the last keeps that last line unchanged.
        DiffEngine engine = new DiffEngine();
        engine.CompareWithMode(new LineReader(new StringReader("a\nb\nd\n")), new LineReader(new StringReader("a\nb\nc\nd\n")), DiffMode.Thorough);
        ArrayList hunks = engine.GetDifferences();
        Assert.AreEqual(HunkKind.NoChange, ((DiffHunk)hunks[hunks.Count - 1]).GetKind());
    }

    [Test]
    public void AVersionElementLoadsIntoTimedLines()
    {
        XmlDocument doc = new XmlDocument();
        XmlElement root = doc.CreateElement(StringResources.LookupString(1782664638));
        foreach (double start in new double[] { 0, 2.5 })
        {
            XmlElement line = doc.CreateElement(StringResources.LookupString(1782689882));
            line.SetAttribute(StringResources.LookupString(1782689877), start.ToString());
            line.SetAttribute(StringResources.LookupString(1782689861), "2");
            line.SetAttribute(StringResources.LookupString(1782700138), "0.5");
            XmlElement text = doc.CreateElement(StringResources.LookupString(1782690738));
            text.InnerText = "line at " + start;
            line.AppendChild(text);
            root.AppendChild(line);
        }
        LyricsDocument lyrics = new LyricsDocument(root);
        Assert.AreEqual(2, lyrics.GetLines().Length);
        Assert.AreEqual(2.5, lyrics.GetLines()[1].StartTime());
        Assert.AreEqual("line at 2.5", lyrics.GetLines()[1].Annotation());
    }

    /// <summary>
    /// A 16-bit WAV: a tone, a second of silence, a tone; stereo at 8 kHz.
    /// </summary>
    private string MakeWav()
    {
        string path = Path.Combine(folder, "talk.MixedDown.wav");
        List<short> samples = new List<short>();
        for (int i = 0; i < 24000; i++)
        {
            short value = (short)((i / 8000 == 1) ? 0 : (i % 2 == 0 ? 4000 : -4000));
            samples.Add(value);
            samples.Add(value);
        }
        WriteWav(path, 2, samples);
        return path;
    }

    private static string PythonWaveInfo(string path)
    {
        ProcessStartInfo info = new ProcessStartInfo("python3", "-c \"import wave,sys; w=wave.open(sys.argv[1]); print(w.getnchannels(), w.getframerate(), w.getnframes())\" " + path);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process python = Process.Start(info))
        {
            string output = python.StandardOutput.ReadToEnd().Trim();
            python.WaitForExit();
            return output;
        }
    }

    [Test]
    public void AWavIsMixedToMonoSlicedSavedAndItsSilenceFound()
    {
        AudioConverter stereo = new AudioConverter(MakeWav());
        Assert.AreEqual(2, stereo.Channels());

        AudioConverter mono = stereo.ExtractChannel();
        Assert.AreEqual(1, mono.Channels());
        Assert.AreEqual(3.0, mono.Duration());
        SubtitleLine[] parts = AudioConverter.FindSilentGaps(0.5, 800, 0, mono.Duration(), mono);
        Assert.AreEqual(2, parts.Length);
        Assert.AreEqual(1.0, parts[0].Duration(), 0.01);
        Assert.AreEqual(1.0, parts[0].TrailingGap(), 0.01);
        Assert.AreEqual(2.0, parts[1].StartTime(), 0.01);

        AudioConverter slice = new AudioConverter(mono, 0.5, 2.5);
        slice.SetPath(Path.Combine(folder, "slice.wav"));
        slice.Save();
        Assert.AreEqual("1 8000 16000", PythonWaveInfo(slice.GetPath()));
        Assert.AreEqual(2, BitConverter.ToInt16(File.ReadAllBytes(slice.GetPath()), 32), "block align");
        Assert.AreEqual(16000, new AudioConverter(slice.GetPath()).Samples().Length);

        // A line's part starts at the line's time, and a join is as long as both parts.
        Assert.AreEqual(2.0, mono.Extract(parts[1]).StartTime(), 0.01);
        Assert.AreEqual(5.0, slice.Concatenate(mono, Path.Combine(folder, "joined.wav")).Duration());
    }

    [Test]
    public void LrcTextParsesIntoTimedLinesAndMalformedTextIsReported()
    {
        AudioConverter audio = new AudioConverter(MakeWav()).ExtractChannel();
        string errors;
        LyricsDocument lyrics = LyricsDocument.ParseLrc("[00:00.50]first line\n[00:02.50]second line", audio, out errors);
        Assert.AreEqual(3, lyrics.GetLines().Length);
        Assert.AreEqual(2.5, lyrics.GetLines()[2].StartTime());
        StringAssert.StartsWith("second line", lyrics.GetLines()[2].Annotation());

        Assert.IsNull(LyricsDocument.ParseLrc("[00:02.50]late\n[00:00.50]early", audio, out errors));
        Assert.IsNotEmpty(errors);
        Assert.Throws<FormatException>(() => LyricsDocument.ParseLrc("[0a:01]bad", audio, out errors));
        Assert.Throws<ApplicationException>(() => LyricsDocument.ParseLrc("[00:01 never closed", audio, out errors));
    }

    [Test]
    public void Id3ReaderReadsTheTagsOfAnMp3()
    {
        string path = Path.Combine(folder, "song.mp3");
        byte[] title = Encoding.ASCII.GetBytes("My Title");
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            int frameSize = 1 + title.Length;
            w.Write(Encoding.ASCII.GetBytes("ID3"));
            w.Write(new byte[] { 3, 0, 0, 0, 0, 0, (byte)(10 + frameSize) });
            w.Write(Encoding.ASCII.GetBytes("TIT2"));
            w.Write(new byte[] { 0, 0, 0, (byte)frameSize, 0, 0, 0 });
            w.Write(title);
            w.Write(new byte[] { 0xff, 0xfb, 0x90, 0x64 });
            w.Write(new byte[413]);
        }
        XmlElement tags = Id3Reader.ReadTagsToXml(path);
        StringAssert.Contains("My Title", tags.OuterXml);
    }

    [Test]
    public void LinkValidatorReportsAStartWithNothingAtItsEnd()
    {
        AudioConverter audio = new AudioConverter(MakeWav());
        SubtitleLine[] lines = new SubtitleLine[3];
        for (int i = 0; i < lines.Length; i++)
        {
            lines[i] = new SubtitleLine(i, audio);
            lines[i].Elements(new ArrayList());
        }
        lines[0].Elements().Add(new IndexedOption(ItemKind.TranslationStart, 0, 2));
        Assert.AreNotEqual(string.Empty, LinkValidator.CheckLinks(lines));

        lines[2].Elements().Add(new TranslationItem(0, ItemKind.Translation, "its translation", 0));
        Assert.AreEqual(string.Empty, LinkValidator.CheckLinks(lines));
    }
}
