using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

/// <summary>
/// This class wraps a media player control so that it provides a common
/// interface for the remaining application.
/// </summary>
internal abstract partial class PlayerBase : IDisposable
{
    /// <summary>
    /// Polls every 200 ms instead of relying on player events; only enabled while playback runs.
    /// </summary>
    protected Timer PollTimer;
    private PositionCallback stateChanged;
    protected bool Disposed;

    /// <summary>
    /// Constructor for a Media Player.
    /// </summary>
    internal PlayerBase()
    {
        PollTimer = new System.Windows.Forms.Timer();
        PollTimer.Enabled = false;
        PollTimer.Interval = 200;
        PollTimer.Tick += new EventHandler(OnPollTimerTick);
    }

    /// <summary>
    /// Attaches an event handler for a playback change event.
    /// </summary>
    /// <param name="handler"></param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    internal void SubscribeStateChanged(PositionCallback handler)
    {
        stateChanged += handler;
    }

    /// <summary>
    /// Removes an event handler for a playback change event.
    /// </summary>
    /// <param name="handler"></param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    internal void UnsubscribeStateChanged(PositionCallback handler)
    {
        stateChanged -= handler;
    }

    /// <summary>
    /// Releases all the offline media controls used by the player.
    /// </summary>
    internal void ReleaseAll()
    {
        this.Dispose();
    }

    /// <summary>
    /// Returns a timecode string (hh:mm:ss) representing specified seconds into the recording.
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    internal string FormatTime(int seconds)
    {
        // Example: 3725 seconds gives 1 hour, 62 minutes reduced to 2 by the modulo, and 5
        // seconds, so "01:02:05". Hours are not wrapped, so 90000 seconds yields "25:00:00".
        int hours = seconds / 3600; // calculate hours
        int minutes = seconds / 60; // calculate minutes
        minutes = minutes % 60;

        seconds = seconds % 60; // calculate seconds
        return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
    }

    /// <summary>
    /// Passes playback event to the handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPollTimerTick(object sender, EventArgs e)
    {
        // Any state other than Playing or Paused is logged and skipped, so subscribers are only
        // notified while playing or paused.
        if (GetPlayState() != PlaybackState.Playing &&
            GetPlayState() != PlaybackState.Paused)
        {
            LogWriter.WriteLog("MediaPlayer.Media_PlayStateChange - " + GetPlayState());
            if (GetPlayState() == PlaybackState.Stopped && PollTimer.Enabled != false)
                PollTimer.Enabled = false;
            return;
        }

        PositionEventArgs args = new PositionEventArgs(GetPosition());
        // Copying is not done, so a handler removed between the check and the call could still
        // run; subscription methods are synchronized.
        if (stateChanged != null)
        {
            stateChanged(this, args);
        }
    }

    /// <summary>
    /// Destructor for a Media Player.
    /// </summary>
    ~PlayerBase()
    {
        ReleaseResources(false);
    }

    /// <summary>
    /// Closes the player once.
    /// </summary>
    /// <param name="disposing"></param>
    protected void ReleaseResources(bool disposing)
    {
        // Guarded so Close runs at most once, whether reached through Dispose or the finalizer.
        if (Disposed != true)
        {
            Close();

            Disposed = true;
        }
    }

    /// <summary>
    /// Releases all the resources used by the media player.
    /// </summary>
    public void Dispose()
    {
        this.ReleaseResources(true);
        // Finalizer is suppressed after an explicit release so Close is not invoked again during
        // collection.
        System.GC.SuppressFinalize(this);
    }

    internal abstract void Open(string url);
    internal abstract void Close();

    internal abstract void Pause();

    internal abstract void SetPosition(double newVal);
    internal abstract void SetVolume(int newVal);
}
