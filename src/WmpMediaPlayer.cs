using System;
using System.Windows.Forms;
using WMPLib;
using AxWMPLib;

/// <summary>
/// This class wraps a Windows media player control so that it provides a common
/// interface for the remaining application.
/// </summary>
internal sealed class WmpMediaPlayer : PlayerBase
{
    // wmp control used in control panel
    private WMPLib.WindowsMediaPlayer player;

    /// <summary>
    /// The control's play state changes, with the state's number, from whichever control Open made.
    /// </summary>
    internal event WMPLib._WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

    /// <summary>
    /// Constructor for a Windows Media Player.
    /// </summary>
    internal WmpMediaPlayer()
    {
        // Autostart is off so assigning URL only loads media; the poll timer starts later from
        // Play.
        player = new WMPLib.WindowsMediaPlayer();
        player.settings.autoStart = false;
        player.PlayStateChange += OnPlayStateChange;
    }

    private void OnPlayStateChange(int newState)
    {
        if (PlayStateChange != null)
            PlayStateChange(newState);
    }

    /// <summary>
    /// Set the window media player with a url.
    /// </summary>
    internal override void Open(string url)
    {
        // Reopening after Close clears the flag so a later release closes this player again.
        Disposed = false;
        if (this.player == null)
        {
            this.player = new WMPLib.WindowsMediaPlayer();
            player.settings.autoStart = false;                
            player.PlayStateChange += OnPlayStateChange;
        }
        
        // Stops current media before switching so the previous file does not keep playing.
        if (player.currentMedia != null)
        {
            this.player.controls.stop();
        }
        this.player.URL = url;
        // Starts polling immediately only if autostart was turned on through SetAutoStart.
        if (player.settings.autoStart == true && PollTimer.Enabled == false)
        {
            PollTimer.Enabled = true;
        }
    }

    internal override void Close()  // IDisposable Release offline media controls
    {
        if (player != null)
        {
            try
            {
                // Clearing URL before close releases the file handle the player otherwise keeps
                // open.
                player.URL = string.Empty; // dereference file to close to avoid unreleased file locks due to caching
                player.close();
            }
            catch (Exception)
            {
            }
            // Nulled so Open can recreate the player; other members besides CurrentUrl assume it
            // exists and throw after Close.
            player = null;
        }
        PollTimer.Enabled = false;
    }

    internal override void Play()
    {            
        this.player.controls.play();
        if (PollTimer.Enabled == false)
            PollTimer.Enabled = true;
    }

    internal override void Stop()
    {            
        this.player.controls.stop();
        if (PollTimer.Enabled == true)
            PollTimer.Enabled = false;
    }

    // Getter of current playing Url.
    internal override string CurrentUrl()
    {
        if (this.player == null)
            return null;

        return this.player.URL;
    }

    // Gets no. of seconds of current playing Url.
    internal override double Duration()
    {
        return this.player.controls.currentItem.duration;
    }

    // Gets current playing position of current url in no. seconds.
    internal override double GetPosition()
    {
        return this.player.controls.currentPosition;
    }

    // Sets current playing position of current url to given no. seconds.
    internal override void SetPosition(double newVal)
    {
        this.player.controls.currentPosition = newVal;
    }

    internal override PlaybackState GetPlayState()
    {
        // Relies on PlaybackState values matching the WMP play state numbers.
        return (PlaybackState)this.player.playState;
    }
    
    /// <summary>
    /// Pauses the WMP object.
    /// </summary>
    internal override void Pause()
    {
        // Polling stops on pause, so subscribers receive no ticks while paused even though the
        // base tick accepts that state.
        if (PollTimer.Enabled != false)
            PollTimer.Enabled = false;
        this.player.controls.pause();
    }

    /// <summary>
    /// Returns the volume.
    /// </summary>
    internal override int GetVolume()
    {
        return player.settings.volume;
    }

    /// <summary>
    /// Sets the volume.
    /// </summary>
    /// <param name="newVal"></param>
    internal override void SetVolume(int newVal)
    {
        player.settings.volume = newVal;
    }

    internal double GetPlaybackRate()
    {
        return player.settings.rate;
    }

    internal void SetPlaybackRate(double rate)
    {
        player.settings.rate = rate;
    }

    internal void SetAutoStart(bool autoStart)
    {
        player.settings.autoStart = autoStart;
    }

    /// <summary>
    /// Destructor for a Windows Media Player.
    /// </summary>
    ~WmpMediaPlayer()
    {
    }
}
