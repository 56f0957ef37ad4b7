using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

    private static SubtitleLine Line(double start, string text)
    {
        SubtitleLine line = new SubtitleLine(start, 0.9, 0.1, null);
        line.Annotation(text);
        return line;
    }

    [Test]
    public void ThePlayerHighlightsTheTextWhilePlayingAndOpensTheReviewAtTheEnd()
    {
        using (Form host = new Form())
        {
            AudioTextPlayer view = new AudioTextPlayer();
            host.Controls.Add(view);
            host.Show();
            view.LoadTranscript(new LyricsDocument(new[] { Line(0, "the first line"), Line(1, "the second line") }));
            view.LoadAudio(wav);
            // What the play button starts (its speed list's labels are hidden and do not parse).
            WmpMediaPlayer player = Field<WmpMediaPlayer>(view, "player");
            player.Play();
            RichTextPane text = Field<RichTextPane>(view, "textPane");
            for (int wait = 0; wait < 50 && text.SelectionLength == 0; wait++)
                Wait(20);
            Assert.IsTrue(text.Visible);
            Assert.Greater(text.SelectionLength, 0);
            for (int wait = 0; wait < 150 && Application.OpenForms.OfType<ReviewForm>().Count() == 0; wait++)
                Wait(20);
            ReviewForm review = Application.OpenForms.OfType<ReviewForm>().FirstOrDefault();
            Assert.IsNotNull(review);
            review.Close();
            player.Dispose();
        }
    }

    [Test]
    public void TheWaveformSetsTheEndAtTheCursorInSecondsAndPlaysTheSegmentFromItsStart()
    {
        using (Form host = new Form())
        {
            WaveformControl waveform = new WaveformControl();
            host.Controls.Add(waveform);
            host.Show();
            string longer = Path.Combine(folder, "longer.wav");
            WriteWav(longer, 1, new short[32000]);
            AppState.sourceOrigin = longer;
            SubtitleLine segment = new SubtitleLine(1.0, 1.8, 0.2, new AudioConverter(longer));
            waveform.SetSegment(segment);
            // 150 px at 80 samples a pixel are 12000 samples, 1.5 s at 8000 Hz.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(waveform, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 150, 10, 0) });
            Field<MenuItem>(waveform, "setEndMenuItem").PerformClick();
            Assert.AreEqual(1.5, segment.Duration(), 0.001);

            Field<MenuItem>(waveform, "playMenuItem").PerformClick();
            Assert.GreaterOrEqual(Field<AudioPlayer>(waveform, "player").GetPosition(), 1.0);
            waveform.StopPlayback();

            // Louder samples are drawn above the middle line, on a redraw too.
            string loud = Path.Combine(folder, "loud.wav");
            WriteWav(loud, 1, Enumerable.Repeat((short)12000, 32000).ToArray());
            for (int draw = 0; draw < 2; draw++)
            {
                waveform.SetSegment(new SubtitleLine(0.0, 1.0, 0.0, new AudioConverter(loud)));
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(waveform.Width, waveform.Height))
                {
                    waveform.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, waveform.Width, waveform.Height));
                    Assert.Less(bitmap.GetPixel(40, waveform.Height / 4).GetBrightness(), 0.5);
                    Assert.Greater(bitmap.GetPixel(40, waveform.Height * 3 / 4).GetBrightness(), 0.5);
                }
            }
        }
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

        // A second player has its own media, and a paused player opens another file in its place;
        // a file that cannot be opened leaves the player closed.
        string longer = Path.Combine(folder, "longer.wav");
        WriteWav(longer, 1, new short[32000]);
        AudioPlayer other = new AudioPlayer();
        other.Open(longer);
        Assert.AreEqual(4.0, other.Duration());
        Assert.AreEqual(PlaybackState.Paused, player.GetPlayState());
        player.Open(longer);
        Assert.AreEqual(4.0, player.Duration());
        player.Open(Path.Combine(folder, "missing.wav"));
        Assert.IsFalse(Field<bool>(player, "m_bIsOpen"));
        player.Open(wav);
        player.Dispose();
        other.Dispose();

        // The wave player's Stop halts the file it keeps open; Close closes it.
        MediaPlayer wave = MediaPlayer.GetInstance();
        wave.Open(wav);
        wave.Resume();
        Assert.AreEqual("playing", wave.GetMode());
        wave.Stop();
        Assert.AreEqual("stopped", wave.GetMode());
        wave.Close();
    }

    [Test]
    public void AConversionWithoutTheEncoderProgramEndsInError()
    {
        ConversionTask task = new ConversionTask(wav, 16000);
        using (BackgroundTaskForm form = new BackgroundTaskForm(task, "title", "message"))
            Assert.AreEqual(DialogResult.Cancel, form.ShowDialog());
        Assert.AreEqual(TaskState.Error, task.GetState());
        Assert.IsNull(AppState.cachedValue);

        // An encoder that ends in an error gives no output file.
        Assert.Throws<ApplicationException>(() => MediaConverter.RunProcess("false", wav));
    }
}
