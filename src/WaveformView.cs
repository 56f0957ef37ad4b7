/*
 * Draws a mono waveform from an AudioConverter's samples, with a seconds ruler, amplitude ticks, a
 * blue selected-point cursor and a green playback line, and drives an AudioPlayer from a context
 * menu. Each paint recomputes the samples per pixel (extraValue) and the first visible sample
 * (lastUpperLeftValue) from the scroll bar. Mouse clicks and CommitSeek turn pixels into sample
 * indexes with those values, so they depend on an earlier paint. The player is created on first
 * playback and reports progress to HandleListener, which stores seconds and repaints so
 * DrawPosition can move the line and scroll. The short and long preview items start a Timer that
 * pauses the player after a fixed interval.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

// User Control that shows the waveform of a wave file.
internal sealed class WaveformView : UserControl {

	MenuItem miPlay;
	MenuItem miZoomIn;
	MenuItem miClose;
	MenuItem miPause;
	MenuItem miSeparator2;
	MenuItem miResume;
	MenuItem miStop;
	ContextMenu cmMenu;
	MenuItem miPlayAround;
	MenuItem miZoomOut;
	MenuItem miInfo;
	MenuItem miOpen;
	OpenFileDialog openFileDialog1;
	MenuItem miSeparator3;
	MenuItem miPlayShort;
	AudioConverter viSoFile;
	string fileName;
	EditableListView host;
	ZoomableView settings;
	Timer movingBar;
	AudioPlayer player;
	MenuItem miPlayLong;
	HScrollBar vScrollBar1;
	MenuItem miSeparator1;
	/// <summary>
	/// Pixel x of the selected point; -1 means nothing is selected, and the preview menu items
	/// refuse to play while it is negative.
	/// </summary>
	int fowardValue = -1;
	/// <summary>
	/// Sample index of the selected point, derived from a click or from CommitSeek.
	/// </summary>
	long xSelected = -1;
	/// <summary>
	/// Index of the sample shown at the left edge, set on every paint.
	/// </summary>
	long lastUpperLeftValue = -1;
	/// <summary>
	/// Samples per pixel column, set on every paint; it stays -1 until the first paint with a
	/// signal.
	/// </summary>
	int extraValue = -1;
	/// <summary>
	/// Playback position in seconds; a negative value means there is none, and DrawPosition then
	/// draws nothing.
	/// </summary>
	double commandStartPoint = -1;

	// Constructer.
	internal WaveformView() {
		// default settings
		this.InitializeComponent();
		// Every Refresh redraws the whole control, and progress callbacks refresh often, so double
		// buffering keeps the redraw from flickering.
		SetStyle(ControlStyles.DoubleBuffer,true);
		this.BackColor = System.Drawing.SystemColors.Window;
		this.ForeColor = System.Drawing.SystemColors.WindowText;
	}

	// opens the wave file with its name
	internal void LoadFile(string name) {
		fileName = name;
		// A null name clears fileName but leaves the current signal in place.
		if(fileName==null) {
			return;
		}
		AudioConverter converter = new AudioConverter(fileName);

		// a file with more than one channel is converted and saved first.
		if (converter.Channels()>1) {
			this.viSoFile = converter.ExtractChannel();
			this.viSoFile.Save();
			// fileName follows the saved file, so the drawn name and the path the player opens
			// both point to the converted single-channel file.
			fileName = this.viSoFile.GetPath();
			Refresh();
			return;
		}
		this.viSoFile = converter;
		Refresh();
	}

	// returns wave file name
	internal string GetFileName() {
		return fileName;
	}

	// sets the list that holds this view
	internal void SetHost(EditableListView host) {
		this.host = host;
	}

	// returns the list that holds this view
	internal EditableListView GetHost() {
		return this.host;
	}

	// sets the settings view
	internal void SetSettings(ZoomableView settings) {
		this.settings = settings;
	}

	// returns the settings view
	internal ZoomableView GetSettings() {
		return this.settings;
	}

	//
	// sets current wave file.
	//
	internal void SetSignal(AudioConverter viSoWaveFile) {
		this.viSoFile = viSoWaveFile;
		// A null signal, as sent by Close, keeps the old fileName, but nothing is painted because
		// paint returns early.
		if (viSoWaveFile != null) {
			fileName = viSoWaveFile.GetPath();
		}
		Refresh();
	}

	//
	// gets the current wave file.
	//
	internal AudioConverter GetSignal() {
		return this.viSoFile;
	}

	// Returns the x position the user has selected by mouse button.
	internal int GetCursorX() {
		return this.fowardValue;
	}

	// Returns the playing position in seconds.
	internal double GetSeekTime() {
		return this.commandStartPoint;
	}

	// Sets the playing position in seconds.
	internal void SetSeekTime(double point) {
		this.commandStartPoint = point;
	}

	// Returns the time in seconds of the point selected by mouse button.
	internal double GetCursorSeconds() {
		// Example: xSelected 44100 at 22050 Hz gives 2.0 seconds; before any click xSelected is
		// -1, so the result is slightly negative.
		return (double)this.xSelected / (double)this.viSoFile.RateHz();
	}

	// releases the player.
	internal void StopPlayback() {
		// The player reference is kept, so a later StartPlayback reuses this object instead of
		// creating a new one.
		if (this.player != null) {
			this.player.ReleaseAll();
		}
	}

	// pause to play the wave
	internal void TogglePause() {
		// when the wave is not paused.
		if (this.player != null && this.player.GetPlayState() != PlaybackState.Paused)  {
			this.player.Pause();
		}
	}

	// resume to play the wave
	internal void Resume() {
		if (this.player != null && this.player.GetPlayState()==PlaybackState.Paused) {
			this.player.Play();
		}
	}

	// plays the wave file from the given time.
	internal void StartPlayback(double startTime) {
		// The first playback creates the player, subscribes HandleListener for position updates
		// and opens the current signal's path.
		if(this.player==null) {
			this.player = new AudioPlayer();
			this.player.SubscribeStateChanged(new PositionCallback(HandleListener));
			this.player.Open(GetSignal().GetPath());

			// when a start time is given
			if (startTime > 0.0) {
				// A start at or past the duration shows a message and does not play, although the
				// player has already been created and opened.
				if (this.player.Duration() <= startTime) {
					MessageBox.Show(StringResources.LookupString(1782622324));
					return;
				}
				this.player.SetPosition(startTime);
			}
			this.player.Play();
			return;
		}
		// A file loaded since the last play is opened in place of the one the player holds.
		if(player.CurrentUrl() != GetSignal().GetPath()) {
			player.Open(GetSignal().GetPath());
		}
		// A negative start skips the seek, so playback goes on from wherever the player stands; a
		// preview near the start of the file, such as a cursor at 0.1 s minus 0.25 s, lands here.
		if(startTime >= 0.0) {
			if(player.Duration() <= startTime) {
				MessageBox.Show(StringResources.LookupString(1782622324));
				return;
			}
			this.player.SetPosition(startTime);
		}
		player.Play();
	}

	// stops the wave and goes back to the beginning.
	internal void ResetPlayback() {
		// Resetting the position and the scroll bar to the first page makes the next paint draw
		// the green line at the left edge.
		if(player!=null) {
			player.Stop();
			this.commandStartPoint = 0.0;
			this.vScrollBar1.Value = 0;
			Refresh();
		}
	}

	internal void NoOp() {
	}

	// Makes new wave from the beginning to the selected point.
	internal AudioConverter CreateSelection() {
		// A selected point at sample zero or before, including the unset value -1, cannot make a
		// selection and throws.
		if (this.xSelected <= 0) {
			throw new System.ApplicationException(
				StringResources.LookupString(1782655150));
		}

		// sample length
		short[] samples = new short[this.xSelected];
		Array.Copy(this.viSoFile.Samples(), 0, samples, 0,
			this.xSelected - 1);
		AudioConverter newWaveFile = new AudioConverter(this.viSoFile,
			samples, this.viSoFile.StartTime());

		// eliminate the extension
		string fileName = this.viSoFile.GetPath().Substring(0, this.fileName.Length
			- StringResources.LookupString(1782701573).Length);
		// The new converter only gets a path here; it is not saved.
		newWaveFile.SetPath(fileName + StringResources.LookupString(1782623163));
		return newWaveFile;
	}

	// keeps the playing position
	private void HandleListener(object sender, PositionEventArgs evt) {
		// Called by the player; the stored seconds drive DrawPosition on the repaint that follows.
		this.commandStartPoint = evt.GetProgressValue();
		this.Refresh();
	}

	/// <summary>
	/// Builds the context menu, with Index values fixing item order, and hides the Open item. The
	/// bottom scroll bar starts with Maximum 20 and LargeChange 1, so its 21 values each mark one
	/// page of the file; Zoom later changes Maximum.
	/// </summary>
	private void InitializeComponent() {
		this.miInfo = new MenuItem();
		this.miZoomOut = new MenuItem();
		this.miPlayAround = new MenuItem();
		this.miPlayShort = new MenuItem();
		this.miPlayLong = new MenuItem();
		this.cmMenu = new ContextMenu();
		this.miPlay = new MenuItem();
		this.miStop = new MenuItem();
		this.miPause = new MenuItem();
		this.miResume = new MenuItem();
		this.miSeparator1 = new MenuItem();
		this.miZoomIn = new MenuItem();
		this.miSeparator2 = new MenuItem();
		this.miClose = new MenuItem();
		this.miOpen = new MenuItem();
		this.miSeparator3 = new MenuItem();
		this.vScrollBar1 = new HScrollBar();
		this.openFileDialog1 = new OpenFileDialog();
		this.SuspendLayout();
		// 
		// miInfo
		// 
		this.miInfo.Index = 12;
		this.miInfo.Text = StringResources.LookupString(1782623158);
		this.miInfo.Click += new EventHandler(this.miInfo_Click);
		// 
		// miZoomOut
		// 
		this.miZoomOut.Index = 7;
		this.miZoomOut.Text = StringResources.LookupString(1782623142);
		this.miZoomOut.Click += new EventHandler(this.miZoomOut_Click);
		// 
		// miPlayAround
		// 
		this.miPlayAround.Index = 1;
		this.miPlayAround.MenuItems.AddRange(new MenuItem[] {
			this.miPlayShort,
			this.miPlayLong});
		this.miPlayAround.Text = StringResources.LookupString(1782623127);
		// 
		// miPlayShort
		// 
		this.miPlayShort.Index = 0;
		this.miPlayShort.Text = StringResources.LookupString(1782623221);
		this.miPlayShort.Click += new EventHandler(this.miPlayShort_Click);
		// 
		// miPlayLong
		// 
		this.miPlayLong.Index = 1;
		this.miPlayLong.Text = StringResources.LookupString(1782623202);
		this.miPlayLong.Click += new EventHandler(this.miPlayLong_Click);
		// 
		// cmMenu
		// 
		this.cmMenu.MenuItems.AddRange(new MenuItem[] {
			this.miPlay,
			this.miPlayAround,
			this.miStop,
			this.miPause,
			this.miResume,
			this.miSeparator1,
			this.miZoomIn,
			this.miZoomOut,
			this.miSeparator2,
			this.miClose,
			this.miOpen,
			this.miSeparator3,
			this.miInfo});
		// 
		// miPlay
		// 
		this.miPlay.Index = 0;
		this.miPlay.Text = StringResources.LookupString(1782623185);
		this.miPlay.Click += new EventHandler(this.miPlay_Click);
		// 
		// miStop
		// 
		this.miStop.Index = 2;
		this.miStop.Text = StringResources.LookupString(1782699327);
		this.miStop.Click += new EventHandler(this.miStop_Click);
		// 
		// miPause
		// 
		this.miPause.Index = 3;
		this.miPause.Text = StringResources.LookupString(1782687363);
		this.miPause.Click += new EventHandler(this.miPause_Click);
		// 
		// miResume
		// 
		this.miResume.Index = 4;
		this.miResume.Text = StringResources.LookupString(1782623182);
		this.miResume.Click += new EventHandler(this.miResume_Click);
		// 
		// miSeparator1
		// 
		this.miSeparator1.Index = 5;
		this.miSeparator1.Text = StringResources.LookupString(1782709640);
		// 
		// miZoomIn
		// 
		this.miZoomIn.Index = 6;
		this.miZoomIn.Text = StringResources.LookupString(1782623037);
		this.miZoomIn.Click += new EventHandler(this.miZoomIn_Click);
		// 
		// miSeparator2
		// 
		this.miSeparator2.Index = 8;
		this.miSeparator2.Text = StringResources.LookupString(1782709640);
		// 
		// miClose
		// 
		this.miClose.Index = 9;
		this.miClose.Text = StringResources.LookupString(1782623019);
		this.miClose.Click += new EventHandler(this.miClose_Click);
		// 
		// miOpen
		// 
		this.miOpen.Index = 10;
		this.miOpen.Text = StringResources.LookupString(1782623014);
		this.miOpen.Visible = false;
		this.miOpen.Click += new EventHandler(this.miFileOpen_Click);
		// 
		// miSeparator3
		// 
		this.miSeparator3.Index = 11;
		this.miSeparator3.Text = StringResources.LookupString(1782709640);
		// 
		// vScrollBar1
		// 
		this.vScrollBar1.Dock = DockStyle.Bottom;
		this.vScrollBar1.LargeChange = 1;
		this.vScrollBar1.Location = new Point(0, 119);
		this.vScrollBar1.Maximum = 20;
		this.vScrollBar1.Name = StringResources.LookupString(1782622990);
		this.vScrollBar1.Size = new Size(400, 17);
		this.vScrollBar1.TabIndex = 0;
		this.vScrollBar1.Scroll += new ScrollEventHandler(this.hScrollBar1_Scroll);
		// 
		// WaveformView
		// 
		this.ContextMenu = this.cmMenu;
		this.Controls.Add(this.vScrollBar1);
		this.Name = StringResources.LookupString(1782623089);
		this.Size = new Size(400, 136);
		this.MouseDown += new MouseEventHandler(this.pictureBox1_MouseDown);
		this.Paint += new PaintEventHandler(this.pictureBox1_Paint);
		this.ResumeLayout(false);
	}

	// When the window is scrolled.
	private void hScrollBar1_Scroll(object sender, ScrollEventArgs e) 
	{
		if (this.viSoFile == null) {
			return;
		}
		// The repaint recomputes lastUpperLeftValue from the new scroll value.
		this.Refresh();
	}

	// mouse button down event
	private void pictureBox1_MouseDown(object sender, MouseEventArgs e) {
		if (this.viSoFile == null) {
			return;
		}
		MouseButtons btn = e.Button;
		if (btn != MouseButtons.Left) {
			return;
		}

		this.fowardValue = (int)e.X;
		// Example: with lastUpperLeftValue 10000 and extraValue 50, a click at x 20 selects sample
		// 11000.
		this.xSelected = this.lastUpperLeftValue + this.fowardValue * this.extraValue;
		this.Refresh();
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e) {
		if (this.viSoFile == null) {
			return;
		}

		// Before drawing, paint fixes the values that mouse clicks, DrawTime and DrawPosition
		// read.
		Pen pen = new Pen(this.ForeColor);
		Graphics graphics = e.Graphics;
		RectangleF visibleClipBounds = graphics.VisibleClipBounds;
		Font anotherFont = new Font(StringResources.LookupString(1782621440), 8f);
		SolidBrush brush2 = new SolidBrush(Color.Black);

		// draws file name in bottom.
		graphics.DrawString(this.fileName, anotherFont, brush2, 60f, visibleClipBounds.Height - 30f);

		// samples per pixel
		this.extraValue = (int)(this.viSoFile.Samples().Length / graphics.VisibleClipBounds.Width / (this.vScrollBar1.Maximum + 1) * this.vScrollBar1.LargeChange);
		// middle of height
		int middleY = (int)visibleClipBounds.Height / 2;
		// One page is 1/(Maximum+1) of the file spread over the width. Example: 441000 samples,
		// width 400 and Maximum 20 give extraValue (int)(441000/400/21) = 52, and Value 3 gives a
		// left sample of 3*441000/21 = 63000.
		this.lastUpperLeftValue = (long)this.vScrollBar1.Value * (long)this.viSoFile.Samples().Length / (this.vScrollBar1.Maximum + 1);
		this.DrawTime(graphics);
		graphics.DrawLine(pen, 0f, visibleClipBounds.Height / 2f, visibleClipBounds.Width, visibleClipBounds.Height / 2f);
		// Flipping the y axis puts y 0 at the bottom, so larger sample values are drawn higher.
		graphics.TranslateTransform(0f, visibleClipBounds.Height);
		graphics.ScaleTransform(1f, -1f);

		// stop if samples per pixel is smaller
		if (this.extraValue < 1) {
			return;
		}
		for (int i = 0; i < graphics.VisibleClipBounds.Width; i += 1)  {
			// extraValue is at least 1 here, so this branch runs only at exactly one sample per
			// column.
			if (this.extraValue <= 1) {
				long index = this.lastUpperLeftValue + i;
				if (index < this.viSoFile.Samples().Length) {
					// Samples from -16384 to 16384 map from bottom to top; for height 100, sample
					// 8192 gives (24576*100)/32768 = 75.
					int sampleY = (int)((this.viSoFile.Samples()[index] + 16384) * visibleClipBounds.Height / 32768f);
					graphics.DrawLine(pen, i, middleY, i, sampleY);
				}
			}
			else {
				// Each column draws the range of its extraValue samples; with extraValue 52,
				// column 2 covers samples lastUpperLeftValue+104 to +155.
				int highest = -999999999;
				int lowest = 999999999;
				for (int j = i * this.extraValue; j < (this.extraValue * (i + 1)); j++) {
					long sampleIndex = this.lastUpperLeftValue + j;
					// skip if index is too big
					if (sampleIndex >= this.viSoFile.Samples().Length) {
						break;
					}
					try {
						if (this.viSoFile.Samples()[sampleIndex] > highest) {
							highest = this.viSoFile.Samples()[sampleIndex];
						}
						if (this.viSoFile.Samples()[sampleIndex] < lowest) {
							lowest = this.viSoFile.Samples()[sampleIndex];
						}
					}
					catch (IndexOutOfRangeException exception) {
						Logger.StackTrace(StringResources.LookupString(1782621564), exception);
						System.Console.Error.WriteLine(exception.StackTrace);
						MessageBox.Show(StringResources.LookupString(1782656019) + sampleIndex + StringResources.LookupString(1782621533) + this.viSoFile.Samples().Length + StringResources.LookupString(1782621516));
					}
				}
				int highY = (int) (((highest + 16384) * visibleClipBounds.Height) / 32768f);
				int lowY = (int) (((lowest + 16384) * visibleClipBounds.Height) / 32768f);
				// A column lying wholly on one side of zero is drawn from the center line outward,
				// so every bar touches the axis.
				if (highest < 0) {
					highY = middleY;
				}
				else if (lowest > 0) {
					lowY = middleY;
				}
				graphics.DrawLine(pen, i, lowY, i, highY);
			}
			if (this.viSoFile.Channels() == 2) {
				// when it is stereo, drawing moves 2 steps.
				i++;
			}
		}
		// The cursor pixel is recomputed from the sample each paint so it follows scrolling and
		// zoom. Example: sample 11000, left 10000, extraValue 50 gives 20; a point left of the
		// view or at pixel 0 is not drawn.
		this.fowardValue = (int)(this.xSelected - this.lastUpperLeftValue) / this.extraValue;
		if (this.fowardValue > 0) {
			Pen forwardPen = new Pen(Color.Blue, 2f);
			// selected line
			graphics.DrawLine(forwardPen, (float)(this.fowardValue), (float)(0), (float)(this.fowardValue), visibleClipBounds.Height);
			forwardPen.Dispose();
			forwardPen = null;
		}
		this.DrawPosition(graphics, this.vScrollBar1);
		brush2.Dispose();
		anotherFont.Dispose();
		brush2 = null;
		anotherFont = null;
	}

	// draws the line of the playing position.
	private void DrawPosition(Graphics graphics, HScrollBar scrollBar) {
		if (this.commandStartPoint < 0.0) {
			return;
		}
		// A position before the first visible whole second moves the scroll bar to an earlier page
		// chosen by this loop.
		if (this.commandStartPoint < this.lastUpperLeftValue / (long)this.viSoFile.RateHz()) {
			for (int i = scrollBar.Value - 1; i >= 0; i--) {
				if (i * (long)this.viSoFile.RateHz() / (scrollBar.Maximum + 1)
					/ (long)this.viSoFile.RateHz() <= this.commandStartPoint) {
					scrollBar.Value = i;
					break;
				}
			}
		}
		else if ((this.commandStartPoint * this.viSoFile.RateHz() - this.lastUpperLeftValue) / this.extraValue > graphics.VisibleClipBounds.Width) {
			for (int j = scrollBar.Value + 1; j < scrollBar.Maximum; j++) {
				if (((long)j * this.viSoFile.Samples().Length / (scrollBar.Maximum + 1) - this.lastUpperLeftValue)
					/ this.extraValue > graphics.VisibleClipBounds.Width) {
					scrollBar.Value = j;
					break;
				}
			}
		}
		// This uses the scroll value that may have just changed, while the waveform in this paint
		// was drawn for the old page. Example: 3.0 s at 22050 Hz is sample 66150; page start 63000
		// and extraValue 52 give x 60.
		int xPosition = (int)((this.commandStartPoint * (int)this.viSoFile.RateHz()
			- (long)scrollBar.Value * this.viSoFile.Samples().Length / (long)(scrollBar.Maximum + 1)) / this.extraValue);
		if (xPosition > graphics.VisibleClipBounds.Width) {
			return;
		}
		// Whole seconds of the file come from long division. Example: 441000 samples at 22050 Hz
		// is 20 s, and a position of 19.95 s pins the line to the last column.
		if (this.commandStartPoint - this.viSoFile.Samples().Length / (long)this.viSoFile.RateHz() > -0.1) {
			xPosition = (int)graphics.VisibleClipBounds.Width - 1;
		}
		Pen pen = new Pen(Color.Green);
		graphics.DrawLine(pen, (float)xPosition, (float)0, (float)xPosition, graphics.VisibleClipBounds.Height);
		pen.Dispose();
		pen = null;
	}

	// draws time in second. 
	private void DrawTime(Graphics graphics) {
		// DrawTime runs before the flip, so y 10 here is near the top.
		RectangleF visibleClipBounds = graphics.VisibleClipBounds;
		Pen pen = new Pen(Color.Red);
		graphics.DrawLine(pen, 0f, 10f, visibleClipBounds.Width, 10f);
		long value = 0L;
		// left most time
		int second = (int)(this.lastUpperLeftValue / (long)this.viSoFile.RateHz());
		if (second * (long)this.viSoFile.RateHz() < this.lastUpperLeftValue) {
			second++;
			value = (int)this.viSoFile.RateHz() * second;
		}
		else {
			value = (int)(second * (long)this.viSoFile.RateHz());
		}
		Font font = new Font(StringResources.LookupString(1782621440), 10f);
		SolidBrush brush = new SolidBrush(Color.Black);
		if (this.extraValue < 1) {
			return;
		}
		// length consumed by one second
		int secondWidth = (int)this.viSoFile.RateHz() / this.extraValue;
		int x = (int)(value - this.lastUpperLeftValue) / this.extraValue;
		// drawing marks per seconds
		// When a second is narrower than a pixel, no second marks are drawn.
		while (secondWidth > 0 && x < graphics.VisibleClipBounds.Width) {

			graphics.DrawLine(pen, x, 5, x, 15);
			graphics.DrawString(System.Convert.ToString(second), font, brush, x, 16f);
			second++;
			x += secondWidth;
		}
		graphics.DrawLine(pen, 15f, 0f, 15f, visibleClipBounds.Height);

		// height of a half
		int tickY = (int)(visibleClipBounds.Height / 2f);
		// One tick is 2048 sample units; height 136 gives 8 pixels, and heights under 16 give 0,
		// which stops both loops at once. Every second tick is long and labeled, so label 1 marks
		// 4096 units.
		int tickSpacing = (int) ((visibleClipBounds.Height * 2048f) / 32768f);
		int tickCount = 0;
		while (true) {
			tickY -= tickSpacing;
			tickCount++;
			if (tickY <= 0 || tickSpacing == 0) {
				break;
			}
			if ((tickCount % 2) == 0) {
				graphics.DrawString((tickCount / 2).ToString(), font, brush, 21f, (float)(tickY - 10));
				graphics.DrawLine(pen, 10, tickY, 20, tickY);
			}
			else {
				graphics.DrawLine(pen, 13, tickY, 17, tickY);
			}
		}
		tickY = (int)(visibleClipBounds.Height / 2f);
		tickCount = 0;
		while (true) {
			tickY += tickSpacing;
			tickCount++;
			if (tickY >= visibleClipBounds.Height || tickSpacing == 0) {
				break;
			}
			if ((tickCount % 2) == 0) {
				// Ticks below the center are labeled with negative numbers.
				graphics.DrawString((-tickCount / 2).ToString(), font, brush, 21f, (float)(tickY - 10));
				graphics.DrawLine(pen, 10, tickY, 20, tickY);
			}
			else {
				graphics.DrawLine(pen, 13, tickY, 17, tickY);
			}
		}
		pen.Dispose();
		font.Dispose();
		brush.Dispose();
		pen = null;
		font = null;
		brush = null;
	}

	// moves the selected point to the playing position.
	internal void CommitSeek() {
		if (this.commandStartPoint < 0.0) {
			MessageBox.Show(StringResources.LookupString(1782621372));
		}
		// Example: 3.0 s at 22050 Hz selects sample 66150.
		this.xSelected = (long)(this.commandStartPoint * (int)this.viSoFile.RateHz());
		// With less than one sample a pixel the paint draws nothing, and the cursor is not placed.
		if (this.extraValue != 0) {
			this.fowardValue = (int)(this.xSelected - this.lastUpperLeftValue) / this.extraValue;
		}
		// Clearing the position hides the green line until the player reports again.
		this.commandStartPoint = -1;
	}

	// execute zoom in
	private void miZoomIn_Click(object sender, EventArgs e) {
		Zoom(1.5);
	}

	// executes zoom
	internal void Zoom(double proportion) {
		// More scroll values make each page hold fewer samples. Example: 20 times 1.5 gives 30;
		// zooming out gives (int)(30*0.666...) = 19, not 20; the floor is 2.
		this.vScrollBar1.Maximum = (int)(this.vScrollBar1.Maximum * proportion);
		if (this.vScrollBar1.Maximum < 2)
			this.vScrollBar1.Maximum = 2;
		Refresh();
	}

	// executes zoom out
	private void miZoomOut_Click(object sender, EventArgs e) {
		Zoom(0.6666666666666666);
	}

	// plays the wave from the beginning
	private void miPlay_Click(object sender, EventArgs e) {
		if (GetSignal() == null) {
			MessageBox.Show(StringResources.LookupString(1782621312));
			return;
		}

		StartPlayback(0.0);
	}

	// stops playing when the interval has passed
	private void movingBar_Tick(object sender, EventArgs e) {
		// The timer acts once: it stops itself and pauses the player, ending a preview.
		if (this.movingBar != null) {
			this.movingBar.Stop();
		}
		if (this.player != null) {
			this.player.Pause();
		}
	}

	// file information
	private void miInfo_Click(object sender, EventArgs e) {
		if (GetSignal() == null) {
			MessageBox.Show(StringResources.LookupString(1782621312));
			return;
		}
		MessageBox.Show(GetSignal().Describe());
	}

	// stop
	private void miStop_Click(object sender, EventArgs e) {
		ResetPlayback();
	}

	// pause
	private void miPause_Click(object sender, EventArgs e) {
		TogglePause();
	}

	// resume
	private void miResume_Click(object sender, EventArgs e) {
		Resume();
	}

	// closes the wave
	private void miClose_Click(object sender, EventArgs e) {
		SetSignal((AudioConverter)null);
	}

	// file open
	private void miFileOpen_Click(object sender, EventArgs e) {
		if (GetSignal() != null) {
			MessageBox.Show(StringResources.LookupString(1782621385));
			return;
		}

		if (this.openFileDialog1.ShowDialog() == DialogResult.OK) {
			LoadFile(this.openFileDialog1.FileName);
		}
	}

	// plays a short part around the selected point
	private void miPlayShort_Click(object sender, EventArgs e) {
		if (this.fowardValue < 0) {
			MessageBox.Show(StringResources.LookupString(1782621230));
			return;
		}
		// Plays a half second centered on the cursor; a cursor at 2.0 s plays from 1.75 s to 2.25
		// s.
		double loudness = this.GetCursorSeconds() - 0.25;
		this.MoveBarForwardFor(loudness, 0.5);
	}

	// plays from the given time for the given interval in seconds
	private void MoveBarForwardFor(double to, double interval) {
		if (GetSignal() == null) {
			MessageBox.Show(StringResources.LookupString(1782621312));
			return;
		}
		// One timer is created and reused; an interval of 0 becomes 100 ms, and 0.5 s becomes 500
		// ms.
		if (this.movingBar == null) {
			this.movingBar = new Timer();
			if (interval == 0.0) {
				this.movingBar.Interval = 100;
			}
			else {
				this.movingBar.Interval = (int)(interval * 1000);
			}
			this.movingBar.Tick += new EventHandler(this.movingBar_Tick);
			this.movingBar.Start();
		}
		else {
			if (interval == 0.0) {
				this.movingBar.Interval = 100;
			}
			else {
				this.movingBar.Interval = (int)(interval * 1000);
			}
			this.movingBar.Enabled = true;
		}
		// The timer is started before playback, so it still fires and calls Pause if StartPlayback
		// shows a message and returns.
		StartPlayback(to);
	}

	// plays a longer part around the selected point
	private void miPlayLong_Click(object sender, EventArgs e) {
		if (this.fowardValue < 0) {
			MessageBox.Show(StringResources.LookupString(1782621230));
			return;
		}
		// Plays one second centered on the cursor; a cursor at 2.0 s plays from 1.5 s to 2.5 s.
		double loudness = this.GetCursorSeconds() - 0.5;
		this.MoveBarForwardFor(loudness, 1.0);
	}
}
