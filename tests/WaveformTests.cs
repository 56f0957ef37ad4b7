using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

/// <summary>
/// The annotation editor's waveform views and segment list.
/// </summary>
[TestFixture]
public class WaveformTests : TempFolderFixture
{
    /// <summary>
    /// A mono 16-bit 8000 Hz WAV whose samples swing between +amplitude and -amplitude.
    /// </summary>
    private string MakeWav(string name, double seconds, short amplitude)
    {
        string path = Path.Combine(folder, name);
        short[] samples = new short[(int)(seconds * 8000)];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = i % 2 == 0 ? amplitude : (short)-amplitude;
        WriteWav(path, 1, samples);
        return path;
    }

    /// <summary>
    /// Draws the view and counts the dark pixels a quarter of its height above and below the
    /// middle line.
    /// </summary>
    private static int DarkPixelsAwayFromTheMiddle(WaveformView view)
    {
        using (Bitmap bitmap = new Bitmap(view.Width, view.Height))
        {
            view.DrawToBitmap(bitmap, new Rectangle(0, 0, view.Width, view.Height));
            int dark = 0;
            foreach (int y in new[] { view.Height / 4, view.Height * 3 / 4 })
                for (int x = 0; x < view.Width; x++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5)
                        dark++;
            return dark;
        }
    }

    /// <summary>
    /// Draws the view on a thread of its own and tells whether the drawing ended within ten
    /// seconds; a drawing that does not is aborted.
    /// </summary>
    private static bool DrawsInTime(WaveformView view)
    {
        System.Threading.Thread draw = new System.Threading.Thread(() => DarkPixelsAwayFromTheMiddle(view));
        draw.Start();
        if (draw.Join(10000))
            return true;
        draw.Abort();
        return false;
    }

    [Test]
    public void TheWaveformShowsTheSamplesAndTheCursorTimeIsInSeconds()
    {
        using (new WindowTests.ModalCloser())
        using (Form host = new Form())
        {
            ZoomableView zoom = new ZoomableView();
            host.Controls.Add(zoom);
            host.Show();
            WaveformView view = zoom.GetWaveformView();
            view.LoadFile(MakeWav("quiet.wav", 2, 0));
            int quiet = DarkPixelsAwayFromTheMiddle(view);
            view.LoadFile(MakeWav("loud.wav", 2, 12000));
            int loud = DarkPixelsAwayFromTheMiddle(view);
            Assert.Greater(loud, quiet + view.Width / 2);

            view.SetSeekTime(1.5);
            view.CommitSeek();
            Assert.AreEqual(1.5, view.GetCursorSeconds(), 0.001);

            MethodInfo mouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            mouseDown.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 100, 10, 0) });
            double atHundred = view.GetCursorSeconds();
            mouseDown.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 200, 10, 0) });
            Assert.That(atHundred, Is.GreaterThan(0).And.LessThan(1));
            Assert.AreEqual(2 * atHundred, view.GetCursorSeconds(), 0.001);

            // Play starts from the beginning again while the player is playing.
            MenuItem play = Field<MenuItem>(view, "miPlay");
            play.PerformClick();
            System.Threading.Thread.Sleep(300);
            play.PerformClick();
            Assert.Less(Field<AudioPlayer>(view, "player").GetPosition(), 0.2);
            view.ResetPlayback();

            // A file opened after a close is the one played, and without a file the info item
            // only says so.
            Field<MenuItem>(view, "miClose").PerformClick();
            Field<MenuItem>(view, "miInfo").PerformClick();
            view.LoadFile(MakeWav("longer.wav", 3, 0));
            play.PerformClick();
            Assert.AreEqual(3.0, Field<AudioPlayer>(view, "player").Duration());
            view.ResetPlayback();

            // A view whose first play starts past the end follows the next play.
            ZoomableView second = new ZoomableView();
            host.Controls.Add(second);
            second.GetWaveformView().LoadFile(MakeWav("third.wav", 2, 0));
            second.GetWaveformView().StartPlayback(5.0);
            second.GetWaveformView().StartPlayback(0.0);
            for (int wait = 0; wait < 50 && second.GetWaveformView().GetSeekTime() <= 0; wait++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.Greater(second.GetWaveformView().GetSeekTime(), 0);
            second.GetWaveformView().ResetPlayback();

            // A file too short to give a sample a pixel takes a seek; a long one zoomed out, and a
            // view too low for level ticks, are drawn (hidden, so that only DrawsInTime draws).
            view.LoadFile(MakeWav("short.wav", 0.01, 0));
            DarkPixelsAwayFromTheMiddle(view);
            view.SetSeekTime(0.005);
            view.CommitSeek();
            string hours = Path.Combine(folder, "hours.wav");
            WriteWav(hours, 1, new short[120000], 100);
            view.Visible = false;
            view.LoadFile(hours);
            view.Zoom(0.1);
            Assert.IsTrue(DrawsInTime(view), "zoomed out");
            view.Height = 10;
            Assert.IsTrue(DrawsInTime(view), "low");
        }
    }

    [Test]
    public void TheSegmentListSortsItsRowsByDuration()
    {
        using (Form host = new Form())
        {
            EditableListView list = new EditableListView();
            list.Size = new Size(900, 400);
            for (int column = 0; column <= EditableListView.OptionsColumn; column++)
                list.Columns.Add("c" + column, 80);
            host.Controls.Add(list);
            host.Show();
            foreach (double seconds in new[] { 3.0, 1.0, 2.0 })
                list.AddRowWithData(new AudioConverter(MakeWav(seconds + ".wav", seconds, 1000)));
            Control longest = list.GetItem(EditableListView.PanelColumn, 0);

            list.SortRows();
            string[] durations = new string[3];
            for (int row = 0; row < 3; row++)
                durations[row] = list.GetItem(EditableListView.InputColumn, row).Text;
            CollectionAssert.AreEqual(new[] { 1.0.ToString("###0.0#"), 2.0.ToString("###0.0#"), 3.0.ToString("###0.0#") }, durations);
            Assert.AreSame(longest, list.GetItem(EditableListView.PanelColumn, 2));
        }
    }
}
