/*
 * A media-playing user control that also drives navigation in the editor. The constructor hooks
 * the player's play-state event and sets the tracking indexes to -1. SeekTo stops playback, opens
 * the chosen entry and switches to the editor. StartPlaybackWindow plays about four seconds around
 * the current position, and the timer tick then pauses and either re-enables buttons or, while
 * rewinding, steps back and plays another window.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

internal sealed partial class AudioTextPlayer : UserControl
  {
    internal AudioTextPlayer ()
    {
      // These child controls are created before InitializeComponent so they exist when it runs.
      this.versionSelector = new VersionSelector ();
      this.questionDetailPanel = new QuizPanel ();
      this.textPane = new RichTextPane ();
      InitializeComponent ();
      this.player = new WmpMediaPlayer ();
      this.player.PlayStateChange += new WMPLib._WMPOCXEvents_PlayStateChangeEventHandler (this.MediaPlayer_PlayStateChange);
      this.buttonImages = new System.Resources.ResourceManager (typeof (AudioTextPlayer));
      // The start values that ResetState gives between documents.
      this.activeQuestions = new System.Collections.ArrayList ();
      this.prevLineIndex = -1;
      this.currentQuestionIndex = -1;
      this.currentAnchorIndex = -1;
      this.playerDuration = -1;
      this.prevTranslationIndex = -1;
      this.nextLineIndex = -1;
    }

    internal void SeekTo (int index)
    {
      MainForm mainForm = (MainForm) this.FindForm ();
      // If segments are checked, the user must confirm; answering No returns before any label or
      // playback changes.
      if (mainForm.GetEditorPanel ().HasCheckedSegments () && MessageBox.Show (StringResources.LookupString (1782685864), StringResources.LookupString (1782685905), MessageBoxButtons.YesNo) == DialogResult.No)
        return;
      this.positionLabel.Text = index.ToString ();
      this.timeLabel2.Text = AppState.FindParentVersion (index).ToString ();
      try
      {
        // Playing or paused media is stopped through OnPlayerStopped, with null arguments, before
        // the entry is opened.
        if (this.player.GetPlayState () == PlaybackState.Paused || this.player.GetPlayState () == PlaybackState.Playing)
          this.OnPlayerStopped (null, null);
        LogWriter.WriteLog (StringResources.LookupString (1782685752) + index + StringResources.LookupString (1782685728));
        Trace.WriteLine (StringResources.LookupString (1782685752) + index + StringResources.LookupString (1782685728));
        mainForm.OpenEntry (index);
        mainForm.SelectTab (ViewState.Editor);
        if (!mainForm.GetEditorPanel ().Enabled)
          mainForm.GetEditorPanel ().Enabled = true;
      }
      catch (Exception ex)
      {
        // Failures are logged and shown rather than rethrown, and the labels set above keep their
        // new values.
        Logger.LogError (StringResources.LookupString (1782701141), ex);
        MessageBox.Show (ex.Message);
      }
    }

    internal void StartPlaybackWindow ()
    {
      // The window spans two seconds either side of the current position; at position 1.0, start
      // becomes -1.0 and is clamped to 0.2.
      double start = this.player.GetPosition () - 2.0;
      double end = this.player.GetPosition () + 2.0;
      if (start < 0.0)
        start = 0.2;
      if (end > this.player.Duration ())
        end = this.player.Duration () - 0.2;
      Trace.WriteLine (StringResources.LookupString (1782686636) + start + StringResources.LookupString (1782686619) + end);
      this.player.SetPosition (start);
      // The timer is created once and then reused. Its 4000 ms interval matches the window length,
      // and the tick handler stops it so it fires once per window.
      if (this.windowTimer == null)
      {
        this.windowTimer = new System.Windows.Forms.Timer ();
        this.windowTimer.Interval = 4000;
        this.windowTimer.Tick += new EventHandler (this.OnWindowTimerTick);
      }
      this.windowTimer.Start ();
      this.player.Play ();
    }

    private void OnWindowTimerTick (object sender, EventArgs e)
    {
      if (this.windowTimer != null)
        this.windowTimer.Stop ();
      if (this.player != null)
      {
        this.player.Pause ();
        Trace.WriteLine (StringResources.LookupString (1782686615) + this.player.GetPosition ());
      }
      if (!this.isRewinding)
      {
        foreach (Control control in this.Controls)
        {
          if (control is Button && control != this.excludedButton)
            control.Enabled = true;
        }
        this.resumeButton.Enabled = true;
      }
      else
      {
        // While rewinding, the tick blocks the UI thread for one second and steps back two seconds
        // with a floor of 0.1. StartPlaybackWindow then subtracts two more: a pause at 10.0 sets
        // 8.0, and the next window starts at 6.0.
        Thread.Sleep (1000);
        this.isRewinding = false;
        double position = this.player.GetPosition () - 2.0;
        if (position < 0.0)
          this.player.SetPosition (0.1);
        else
          this.player.SetPosition (position);
        this.StartPlaybackWindow ();
      }
    }
  }
