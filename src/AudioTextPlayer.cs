using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

internal sealed partial class AudioTextPlayer : UserControl
  {
    internal void SeekTo (int index)
    {
      // Answering No to the unsaved-changes prompt cancels the jump and leaves the labels
      // unchanged.
      MainForm mainForm = (MainForm) this.FindForm ();
      if (mainForm.GetEditorPanel ().HasUnsavedChanges () && MessageBox.Show (StringResources.LookupString (1782685864), StringResources.LookupString (1782685905), MessageBoxButtons.YesNo) == DialogResult.No)
        return;
      this.currentIndexLabel.Text = index.ToString ();
      this.totalCountLabel.Text = AppState.FindParentVersion (index).ToString ();
      try
      {
        // Playback is stopped before the new entry opens.
        if (this.engine.GetState () == PlaybackState.Paused || this.engine.GetState () == PlaybackState.Playing)
          this.StopPlayback (null, null);
        LogWriter.WriteLog (StringResources.LookupString (1782685752) + index + StringResources.LookupString (1782685728));
        Trace.WriteLine (StringResources.LookupString (1782685752) + index + StringResources.LookupString (1782685728));
        mainForm.OpenEntry (index);
        mainForm.SelectTab (ViewState.Editor);
        if (!mainForm.GetEditorPanel ().Enabled)
          mainForm.GetEditorPanel ().Enabled = true;
      }
      catch (Exception ex)
      {
        Logger.LogError (StringResources.LookupString (1782701141), ex);
        MessageBox.Show (ex.Message);
      }
    }

    /// <summary>
    /// Plays about four seconds centred on the current position. At position 10.0 it plays 8.0 to
    /// 12.0. At 1.5 the start of -0.5 becomes 0.2 and the end stays 3.5.
    /// </summary>
    internal void StartPlaybackWindow ()
    {
      double start = this.engine.GetPosition () - 2.0;
      double end = this.engine.GetPosition () + 2.0;
      if (start < 0.0)
        start = 0.2;
      if (end > this.engine.GetDuration ())
        end = this.engine.GetDuration () - 0.2;
      Trace.WriteLine (StringResources.LookupString (1782686636) + start + StringResources.LookupString (1782686619) + end);
      this.engine.SetPosition (start);
      // The timer is created once and reused. Its 4000 ms interval matches the four-second window.
      if (this.pollTimer == null)
      {
        this.pollTimer = new System.Windows.Forms.Timer ();
        this.pollTimer.Interval = 4000;
        this.pollTimer.Tick += new EventHandler (this.OnWindowTimerTick);
      }
      this.pollTimer.Start ();
      this.engine.Play ();
    }

    private void OnWindowTimerTick (object sender, EventArgs e)
    {
      // Stopping first makes each window fire only once.
      if (this.pollTimer != null)
        this.pollTimer.Stop ();
      if (this.engine != null)
      {
        this.engine.Pause ();
        Trace.WriteLine (StringResources.LookupString (1782686615) + this.engine.GetPosition ());
      }
      if (!this.controlsLocked)
      {
        foreach (Control control in this.Controls)
        {
          if (control is Button && control != this.lockButton)
            control.Enabled = true;
        }
        this.volumeTrack.Enabled = true;
      }
      else
      {
        // When locked, this clears the flag, steps back two seconds and replays. So the next tick
        // pauses and unlocks instead of looping again.
        Thread.Sleep (1000);
        this.controlsLocked = false;
        double position = this.engine.GetPosition () - 2.0;
        // At position 1.2 the target is -0.8, so playback restarts at 0.1 instead.
        if (position < 0.0)
          this.engine.SetPosition (0.1);
        else
          this.engine.SetPosition (position);
        this.StartPlaybackWindow ();
      }
    }
  }
