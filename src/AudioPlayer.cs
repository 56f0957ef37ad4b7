/*
 * Plays one media file per instance through the Windows MCI string interface, sending text
 * commands such as open, play, seek and status to winmm under a per-instance alias. Open must
 * succeed first, because it sets m_bIsOpen, and most other methods show a message box and do
 * nothing while that flag is false. Positions and lengths are passed in seconds and sent to or
 * read from MCI as thousandths. Every status query shares one 128-character reply buffer. Play
 * turns on the base class's PollTimer, while Pause, Stop and Close turn it off.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class AudioPlayer : PlayerBase {
    // Attributes -------------
    private string m_sCommand;
    private string m_sPlayerName;
    private bool m_bIsOpen;
    private bool m_bMixerOff;
    /// <summary>
    /// Holds the path given to the last Open and is returned by CurrentUrl; it is stored even when
    /// MCI rejected the file.
    /// </summary>
    private string m_sCurrentApplication;
    private int m_iInstanceNumber;
    private static int m_iInstanceCount;

    /// <summary>
    /// Takes a command string and an optional reply buffer with its length; a zero return means MCI
    /// accepted the command, which Open relies on to set m_bIsOpen.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "mciSendString")]
    private static extern long mciSendString(string p_sCommand, StringBuilder p_oReturn, int p_iReturnLength, IntPtr p_hCallback);

    /// <summary>
    /// Reply buffer reused by GetPosition, Duration, GetPlayState and GetVolume, so each query
    /// overwrites the text left by the one before.
    /// </summary>
    private StringBuilder m_oStringBuilder = new StringBuilder(128);

    // The media types the player opens: MPEG audio, and the rest through the video device.
    private const string Mp3Extension = ".mp3";
    private const string WavExtension = ".wav";

    // --------------------------
    internal AudioPlayer()
        : base() {
        // The count is shared by all instances, so each gets its own alias: "MediaFile1",
        // "MediaFile2" and so on.
        m_iInstanceNumber = ++m_iInstanceCount;
    }

    /// <summary>
    /// Releases the alias, stops polling and clears m_bIsOpen, so a later Open can claim the same
    /// alias again.
    /// </summary>
    internal override void Close() {
        if (!this.m_bIsOpen) {
            MessageBox.Show("Open a file first");
            return;
        }
        m_sCommand = "close " + this.m_sPlayerName;
        mciSendString(m_sCommand, null, 0, IntPtr.Zero);
        this.PollTimer.Enabled = false;
        m_bIsOpen = false;
    }

    internal override void Stop() {
        if (!this.m_bIsOpen) {
            MessageBox.Show("Open a file first");
            return;
        }
        // Stop seeks to 0, which stops the device there, and then sends resume instead of an MCI
        // stop.
        this.SetPosition(0.0);
        m_sCommand = "resume " + this.m_sPlayerName;
        mciSendString(m_sCommand, null, 0, IntPtr.Zero);
        this.PollTimer.Enabled = false;
    }

    /// <summary>
    /// The timer stops before the pause is sent; a later Play sees the Paused mode and sends resume
    /// instead of play.
    /// </summary>
    internal override void Pause() {
        if (!this.m_bIsOpen) {
            MessageBox.Show("Open a file first");
            return;
        }
        m_sCommand = "pause " + this.m_sPlayerName;
        this.PollTimer.Enabled = false;
        mciSendString(m_sCommand, null, 0, IntPtr.Zero);
    }

    internal override void Open(string p_sPath) {
        // An open alias is closed first so it can be reopened under the same alias.
        if (this.m_bIsOpen) {
            this.Close();
        }

        // Rebuilt on every Open but always the same for this instance, so a reopen reuses the
        // alias that Close just freed.
        this.m_sPlayerName = "MediaFile" + m_iInstanceNumber.ToString();

        String l_sType;
        // WavExtension is tested before Mp3Extension, so a path matching both opens as mpegvideo.
        if (p_sPath.ToLower().EndsWith(WavExtension)) {
            l_sType = "mpegvideo";
        } else if (p_sPath.ToLower().EndsWith(Mp3Extension)) {
            l_sType = "MPEGAudio";
        } else {
            Logger.logMessage("The given MediaExtension: " + p_sPath, string.Empty);
            // Any other extension, in any letter case since the path is lowercased, is logged and
            // rejected before an MCI command is sent, and m_bIsOpen is false afterwards in either
            // case.
            throw new FormatException("Media format not recognised: " + p_sPath);
        }

        // The path is quoted so MCI accepts paths with spaces; m_bIsOpen becomes true only when MCI
        // accepted the file (a return code of 0).
        this.m_sCommand = "open \"" + p_sPath + "\" type " + l_sType + " alias " + this.m_sPlayerName;
        // For instance 1 and the path C:\a b\x.mp3 the command reads: open "C:\a b\x.mp3" type
        // MPEGAudio alias MediaFile1.
        this.m_bIsOpen = (int)mciSendString(this.m_sCommand, null, 0, IntPtr.Zero) == 0;

        this.m_sCurrentApplication = p_sPath;
    }

    internal override void Play() {
        if (this.m_bIsOpen) {
            // A paused device is resumed so playback continues where it stopped; in any other
            // mode, including stopped after a seek, play starts from the current position.
            if (this.GetPlayState() != PlaybackState.Paused) {
                this.m_sCommand = "play " + this.m_sPlayerName;
                if (this.m_bMixerOff) {
                    this.m_sCommand += " notify";
                }
                mciSendString(this.m_sCommand, null, 0, IntPtr.Zero);
                this.PollTimer.Enabled = true;
            } else {
                this.m_sCommand = "resume " + this.m_sPlayerName;
                mciSendString(this.m_sCommand, null, 0, IntPtr.Zero);
                this.PollTimer.Enabled = true;
            }
        } else {
            MessageBox.Show("Open a file first");
        }
    }

    internal override void SetPosition(double Pos) {
        if (!this.m_bIsOpen) {
            MessageBox.Show("Open a file first");
            return;
        }

        // Converts seconds to thousandths and truncates, so SetPosition(2.5) sends "seek
        // MediaFile1 to 2500" and 1.2345 sends 1234.
        int l_iPosition = (int)(Pos * 1000);

        // A seek moves the position there and stops; Play then starts from it.
        this.m_sCommand = "seek " + this.m_sPlayerName + " to " + l_iPosition.ToString();
        mciSendString(this.m_sCommand, null, 0, IntPtr.Zero);
    }

    internal override double GetPosition() {
        double l_dPosition = -1;
        try {
            if (!this.m_bIsOpen) {
                MessageBox.Show("Open a file first");
                return 0.0;
            }
            this.m_sCommand = "status " + this.m_sPlayerName + " position";
            mciSendString(this.m_sCommand, this.m_oStringBuilder, this.m_oStringBuilder.Capacity, IntPtr.Zero);

            // A reply of "83500" gives 83.5 seconds; an empty or non-numeric reply throws here and
            // is handled by the catch below.
            l_dPosition = int.Parse(this.m_oStringBuilder.ToString()) / 1000.0;
            return l_dPosition;
        } catch (Exception e) {
            Logger.logMessage(Logger.CATASTROPHIC, e);

            LogWriter.WriteLog("" + this.m_sPlayerName + " : " + this.m_sCommand + " : " +
                                this.m_oStringBuilder.ToString() + "" + l_dPosition);
            LogWriter.WriteLog(e.StackTrace);
        }
        // Reached after any exception, so callers get 0.0 for a failed status query as well as for
        // a closed player.
        return 0.0;
    }

    internal override double Duration() {
        if (!this.m_bIsOpen) {
            MessageBox.Show("Open a file first");
            return 0.0;
        }
        this.m_sCommand = "status " + this.m_sPlayerName + " length";
        mciSendString(this.m_sCommand, this.m_oStringBuilder, 128, IntPtr.Zero);
        int l_iPosition = 0;
        try {
            // An empty reply, while the media is still loading, is handled as text that does not
            // parse.
            if (this.m_oStringBuilder == null || this.m_oStringBuilder.Length == 0) {
                throw new FormatException(this.m_oStringBuilder.ToString());
            }
            l_iPosition = int.Parse(this.m_oStringBuilder.ToString());
        } catch (FormatException) {
            LogWriter.WriteLog("### Wrong converting Int:" + this.m_oStringBuilder.ToString() + ":Still Loading " + this.m_sCurrentApplication);
            return 0.0;
        }

        // A reply of "183000" gives 183.0 seconds.
        return (l_iPosition / 1000.0);
    }

    internal String GetAlias() {
        return (this.m_sPlayerName);
    }

    internal override PlaybackState GetPlayState() {
        // Sent even when no file is open; the uppercased reply must match one of the three words
        // exactly, and any other reply gives Undefined.
        mciSendString("status " + this.m_sPlayerName + " mode", this.m_oStringBuilder, this.m_oStringBuilder.Capacity, IntPtr.Zero);
        String l_iPosition = this.m_oStringBuilder.ToString().ToUpper();

        if (l_iPosition.Equals("PAUSED")) {
            return PlaybackState.Paused;
        } else if (l_iPosition.Equals("STOPPED")) {
            return PlaybackState.Stopped;
        } else if (l_iPosition.Equals("PLAYING")) {
            return PlaybackState.Playing;
        } else {
            return PlaybackState.Undefined;
        }
    }

    internal override String CurrentUrl() {
        return this.m_sCurrentApplication;
    }

    internal override int GetVolume() {
        // Also sent without an open check; int.Parse throws FormatException when the reply is
        // empty or not a whole number.
        mciSendString("status " + this.m_sPlayerName + " volume", this.m_oStringBuilder, this.m_oStringBuilder.Capacity, IntPtr.Zero);

        return int.Parse(this.m_oStringBuilder.ToString());
    }

    internal override void SetVolume(int iVolume) {
        if (!this.m_bIsOpen) {
            MessageBox.Show("Open a file first");
            return;
        }
        // MCI setaudio volume runs from 0 to 1000, so larger values are not sent and a message is
        // shown instead, while negative values are passed on to MCI.
        if (iVolume <= 1000) {
            mciSendString("setaudio " + this.m_sPlayerName + " volume to " + iVolume.ToString(), null, 0, IntPtr.Zero);
        } else {
            MessageBox.Show("The mixer is off! The volume can not be changed!");
        }
    }
}
