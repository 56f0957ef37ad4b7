using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NUnit.Framework;

/// <summary>
/// A fixture whose tests each get a fresh temporary folder, removed after the test.
/// </summary>
public abstract class TempFolderFixture
{
    protected string folder;

    [SetUp]
    public void MakeFolder()
    {
        folder = Path.Combine(Path.GetTempPath(), "avt-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
    }

    [TearDown]
    public void RemoveFolder()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A private field of one of the program's objects.
    /// </summary>
    protected static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>
    /// Writes a 16-bit PCM WAV, at 8000 Hz unless a rate is given; samples holds the channels
    /// interleaved.
    /// </summary>
    protected static void WriteWav(string path, short channels, IList<short> samples, int rate = 8000)
    {
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples.Count * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write(channels);
            w.Write(rate);
            w.Write(rate * 2 * channels);
            w.Write((short)(2 * channels));
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples.Count * 2);
            foreach (short sample in samples)
                w.Write(sample);
        }
    }
}
