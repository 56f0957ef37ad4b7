// Stand-in for the media player COM control (WMPLib / AxWMPLib), which Mono cannot host. It plays
// no sound: it keeps the URL, the play state, the volume and rate, and a position that advances
// with the clock while playing, and reports the duration of a WAV file it is given.
using System;
using System.IO;
using System.Text;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8,
        wmppsReady = 10
    }

    /// <summary>
    /// The handler of the control's PlayStateChange event: the new state's number.
    /// </summary>
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);

    public class IWMPSettings
    {
        public bool autoStart = true;
        public int volume = 50;
        public double rate = 1.0;
    }

    public class IWMPMedia
    {
        private readonly double length;

        internal IWMPMedia(string url)
        {
            length = WavDuration(url);
        }

        public double duration
        {
            get { return length; }
        }

        /// <summary>
        /// The data size over the byte rate of a WAV file's header; 0 for anything else.
        /// </summary>
        private static double WavDuration(string path)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                        return 0;
                    reader.ReadBytes(8);
                    uint byteRate = 0;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        uint size = reader.ReadUInt32();
                        if (id == "data")
                            return byteRate == 0 ? 0 : (double)size / byteRate;
                        byte[] chunk = reader.ReadBytes((int)(size + (size & 1)));
                        if (id == "fmt ")
                            byteRate = BitConverter.ToUInt32(chunk, 8);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return 0;
        }
    }

    public class IWMPControls
    {
        private readonly WindowsMediaPlayer owner;

        internal IWMPControls(WindowsMediaPlayer owner)
        {
            this.owner = owner;
        }

        public IWMPMedia currentItem
        {
            get { return owner.currentMedia; }
        }

        public double currentPosition
        {
            get { return owner.Position(); }
            set { owner.Seek(value); }
        }

        public void play()
        {
            owner.Move(WMPPlayState.wmppsPlaying);
        }

        public void pause()
        {
            owner.Move(WMPPlayState.wmppsPaused);
        }

        public void stop()
        {
            owner.Seek(0);
            owner.Move(WMPPlayState.wmppsStopped);
        }
    }

    public class WindowsMediaPlayer
    {
        private string url = string.Empty;
        private IWMPMedia media;
        private WMPPlayState state = WMPPlayState.wmppsUndefined;
        private double position;
        private DateTime playingSince;

        public readonly IWMPSettings settings = new IWMPSettings();
        public readonly IWMPControls controls;

        /// <summary>
        /// Raised on each change of the play state, the end of the media included.
        /// </summary>
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public WindowsMediaPlayer()
        {
            controls = new IWMPControls(this);
        }

        public string URL
        {
            get { return url; }
            set
            {
                url = value ?? string.Empty;
                media = url.Length == 0 ? null : new IWMPMedia(url);
                position = 0;
                SetState(url.Length == 0 ? WMPPlayState.wmppsUndefined : WMPPlayState.wmppsReady);
                if (media != null && settings.autoStart)
                    Move(WMPPlayState.wmppsPlaying);
            }
        }

        public IWMPMedia currentMedia
        {
            get { return media; }
        }

        public WMPPlayState playState
        {
            get
            {
                Position();
                return state;
            }
        }

        public void close()
        {
            URL = string.Empty;
        }

        /// <summary>
        /// The position, which the clock moves on while playing, until the media ends.
        /// </summary>
        internal double Position()
        {
            if (state == WMPPlayState.wmppsPlaying)
            {
                double now = position + (DateTime.Now - playingSince).TotalSeconds * settings.rate;
                if (media != null && media.duration > 0 && now >= media.duration)
                {
                    position = media.duration;
                    SetState(WMPPlayState.wmppsMediaEnded);
                    return position;
                }
                return now;
            }
            return position;
        }

        internal void Seek(double seconds)
        {
            position = Math.Max(0, seconds);
            playingSince = DateTime.Now;
        }

        internal void Move(WMPPlayState next)
        {
            if (media == null)
                return;
            position = Position();
            playingSince = DateTime.Now;
            SetState(next);
        }

        private void SetState(WMPPlayState next)
        {
            if (next == state)
                return;
            state = next;
            if (PlayStateChange != null)
                PlayStateChange((int)next);
        }
    }
}

namespace AxWMPLib
{
    /// <summary>
    /// The media player as a form control: the same player behind a plain control, as Mono cannot
    /// create an ActiveX host; it keeps the host's saved state and initialisation calls.
    /// </summary>
    public class AxWindowsMediaPlayer : System.Windows.Forms.Control, System.ComponentModel.ISupportInitialize
    {
        private readonly WMPLib.WindowsMediaPlayer player = new WMPLib.WindowsMediaPlayer();

        public System.Windows.Forms.AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public string URL
        {
            get { return player.URL; }
            set { player.URL = value; }
        }

        public WMPLib.WMPPlayState playState
        {
            get { return player.playState; }
        }

        public WMPLib.IWMPControls Ctlcontrols
        {
            get { return player.controls; }
        }
    }
}
