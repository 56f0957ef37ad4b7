/*
 * Shows one subtitle line's audio as a waveform and lets the user edit timing around a clicked
 * cursor column. SetSegment stores the line and marks the cached bitmap stale. The paint handler
 * rebuilds the min/max columns only when that flag is set or the width changes, then draws the
 * cursor, a duration marker and the index label on every paint. Context menu handlers turn the
 * cursor column into seconds through samplesPerPixel and the audio rate, then change this line or
 * its neighbours through the list view three parents up, or start timed playback. MarkerSpan scans
 * text for choice letters, prefixed markers and bracketed tags, recording where each starts.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Collections;
using System.Windows.Forms;

sealed class WaveformControl :  UserControl
{
	private  Container components;
	private MenuItem splitMenuItem;
	private MenuItem mergeMenuItem;
	private MenuItem separator2MenuItem;
	private ContextMenu contextMenu;
	/// <summary>
	/// Off-screen copy of the waveform, sized to the visible clip; recreated when the width changes
	/// and reused across paints while needsRedraw is false.
	/// </summary>
	private Bitmap bufferBitmap;
	private Graphics bufferGraphics;
	private MenuItem playMenuItem;
	/// <summary>
	/// Created on first playback and reused afterwards; its interval is the playback length in
	/// milliseconds.
	/// </summary>
	private System.Windows.Forms.Timer playbackTimer;
	private SubtitleLine segment;
	/// <summary>
	/// Number of audio samples folded into one pixel column; at 80, column 3 covers samples 240 to
	/// 319 after the segment start.
	/// </summary>
	private int samplesPerPixel = 80;
	/// <summary>
	/// Pixel column of the last left click, -1 until one is made; the handlers treat negative
	/// values as no cursor.
	/// </summary>
	private int cursorX = -1;
	/// <summary>
	/// First sample index of the segment, recomputed from its start time on each full redraw.
	/// </summary>
	private long startSample = -1;
	/// <summary>
	/// Full span of sample values mapped onto the control height; with 32768, values from -16384 to
	/// 16384 fill it from bottom to top.
	/// </summary>
	private int amplitudeRange = 32768;
	private int segmentIndex;
	private bool needsRedraw;
	private MenuItem setEndMenuItem;
	/// <summary>
	/// Set only while a playback is open; null tells StartPlayback to open a new player.
	/// </summary>
	private AudioPlayer player;
	private MenuItem separator4MenuItem;
	private MenuItem infoMenuItem;
	private bool contextMenuLocked;
	private MenuItem repeatMenuItem;
	/// <summary>
	/// Set by the repeat menu item so the timer tick that ends the current playback plays the
	/// segment once more.
	/// </summary>
	private bool repeatPending;
	private MenuItem moveTextMenuItem;
	private MenuItem moveEndMenuItem;
	private MenuItem moveStartMenuItem;
	private MenuItem separator3MenuItem;
	private MenuItem playToCursorMenuItem;
	private MenuItem distributeTextMenuItem;
	private MenuItem separator1MenuItem;
	internal WaveformControl()
	{
		InitializeComponent();
	}
	/// <summary>
	/// Stops playback and frees the paint buffer whether or not disposing is set; the designer
	/// components are freed only when disposing.
	/// </summary>
	protected override void Dispose(bool disposing) {
		StopPlayback();
		if (bufferBitmap != null) {
			bufferBitmap.Dispose();
		}
		if (bufferGraphics != null) {
			bufferGraphics.Dispose();
		}
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
		bufferBitmap = null;
		bufferGraphics = null;
	}
	/// <summary>
	/// Dropping the reference makes the next StartPlayback open a fresh player; the timer is left
	/// as it is.
	/// </summary>
	internal void StopPlayback() {
		if (player != null) {
			player.ReleaseAll();
		}
		player=null;
	}
	/// <summary>
	/// Plays length seconds of the source audio from start (in seconds), opening
	/// AppState.sourceOrigin if no player is open and otherwise repositioning the open one. The
	/// timer interval is length × 1000 ms, so a length of 1.5 ends playback in OnPlaybackTimerTick
	/// after 1500 ms. A negative start returns silently; a start at or past the audio's duration
	/// returns after a message. Exceptions are logged with the segment index and audio path instead
	/// of being thrown.
	/// </summary>
	internal void StartPlayback(double start, double length) {
		try {
			// Keeps the timer interval positive: 0.1 s gives 100 ms.
			if (length == 0) {
				length = 0.1;
			}
			if (player==null) {
				player =new AudioPlayer();
				player.Open(AppState.sourceOrigin);
				if (start >= 0) {
					if (segment.Audio().Duration() <= start) {
						 MessageBox.Show(StringResources.LookupString(1782622324));
						return;
					}
					player.SetPosition(start);
				}
				else {
					return;
				}
				// The timer and its Tick handler are set up only once; later calls just reset the
				// interval and re-enable it, so the handler is attached a single time.
				if (playbackTimer == null) {
					playbackTimer = new System.Windows.Forms.Timer();
					playbackTimer.Interval = (int)(length * 1000);
					playbackTimer.Tick += this.OnPlaybackTimerTick;
					playbackTimer.Start();
				}
				else {
					playbackTimer.Interval = (int)(length * 1000);
					playbackTimer.Enabled = true;
				}
				((PlayerBase)player).Play();
			}
			else {
				// Same checks as above, applied to the player that is already open.
				if (start >= 0) {
					if (segment.Audio().Duration() <= start) {
						 MessageBox.Show(StringResources.LookupString(1782622324));
						return;
					}
					player.SetPosition(start);
				}
				else {
					return;
				}
				if (playbackTimer == null) {
					playbackTimer = new System.Windows.Forms.Timer();
					playbackTimer.Interval = (int)(length * 1000);
					playbackTimer.Tick += this.OnPlaybackTimerTick;
					playbackTimer.Start();
				}
				else {
					playbackTimer.Interval = (int)(length * 1000);
					playbackTimer.Enabled = true;
				}
				((PlayerBase)player).Play();
			}
		}
		catch (Exception ex) {
			Logger.Log(ex.Message + StringResources.LookupString(1782621185) + segmentIndex + StringResources.LookupString(1782621306) + segment.Audio().GetPath(), ex.StackTrace);
		}
	}
   /// <summary>
   /// Ends a timed playback by stopping the timer and releasing the player. When a repeat is
   /// pending it waits one second, clears the flag and plays the whole segment again; clearing
   /// first makes that replay the last one.
   /// </summary>
   private void OnPlaybackTimerTick(Object sender, EventArgs args) {
      if (playbackTimer != null) playbackTimer.Stop();
	  if (player != null) {
		  player.ReleaseAll();
	  }
	  player = null;
      if (repeatPending) {
         Thread.Sleep(1000);
         repeatPending = false;
         StartPlayback(segment.StartTime(), segment.Duration());
      }
   }
	   /// <summary>
	   /// Builds the context menu in display order, items at positions 0 to 14 with the separator
	   /// items at 2, 6, 9 and 13 sharing one text resource and having no Click handler. It then
	   /// wires each other item to its handler and hooks the paint, mouse-down and resize handlers.
	   /// </summary>
	   private void InitializeComponent()  {
      contextMenu = new ContextMenu();
      splitMenuItem = new MenuItem();
      mergeMenuItem = new MenuItem();
      setEndMenuItem = new MenuItem();
      moveStartMenuItem = new MenuItem();
      moveEndMenuItem = new MenuItem();
      separator2MenuItem = new MenuItem();
      distributeTextMenuItem = new MenuItem();
      moveTextMenuItem = new MenuItem();
      separator3MenuItem = new MenuItem();
      playMenuItem = new MenuItem();
      repeatMenuItem = new MenuItem();
      playToCursorMenuItem = new MenuItem();
      separator4MenuItem = new MenuItem();
      infoMenuItem = new MenuItem();
      separator1MenuItem = new MenuItem();
      SuspendLayout();
      contextMenu.MenuItems.AddRange(new MenuItem[]{setEndMenuItem, splitMenuItem, separator1MenuItem, mergeMenuItem, moveStartMenuItem, moveEndMenuItem, separator2MenuItem, distributeTextMenuItem, moveTextMenuItem, separator3MenuItem, playMenuItem, repeatMenuItem, playToCursorMenuItem, separator4MenuItem, infoMenuItem});
      splitMenuItem.Index = 1;
      splitMenuItem.Text = StringResources.LookupString(1782621293);
      splitMenuItem.Click +=this.SplitAtCursor;
      mergeMenuItem.Index = 3;
      mergeMenuItem.Text = StringResources.LookupString(1782621278);
      mergeMenuItem.Click +=this.MergeWithNext;
      setEndMenuItem.Index = 0;
      setEndMenuItem.Text = StringResources.LookupString(1782622131);
      setEndMenuItem.Click +=this.SetEndAtCursor;
      moveStartMenuItem.Index = 4;
      moveStartMenuItem.Text = StringResources.LookupString(1782622118);
      moveStartMenuItem.Click +=this.MoveStartToCursor;
      moveEndMenuItem.Index = 5;
      moveEndMenuItem.Text = StringResources.LookupString(1782622172);
      moveEndMenuItem.Click +=this.MoveEndToCursor;
      separator2MenuItem.Index = 6;
      separator2MenuItem.Text = StringResources.LookupString(1782709640);
      distributeTextMenuItem.Index = 7;
      distributeTextMenuItem.Text = StringResources.LookupString(1782621969);
      distributeTextMenuItem.Click +=this.DistributeText;
      moveTextMenuItem.Index = 8;
      moveTextMenuItem.Text = StringResources.LookupString(1782622025);
      moveTextMenuItem.Click +=this.MoveTextToSegment;
      separator3MenuItem.Index = 9;
      separator3MenuItem.Text = StringResources.LookupString(1782709640);
      playMenuItem.Index = 10;
      playMenuItem.Text = StringResources.LookupString(1782621867);
      playMenuItem.Click +=this.PlaySegment;
      repeatMenuItem.Index = 11;
      repeatMenuItem.Text = StringResources.LookupString(1782621851);
      repeatMenuItem.Click +=this.PlayRepeated;
      playToCursorMenuItem.Index = 12;
      playToCursorMenuItem.Text = StringResources.LookupString(1782621834);
      playToCursorMenuItem.Click +=this.PlayToCursor;
      separator4MenuItem.Index = 13;
      separator4MenuItem.Text = StringResources.LookupString(1782709640);
      infoMenuItem.Index = 14;
      infoMenuItem.Text = StringResources.LookupString(1782621942);
      infoMenuItem.Click +=this.ShowInfo;
      separator1MenuItem.Index = 2;
      separator1MenuItem.Text = StringResources.LookupString(1782709640);
      BackColor = Color.White;
      ContextMenu = contextMenu;
      Name = StringResources.LookupString(1782621912);
      Size = new Size(200, 76);
      Paint +=this.OnPaintWaveform;
      MouseDown +=this.OnMouseDownWaveform;
      SizeChanged +=this.OnSizeChangedWaveform;
      ResumeLayout(false);
   }
	/// <summary>
	/// Marks the buffer stale so the next paint resamples the new line's audio, then repaints at
	/// once.
	/// </summary>
	internal void SetSegment(SubtitleLine line) {
		segment = line;
		needsRedraw = true;
		this.Refresh();
	}
	internal SubtitleLine GetSegment() {
		 return segment;
	}
	internal bool IsContextMenuLocked()  {
		 return contextMenuLocked;
	}
	/// <summary>
	/// While locked the control has no context menu, so right clicks show nothing; unlocking
	/// restores the same menu instance built in InitializeComponent.
	/// </summary>
	internal void SetContextMenuLocked(bool locked)  {
		contextMenuLocked = locked;
		if (contextMenuLocked) {
			ContextMenu = null;
		}
		else {
			ContextMenu = contextMenu;
		}
	}
	internal int GetSamplesPerPixel()  {
		 return samplesPerPixel;
	}
	/// <summary>
	/// Does not set needsRedraw, so the cached waveform keeps its old scale until the next
	/// SetSegment or resize, while the duration marker and the cursor-to-time conversions use the
	/// new value at once.
	/// </summary>
	internal void SetSamplesPerPixel(int value)  {
		samplesPerPixel = value;
	}
	internal int GetSegmentIndex()  {
		 return segmentIndex;
	}
	/// <summary>
	/// Repaints without marking the buffer stale, since only the index label drawn over the bitmap
	/// changes.
	/// </summary>
	internal void SetSegmentIndex(int index) {
		segmentIndex = index;
		this.Refresh();
	}
	   /// <summary>
	   /// Draws in two layers: the cached waveform bitmap, and overlays drawn straight onto the
	   /// screen on every paint. Each bitmap column i stands for samples i × samplesPerPixel up to
	   /// (i + 1) × samplesPerPixel − 1 after startSample, drawn as a vertical line from their
	   /// minimum to their maximum.
	   /// </summary>
	   private void OnPaintWaveform(Object sender, PaintEventArgs args) {
      if (segment == null) return;
      Graphics graphics = args.Graphics;
      Pen durationPen = new Pen(Color.Green);
      Pen axisPen = null;
      Pen originPen = null;
      Font font = new Font(StringResources.LookupString(1782621440), 8);
      SolidBrush textBrush = new SolidBrush(Color.Black);
      Pen cursorPen = null;
      RectangleF bounds = graphics.VisibleClipBounds;
      // Only widths are compared, so a change in height alone keeps the old bitmap size.
      if (bufferBitmap == null || bufferGraphics.VisibleClipBounds.Width != graphics.VisibleClipBounds.Width) {
         if (bufferBitmap != null) bufferBitmap.Dispose();
         if (bufferGraphics != null) bufferGraphics.Dispose();
         bufferBitmap = null;
         bufferGraphics = null;
         bufferBitmap = new Bitmap((int)bounds.Width, (int)bounds.Height);
         bufferGraphics = Graphics.FromImage(bufferBitmap);
         needsRedraw = true;
      }
      if (needsRedraw) {
         SolidBrush backgroundBrush = new SolidBrush(Color.White);
         bufferGraphics.FillRectangle(backgroundBrush, bufferGraphics.VisibleClipBounds);
         backgroundBrush.Dispose();
         backgroundBrush = null;
         int halfRange = amplitudeRange / 2;
         int midY = (int)bounds.Height / 2;
         // Seconds times rate gives the first sample; e.g. 2.5 s at 8000 Hz starts at sample
         // 20000.
         startSample = (long)(segment.StartTime() * segment.Audio().RateHz());
         axisPen=new Pen(Color.Black);
         bufferGraphics.DrawLine(axisPen, 0, bounds.Height / 2, bounds.Width, bounds.Height / 2);
         // The buffer is flipped vertically so larger sample values are drawn higher; the flip of an
         // earlier redraw is undone first.
         bufferGraphics.ResetTransform();
         bufferGraphics.TranslateTransform(0, bounds.Height);
         bufferGraphics.ScaleTransform(1, -1);
         originPen=new Pen(Color.Red);
         // After the flip, this red line marks the left edge where the segment starts.
         bufferGraphics.DrawLine(originPen, 0, 0, 0, bounds.Height);
         // This returns from the whole handler, so this paint copies nothing to the screen and
         // needsRedraw stays set.
         if (samplesPerPixel <= 1) return;
         for (int i = 0; i < bounds.Width; i++) {
            // Sentinels beyond the drawn range, so the first sample read replaces both.
            int high = -999999999;
            int low = 999999999;
            for (int j = i * samplesPerPixel; j < samplesPerPixel * (i + 1); j++) {
               long sampleIndex = startSample + j;
               // Stops the column at the end of the sample array.
               if (sampleIndex >= segment.Audio().Samples().Length) break;
               try {
                  if (segment.Audio().Samples()[sampleIndex] > high) high = segment.Audio().Samples()[sampleIndex];
                  if (segment.Audio().Samples()[sampleIndex] < low) low = segment.Audio().Samples()[sampleIndex];
               } catch (IndexOutOfRangeException indexOutOfRangeException) {
                  Logger.Log(StringResources.LookupString(1782621564), indexOutOfRangeException);
                  Console.Error.WriteLine(indexOutOfRangeException.StackTrace);
                  MessageBox.Show(StringResources.LookupString(1782656019) + sampleIndex + StringResources.LookupString(1782621533) + segment.Audio().Samples().Length + StringResources.LookupString(1782621516));
               }
            }
            // Maps values onto rows of the flipped buffer: with range 32768 and height 76, a peak
            // of 8192 gives (8192 + 16384) × 76 / 32768 = 57, above the middle row 38.
            int topY = (int)((high + halfRange) * bounds.Height / amplitudeRange);
            int bottomY = (int)((low + halfRange) * bounds.Height / amplitudeRange);
            // A column wholly below zero is drawn from its minimum up to the middle row, and one
            // wholly above zero from the middle up to its maximum, so these columns meet the axis.
            if (high < 0) {
               topY = midY;
            } else if (low > 0) {
               bottomY = midY;
            }
            bufferGraphics.DrawLine(axisPen, i, bottomY, i, topY);
         }
      }
      // The overlays below are drawn on the screen graphics, which are not flipped.
      graphics.DrawImage(bufferBitmap, 0, 0);
      // A cursor in column 0 is not drawn.
      if (cursorX > 0) {
         cursorPen = new Pen(Color.Blue, 2);
         graphics.DrawLine(cursorPen, cursorX, 0, cursorX, bounds.Height);
      }
      // Duration in samples over samples per pixel gives the column of the spoken part's end; e.g.
      // 1.2 s at 8000 Hz and 80 samples per pixel gives 9600 / 80 = column 120. The marker covers
      // the top half only.
      int durationX = (int)(segment.Duration() * segment.Audio().RateHz() / samplesPerPixel);
      graphics.DrawLine(durationPen, durationX, 0, durationX, bounds.Height / 2);
      graphics.DrawString(StringResources.LookupString(1782621902) + segmentIndex, font, textBrush, 5, 2);
      durationPen.Dispose();
      durationPen = null;
      if (axisPen != null) {
         axisPen.Dispose();
         axisPen = null;
      }
      if (originPen != null) {
         originPen.Dispose();
         originPen = null;
      }
      font.Dispose();
      textBrush.Dispose();
      textBrush = null;
      font = null;
      if (cursorPen != null) {
         cursorPen.Dispose();
         cursorPen = null;
      }
      needsRedraw = false;
   }
	   private void PlaySegment(Object sender, EventArgs args) {
	      StartPlayback(segment.StartTime(), segment.Duration());
	   }
   /// <summary>
   /// Works on the list view three parents up. It checks that the layout still holds this line at
   /// segmentIndex, does nothing for the last line, and stops when the two lines together carry
   /// more than one scored OptionsQuestion. It then passes this line and its index to ShiftSection,
   /// promotes its span to the front, clears the editor at this index and disposes this control.
   /// </summary>
   private void MergeWithNext(Object sender, EventArgs args)  {
      RecordListView control = (RecordListView)Parent.Parent.Parent;
      // Reference comparison: if the layout no longer holds this line at this index, a message is
      // shown and nothing is edited.
      if (control.GetLayout().GetLines()[segmentIndex] != segment) {
         MessageBox.Show(StringResources.LookupString(1782653235));
         return;
      }
      if (segmentIndex == control.GetLayout().GetLines().Length - 1) return;
      int scoredCount = 0;
      SubtitleLine line = control.GetLayout().GetLines()[segmentIndex];
      if (line.Elements() != null) {
         for (int i = 0; i < line.Elements().Count; i++) {
            if (line.Elements()[i] is OptionsQuestion) {
               OptionsQuestion question = (OptionsQuestion)line.Elements()[i];
               if (question.HasScore) scoredCount++;
            }
         }
      }
      line = control.GetLayout().GetLines()[segmentIndex + 1];
      if (line.Elements() != null) {
         for (int j = 0; j < line.Elements().Count; j++) {
            if (line.Elements()[j] is OptionsQuestion) {
               OptionsQuestion question = (OptionsQuestion)line.Elements()[j];
               if (question.HasScore) scoredCount++;
            }
         }
      }
      // One scored question on each line gives a count of 2 and stops here.
      if (scoredCount > 1) {
         MessageBox.Show(StringResources.LookupString(1782621752));
         return;
      }
      control.ShiftSection(segment, segmentIndex);
      segment.PromoteSpanToFront();
      SequenceEditor editor = control.FindCell(segmentIndex);
      editor.ClearEntries();
      // Dispose also stops any playback from this control.
      Dispose();
   }
   /// <summary>
   /// Splits at the cursor converted to seconds from the segment start; e.g. column 300 at 80
   /// samples per pixel and 8000 Hz gives 3 s. Inside the spoken duration, the first part ends
   /// there with no gap and the second takes the rest plus the old trailing gap. Inside the gap,
   /// the first part keeps the full duration with a gap up to the split, and the second has zero
   /// duration. The first part keeps the annotation and elements; the second starts with empty
   /// text.
   /// </summary>
   private void SplitAtCursor(Object sender, EventArgs args) {
      // Here column 0 also counts as no cursor.
      if (cursorX <= 0) {
         MessageBox.Show(StringResources.LookupString(1782621823));
         return;
      }
      SubtitleLine firstPart = null;
      SubtitleLine secondPart = null;
      try {
         double splitTime = cursorX * samplesPerPixel / segment.Audio().RateHz();
         if (splitTime <= segment.Duration()) {
            firstPart = new SubtitleLine(segment.StartTime(), splitTime, 0, segment.Audio());
            secondPart = new SubtitleLine(firstPart.EndTime(), segment.Duration() - splitTime, segment.TrailingGap(), segment.Audio());
            firstPart.Annotation(segment.Annotation());
            secondPart.Annotation("");
            firstPart.Elements(segment.Elements());
         } else {
            firstPart = new SubtitleLine(segment.StartTime(), segment.Duration(), splitTime - segment.Duration(), segment.Audio());
            secondPart = new SubtitleLine(firstPart.EndTime(), 0, segment.EndTime() - firstPart.EndTime(), segment.Audio());
            firstPart.Annotation(segment.Annotation());
            secondPart.Annotation("");
            firstPart.Elements(segment.Elements());
         }
         RecordListView control = (RecordListView)Parent.Parent.Parent;
         control.ReplaceSection(segment, firstPart, secondPart, segmentIndex);
      } catch (Exception exception) {
         // The message box shows only the error; the logged text also gets both parts, or a
         // placeholder for any part not yet built.
         StringBuilder stringBuilder = new StringBuilder(100);
         stringBuilder.Append(StringResources.LookupString(1782621790) + exception.Message);
         MessageBox.Show(stringBuilder.ToString());
         if (firstPart != null) {
            stringBuilder.Append(StringResources.LookupString(1782620607) + firstPart);
         } else {
            stringBuilder.Append(StringResources.LookupString(1782620584));
         }
         if (secondPart != null) {
            stringBuilder.Append(StringResources.LookupString(1782620569) + secondPart);
         } else {
            stringBuilder.Append(StringResources.LookupString(1782620564));
         }
         Logger.Log(StringResources.LookupString(1782621790) + exception.Message, exception.StackTrace + stringBuilder);
      }
   }
   /// <summary>
   /// Only a left click on a line that has audio moves the cursor; the repaint redraws just the
   /// overlays.
   /// </summary>
   private void OnMouseDownWaveform(Object sender, MouseEventArgs args) {
      if (segment == null) return;
      if (segment.Audio() == null) return;
      if (args.Button == MouseButtons.Left) {
         cursorX = args.X;
         this.Refresh();
      }
   }
   /// <summary>
   /// Moves the end of the spoken part to the cursor while keeping duration plus trailing gap
   /// unchanged; e.g. 4 s plus a 1 s gap with the cursor at 3 s becomes 3 s plus a 2 s gap.
   /// </summary>
   private void SetEndAtCursor(Object sender, EventArgs args) {
      if (cursorX < 0) {
         MessageBox.Show(StringResources.LookupString(1782621823));
         return;
      }
      double totalLength = segment.Duration() + segment.TrailingGap();
      segment.Duration(cursorX * samplesPerPixel / segment.Audio().RateHz());
      segment.TrailingGap(totalLength - segment.Duration());
      this.Refresh();
   }
   private void ShowInfo(Object sender, EventArgs args) {
      StringBuilder stringBuilder = new StringBuilder(100);
      stringBuilder.Append(StringResources.LookupString(1782620549)).Append(segment.Duration()).Append(StringResources.LookupString(1782620649)).Append(segment.Duration() + segment.TrailingGap());
      stringBuilder.Append(StringResources.LookupString(1782620639)).Append(Width).Append(StringResources.LookupString(1782620609)).Append(samplesPerPixel);
      MessageBox.Show(stringBuilder.ToString());
   }
   /// <summary>
   /// The flag is set before playback starts, so the tick that ends it replays the segment.
   /// </summary>
   private void PlayRepeated(Object sender, EventArgs args) {
      repeatPending = true;
      StartPlayback(segment.StartTime(), segment.Duration());
   }
   private void OnSizeChangedWaveform(Object sender, EventArgs args) {
      needsRedraw = true;
      this.Refresh();
   }
   /// <summary>
   /// Moves this line's annotation into the editor at a line number the user types. Empty or
   /// whitespace text, an empty entry or a non-number stops after a message; otherwise this line's
   /// editor is cleared and the text is inserted into the target editor along with this line's
   /// index.
   /// </summary>
   private void MoveTextToSegment(Object sender, EventArgs args) {
      string value = segment.Annotation();
      if (string.IsNullOrEmpty(value)) {
         MessageBox.Show(StringResources.LookupString(1782620456));
         return;
      }
      if (value.Trim().Length == 0) {
         MessageBox.Show(StringResources.LookupString(1782620456));
         return;
      }
      int targetIndex = -1;
      TextInputDialog dialog = new TextInputDialog();
      dialog.SetPrompt(StringResources.LookupString(1782620536));
      if (dialog.ShowDialog() == DialogResult.OK) {
         string s = dialog.GetText().Trim();
         try {
            if (s.Length > 0) targetIndex = int.Parse(s);
            else {
               MessageBox.Show(StringResources.LookupString(1782620491));
               return;
            }
         } catch (FormatException) {
            MessageBox.Show(StringResources.LookupString(1782620305));
            return;
         }
         RecordListView control = (RecordListView)Parent.Parent.Parent;
         SequenceEditor targetEditor = control.FindCell(targetIndex);
         // The direct parent is cast to this line's SequenceEditor.
         SequenceEditor ownEditor = (SequenceEditor)Parent;
         ownEditor.ClearText();
         targetEditor.InsertText(segmentIndex, value);
      }
   }
   /// <summary>
   /// Moves this line's start by handing time to the previous line. The shift is the cursor offset
   /// in seconds; e.g. column 100 at 80 samples per pixel and 8000 Hz gives 1 s. The previous
   /// line's duration absorbs its own gap plus the shift, and this line starts at the previous
   /// line's new end, keeps the end time it had and loses its gap. Both rows are rebuilt, and a
   /// message confirms.
   /// </summary>
   private void MoveStartToCursor(Object sender, EventArgs args) {
      if (cursorX < 0) {
         MessageBox.Show(StringResources.LookupString(1782621823));
         return;
      }
      double shift = cursorX * samplesPerPixel / segment.Audio().RateHz();
      RecordListView control = (RecordListView)Parent.Parent.Parent;
      if (control.GetLayout().GetLines()[segmentIndex] != segment) {
         MessageBox.Show(StringResources.LookupString(1782653235));
         return;
      }
      // The first line has no previous line to take time from.
      if (segmentIndex == 0) return;
      SubtitleLine previous = control.GetLayout().GetLines()[segmentIndex - 1];
      previous.Duration(previous.Duration() + previous.TrailingGap() + shift);
      previous.TrailingGap(0);
      double endTime = segment.EndTime();
      segment.StartTime(previous.EndTime());
      segment.TrailingGap(0);
      segment.Duration(endTime - segment.StartTime());
      ItemPanel ownPanel = control.FindRowPanel(segmentIndex);
      ItemPanel otherPanel = control.FindRowPanel(segmentIndex - 1);
      // When both lines sit in one panel it is rebuilt once over its first to last editor's step
      // indexes; otherwise each panel is rebuilt over its own range.
      if (otherPanel == ownPanel) {
         SequenceEditor firstEditor = (SequenceEditor)ownPanel.Controls[0];
         SequenceEditor lastEditor = (SequenceEditor)ownPanel.Controls[ownPanel.Controls.Count - 1];
         ownPanel.AddItems(firstEditor.GetStepIndex(), lastEditor.GetStepIndex(), control.GetLayout().GetLines());
      } else {
         SequenceEditor firstEditor = (SequenceEditor)ownPanel.Controls[0];
         SequenceEditor lastEditor = (SequenceEditor)ownPanel.Controls[ownPanel.Controls.Count - 1];
         ownPanel.AddItems(firstEditor.GetStepIndex(), lastEditor.GetStepIndex(), control.GetLayout().GetLines());
         firstEditor = (SequenceEditor)otherPanel.Controls[0];
         lastEditor = (SequenceEditor)otherPanel.Controls[otherPanel.Controls.Count - 1];
         otherPanel.AddItems(firstEditor.GetStepIndex(), lastEditor.GetStepIndex(), control.GetLayout().GetLines());
      }
      MessageBox.Show(StringResources.LookupString(1782620292));
   }
   /// <summary>
   /// Moves this line's end by handing time to the next line. The shift runs from the cursor to the
   /// control's right edge, not to the duration marker; e.g. width 200 with the cursor at 100, 80
   /// samples per pixel and 8000 Hz gives 1 s. This line becomes duration plus gap minus shift with
   /// no gap, and the next line starts at this line's new end, lengthened by the shift.
   /// </summary>
   private void MoveEndToCursor(Object sender, EventArgs args) {
      if (cursorX < 0) {
         MessageBox.Show(StringResources.LookupString(1782621823));
         return;
      }
      double shift = (Width - cursorX) * samplesPerPixel / segment.Audio().RateHz();
      RecordListView control = (RecordListView)Parent.Parent.Parent;
      if (control.GetLayout().GetLines()[segmentIndex] != segment) {
         MessageBox.Show(StringResources.LookupString(1782653235));
         return;
      }
      // The last line has no next line to receive time.
      if (segmentIndex == control.GetLayout().GetLines().Length - 1) return;
      segment.Duration(segment.Duration() + segment.TrailingGap() - shift);
      segment.TrailingGap(0);
      SubtitleLine next = control.GetLayout().GetLines()[segmentIndex + 1];
      next.StartTime(segment.EndTime());
      next.Duration(next.Duration() + shift);
      ItemPanel ownPanel = control.FindRowPanel(segmentIndex);
      ItemPanel otherPanel = control.FindRowPanel(segmentIndex + 1);
      if (otherPanel == ownPanel) {
         SequenceEditor firstEditor = (SequenceEditor)ownPanel.Controls[0];
         SequenceEditor lastEditor = (SequenceEditor)ownPanel.Controls[ownPanel.Controls.Count - 1];
         ownPanel.AddItems(firstEditor.GetStepIndex(), lastEditor.GetStepIndex(), control.GetLayout().GetLines());
      } else {
         SequenceEditor firstEditor = (SequenceEditor)ownPanel.Controls[0];
         SequenceEditor lastEditor = (SequenceEditor)ownPanel.Controls[ownPanel.Controls.Count - 1];
         ownPanel.AddItems(firstEditor.GetStepIndex(), lastEditor.GetStepIndex(), control.GetLayout().GetLines());
         firstEditor = (SequenceEditor)otherPanel.Controls[0];
         lastEditor = (SequenceEditor)otherPanel.Controls[otherPanel.Controls.Count - 1];
         otherPanel.AddItems(firstEditor.GetStepIndex(), lastEditor.GetStepIndex(), control.GetLayout().GetLines());
      }
      MessageBox.Show(StringResources.LookupString(1782620292));
   }
   /// <summary>
   /// Plays from the segment start up to the cursor; column 0 gives a length of 0, which
   /// StartPlayback turns into 0.1 s.
   /// </summary>
   private void PlayToCursor(Object sender, EventArgs args) {
      if (cursorX < 0) {
         MessageBox.Show(StringResources.LookupString(1782621823));
         return;
      }
      double length = cursorX * samplesPerPixel / segment.Audio().RateHz();
      StartPlayback(segment.StartTime(), length);
   }
   /// <summary>
   /// Spreads this line's annotation over this line and the following lines whose annotation is
   /// empty or whitespace, in proportion to duration. The first loop sums durations and finds the
   /// last line of that run. The second gives each editor about duration × characters-per-second
   /// characters, extended to the next whitespace so words stay whole.
   /// </summary>
   private void DistributeText(Object sender, EventArgs args) {
      string value = segment.Annotation();
      if (string.IsNullOrEmpty(value)) {
         MessageBox.Show(StringResources.LookupString(1782620456));
         return;
      }
      if (value.Trim().Length == 0) {
         MessageBox.Show(StringResources.LookupString(1782620456));
         return;
      }
      int lastIndex = 0;
      RecordListView control = (RecordListView)Parent.Parent.Parent;
      double totalDuration = segment.Duration();
      for (int i = segmentIndex + 1; i < control.GetLayout().GetLines().Length; i++) {
         SubtitleLine line = control.GetLayout().GetLines()[i];
         if (string.IsNullOrEmpty(line.Annotation())) {
            totalDuration += line.Duration();
            lastIndex = i;
            continue;
         }
         if (line.Annotation().Trim().Length != 0) break;
         lastIndex = i;
         totalDuration += line.Duration();
      }
      // E.g. 120 characters over 4 s of total duration gives 30 characters per second, so a 1.5 s
      // line gets about 45.
      double charsPerSecond = segment.Annotation().Length / totalDuration;
      string text = segment.Annotation();
      int offset = 0;
      for (int j = segmentIndex; j <= lastIndex; j++) {
         SequenceEditor editor = control.FindCell(j);
         int length = (int)(editor.GetCurrentStep().Duration() * charsPerSecond);
         // The slice that would reach the end of the text, and the last line, take the rest of it.
         if (offset + length > text.Length - 1 || j == lastIndex) length = text.Length - (offset == 0 ? 0 : offset + 1);
         editor.ClearText();
         string part = "";
         // offset holds the index of the last character already handed out, so each later slice
         // starts at offset + 1.
         if (offset == 0) {
            part = text.Substring(0, length);
            offset = part.Length - 1;
         } else {
            part = text.Substring(offset + 1, length);
            offset = offset + part.Length;
         }
         // Adds characters until the last one taken is whitespace or the text's final character,
         // so a word cut by the proportional length ends up whole in this line.
         while (offset < text.Length && offset != text.Length - 1 && text[offset] != ' ' && text[offset] != '\t' && text[offset] != '\n' && text[offset] != '\r') {
            offset++;
            part = part + text[offset];
         }
         editor.SetTextIfAny(part);
      }
   }
}
/// <summary>
/// A found marker: its text, its start offset in the scanned string and a category resource.
/// CompareTo orders by Start, so sorting an array of spans puts them in text order.
/// </summary>
struct MarkerSpan : IComparable<MarkerSpan> {
	internal int Start;
	internal string Text;
	internal string Category;
	internal MarkerSpan(string text, int start, string category) {
		Start = start;
		Category = category;
		Text = text;
	}
	/// <summary>
	/// Scans twice, choice letters first and then prefixed markers, so results are grouped by kind
	/// rather than by position. A choice is a character whose code, cut to one byte, lies from 65
	/// to 69 (ASCII A to E), with no letter directly before or after it and not at the last
	/// position. It runs through the next '.', ';', '!', '?' or line break, that character
	/// included, or to the end. E.g. "B) yes. C no" gives "B) yes." at 0 and "C no" at 8. With
	/// firstOnly only the first match is returned.
	/// </summary>
	internal static MarkerSpan[] ParseChoiceTokens(string text, bool firstOnly) {
		ArrayList arrayList = new ArrayList(10);
		byte firstLetter = 65;
		byte lastLetter = 69;
		for (int i = 0; i < text.Length; i++) {
			byte code = (byte)text[i];
			if (code >= firstLetter && code <= lastLetter && (i == 0 || (i > 0 && !char.IsLetter(text[i - 1]))) && i < text.Length - 1 && !char.IsLetter(text[i + 1])) {
				int j = i + 1;
				for (; j < text.Length; j++) {
					char c = text[j];
					if (c == '.' || c == ';' || c == '!' || c == '\r' || c == '\n' || c == '?') break;
				}
				// Min clamps the end to the last index when no stop character was found.
				MarkerSpan span = new MarkerSpan(text.Substring(i, Math.Min(j, text.Length - 1) - i + 1), i, StringResources.LookupString(1782624544));
				arrayList.Add(span);
				if (firstOnly) return (MarkerSpan[])arrayList.ToArray(typeof(MarkerSpan));
				// Resume after the stop character; the loop increment steps past it.
				i = j;
			}
		}
		for (int i = 0; i < text.Length; i++) {
			// Q, W or M followed by a colon matches anywhere, even inside a word, and is taken as
			// two characters.
			if (i < text.Length - 1 && text[i + 1] == ':' && (text[i] == 'Q' || text[i] == 'W' || text[i] == 'M')) {
				MarkerSpan span = new MarkerSpan(text.Substring(i, 2), i, StringResources.LookupString(1782624514));
				arrayList.Add(span);
				if (firstOnly) return (MarkerSpan[])arrayList.ToArray(typeof(MarkerSpan));
			}
		}
		return (MarkerSpan[])arrayList.ToArray(typeof(MarkerSpan));
	}
	public int CompareTo(MarkerSpan other) {
		return Start.CompareTo(other.Start);
	}
	/// <summary>
	/// Collects bracketed tags, brackets included, and skips ones that look like numeric
	/// timestamps. For each '[' the next ']' closes it. The characters between are examined except
	/// the one just before ']': any that is neither digit nor colon makes a tag, and so does
	/// finding no colon among them. Digits with a colon, e.g. [01:23], are skipped and scanning
	/// resumes just after that '['. With firstOnly the first tag is returned alone.
	/// </summary>
	internal static MarkerSpan[] ParseBracketTags(string text, bool firstOnly) {
		ArrayList arrayList = new ArrayList(10);
		for (int i = 0; i < text.Length; i++) {
			if (text[i] == '[') {
				for (int j = i + 1; j < text.Length; j++) {
					bool handled = false;
					if (text[j] == ']') {
						int separators = 0;
						for (int k = i+1;k<j-1;k++) {
							if (text[k] == ':') {
								separators++;
								continue;
							}
							if (!char.IsDigit (text[k])) {
								// non number between brackets, 
								// it isn't a timestamp.
								MarkerSpan span = new MarkerSpan(text.Substring(i, j - i + 1), i, StringResources.LookupString(1782624616));
								arrayList.Add(span);
								if (firstOnly) return (MarkerSpan[])arrayList.ToArray(typeof(MarkerSpan));
								i = j;
								handled = true;
								break;
							}
						}
						if (!handled && separators == 0) {
							MarkerSpan span = new MarkerSpan(text.Substring(i, j - i + 1), i, StringResources.LookupString(1782624616));
							arrayList.Add(span);
							if (firstOnly) return (MarkerSpan[])arrayList.ToArray(typeof(MarkerSpan));
							i = j;
							handled = true;
							break;
						} else {
							// A timestamp ends the scan for this bracket too.
							break;
						}
					}
				}
			}
		}
		return (MarkerSpan[])arrayList.ToArray(typeof(MarkerSpan));
	}
}
