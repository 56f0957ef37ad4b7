using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

[TestFixture]
public class PlayerTests : TempFolderFixture
{
    private string wav;

    /// <summary>
    /// Two seconds of 16-bit mono audio at 8 kHz.
    /// </summary>
    [SetUp]
    public void MakeWav()
    {
        wav = Path.Combine(folder, "talk.wav");
        WriteWav(wav, 1, new short[16000]);
    }

    private static void Wait(int milliseconds)
    {
        DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    [Test]
    public void AWmpPlayerPlaysPausesAndReportsItsPosition()
    {
        WmpMediaPlayer player = new WmpMediaPlayer();
        double reported = -1;
        player.SubscribeStateChanged(delegate(object sender, PositionEventArgs e) { reported = e.GetProgressValue(); });
        player.Open(wav);
        Assert.AreEqual(2.0, player.Duration(), 0.001);
        player.Play();
        Assert.AreEqual(PlaybackState.Playing, player.GetPlayState());
        Wait(500);
        Assert.Greater(player.GetPosition(), 0.3);
        Assert.Greater(reported, 0);
        player.Pause();
        double paused = player.GetPosition();
        Assert.AreEqual(PlaybackState.Paused, player.GetPlayState());
        Wait(200);
        Assert.AreEqual(paused, player.GetPosition());
        player.Dispose();
    }

    [Test]
    public void AnMciPlayerOpensPlaysAndReportsItsLength()
    {
        AudioPlayer player = new AudioPlayer();
        player.Open(wav);
        Assert.AreEqual(2.0, player.Duration());
        player.Play();
        Assert.AreEqual(PlaybackState.Playing, player.GetPlayState());
        Thread.Sleep(300);
        Assert.Greater(player.GetPosition(), 0.2);
        player.Pause();
        Assert.AreEqual(PlaybackState.Paused, player.GetPlayState());
        player.Dispose();
    }

    [Test]
    public void AConversionWithoutTheEncoderProgramEndsInError()
    {
        ConversionTask task = new ConversionTask(wav, 16000);
        using (BackgroundTaskForm form = new BackgroundTaskForm(task, "title", "message"))
            Assert.AreEqual(DialogResult.Cancel, form.ShowDialog());
        Assert.AreEqual(TaskState.Error, task.GetState());
        Assert.IsNull(AppState.cachedValue);
    }
}
