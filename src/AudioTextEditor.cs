/*
 * A user control that takes an audio file plus its transcription through import, text-to-audio
 * alignment, a server-locked editing session and export of a versioned XML package.
 * PauseButton_Click drives the main flow from editState: Idle imports through a wizard and a
 * background conversion, Loaded checks the server version and takes the file lock, and
 * StartEditSession then starts a countdown. The version open before the session is kept as text in
 * SessionEndsInLabel, and versionNumber holds the session's version. ReleaseLock, the export paths
 * and the countdown's expiry all read that label and roll versionNumber back from it, so it must
 * be set before any of them run. File-wide data such as the selected file id, version patches and
 * source paths lives in AppState. One timer counts the session down and exports offline when it
 * runs out, and the other retries a refused lock once a minute.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Xml;
using AudioText.FileService;

/// <summary>
/// The surface user interface for creating AVT files and for 
/// securely reopening and modifying AVT files.
/// </summary>
internal sealed partial class AudioTextEditor : System.Windows.Forms.UserControl
{
	#region • UI Constants

	private System.Windows.Forms.Button Speech_Input_OK_Button;
	private System.ComponentModel.IContainer components;
	private RecordListView inputListView;
	private System.Windows.Forms.ColumnHeader columnHeader1;
	private System.Windows.Forms.ColumnHeader columnHeader2;
	private System.Windows.Forms.ImageList images;
	private System.Windows.Forms.GroupBox create_group;
	private System.Windows.Forms.Label sessionIDLabel;
	private System.Windows.Forms.Button CloseFileButton;
	private RichTextPane inputTextBox;
	/// <summary>
	/// Alignment task started by Speech_Input_OK_Button_Click; OnAlignmentComplete reads its
	/// result, so it must stay set until that callback has run.
	/// </summary>
	private ArchiveSession archiveSession;
	/// <summary>
	/// Created lazily by LoadSegments and reused across loads; ReleaseLock and Dispose release it
	/// and set it to null, so every other user checks it for null first.
	/// </summary>
	private WmpMediaPlayer streamingAudioPlayer;
	private System.Windows.Forms.Button SaveButton;
	private System.Windows.Forms.Button PlayButton;
	private System.Windows.Forms.Button NewMasterAudioButton;
	private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
	/// <summary>
	/// Search position passed into and returned from SearchCell; a Y below zero means the last
	/// search found nothing, and FindNext continues from whatever is stored here.
	/// </summary>
	private System.Drawing.Point textBoxCursorPos;
	private System.Windows.Forms.Label EndEditingSessionID;
	private System.Windows.Forms.ToolTip toolTip1;
	private System.Windows.Forms.Button KeepAliveButton;
	private System.Windows.Forms.Label versionLabel;
	private System.Windows.Forms.Button newButton;
	/// <summary>
	/// One-second session countdown that decrements MilliTimeRemaining; its handler assumes the
	/// interval divides the remaining time exactly.
	/// </summary>
	private System.Windows.Forms.Timer StreamingMediaProgressTicker;
	/// <summary>
	/// One-minute lock retry that decrements lockRetryRemaining after the server has refused a
	/// lock.
	/// </summary>
	private System.Windows.Forms.Timer Topmost_Timer;
	private System.Windows.Forms.Label SessionEndsInLabel;
	private System.Windows.Forms.Label SessionTime;
	private System.Windows.Forms.Button PauseButton;
	private System.Windows.Forms.Label NumSessionsLeftLabel;
	private System.Windows.Forms.Label CloseSessionRemainingTime;
	private System.Resources.ResourceManager rm;
	/// <summary>
	/// Segment under the current playback position, updated by FindTextOffset; PlayButton_Click
	/// jumps to it.
	/// </summary>
	private int currentSegmentIndex;
	private string inputText;
	/// <summary>
	/// Character index in inputTextBox where each layout line starts, rebuilt by RefreshText and
	/// indexed by FindTextOffset, so it must match the current layout.
	/// </summary>
	private int[] segmentOffsets;
	private string lastWordInGoToBox;
	/// <summary>
	/// Version being edited; during a locked session it holds the server-assigned version, and the
	/// pre-session version sits in SessionEndsInLabel.
	/// </summary>
	private int versionNumber;
	/// <summary>
	/// Chooses what PauseButton_Click does: Idle imports a new file, Loaded asks to lock the file
	/// for editing, Editing drops back to Loaded.
	/// </summary>
	private EditState editState;
	private System.Windows.Forms.Button ResumeButton;
	private System.Windows.Forms.Button loadButton;
	/// <summary>
	/// True only while this editor holds the server lock; ReleaseLock does nothing when it is
	/// false.
	/// </summary>
	private bool fileLocked;
	private System.Windows.Forms.Button revertButton;
	private System.Windows.Forms.Label abbrExpText;
	private MainForm mainForm;
	private System.Windows.Forms.ToolStripLabel fileLabel;
	/// <summary>
	/// Session time left in milliseconds, seeded from the lock result and counted down in
	/// one-second steps.
	/// </summary>
	private int MilliTimeRemaining;
	/// <summary>
	/// Remaining lock-retry budget in milliseconds, set to two hours whenever retrying starts.
	/// </summary>
	private int lockRetryRemaining;
	/// <summary>
	/// A value of -1 means the media duration has not been read yet; OnPositionChanged fills it on
	/// the first position event.
	/// </summary>
	private double mediaDuration = -1d;
	private PlayState playState = PlayState.Stopped;

	#endregion

	#region • Constructor and Destructor

	internal AudioTextEditor()
	{
		// Both controls are created here rather than in InitializeComponent, which only sets their
		// properties, so they must exist before that call.
		inputTextBox = new RichTextPane();
		inputListView = new RecordListView();

		// This call is required by the Windows.Forms Designer.
		InitializeComponent();

		// Set some controls
		inputListView.SetEditable(false);
		inputListView.SetDirty(false);

		// create a new media ticker progress timer
		StreamingMediaProgressTicker = new System.Windows.Forms.Timer();
		StreamingMediaProgressTicker.Enabled = false;
		// A 1000 ms interval keeps MilliTimeRemaining on whole seconds, which the modulo checks in
		// the tick handler depend on.
		StreamingMediaProgressTicker.Interval = 1000;
		StreamingMediaProgressTicker.Tick += new EventHandler(StreamingMediaProgressTicker_Tick);

		// create the timer that retries locking the file
		Topmost_Timer = new System.Windows.Forms.Timer();
		Topmost_Timer.Enabled = false;
		// At 60000 ms per retry, the two-hour budget of 7200000 ms allows 120 lock attempts before
		// the user is asked whether to continue.
		Topmost_Timer.Interval = 60000;
		Topmost_Timer.Tick += new EventHandler(Topmost_Timer_Tick);

		// initialize the resource manager
		rm = new System.Resources.ResourceManager("AudioText.FileService.Strings", System.Reflection.Assembly.GetExecutingAssembly());
	}

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		// Close file forcibly
		if (editState == EditState.Editing)
		{
			// An open editing session gives its lock back on disposal without prompting, and
			// service errors are only logged so the rest of the cleanup still runs.
			try
			{
				ServiceHelper.CancelServiceLock(AppState.selectedIndex, false);
			}
			catch (SoapException er)
			{
				LogWriter.WriteLog(er.Message);
			}
			catch (ServiceException er)
			{
				LogWriter.WriteLog(er.Message);
			}
		}

		// Destroy all timers on this control
		if (StreamingMediaProgressTicker.Enabled)
		{
			StreamingMediaProgressTicker.Enabled = false;
			StreamingMediaProgressTicker.Dispose();
			StreamingMediaProgressTicker = null;
		}

		if (Topmost_Timer.Enabled)
		{
			Topmost_Timer.Enabled = false;
			Topmost_Timer.Dispose();
			Topmost_Timer = null;
		}

		// Destroy the Streaming audio player if it exists
		if (streamingAudioPlayer != null)
		{
			// ReleaseAll frees the player's resources before the reference is dropped.
			streamingAudioPlayer.ReleaseAll();
			streamingAudioPlayer = null;
		}

		// destroy the components
		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		base.Dispose(disposing);
	}
	#endregion

	#region • Component Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
		this.images = new System.Windows.Forms.ImageList(this.components);
		this.Speech_Input_OK_Button = new System.Windows.Forms.Button();
		this.create_group = new System.Windows.Forms.GroupBox();
		this.abbrExpText = new System.Windows.Forms.Label();
		this.ResumeButton = new System.Windows.Forms.Button();
		this.NumSessionsLeftLabel = new System.Windows.Forms.Label();
		this.KeepAliveButton = new System.Windows.Forms.Button();
		this.revertButton = new System.Windows.Forms.Button();
		this.loadButton = new System.Windows.Forms.Button();
		this.newButton = new System.Windows.Forms.Button();
		this.NewMasterAudioButton = new System.Windows.Forms.Button();
		this.PauseButton = new System.Windows.Forms.Button();
		this.PlayButton = new System.Windows.Forms.Button();
		this.SaveButton = new System.Windows.Forms.Button();
		this.CloseFileButton = new System.Windows.Forms.Button();
		this.SessionEndsInLabel = new System.Windows.Forms.Label();
		this.CloseSessionRemainingTime = new System.Windows.Forms.Label();
		this.EndEditingSessionID = new System.Windows.Forms.Label();
		this.SessionTime = new System.Windows.Forms.Label();
		this.versionLabel = new System.Windows.Forms.Label();
		this.sessionIDLabel = new System.Windows.Forms.Label();
		this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
		this.create_group.SuspendLayout();
		this.SuspendLayout();
		// 
		// StatusDisplayArea
		// 
		this.inputTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
		this.inputTextBox.Location = new System.Drawing.Point(17, 34);
		this.inputTextBox.Name = "StatusDisplayArea";
		this.inputTextBox.Size = new System.Drawing.Size(570, 60);
		this.inputTextBox.TabIndex = 7;
		this.inputTextBox.Text = "";
		// 
		// inputListView
		// 
		this.inputListView.CheckBoxes = true;
		this.inputListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2});
		this.inputListView.Cursor = System.Windows.Forms.Cursors.Hand;
		this.inputListView.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.inputListView.FullRowSelect = true;
		this.inputListView.GridLines = true;
		this.inputListView.Location = new System.Drawing.Point(0, 126);
		this.inputListView.MultiSelect = false;
		this.inputListView.Name = "input_listview";
		this.inputListView.Size = new System.Drawing.Size(950, 450);
		this.inputListView.SmallImageList = this.images;
		this.inputListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
		this.inputListView.TabIndex = 101;
		this.inputListView.UseCompatibleStateImageBehavior = false;
		this.inputListView.View = System.Windows.Forms.View.Details;
		// 
		// columnHeader1
		// 
		this.columnHeader1.Text = "edit";
		this.columnHeader1.Width = 30;
		// 
		// columnHeader2
		// 
		this.columnHeader2.Text = "Text";
		this.columnHeader2.Width = 900;
		// 
		// images
		// 
		this.images.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
		this.images.ImageSize = new System.Drawing.Size(138, 138);
		this.images.TransparentColor = System.Drawing.Color.Transparent;
		// 
		// Speech_Input_OK_Button
		// 
		this.Speech_Input_OK_Button.Enabled = false;
		this.Speech_Input_OK_Button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.Speech_Input_OK_Button.Location = new System.Drawing.Point(599, 13);
		this.Speech_Input_OK_Button.Name = "Speech_Input_OK_Button";
		this.Speech_Input_OK_Button.Size = new System.Drawing.Size(98, 29);
		this.Speech_Input_OK_Button.TabIndex = 2;
		this.Speech_Input_OK_Button.Text = "Accept";
		this.toolTip1.SetToolTip(this.Speech_Input_OK_Button, "Accept these text inputs for recording audio text markup file.");
		this.Speech_Input_OK_Button.Click += new System.EventHandler(this.Speech_Input_OK_Button_Click);
		// 
		// create_group
		// 
		this.create_group.Controls.Add(this.abbrExpText);
		this.create_group.Controls.Add(this.ResumeButton);
		this.create_group.Controls.Add(this.NumSessionsLeftLabel);
		this.create_group.Controls.Add(this.KeepAliveButton);
		this.create_group.Controls.Add(this.revertButton);
		this.create_group.Controls.Add(this.loadButton);
		this.create_group.Controls.Add(this.newButton);
		this.create_group.Controls.Add(this.NewMasterAudioButton);
		this.create_group.Controls.Add(this.PauseButton);
		this.create_group.Controls.Add(this.PlayButton);
		this.create_group.Controls.Add(this.SaveButton);
		this.create_group.Controls.Add(this.inputTextBox);
		this.create_group.Controls.Add(this.CloseFileButton);
		this.create_group.Controls.Add(this.SessionEndsInLabel);
		this.create_group.Controls.Add(this.CloseSessionRemainingTime);
		this.create_group.Controls.Add(this.EndEditingSessionID);
		this.create_group.Controls.Add(this.SessionTime);
		this.create_group.Controls.Add(this.versionLabel);
		this.create_group.Controls.Add(this.sessionIDLabel);
		this.create_group.Controls.Add(this.Speech_Input_OK_Button);
		this.create_group.Dock = System.Windows.Forms.DockStyle.Top;
		this.create_group.Location = new System.Drawing.Point(0, 0);
		this.create_group.Name = "create_group";
		this.create_group.Size = new System.Drawing.Size(950, 120);
		this.create_group.TabIndex = 102;
		this.create_group.TabStop = false;
		this.create_group.Text = "Text ";
		// 
		// abbrExpText
		// 
		this.abbrExpText.AutoSize = true;
		this.abbrExpText.Location = new System.Drawing.Point(19, 101);
		this.abbrExpText.Name = "abbrExpText";
		this.abbrExpText.Size = new System.Drawing.Size(303, 13);
		this.abbrExpText.TabIndex = 109;
		this.abbrExpText.Text = "IN THIS EDITING SESSION";
		// 
		// ResumeButton
		// 
		this.ResumeButton.Enabled = false;
		this.ResumeButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.ResumeButton.Location = new System.Drawing.Point(867, 85);
		this.ResumeButton.Name = "ResumeButton";
		this.ResumeButton.Size = new System.Drawing.Size(73, 29);
		this.ResumeButton.TabIndex = 108;
		this.ResumeButton.Text = "Resume";
		this.toolTip1.SetToolTip(this.ResumeButton, "Stop and then resume the audio player if it is currently playing audio.");
		this.ResumeButton.UseVisualStyleBackColor = true;
		this.ResumeButton.Click += new System.EventHandler(this.ResumeButton_Click);
		// 
		// NumSessionsLeftLabel
		// 
		this.NumSessionsLeftLabel.AutoSize = true;
		this.NumSessionsLeftLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.NumSessionsLeftLabel.Location = new System.Drawing.Point(230, 14);
		this.NumSessionsLeftLabel.Name = "NumSessionsLeftLabel";
		this.NumSessionsLeftLabel.Size = new System.Drawing.Size(102, 13);
		this.NumSessionsLeftLabel.TabIndex = 107;
		this.NumSessionsLeftLabel.Text = "Version Number:";
		// 
		// KeepAliveButton
		// 
		this.KeepAliveButton.Enabled = false;
		this.KeepAliveButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.KeepAliveButton.Location = new System.Drawing.Point(867, 50);
		this.KeepAliveButton.Name = "KeepAliveButton";
		this.KeepAliveButton.Size = new System.Drawing.Size(73, 29);
		this.KeepAliveButton.TabIndex = 104;
		this.KeepAliveButton.Text = "Keep Alive";
		this.toolTip1.SetToolTip(this.KeepAliveButton, "Continue with more editing.  Requests more time from the server.");
		this.KeepAliveButton.UseVisualStyleBackColor = true;
		this.KeepAliveButton.Click += new System.EventHandler(this.KeepAliveButton_Click);
		// 
		// revertButton
		// 
		this.revertButton.Enabled = false;
		this.revertButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.revertButton.Location = new System.Drawing.Point(599, 85);
		this.revertButton.Name = "revertButton";
		this.revertButton.Size = new System.Drawing.Size(183, 29);
		this.revertButton.TabIndex = 103;
		this.revertButton.Text = "Revert to Resaved";
		this.toolTip1.SetToolTip(this.revertButton, "Revert the current session to the points that have been resaved.");
		this.revertButton.UseVisualStyleBackColor = true;
		this.revertButton.Click += new System.EventHandler(this.revertButton_Click);
		// 
		// loadButton
		// 
		this.loadButton.Enabled = false;
		this.loadButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.loadButton.Location = new System.Drawing.Point(788, 85);
		this.loadButton.Name = "loadButton";
		this.loadButton.Size = new System.Drawing.Size(73, 29);
		this.loadButton.TabIndex = 103;
		this.loadButton.Text = "Load File";
		this.toolTip1.SetToolTip(this.loadButton, "Choose another text file to edit.");
		this.loadButton.UseVisualStyleBackColor = true;
		this.loadButton.Click += new System.EventHandler(this.LoadFileButton_Click);
		// 
		// newButton
		// 
		this.newButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.newButton.Location = new System.Drawing.Point(715, 50);
		this.newButton.Name = "newButton";
		this.newButton.Size = new System.Drawing.Size(69, 29);
		this.newButton.TabIndex = 103;
		this.newButton.Text = "Find";
		this.toolTip1.SetToolTip(this.newButton, "Start a new session and a new AVT file.");
		this.newButton.UseVisualStyleBackColor = true;
		this.newButton.Click += new System.EventHandler(this.SelectNewFile_Click);
		// 
		// NewMasterAudioButton
		// 
		this.NewMasterAudioButton.Enabled = false;
		this.NewMasterAudioButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.NewMasterAudioButton.Location = new System.Drawing.Point(599, 50);
		this.NewMasterAudioButton.Name = "NewMasterAudioButton";
		this.NewMasterAudioButton.Size = new System.Drawing.Size(111, 29);
		this.NewMasterAudioButton.TabIndex = 10;
		this.NewMasterAudioButton.Text = "Replace Master Audio";
		this.toolTip1.SetToolTip(this.NewMasterAudioButton, "Choose another audio source");
		this.NewMasterAudioButton.UseVisualStyleBackColor = true;
		this.NewMasterAudioButton.Click += new System.EventHandler(this.NewAudioSelection_Click);
		// 
		// PauseButton
		// 
		this.PauseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.PauseButton.Location = new System.Drawing.Point(867, 13);
		this.PauseButton.Name = "PauseButton";
		this.PauseButton.Size = new System.Drawing.Size(73, 29);
		this.PauseButton.TabIndex = 9;
		this.PauseButton.Text = "Pause";
		this.toolTip1.SetToolTip(this.PauseButton, "Pause the audio playback.");
		this.PauseButton.UseVisualStyleBackColor = true;
		this.PauseButton.Click += new System.EventHandler(this.PauseButton_Click);
		// 
		// PlayButton
		// 
		this.PlayButton.Enabled = false;
		this.PlayButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.PlayButton.Location = new System.Drawing.Point(788, 50);
		this.PlayButton.Name = "PlayButton";
		this.PlayButton.Size = new System.Drawing.Size(73, 29);
		this.PlayButton.TabIndex = 9;
		this.PlayButton.Text = "Play";
		this.toolTip1.SetToolTip(this.PlayButton, "Play audio to fill in missing time codes.");
		this.PlayButton.UseVisualStyleBackColor = true;
		this.PlayButton.Click += new System.EventHandler(this.PlayButton_Click);
		// 
		// SaveButton
		// 
		this.SaveButton.Enabled = false;
		this.SaveButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.SaveButton.Location = new System.Drawing.Point(788, 13);
		this.SaveButton.Name = "SaveButton";
		this.SaveButton.Size = new System.Drawing.Size(73, 29);
		this.SaveButton.TabIndex = 8;
		this.SaveButton.Text = "Save";
		this.toolTip1.SetToolTip(this.SaveButton, "Save and resave what you have done.  Add another segment to your file.");
		this.SaveButton.UseVisualStyleBackColor = true;
		this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
		// 
		// CloseFileButton
		// 
		this.CloseFileButton.Enabled = false;
		this.CloseFileButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.CloseFileButton.Location = new System.Drawing.Point(714, 13);
		this.CloseFileButton.Name = "CloseFileButton";
		this.CloseFileButton.Size = new System.Drawing.Size(69, 29);
		this.CloseFileButton.TabIndex = 6;
		this.CloseFileButton.Text = "Close";
		this.toolTip1.SetToolTip(this.CloseFileButton, "Close the file.");
		this.CloseFileButton.UseVisualStyleBackColor = true;
		this.CloseFileButton.Click += new System.EventHandler(this.CloseFileButton_Click);
		// 
		// SessionEndsInLabel
		// 
		this.SessionEndsInLabel.AutoSize = true;
		this.SessionEndsInLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
		this.SessionEndsInLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.SessionEndsInLabel.Location = new System.Drawing.Point(553, 14);
		this.SessionEndsInLabel.Name = "SessionEndsInLabel";
		this.SessionEndsInLabel.Size = new System.Drawing.Size(13, 13);
		this.SessionEndsInLabel.TabIndex = 4;
		this.SessionEndsInLabel.Text = "0";
		// 
		// CloseSessionRemainingTime
		// 
		this.CloseSessionRemainingTime.AutoSize = true;
		this.CloseSessionRemainingTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
		this.CloseSessionRemainingTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.CloseSessionRemainingTime.Location = new System.Drawing.Point(354, 12);
		this.CloseSessionRemainingTime.Name = "CloseSessionRemainingTime";
		this.CloseSessionRemainingTime.Size = new System.Drawing.Size(15, 15);
		this.CloseSessionRemainingTime.TabIndex = 4;
		this.CloseSessionRemainingTime.Text = "0";
		// 
		// EndEditingSessionID
		// 
		this.EndEditingSessionID.AutoSize = true;
		this.EndEditingSessionID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
		this.EndEditingSessionID.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.EndEditingSessionID.Location = new System.Drawing.Point(450, 14);
		this.EndEditingSessionID.Name = "EndEditingSessionID";
		this.EndEditingSessionID.Size = new System.Drawing.Size(13, 13);
		this.EndEditingSessionID.TabIndex = 4;
		this.EndEditingSessionID.Text = "0";
		// 
		// SessionTime
		// 
		this.SessionTime.AutoSize = true;
		this.SessionTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
		this.SessionTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.SessionTime.Location = new System.Drawing.Point(477, 14);
		this.SessionTime.Name = "SessionTime";
		this.SessionTime.Size = new System.Drawing.Size(76, 13);
		this.SessionTime.TabIndex = 4;
		this.SessionTime.Text = "EDITING SESSION";
		// 
		// versionLabel
		// 
		this.versionLabel.AutoSize = true;
		this.versionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
		this.versionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.versionLabel.Location = new System.Drawing.Point(400, 14);
		this.versionLabel.Name = "versionLabel";
		this.versionLabel.Size = new System.Drawing.Size(54, 13);
		this.versionLabel.TabIndex = 4;
		this.versionLabel.Text = "TIME LIMIT";
		// 
		// sessionIDLabel
		// 
		this.sessionIDLabel.AutoSize = true;
		this.sessionIDLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
		this.sessionIDLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.sessionIDLabel.Location = new System.Drawing.Point(14, 14);
		this.sessionIDLabel.Name = "sessionIDLabel";
		this.sessionIDLabel.Size = new System.Drawing.Size(34, 13);
		this.sessionIDLabel.TabIndex = 4;
		this.sessionIDLabel.Text = "Session";
		// 
		// Main_UC
		// 
		this.AutoScroll = true;
		this.BackColor = System.Drawing.SystemColors.Control;
		this.Controls.Add(this.create_group);
		this.Controls.Add(this.inputListView);
		this.Name = "Main_UC";
		this.Size = new System.Drawing.Size(950, 576);
		this.Load += new System.EventHandler(this.OnFormLoad);
		this.Resize += new System.EventHandler(this.Output_Panel_Resize);
		this.create_group.ResumeLayout(false);
		this.create_group.PerformLayout();
		this.ResumeLayout(false);
	}
	#endregion

	#region • Public methods

	/// <summary>
	/// The version number of the file being edited.
	/// </summary>
	internal int GetVersionNumber()
	{
		return versionNumber;
	}

	/// <summary>
	/// Determine if any segment in the list is checked.  
	/// </summary>
	internal bool HasCheckedSegments()
	{
		// The answer is the list view's dirty flag, which alignment sets to true and a successful
		// upload or export sets back to false, not a count of checked boxes.
		return inputListView.IsDirty();
	}

	internal string GetContentText()
	{
		return inputText;
	}

	internal void SetContentText(string inText)
	{
		inputText = inText;
	}

	internal void SetStatusLabel(System.Windows.Forms.ToolStripStatusLabel label)
	{
		StatusLabel = label;
	}

	internal System.Windows.Forms.ToolStripStatusLabel GetStatusLabel()
	{
		return StatusLabel;
	}

	internal void SetFileLabel(System.Windows.Forms.ToolStripLabel label)
	{
		fileLabel = label;
	}

	/// <summary>
	/// Ask for a text string and search the segments for it.
	/// </summary>
	internal void FindText()
	{
		// Without a layout there are no cells to search.
		if (inputListView.GetLayout() == null)
			return;

		// Keep track of where the cursor is
		textBoxCursorPos = new Point(-1, -1);

		// The position was reset to (-1, -1) just above, so this search starts before the first
		// cell.
		string wordToFind = TextInputDialog.ShowInputDialog("Enter a text string to find.", "Find", string.Empty);

		// An empty answer leaves the previous search word and position untouched.
		if (wordToFind.Length > 0)
		{
			lastWordInGoToBox = wordToFind;

			// The returned match position becomes the start point for the next FindNext.
			textBoxCursorPos = inputListView.SearchCell(wordToFind, textBoxCursorPos, false);

			// If no match occurred, tell the user
			if (textBoxCursorPos.Y < 0)
				MessageBox.Show(wordToFind + StringResources.LookupString(1782649309));
		}
	}

	/// <summary>
	/// Search for the last word typed into the dialog box.
	/// </summary>
	internal void FindNext()
	{
		if (inputListView.GetLayout() == null)
			return;

		// Continues from the position the last FindText or FindNext stopped at, using the word
		// saved by FindText.
		textBoxCursorPos = inputListView.SearchCell(lastWordInGoToBox, textBoxCursorPos, false);

		if (textBoxCursorPos.Y < 0)
			MessageBox.Show(lastWordInGoToBox + StringResources.LookupString(1782649309));
	}

	/// <summary>
	/// Rebuild the text box from the segments and remember where each segment starts.
	/// </summary>
	internal void RefreshText()
	{
		if (inputListView.GetLayout() == null)
			return;

		// All annotations are joined into one string, and each line's start index is recorded so
		// playback positions can be mapped back to characters.
		StringBuilder text = new StringBuilder(100);
		SubtitleLine[] lines = inputListView.GetLayout().GetLines();
		segmentOffsets = new int[lines.Length];

		for (int i = 0; i < lines.Length; i++)
		{
			// The offset is taken before the append, so a line with no annotation gets the same
			// offset as the line that follows it.
			segmentOffsets[i] = text.Length;
			SubtitleLine line = lines[i];
			if (line.Annotation() != null && line.Annotation().Length > 0)
			{
				text.Append(line.Annotation());
				if (i < lines.Length - 1)
				{
					SubtitleLine next = lines[i + 1];
					// One space is inserted only when neither side already supplies one. For
					// example, lines "Hello", "world" and a null annotation give the text "Hello
					// world" with offsets 0, 6 and 11.
					if (next.Annotation() != null && !line.Annotation().EndsWith(" ") && !next.Annotation().StartsWith(" "))
						text.Append(' ');
				}
			}
		}

		inputTextBox.Text = text.ToString();
	}

	/// <summary>
	/// Show a document's segments in the list.
	/// </summary>
	internal void LoadSegments(LyricsDocument document, int version)
	{
		// A null document is rejected before any state changes.
		if (document == null)
			throw new ArgumentNullException(StringResources.LookupString(1782649294));

		inputListView.SetLayout(document);
		// RefreshText runs right after the layout changes so segmentOffsets matches the new lines
		// before any position event arrives.
		RefreshText();
		// The document's audio plays in the streaming player, which the save button pauses and
		// resumes; its position highlights the text.
		if (streamingAudioPlayer == null)
		{
			// The player is built and subscribed once; later loads reuse it, so the handlers are
			// not attached twice.
			streamingAudioPlayer = new WmpMediaPlayer();
			streamingAudioPlayer.SubscribeStateChanged(new PositionCallback(OnPositionChanged));
			streamingAudioPlayer.PlayStateChange += new WMPLib._WMPOCXEvents_PlayStateChangeEventHandler(OnPlayerStateChanged);
		}
		// AppState.sourceOrigin must already point at the audio file when this runs.
		streamingAudioPlayer.Open(AppState.sourceOrigin);
		streamingAudioPlayer.Play();
		versionNumber = version;
		EndEditingSessionID.Text = version.ToString();
		// An empty label means no pre-session version is recorded, which is the state of a file
		// that has not been locked.
		SessionEndsInLabel.Text = string.Empty;
		PauseButton.Text = StringResources.LookupString(1782649142);
		editState = EditState.Loaded;
	}

	/// <summary>
	/// Enable or lock the editing controls.
	/// </summary>
	internal void SetEditingEnabled(bool readOnly)
	{
		// False enables every button in create_group and sets Editing. True disables them all
		// except PauseButton and newButton and sets Loaded. StartEditSession passes false and
		// ReleaseLock passes true.
		if (!readOnly)
		{
			for (int i = 0; i < create_group.Controls.Count; i++)
			{
				Control control = create_group.Controls[i];
				if (control is Button)
					((Button)control).Enabled = true;
			}
			inputTextBox.Enabled = true;
			inputListView.SetEditable(true);
			PauseButton.Text = StringResources.LookupString(1782646769);
			editState = EditState.Editing;
			return;
		}

		for (int i = 0; i < create_group.Controls.Count; i++)
		{
			Control control = create_group.Controls[i];
			if (control is Button)
				((Button)control).Enabled = false;
		}
		PauseButton.Enabled = true;
		newButton.Enabled = true;
		inputTextBox.Enabled = false;
		inputListView.SetEditable(false);
		PauseButton.Text = StringResources.LookupString(1782666259);
		editState = EditState.Loaded;
	}

	/// <summary>
	/// Give the file lock back to the server.
	/// </summary>
	internal void ReleaseLock(bool askUser)
	{
		// Without a held lock there is nothing to give back.
		if (!fileLocked)
			return;

		// A negative selected index means no server file is chosen, so there is no lock to cancel.
		if (AppState.selectedIndex < 0)
		{
			MessageBox.Show(StringResources.LookupString(1782646373));
			return;
		}

		bool release = true;
		if (askUser)
		{
			release = MessageBox.Show(StringResources.LookupString(1782645164), StringResources.LookupString(1782645134),
				MessageBoxButtons.YesNo) == DialogResult.Yes;
		}

		if (release)
		{
			try
			{
				// If this call throws, the catch blocks below report the error and fileLocked
				// stays true, so the lock can be released again later.
				ServiceHelper.CancelServiceLock(AppState.selectedIndex, true);

				// Once the lock is released, the version number is put back to the pre-session
				// value kept in SessionEndsInLabel, which then clears it.
				if (SessionEndsInLabel.Text.Trim().Length > 0)
				{
					// A patch kept in memory for the abandoned session version, for example one
					// added by KeepAliveButton_Click, is dropped. With a pre-session label of "3"
					// and a session version of 4, a last node with version "4" is removed and
					// versionNumber returns to 3.
					if (AppState.versionNodes != null && AppState.versionNodes.Count > 0
						&& AppState.versionNodes[AppState.versionNodes.Count - 1].Attributes[StringResources.LookupString(1782687552)].Value.Equals(versionNumber.ToString()))
						AppState.versionNodes.RemoveAt(AppState.versionNodes.Count - 1);
					versionNumber = int.Parse(SessionEndsInLabel.Text);
					EndEditingSessionID.Text = versionNumber.ToString();
				}
				SessionEndsInLabel.Text = string.Empty;

				if (askUser)
					MessageBox.Show(StringResources.LookupString(1782645232));

				// Passing true locks the editing buttons and sets editState to Loaded.
				SetEditingEnabled(true);
				StreamingMediaProgressTicker.Enabled = false;
				CloseSessionRemainingTime.Text = string.Empty;
				fileLocked = false;
				loadButton.Enabled = false;

				if (streamingAudioPlayer != null)
				{
					// The player is released only in a playing, ready or paused state, but the
					// reference is cleared in every state so LoadSegments builds a new one.
					if (streamingAudioPlayer.GetPlayState() == PlaybackState.Playing
						|| streamingAudioPlayer.GetPlayState() == PlaybackState.Ready
						|| streamingAudioPlayer.GetPlayState() == PlaybackState.Paused)
						streamingAudioPlayer.ReleaseAll();
					streamingAudioPlayer = null;
				}

				// Restores the captions that OnPlayerStateChanged sets when media ends.
				if (playState == PlayState.Playing)
				{
					playState = PlayState.Stopped;
					CloseFileButton.Text = "Close";
					SaveButton.Text = StringResources.LookupString(1782687363);
				}
			}
			catch (SoapException er)
			{
				MessageBox.Show(StringResources.LookupString(1782645213) + er.Message);
			}
			catch (ServiceException er)
			{
				MessageBox.Show(StringResources.LookupString(1782645213) + er.Message);
			}
		}
	}

	/// <summary>
	/// Return the editor to its initial state.
	/// </summary>
	internal void ResetEditor()
	{
		// The player is released but not set to null here; ReleaseLock below may clear it.
		if (streamingAudioPlayer != null)
			streamingAudioPlayer.ReleaseAll();

		currentSegmentIndex = 0;
		inputText = null;
		segmentOffsets = null;
		mediaDuration = -1d;
		lastWordInGoToBox = null;
		versionNumber = 0;

		// The null checks cover timers that Dispose has already set to null.
		if (StreamingMediaProgressTicker != null && StreamingMediaProgressTicker.Enabled)
			StreamingMediaProgressTicker.Enabled = false;
		if (Topmost_Timer != null && Topmost_Timer.Enabled)
			Topmost_Timer.Enabled = false;

		inputListView.Reset();
		SetEditingEnabled(true);
		PauseButton.Text = StringResources.LookupString(1782645040);
		// SetEditingEnabled just set Loaded, so Idle must be written after it for the next
		// PauseButton click to start an import.
		editState = EditState.Idle;
		inputTextBox.Text = string.Empty;
		EndEditingSessionID.Text = string.Empty;
		SessionEndsInLabel.Text = string.Empty;
		// If a lock is still held at this point, ReleaseLock calls SetEditingEnabled(true) again
		// and editState ends as Loaded instead of Idle.
		ReleaseLock(false);

		// Re-enables the control in case a caller had disabled it as a whole.
		if (!this.Enabled)
			this.Enabled = true;
	}

	/// <summary>
	/// Closes the file: the lock goes back and the editor returns to its initial state.
	/// </summary>
	private void CloseFileButton_Click(object sender, System.EventArgs e)
	{
		// The user is asked only when the list view is dirty; a clean list closes at once.
		if (HasCheckedSegments() && MessageBox.Show("Close the file and drop the unsaved changes?", "Close", MessageBoxButtons.YesNo) == DialogResult.No)
			return;
		// The lock goes back first, so that ResetEditor leaves the editor idle.
		ReleaseLock(false);
		ResetEditor();
		// The button stays disabled until media ends or RestoreControls enables it again.
		CloseFileButton.Enabled = false;
	}

	/// <summary>
	/// The parent form is cached on load; the dialog-positioning code and the refresh calls in the
	/// handlers dereference mainForm.
	/// </summary>
	internal void OnFormLoad(object sender, System.EventArgs e)
	{
		// Load in a ref to the main form if it is null
		if (mainForm == null)
			mainForm = (MainForm)FindForm();
	}

	#endregion

	#region • Private methods

	/// <summary>
	/// Load the text of a new file.
	/// <param name="inputText">The input text.</param>
	/// <param name="sessionVersion">1 for plain text, 2 for timed lyrics.</param>
	/// </summary>
	private void LoadFile(string inputText, int sessionVersion)
	{
		// Plain text only fills the text box and starts a first version; the pre-session label is
		// "0" and no layout is built.
		if (sessionVersion == 1)
		{
			// reset the status display area
			inputTextBox.Text = inputText;
			SessionEndsInLabel.Text = "0";
			versionNumber = 1;
			EndEditingSessionID.Text = StringResources.LookupString(1782687584);
			return;
		}

		// Timed lyrics are parsed against the cached audio converter and shown as version 1. Any
		// option other than 1 or 2 does nothing here.
		if (sessionVersion == 2)
		{
			// Parsing needs the converter stored in AppState.cachedValue.
			if (AppState.cachedValue == null)
				throw new System.NullReferenceException("The database update method has not been set");

			string err;
			LyricsDocument document = LyricsDocument.ParseLrc(inputText, (AudioConverter)AppState.cachedValue, out err);

			// If there are problems reading, tell the user
			if (document == null)
			{
				// ParseLrc reports its problem through err and returns null; nothing is loaded in
				// that case.
				MessageBox.Show(err, "Error");
				return;
			}

			LoadSegments(document, 1);
		}
	}

	private void OnPositionChanged(object sender, PositionEventArgs e)
	{
		// The duration is read from the player once, the first time a position arrives after a
		// reset to -1.
		if (mediaDuration <= 0d)
			mediaDuration = streamingAudioPlayer.Duration();

		int offset = FindTextOffset(e.GetProgressValue());
		// Only offsets above zero are highlighted, so "no match" (-1) and the very first character
		// both leave the selection unchanged.
		if (offset > 0)
		{
			int length = 0;
			// GetWordBounds returns the word's start and passes its length back through the ref
			// argument.
			int start = TextHelper.GetWordBounds(inputTextBox.Text, offset, ref length);
			// Turning off HideSelection keeps the highlight visible while the text box does not
			// have focus.
			inputTextBox.HideSelection = false;
			inputTextBox.Select(start, length);
		}
	}

	/// <summary>
	/// Find the character in the text box that belongs to a playback position.
	/// </summary>
	private int FindTextOffset(double position)
	{
		// Zero or negative positions map to no character.
		if (position <= 0d)
			return -1;

		// The first line that ends after the position is taken as the current segment, which
		// depends on the lines being in time order.
		SubtitleLine[] lines = inputListView.GetLayout().GetLines();
		for (int i = 0; i < lines.Length; i++)
		{
			SubtitleLine line = lines[i];
			if (line.EndTime() > position)
			{
				currentSegmentIndex = i;
				if (line.Annotation() != null)
				{
					string text = line.Annotation();
					// A non-zero delimiter counts toward the segment's length for the proportional
					// mapping.
					if (line.Delimiter() != '\0')
						text = text + line.Delimiter();

					// A position in the line's trailing gap, past StartTime plus Duration, maps to
					// the last character.
					int offset = text.Length - 1;
					// Inside the line, the offset is proportional. For a line starting at 10 s
					// with a duration of 4 s and 20 characters, position 11 gives (1 * 20 / 4) = 5
					// characters past segmentOffsets[i].
					if (position < line.StartTime() + line.Duration())
						offset = (int)((position - line.StartTime()) * text.Length / line.Duration());

					return segmentOffsets[i] + offset;
				}
				// A segment without an annotation maps to its start offset.
				return segmentOffsets[i];
			}
		}
		// Positions past the end of the last line map to no character.
		return -1;
	}

	/// <summary>
	/// Split the loaded audio into segments of at most two minutes.
	/// </summary>
	private void SegmentAudio()
	{
		// Segmentation needs the audio converter stored when the audio was loaded.
		AudioConverter audio = (AudioConverter)AppState.cachedValue;
		if (audio == null)
			throw new ApplicationException(StringResources.LookupString(1782649123));

		// Length in seconds is data bytes divided by bytes per second; for example, 1,920,000
		// bytes at 32,000 bytes per second gives 60 s.
		double audioLength = (double)audio.GetDataLength() / (double)audio.GetByteRate();
		// The first pass uses 0.5 and the configured threshold over the whole file.
		SubtitleLine[] lines = AudioConverter.FindSilentGaps(0.5, AppState.settings.threshold, 0d, audioLength, audio);

		bool tooLong = false;
		// A segment counts as too long when its duration plus its trailing gap exceeds 120 s.
		for (int i = 0; i < lines.Length; i++)
		{
			if (lines[i].Duration() + lines[i].TrailingGap() > 120d)
			{
				tooLong = true;
				break;
			}
		}

		if (tooLong)
		{
			// If any segment is too long, a second pass runs with 0.2 and 1000 and replaces the
			// whole first result.
			lines = AudioConverter.FindSilentGaps(0.2, 1000, 0d, audioLength, audio);
			tooLong = false;
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Duration() + lines[i].TrailingGap() > 120d)
				{
					tooLong = true;
					break;
				}
			}

			if (tooLong)
			{
				List<SubtitleLine> split = new List<SubtitleLine>(100);
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].Duration() + lines[i].TrailingGap() > 120d)
					{
						// Segments still over the limit are cut into 20 s pieces with no trailing
						// gap. A line from 0 s to 130 s becomes six 20 s pieces and one 10 s
						// piece.
						for (double start = lines[i].StartTime(); start < lines[i].EndTime(); start += 20d)
							split.Add(new SubtitleLine(start, Math.Min(20d, lines[i].EndTime() - start), 0d, audio));

						// Stretches the last piece to the line's end so the pieces cover the whole
						// segment.
						if (split[split.Count - 1].EndTime() < lines[i].EndTime())
						{
							SubtitleLine last = split[split.Count - 1];
							split[split.Count - 1] = new SubtitleLine(last.StartTime(), lines[i].EndTime() - last.StartTime(), 0d, audio);
						}
					}
					else
					{
						// Segments within the limit keep their original timing and gap.
						split.Add(lines[i]);
					}
				}
				lines = split.ToArray();
			}
		}

		// Only the layout is replaced here; the text box and segmentOffsets are rebuilt only when
		// RefreshText next runs.
		inputListView.SetLayout(new LyricsDocument(lines));
		// These lines start a new file the same way LoadFile does for plain text: pre-session
		// label "0" and version 1.
		SessionEndsInLabel.Text = "0";
		versionNumber = 1;
		EndEditingSessionID.Text = StringResources.LookupString(1782687584);
	}

	/// <summary>
	/// Align the typed transcription to the audio.
	/// </summary>
	private void Speech_Input_OK_Button_Click(object sender, System.EventArgs e)
	{
		// With rows already present, the user must confirm before alignment replaces them.
		if (inputListView.Items.Count > 0 && System.Windows.Forms.DialogResult.No ==
			MessageBox.Show("Are you sure that you want to close the file," +
			"but save this text as a new file name?", "Confirm Save Options",
			MessageBoxButtons.YesNo))
		{
			return;
		}

		if (AppState.cachedValue == null)
		{
			MessageBox.Show("Please specify a name for the input text file.");
			return;
		}

		// The loaded audio path is used unless resampling below produces a new file.
		string audioPath = ((AudioConverter)AppState.cachedValue).GetPath();

		// The audio must be resampled first
		if (((AudioConverter)AppState.cachedValue).RateHz() != 16000u)
		{
			if (MessageBox.Show(StringResources.LookupString(1782648968), StringResources.LookupString(1782648843),
				MessageBoxButtons.YesNo) == DialogResult.No)
				return;

			TranscodeJob job = new TranscodeJob(AppState.sourceOrigin);
			BackgroundTaskForm taskForm = new BackgroundTaskForm(job, StringResources.LookupString(1782648945), StringResources.LookupString(1782648925));
			taskForm.Left = mainForm.Left + 400;
			taskForm.Top = mainForm.Top + 400;

			// Cancelling the transcode clears the status and leaves every control as it was.
			if (taskForm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
			{
				StatusLabel.Text = string.Empty;
				return;
			}

			// The transcoded file's path replaces the original for the alignment step.
			audioPath = job.GetResult();
			taskForm.Dispose();
		}

		// Clean the input text
		inputTextBox.Text = TextHelper.InsertSpaceBetweenWords(inputTextBox.Text);

		// Runs of spaces collapse to one and the ends are trimmed, so "a   b " becomes "a b".
		Regex cleanRegex = new Regex("[ ]+");
		inputTextBox.Text = cleanRegex.Replace(inputTextBox.Text, " ").Trim();
		// Text that is empty after cleaning cannot be aligned.
		if (inputTextBox.Text.Trim().Length < 1)
		{
			MessageBox.Show("The transcription is too short.");
			return;
		}

		Cursor = Cursors.WaitCursor;

		// Disable menu and toolbar until processing completes
		Speech_Input_OK_Button.Enabled = false;
		SaveButton.Enabled = false;
		PlayButton.Enabled = false;
		CloseFileButton.Enabled = false;
		inputTextBox.Enabled = false;
		NewMasterAudioButton.Enabled = false;
		newButton.Enabled = false;
		KeepAliveButton.Enabled = false;
		((MainForm)FindForm()).DisableViews();

		// Existing rows are rebuilt before the new alignment runs.
		if (inputListView.Items.Count > 0)
			inputListView.RebuildRows();

		AudioConverter audio = (AudioConverter)AppState.cachedValue;
		// The cleaned transcription is given to the converter as its label before the session is
		// built.
		audio.SetLabel(inputTextBox.Text.Trim());

		uint dataLength = 0u;
		uint byteRate = 0u;
		// Paths are compared case-insensitively. The same file reuses the header values already
		// loaded; a transcoded file has its header read from disk.
		if (audioPath.ToLower().Equals(((AudioConverter)AppState.cachedValue).GetPath().ToLower()))
		{
			dataLength = (uint)audio.GetDataLength();
			byteRate = audio.GetByteRate();
		}
		else
		{
			AudioConverter.ReadHeader(audioPath, out dataLength, out byteRate);
		}

		try
		{
			// If the session cannot be built, the controls come back without a message.
			archiveSession = new ArchiveSession(audioPath, dataLength, byteRate);
		}
		catch (Exception)
		{
			RestoreControls();
			return;
		}

		// OnAlignmentComplete receives the result, builds the layout and restores the controls.
		archiveSession.SetCallback(new ArchiveSession.ProgressCallback(OnAlignmentComplete));

		BackgroundTaskForm alignForm = new BackgroundTaskForm(archiveSession, "Confirm Save Options", StringResources.LookupString(1782649855));
		alignForm.Left = mainForm.Left + 400;
		alignForm.Top = mainForm.Top + 400;

		// On cancel the controls are restored here; otherwise RestoreControls runs from
		// OnAlignmentComplete.
		if (alignForm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
		{
			StatusLabel.Text = string.Empty;
			RestoreControls();
			return;
		}

		alignForm.Dispose();
		// The list becomes dirty only when the dialog was not cancelled.
		inputListView.SetDirty(true);
	}

	private void RestoreControls()
	{
		// Re-enables the same set of controls that Speech_Input_OK_Button_Click disabled, and
		// turns the main form's views back on.
		Speech_Input_OK_Button.Enabled = true;
		SaveButton.Enabled = true;
		PlayButton.Enabled = true;
		CloseFileButton.Enabled = true;
		inputTextBox.Enabled = true;
		NewMasterAudioButton.Enabled = true;
		KeepAliveButton.Enabled = true;
		newButton.Enabled = true;
		((MainForm)FindForm()).EnableViews();
		this.Cursor = Cursors.Default;
	}

	private void OnAlignmentComplete()
	{
		try
		{
			// Segments are built from the configured threshold and the alignment result.
			LyricsDocument document = ((AudioConverter)AppState.cachedValue).BuildSegments(AppState.settings.threshold, archiveSession.GetResult());

			for (int i = 0; i < document.GetLines().Length; i++)
			{
				SubtitleLine line = document.GetLines()[i];
				// One segment over 120 s including its trailing gap rejects the whole result; the
				// message reports that segment's index.
				if (line.Duration() + line.TrailingGap() > 120d)
				{
					MessageBox.Show(StringResources.LookupString(1782649629) + i + StringResources.LookupString(1782649610));
					RestoreControls();
					return;
				}
			}

			// The new layout is shown and the text box and offsets are rebuilt from it.
			inputListView.SetLayout(document);
			RefreshText();
		}
		catch (Exception er)
		{
			// Any failure is logged and shown, and the controls are still restored below.
			Logger.LogError(StringResources.LookupString(1782701141), er);
			MessageBox.Show(er.Message + StringResources.LookupString(1782649676));
		}

		RestoreControls();
	}

	/// <summary>
	/// Toggle between pausing and resuming the audio.
	/// </summary>
	private void SaveButton_Click(object sender, System.EventArgs e)
	{
		// With no player loaded, the button does nothing.
		if (streamingAudioPlayer == null)
			return;

		Button button = (Button)sender;

		// A paused player resumes; any other state is paused if it is playing. The button is
		// disabled during a one-second wait, then the caption changes only if the player has
		// reached the new state.
		if (streamingAudioPlayer.GetPlayState() == PlaybackState.Paused)
		{
			streamingAudioPlayer.Play();
			button.Enabled = false;
			Thread.Sleep(1000);
			if (streamingAudioPlayer.GetPlayState() == PlaybackState.Playing)
				button.Text = StringResources.LookupString(1782687363);
			button.Enabled = true;
		}
		else
		{
			button.Enabled = false;
			if (streamingAudioPlayer.GetPlayState() == PlaybackState.Playing)
				streamingAudioPlayer.Pause();
			Thread.Sleep(1000);
			if (streamingAudioPlayer.GetPlayState() == PlaybackState.Paused)
				button.Text = StringResources.LookupString(1782690231);
			button.Enabled = true;
		}

		// Focus goes back to the text box after the toggle.
		inputTextBox.Focus();
	}

	private void PlayButton_Click(object sender, System.EventArgs e)
	{
		// Jumps to the segment that FindTextOffset last matched to playback.
		SelectSegment(currentSegmentIndex);
	}

	/// <summary>
	/// Select the row of a segment and focus its entry box.
	/// </summary>
	private void SelectSegment(int index)
	{
		// Each row holds an ItemPanel with one SequenceEditor per segment, so row counts are added
		// up until the index falls inside a row. With rows of 3, 2 and 4 editors, index 4 lands in
		// row 1 at editor 4 - 3 = 1. An index past the end selects nothing.
		int count = 0;
		for (int row = 0; row < inputListView.Items.Count; row++)
		{
			ItemPanel panel = (ItemPanel)inputListView.GetItem(RecordListView.PanelTag, row);
			count += panel.Controls.Count;
			if (count > index)
			{
				inputListView.Items[row].Selected = true;
				inputListView.SelectedItems[0].EnsureVisible();
				int first = count - panel.Controls.Count;
				SequenceEditor editor = (SequenceEditor)panel.Controls[index - first];
				editor.GetEntryBox().Focus();
				return;
			}
		}
	}

	private void Output_Panel_Resize(System.Object sender, System.EventArgs e)
	{
		// The list view is moved back to y = 190 on every resize.
		inputListView.Location = new System.Drawing.Point(0, 190);
	}

	/// <summary>
	/// Write the file and upload it to the server.
	/// </summary>
	private void UploadButton_Click(object sender, System.EventArgs e)
	{
		// Playback is stopped before the file is written.
		if (streamingAudioPlayer != null)
		{
			if (streamingAudioPlayer.GetPlayState() == PlaybackState.Playing
				|| streamingAudioPlayer.GetPlayState() == PlaybackState.Ready
				|| streamingAudioPlayer.GetPlayState() == PlaybackState.Paused)
				streamingAudioPlayer.Stop();
		}

		if (inputListView.GetLayout() == null)
		{
			MessageBox.Show(StringResources.LookupString(1782648289));
			return;
		}

		// Every annotation may have at most 160 characters, and the total must not be zero; the
		// first line over the limit is reported and selected.
		int totalLength = 0;
		SubtitleLine[] lines = inputListView.GetLayout().GetLines();
		for (int i = 0; i < lines.Length; i++)
		{
			if (lines[i].Annotation() != null)
			{
				if (lines[i].Annotation().Length > 160)
				{
					MessageBox.Show(StringResources.LookupString(1782648257) + i + StringResources.LookupString(1782648105));
					SelectSegment(i);
					return;
				}
				totalLength += lines[i].Annotation().Length;
			}
		}

		if (totalLength == 0)
		{
			MessageBox.Show(StringResources.LookupString(1782648186));
			return;
		}

		// Later versions compare against the pre-session version kept in SessionEndsInLabel. With
		// a label of "3", version 4 can be saved but version 3 is refused.
		int previousVersion = 0;
		if (versionNumber == 1)
			previousVersion = 0;
		else
			previousVersion = int.Parse(SessionEndsInLabel.Text);

		if (versionNumber <= previousVersion)
		{
			MessageBox.Show(StringResources.LookupString(1782648149) + versionNumber.ToString() +
				StringResources.LookupString(1782648134) + previousVersion.ToString() + StringResources.LookupString(1782697936));
			return;
		}

		// A user who is not logged in must log in first, and for an existing file the lock is
		// taken again afterwards.
		if (!AppState.isLoggedIn)
		{
			AppState.isLoggedIn = ResourceInstaller.ShowSettingsDialog((MainForm)FindForm());
			if (!AppState.isLoggedIn)
			{
				MessageBox.Show(StringResources.LookupString(1782685701));
				return;
			}

			if (versionNumber > 1)
			{
				try
				{
					AudioText.FileService.FileService service = new AudioText.FileService.FileService();
					service.CookieContainer = AppState.cookieJar;
					service.LockFile(AppState.selectedIndex);
					fileLocked = true;
					if (Topmost_Timer.Enabled)
						Topmost_Timer.Enabled = false;
					if (!loadButton.Enabled)
						loadButton.Enabled = true;
				}
				catch (SoapException er)
				{
					if (Topmost_Timer.Enabled)
						Topmost_Timer.Enabled = false;
					string detail = er.InnerException == null ? string.Empty :
						StringResources.LookupString(1782647944) + er.InnerException.Message;
					MessageBox.Show(StringResources.LookupString(1782648041) + detail + StringResources.LookupString(1782648000));
					return;
				}
			}
		}

		float ratio = 0f;
		string outputPath = null;

		if (inputListView.GetLayout() == null)
		{
			MessageBox.Show(StringResources.LookupString(1782647820));
			return;
		}

		// A new file may open the profile dialog first, then needs at least 20 letters and at most
		// 512 characters in AppState.selectedValue.
		if (versionNumber == 1)
		{
			if (AppState.zeroIndex == 0 || AppState.pendingCount == 0 || AppState.versionStep == 1)
				ResumeButton_Click(null, null);

			int letters = 0;
			for (int i = 0; i < AppState.selectedValue.Length; i++)
			{
				if (char.IsLetter(AppState.selectedValue[i]))
					letters++;
			}
			if (letters < 20)
			{
				MessageBox.Show(StringResources.LookupString(1782647908));
				return;
			}
			if (AppState.selectedValue.Length > 512)
			{
				MessageBox.Show(StringResources.LookupString(1782648784));
				return;
			}
		}

		string comment = string.Empty;
		// Only later versions ask for a change comment, which is stored on the patch.
		if (versionNumber > 1)
			comment = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782648702), StringResources.LookupString(1782648650), string.Empty);

		XmlTextWriter writer = null;
		XmlElement editedAudioXml = null;
		MemoryStream outputMemoryStream = new MemoryStream();

		try
		{
			// Validate the markup
			string validateStr = LinkValidator.CheckLinks(inputListView.GetLayout().GetLines());
			validateStr += LinkValidator.BuildErrorReport(inputListView.GetLayout().GetLines());

			// A non-empty report is shown in a read-only, non-modal dialog and stops the save.
			if (validateStr.Length > 0)
			{
				TextInputDialog report = new TextInputDialog();
				report.SetPrompt(StringResources.LookupString(1782648508));
				report.SetText(validateStr);
				report.SetReadOnly(true);
				report.Show();
				return;
			}

			// Build the xml contents
			XmlDocument xDoc = new XmlDocument();
			editedAudioXml = xDoc.CreateElement(StringResources.LookupString(1782664638));
			editedAudioXml.SetAttribute(StringResources.LookupString(1782648452), StringResources.LookupString(1782648560));
			editedAudioXml.SetAttribute(StringResources.LookupString(1782648557), DateTime.Now.ToLocalTime().ToLongTimeString());
			editedAudioXml.SetAttribute(StringResources.LookupString(1782648541), DateTime.Now.ToUniversalTime().ToLongTimeString());
			editedAudioXml.SetAttribute(StringResources.LookupString(1782685885), AppState.userAgent);
			// The version is written under the same attribute key used elsewhere to read versions
			// back from AppState.versionNodes.
			editedAudioXml.SetAttribute(StringResources.LookupString(1782687552), versionNumber.ToString());
			editedAudioXml.SetAttribute(StringResources.LookupString(1782687576), AppState.currentVersion.ToString());
			editedAudioXml.SetAttribute(StringResources.LookupString(1782687600), "0");

			XmlElement audioFileName = xDoc.CreateElement(StringResources.LookupString(1782665814));
			audioFileName.SetAttribute(StringResources.LookupString(1782665792), AppState.sourceUrl);
			editedAudioXml.AppendChild(audioFileName);

			XmlElement editedAudioText = xDoc.CreateElement(StringResources.LookupString(1782648513));
			for (int i = 0; i < inputListView.GetLayout().GetLines().Length; i++)
			{
				XmlElement xmlCell = inputListView.GetLayout().GetLines()[i].ToXmlElement(xDoc);
				editedAudioText.AppendChild(xmlCell);
			}
			editedAudioXml.AppendChild(editedAudioText);

			bool noChanges = true;
			XmlElement patch = null;
			if (versionNumber > 1)
			{
				// A later version is stored as a diff against the pre-session version, rebuilt
				// from the base lines and the stored patches.
				XmlElement baseElement = PatchXmlCodec.ResolveElementAt(previousVersion, AppState.versionNodes, AppState.versionNames);
				patch = PatchXmlCodec.DiffElements(baseElement, editedAudioXml, xDoc);
				if (patch == null)
				{
					MessageBox.Show(StringResources.LookupString(1782648383));
					return;
				}
				// A null patch, or one whose only child has the name checked here, means nothing
				// changed, so nothing is written.
				if (patch.ChildNodes.Count == 1 && patch.ChildNodes[0].Name.Equals(StringResources.LookupString(1782648321)))
				{
					MessageBox.Show(StringResources.LookupString(1782648383));
					return;
				}
				noChanges = false;
			}

			// The package is written as indented UTF-8 without a byte-order mark into memory, and
			// goes to disk only after all of it is built.
			writer = new XmlTextWriter(outputMemoryStream, new System.Text.UTF8Encoding(false));
			writer.Formatting = System.Xml.Formatting.Indented;
			writer.WriteStartDocument();

			// If this is a new file
			if (versionNumber == 1)
			{
				// For a new file, the full element becomes the base lines, the source is encoded
				// and hashed, and the server assigns a new file id; any of these failing stops the
				// save.
				AppState.versionNames = PatchXmlCodec.SplitToLines(editedAudioXml);
				try
				{
					AppState.sourceHash = TempFileEncoder.ReadEncodedFileAsBase64(AppState.settings.servers, AppState.sourceOrigin);
				}
				catch (Exception er)
				{
					Logger.LogError(StringResources.LookupString(1782701141), er);
					MessageBox.Show(er.Message + StringResources.LookupString(1782648443));
					return;
				}

				AppState.sourceReferer = HashHelper.ComputeFileHash(AppState.sourceOrigin);

				try
				{
					AudioText.FileService.FileService service = new AudioText.FileService.FileService();
					service.CookieContainer = AppState.cookieJar;
					AppState.selectedIndex = service.GetNewFileID();
				}
				catch (Exception er)
				{
					MessageBox.Show(StringResources.LookupString(1782648410) + er.Message);
					return;
				}
			}

			writer.WriteStartElement(StringResources.LookupString(1782664779));
			writer.WriteAttributeString(StringResources.LookupString(1782665579), AppState.selectedIndex.ToString());

			writer.WriteStartElement(StringResources.LookupString(1782695055));
			writer.WriteAttributeString(StringResources.LookupString(1782665735), AppState.sourceReferer);
			// The source path is stored relative to the storage folder. A folder "C:\store" and a
			// source "C:\store\a.wav" give "\a.wav", which becomes "a.wav".
			string relativePath = AppState.sourceOrigin.Substring(AppState.settings.storageFolder.Length);
			if (relativePath[0] == '\\')
				relativePath = relativePath.Substring(1);
			writer.WriteAttributeString(StringResources.LookupString(1782695162), relativePath);
			writer.WriteStartElement(StringResources.LookupString(1782695151));
			writer.WriteString(AppState.sourceHash);
			writer.WriteEndElement();
			writer.WriteEndElement();

			// A new file holds the full element; a later version holds the rebuilt base followed
			// by every stored patch.
			if (versionNumber == 1)
			{
				editedAudioXml.WriteTo(writer);
			}
			else
			{
				PatchXmlCodec.ParseJoinedXml(new List<string>(AppState.versionNames)).WriteTo(writer);

				// Every version above 1 reaches this point with noChanges false, because the
				// unchanged cases returned earlier.
				if (!noChanges)
				{
					patch.SetAttribute(StringResources.LookupString(1782687552), versionNumber.ToString());
					patch.SetAttribute(StringResources.LookupString(1782663675), SessionEndsInLabel.Text);
					patch.SetAttribute(StringResources.LookupString(1782667739), comment);
					patch.SetAttribute(StringResources.LookupString(1782685885), AppState.userAgent);

					if (AppState.versionNodes == null)
						AppState.versionNodes = new List<XmlElement>(3);

					if (AppState.versionNodes.Count == 0)
					{
						AppState.versionNodes.Add(patch);
					}
					else
					{
						XmlElement last = AppState.versionNodes[AppState.versionNodes.Count - 1];
						// Saving again within the same session replaces that session's patch
						// rather than adding a second one.
						if (last.Attributes[StringResources.LookupString(1782687552)].Value.Equals(versionNumber.ToString()))
							AppState.versionNodes[AppState.versionNodes.Count - 1] = patch;
						else
							AppState.versionNodes.Add(patch);
					}

					for (int i = 0; i < AppState.versionNodes.Count; i++)
					{
						XmlElement cur_doc = AppState.versionNodes[i];
						cur_doc.WriteTo(writer);
					}
				}
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();

			// The ratio is 1 for a new file; later versions compute it from the stored patches.
			ratio = 1f;
			if (versionNumber != 1)
			{
				ratio = FileCopier.ComputeSizeRatio(AppState.versionNodes);
				PackageVersion sourceVersion = PackageVersion.Parse(AppState.sourceName);
				PackageVersion newVersion = new PackageVersion(sourceVersion.GetName(), AppState.currentVersion, versionNumber);
				outputPath = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + Path.GetFileName(newVersion.ToKey());
			}
			else
			{
				outputPath = AppState.settings.storageFolder + StringResources.LookupString(1782700581) +
					Path.GetFileNameWithoutExtension(AppState.sourceOrigin) + StringResources.LookupString(1782647210) +
					AppState.currentVersion + StringResources.LookupString(1782647204);
			}

			FileCodec.WriteDecodedFile(outputMemoryStream.ToArray(), outputPath);
		}
		catch (IOException er)
		{
			Logger.LogError(StringResources.LookupString(1782647187), StringResources.LookupString(1782668518) + er.Message +
				StringResources.LookupString(1782701049) + er.StackTrace);
			MessageBox.Show(StringResources.LookupString(1782648410) + er.Message);
			return;
		}
		catch (Exception er)
		{
			Logger.LogError(StringResources.LookupString(1782701141), er.StackTrace);
			MessageBox.Show(StringResources.LookupString(1782648410) + er.Message);
			return;
		}

		// A successful upload clears the lock flag, logs the activity, removes older local
		// versions and returns the editor to Loaded with a clean list.
		bool isNewFile = versionNumber == 1;
		if (ServiceHelper.UploadFileToService(outputPath, inputListView.GetLayout().EstimateWordsPerMinute(), AppState.selectedIndex,
			AppState.zeroIndex, versionNumber, ratio, AppState.selectedValue, isNewFile, previousVersion,
			AppState.pendingCount, AppState.versionStep, AppState.baseVersion, false))
		{
			string activity = ActivityKind.SaveVersion;
			fileLocked = false;
			mainForm.RefreshView(false, versionNumber);
			if (versionNumber == 1)
				activity = ActivityKind.CreateFile;
			UsageLog.AppendLogEntry(activity, AppState.selectedIndex, versionNumber, AppState.userAgent);
			AppState.versionDates[AppState.selectedIndex] = DateTime.Now;
			PackageVersion.RemoveOlderVersions(outputPath, mainForm);
			if (StreamingMediaProgressTicker.Enabled)
				StreamingMediaProgressTicker.Enabled = false;
			CloseSessionRemainingTime.Text = string.Empty;
			SetEditingEnabled(true);
			PauseButton.Text = StringResources.LookupString(1782666259);
			editState = EditState.Loaded;
			AppState.sourceName = outputPath;
			inputListView.SetDirty(false);
			mainForm.RefreshScore();
			return;
		}

		// After a failed upload, the cached copy of this output is deleted; a later version's
		// output file is deleted too, while a new file's output is kept and validated.
		string cachedPath = AppState.appDataDirectory + StringResources.LookupString(1782700573) +
			Path.GetFileName(Path.GetFileNameWithoutExtension(outputPath)) + StringResources.LookupString(1782701144);
		if (File.Exists(cachedPath))
			File.Delete(cachedPath);

		if (versionNumber > 1)
		{
			File.Delete(outputPath);
			MessageBox.Show(StringResources.LookupString(1782647173));
			return;
		}

		PatchXmlCodec.ToggleCommentBlock(true, outputPath);
		mainForm.GetScorePanel().ValidateFile(outputPath, true, true);
	}

	/// <summary>
	/// Validate the segments, then export the document.
	/// </summary>
	private void NewAudioSelection_Click(object sender, System.EventArgs e)
	{
		// The links are validated first; any report stops the export before ExportDocument runs.
		string validateStr = LinkValidator.CheckLinks(inputListView.GetLayout().GetLines());
		validateStr += LinkValidator.BuildErrorReport(inputListView.GetLayout().GetLines());

		if (validateStr.Length > 0)
		{
			TextInputDialog report = new TextInputDialog();
			report.SetPrompt(StringResources.LookupString(1782647253));
			report.SetText(validateStr);
			report.SetReadOnly(true);
			report.Show();
			return;
		}

		ExportDocument(false);
	}

	/// <summary>
	/// Export the document in a background task and register the new version.
	/// </summary>
	private void ExportDocument(bool offline)
	{
		// This mirrors the upload checks with a 200-character limit per annotation, and lets
		// offline mode skip the login and lock steps.
		if (streamingAudioPlayer != null)
		{
			if (streamingAudioPlayer.GetPlayState() == PlaybackState.Playing
				|| streamingAudioPlayer.GetPlayState() == PlaybackState.Ready
				|| streamingAudioPlayer.GetPlayState() == PlaybackState.Paused)
				streamingAudioPlayer.Stop();
		}

		if (inputListView.GetLayout() == null)
		{
			MessageBox.Show(StringResources.LookupString(1782647074));
			return;
		}

		int totalLength = 0;
		SubtitleLine[] lines = inputListView.GetLayout().GetLines();
		for (int i = 0; i < lines.Length; i++)
		{
			if (lines[i].Annotation() != null)
			{
				if (lines[i].Annotation().Length > 200)
				{
					MessageBox.Show(StringResources.LookupString(1782647052) + i + StringResources.LookupString(1782647146));
					SelectSegment(i);
					return;
				}
				totalLength += lines[i].Annotation().Length;
			}
		}

		if (totalLength == 0)
		{
			MessageBox.Show(StringResources.LookupString(1782646961));
			return;
		}

		int previousVersion = 0;
		if (versionNumber == 1)
			previousVersion = 0;
		else
			previousVersion = int.Parse(SessionEndsInLabel.Text);

		if (versionNumber <= previousVersion)
		{
			MessageBox.Show(StringResources.LookupString(1782648149) + versionNumber.ToString() +
				StringResources.LookupString(1782646923) + previousVersion.ToString() + StringResources.LookupString(1782697936));
			return;
		}

		// An offline export, as run by the expiring countdown, does not ask for a login.
		if (!AppState.isLoggedIn && !offline)
		{
			AppState.isLoggedIn = ResourceInstaller.ShowSettingsDialog((MainForm)FindForm());
			if (!AppState.isLoggedIn)
			{
				MessageBox.Show(StringResources.LookupString(1782647004));
				return;
			}

			if (versionNumber > 1)
			{
				try
				{
					AudioText.FileService.FileService service = new AudioText.FileService.FileService();
					service.CookieContainer = AppState.cookieJar;
					service.LockFile(AppState.selectedIndex);
					fileLocked = true;
					if (Topmost_Timer.Enabled)
						Topmost_Timer.Enabled = false;
					if (!loadButton.Enabled)
						loadButton.Enabled = true;
				}
				catch (SoapException er)
				{
					if (Topmost_Timer.Enabled)
						Topmost_Timer.Enabled = false;
					MessageBox.Show(StringResources.LookupString(1782646980) + er.Message + StringResources.LookupString(1782646812));
					return;
				}
			}
		}

		if (inputListView.GetLayout() == null)
		{
			MessageBox.Show(StringResources.LookupString(1782646877));
			return;
		}

		if (versionNumber == 1)
		{
			if (AppState.zeroIndex == 0 || AppState.pendingCount == 0 || AppState.versionStep == 1)
				ResumeButton_Click(null, null);

			// Here the check is on the length of selectedValue, not on a count of letters.
			if (AppState.selectedValue.Length < 20)
			{
				MessageBox.Show(StringResources.LookupString(1782647908));
				return;
			}
			if (AppState.selectedValue.Length > 512)
			{
				MessageBox.Show(StringResources.LookupString(1782648784));
				return;
			}
		}

		string comment = string.Empty;
		if (versionNumber > 1)
			comment = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782647730), StringResources.LookupString(1782648650), string.Empty);

		// The layout, both versions, the comment and the offline flag go to a background task
		// shown in a modal dialog.
		ExportTask task = new ExportTask(inputListView.GetLayout(), versionNumber, previousVersion, comment, offline, false);
		BackgroundTaskForm taskForm = new BackgroundTaskForm(task, StringResources.LookupString(1782647686), StringResources.LookupString(1782647790));
		taskForm.Left = mainForm.Left + 400;
		taskForm.Top = mainForm.Top + 400;

		if (taskForm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
		{
			StatusLabel.Text = string.Empty;
			return;
		}

		// When the task asks to be shown on completion, its output is prepared and validated, and
		// no version is registered.
		if (task.ShouldShowOnComplete())
		{
			PatchXmlCodec.ToggleCommentBlock(true, task.GetOutputPath());
			mainForm.GetScorePanel().ValidateFile(task.GetOutputPath(), true, true);
			MessageBox.Show(StringResources.LookupString(1782647576));
			return;
		}

		// A completed task registers the new version the same way a successful upload does.
		if (task.GetState() == TaskState.Completed)
		{
			string activity = ActivityKind.SaveVersion;
			fileLocked = false;
			mainForm.RefreshView(false, versionNumber);
			if (versionNumber == 1)
				activity = ActivityKind.CreateFile;
			UsageLog.AppendLogEntry(activity, AppState.selectedIndex, versionNumber, AppState.userAgent);
			AppState.versionDates[AppState.selectedIndex] = DateTime.Now;
			PackageVersion.RemoveOlderVersions(task.GetOutputPath(), mainForm);
			if (StreamingMediaProgressTicker.Enabled)
				StreamingMediaProgressTicker.Enabled = false;
			CloseSessionRemainingTime.Text = string.Empty;
			SetEditingEnabled(true);
			PauseButton.Text = StringResources.LookupString(1782666259);
			editState = EditState.Loaded;
			AppState.sourceName = task.GetOutputPath();
			inputListView.SetDirty(false);
			mainForm.RefreshScore();
		}
		else if (versionNumber > 1)
		{
			// When a later version fails, its output file is deleted if the task produced one.
			if (task.GetOutputPath() != null)
			{
				if (File.Exists(task.GetOutputPath()))
					File.Delete(task.GetOutputPath());
				MessageBox.Show(StringResources.LookupString(1782647173));
				return;
			}
		}
		else
		{
			PatchXmlCodec.ToggleCommentBlock(true, task.GetOutputPath());
			mainForm.GetScorePanel().ValidateFile(task.GetOutputPath(), true, true);
		}

		taskForm.Dispose();
	}

	private void OnPlayerStateChanged(int state)
	{
		// The status label shows the name of the playback state.
		if (StatusLabel != null)
			StatusLabel.Text = ((PlaybackState)state).ToString();

		// At the end of the media, the close button and the save caption are reset and playState
		// returns to Stopped.
		if (state == (int)PlaybackState.MediaEnded)
		{
			if (!CloseFileButton.Enabled)
				CloseFileButton.Enabled = true;
			CloseFileButton.Text = "Close";
			playState = PlayState.Stopped;
			SaveButton.Text = StringResources.LookupString(1782687363);
		}
	}

	private void SelectNewFile_Click(object sender, System.EventArgs e)
	{
		// The button labelled Find opens the text search.
		FindText();
	}

	/// <summary>
	/// Build a preview of the current version and show it.
	/// </summary>
	private void KeepAliveButton_Click(object sender, System.EventArgs e)
	{
		// The preview is built like the saved package, but it is not written to disk; it changes
		// AppState in memory, which ReleaseLock later undoes for the session version.
		if (inputListView.GetLayout() == null)
		{
			MessageBox.Show(StringResources.LookupString(1782647671));
			return;
		}

		string validateStr = LinkValidator.CheckLinks(inputListView.GetLayout().GetLines());
		validateStr += LinkValidator.BuildErrorReport(inputListView.GetLayout().GetLines());

		if (validateStr.Length > 0)
		{
			TextInputDialog report = new TextInputDialog();
			report.SetPrompt(StringResources.LookupString(1782647253));
			report.SetText(validateStr);
			report.SetReadOnly(true);
			report.Show();
			return;
		}

		string comment = StringResources.LookupString(1782674090);
		XmlDocument xDoc = new XmlDocument();
		XmlElement preview = xDoc.CreateElement(StringResources.LookupString(1782664638));
		preview.SetAttribute(StringResources.LookupString(1782648452), StringResources.LookupString(1782647628));
		preview.SetAttribute(StringResources.LookupString(1782687552), versionNumber.ToString());
		preview.SetAttribute(StringResources.LookupString(1782687576), AppState.currentVersion.ToString());
		preview.SetAttribute(StringResources.LookupString(1782687600), StringResources.LookupString(1782687584));

		XmlElement source = xDoc.CreateElement(StringResources.LookupString(1782647476));
		source.SetAttribute(StringResources.LookupString(1782647460), AppState.sourceOrigin);
		// The source element carries the content text stored through SetContentText.
		source.InnerText = inputText;
		preview.AppendChild(source);

		XmlElement editedAudioText = xDoc.CreateElement(StringResources.LookupString(1782648513));
		for (int i = 0; i < inputListView.GetLayout().GetLines().Length; i++)
		{
			XmlElement xmlCell = inputListView.GetLayout().GetLines()[i].ToXmlElement(xDoc);
			editedAudioText.AppendChild(xmlCell);
		}
		preview.AppendChild(editedAudioText);

		bool isNewFile = false;
		if (versionNumber > 1)
		{
			// The diff base is the pre-session version from SessionEndsInLabel.
			XmlElement baseElement = PatchXmlCodec.ResolveElementAt(int.Parse(SessionEndsInLabel.Text), AppState.versionNodes, AppState.versionNames);
			XmlElement patch = PatchXmlCodec.DiffElements(baseElement, preview, xDoc);
			if (patch == null)
			{
				MessageBox.Show(StringResources.LookupString(1782647445));
				return;
			}

			patch.SetAttribute(StringResources.LookupString(1782687552), preview.Attributes[StringResources.LookupString(1782687552)].Value);
			patch.SetAttribute(StringResources.LookupString(1782663675), SessionEndsInLabel.Text);
			patch.SetAttribute(StringResources.LookupString(1782667739), comment);
			patch.SetAttribute(StringResources.LookupString(1782685885), AppState.userAgent);

			if (AppState.versionNodes == null)
				AppState.versionNodes = new List<XmlElement>(3);

			// A patch for the same version replaces the last one; otherwise it is appended.
			if (AppState.versionNodes.Count > 0)
			{
				XmlElement last = AppState.versionNodes[AppState.versionNodes.Count - 1];
				if (last.Attributes[StringResources.LookupString(1782687552)].Value.Equals(versionNumber.ToString()))
					AppState.versionNodes[AppState.versionNodes.Count - 1] = patch;
				else
					AppState.versionNodes.Add(patch);
			}
			else
			{
				AppState.versionNodes.Add(patch);
			}
		}
		else
		{
			// A new file keeps the whole preview as its base lines instead of a patch.
			AppState.versionNames = PatchXmlCodec.SplitToLines(preview);
			isNewFile = true;
		}

		// The top-level form refreshes its views for this version and switches to the preview tab.
		MainForm form = (MainForm)this.TopLevelControl;
		form.RefreshView(isNewFile, versionNumber);
		form.SelectTab(ViewState.Preview);
	}

	/// <summary>
	/// Import a new file, or open the loaded file for editing.
	/// </summary>
	private void PauseButton_Click(object sender, System.EventArgs e)
	{
		// Every branch needs a logged-in user; the settings dialog is offered first.
		if (!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)FindForm()))
		{
			MessageBox.Show(StringResources.LookupString(1782685701));
			return;
		}

		if (editState == EditState.Idle)
		{
			if (MessageBox.Show(StringResources.LookupString(1782647526), StringResources.LookupString(1782647336),
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// Caches are cleared before an import starts.
				mainForm.ClearCaches();
				AppState.rootName = AppState.userAgent;

				ImportWizard wizard = new ImportWizard();
				if (wizard.ShowDialog() == DialogResult.OK)
				{
					StatusLabel.Text = StringResources.LookupString(1782647327);

					// The staged file is converted at 16000 in a modal background task; cancelling
					// disposes the wizard and stops.
					ConversionTask conversion = new ConversionTask(wizard.GetStagedFilePath(), 16000);
					BackgroundTaskForm taskForm = new BackgroundTaskForm(conversion, StringResources.LookupString(1782647420), StringResources.LookupString(1782647384));
					taskForm.Left = mainForm.Left + 400;
					taskForm.Top = mainForm.Top + 400;

					if (taskForm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
					{
						wizard.Dispose();
						taskForm.Dispose();
						StatusLabel.Text = string.Empty;
						return;
					}

					taskForm.Dispose();
					StatusLabel.Text = StringResources.LookupString(1782646182);

					// Option 3 builds segments from silence in the audio; options 1 and 2 load the
					// wizard's text as plain text or as timed lyrics.
					if (wizard.GetSelectedOption() == 3)
						SegmentAudio();
					else
						LoadFile(wizard.GetContentText(), wizard.GetSelectedOption());

					string audioPath = AppState.settings.storageFolder + StringResources.LookupString(1782700581) +
						Path.GetFileName(conversion.GetOutputPath());
					// The converted audio is moved into the storage folder only if no file with
					// that name exists; a staged copy inside that folder is then deleted.
					if (!File.Exists(audioPath))
					{
						File.Move(conversion.GetOutputPath(), audioPath);
						if (wizard.GetStagedFilePath().StartsWith(AppState.settings.storageFolder))
						{
							File.SetAttributes(wizard.GetStagedFilePath(), FileAttributes.Normal);
							File.Delete(wizard.GetStagedFilePath());
						}
					}

					AppState.sourceOrigin = audioPath;
					fileLabel.Text = Path.GetFileName(AppState.sourceOrigin);
					AppState.sourceUrl = wizard.GetContentKey();
					// Editing buttons are enabled, but PauseButton stays off and the pre-session
					// label is cleared.
					SetEditingEnabled(false);
					PauseButton.Enabled = false;
					SessionEndsInLabel.Text = string.Empty;
					wizard.Dispose();
					return;
				}

				wizard.Dispose();
			}
			return;
		}

		if (editState == EditState.Loaded)
		{
			if (MessageBox.Show(StringResources.LookupString(1782646266), StringResources.LookupString(1782666259),
				MessageBoxButtons.YesNo) == DialogResult.No)
				return;

			AudioText.FileService.FileService service = null;
			try
			{
				service = new AudioText.FileService.FileService();
				service.CookieContainer = AppState.cookieJar;
				// The server's latest version decides whether the local copy can be locked and
				// edited.
				int latestVersion = service.GetLatestVersion(AppState.selectedIndex);

				// A server that is behind the local version is an error; it is logged and nothing
				// is locked.
				if (latestVersion < versionNumber)
				{
					Logger.LogError(StringResources.LookupString(1782645963),
						StringResources.LookupString(1782646070) + AppState.selectedIndex +
						StringResources.LookupString(1782646052) + latestVersion +
						StringResources.LookupString(1782645806) + versionNumber +
						StringResources.LookupString(1782646131) + AppState.sourceName);
					MessageBox.Show(StringResources.LookupString(1782646119));
					return;
				}

				int localVersion = 1;
				bool outdated = true;
				// The local version is the last stored patch's version, or 1 when there are no
				// patches. Equal to the server's means up to date; higher is an error.
				if (AppState.versionNodes != null && AppState.versionNodes.Count > 0)
				{
					XmlElement last = AppState.versionNodes[AppState.versionNodes.Count - 1];
					localVersion = int.Parse(last.Attributes[StringResources.LookupString(1782687552)].Value);
					if (localVersion == latestVersion)
					{
						outdated = false;
					}
					else if (localVersion > latestVersion)
					{
						Logger.LogError(StringResources.LookupString(1782646227),
							StringResources.LookupString(1782646070) + AppState.selectedIndex +
							StringResources.LookupString(1782646052) + latestVersion +
							StringResources.LookupString(1782646026) + localVersion +
							StringResources.LookupString(1782646131) + AppState.sourceName);
						MessageBox.Show(StringResources.LookupString(1782646119));
						return;
					}
				}

				// A file whose latest version is 1 needs no download.
				if (latestVersion == 1)
					outdated = false;

				// An out-of-date copy starts a download instead of a lock, and the user opens it
				// again afterwards.
				if (outdated)
				{
					MessageBox.Show(StringResources.LookupString(1782645913) + latestVersion +
						StringResources.LookupString(1782646010) + localVersion);
					mainForm.GetLogPanel().DownloadVersion(AppState.selectedIndex, latestVersion, AppState.sourceOrigin);
					return;
				}
			}
			catch (SoapException er)
			{
				MessageBox.Show(StringResources.LookupString(1782645783) + er.Message);
				return;
			}

			if (!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)FindForm()))
			{
				MessageBox.Show(StringResources.LookupString(1782685701));
				return;
			}

			VersionTimeUserid lockResult = null;
			try
			{
				// The lock result carries the session length in seconds and the version to edit.
				lockResult = service.LockFile(AppState.selectedIndex);
				fileLocked = true;
				UsageLog.AppendLogEntry(ActivityKind.LockFile, AppState.selectedIndex, versionNumber, AppState.userAgent);
				if (Topmost_Timer.Enabled)
					Topmost_Timer.Enabled = false;
				if (!loadButton.Enabled)
					loadButton.Enabled = true;
			}
			catch (SoapException er)
			{
				// While the retry timer is already running, a refused lock is ignored here.
				if (Topmost_Timer.Enabled)
					return;
				MessageBox.Show(StringResources.LookupString(1782646980) + er.Message + StringResources.LookupString(1782646812));
				// This sets a two-hour retry budget, which Topmost_Timer_Tick counts down while the
				// timer retries the lock.
				lockRetryRemaining = 7200000;
				Topmost_Timer.Enabled = true;
				return;
			}

			// The session starts only after the lock succeeded.
			StartEditSession(lockResult);
			return;
		}

		PauseButton.Text = StringResources.LookupString(1782649142);
		editState = EditState.Loaded;
		// Leaves editing by locking the controls again; the server lock and the countdown are not
		// touched here.
		SetEditingEnabled(true);
	}

	/// <summary>
	/// Start the countdown of a locked editing session.
	/// </summary>
	private void StartEditSession(VersionTimeUserid lockResult)
	{
		AppState.versionDates[AppState.selectedIndex] = DateTime.Now;

		// Start a timer for this session
		StreamingMediaProgressTicker.Enabled = true;
		// The server time is in seconds. A Time of 1800 gives 1,800,000 ms, shown as 30 minutes.
		MilliTimeRemaining = lockResult.Time * 1000;

		// Tell the user how much time they have left.
		MessageBox.Show("Now, your server has started a timer for this session. " +
			"Your secured session is alive for " + (MilliTimeRemaining / 60000) + " minutes.");

		// The version open before locking goes into the label before versionNumber takes the
		// server's version. Opening version 3 with a server version of 4 gives a label of "3" and
		// a versionNumber of 4.
		SessionEndsInLabel.Text = versionNumber.ToString();
		versionNumber = lockResult.Version;
		EndEditingSessionID.Text = versionNumber.ToString();
		// Passing false enables the editing buttons and sets editState to Editing.
		SetEditingEnabled(false);
		PauseButton.Text = StringResources.LookupString(1782646656);
		editState = EditState.Editing;
	}

	private void StreamingMediaProgressTicker_Tick(object sender, System.EventArgs e)
	{
		// One interval is subtracted per tick, so the count stays on whole seconds.
		MilliTimeRemaining -= StreamingMediaProgressTicker.Interval;

		// Under five minutes the label turns red and beeps at each 50 s mark (250, 200, 150, 100
		// and 50 s), and under one minute it beeps every 3 s.
		if (MilliTimeRemaining < 300000)
		{
			if (MilliTimeRemaining % 50000 == 0)
				SystemSounds.Exclamation.Play();
			if (MilliTimeRemaining < 60000 && MilliTimeRemaining % 3000 == 0)
				SystemSounds.Exclamation.Play();
			if (CloseSessionRemainingTime.ForeColor != Color.Red)
				CloseSessionRemainingTime.ForeColor = Color.Red;
		}
		else if (CloseSessionRemainingTime.ForeColor != Color.DarkRed)
		{
			CloseSessionRemainingTime.ForeColor = Color.DarkRed;
		}

		// On expiry, the lock is cancelled, the player is released, and the document is exported
		// offline before the state goes back to Loaded.
		if (MilliTimeRemaining <= 0)
		{
			StreamingMediaProgressTicker.Enabled = false;
			try
			{
				ServiceHelper.CancelServiceLock(AppState.selectedIndex, false);
				MessageBox.Show(StringResources.LookupString(1782646766));
			}
			catch (SoapException er)
			{
				LogWriter.WriteLog(er.Message);
			}
			catch (ServiceException er)
			{
				LogWriter.WriteLog(er.Message);
			}

			if (streamingAudioPlayer != null)
			{
				try
				{
					if (streamingAudioPlayer.GetPlayState() == PlaybackState.Playing
						|| streamingAudioPlayer.GetPlayState() == PlaybackState.Paused
						|| streamingAudioPlayer.GetPlayState() == PlaybackState.Ready)
						streamingAudioPlayer.ReleaseAll();
				}
				catch (Exception)
				{
				}
			}

			ExportDocument(true);
			NewMasterAudioButton.Enabled = false;
			PauseButton.Text = StringResources.LookupString(1782666259);
			editState = EditState.Loaded;
			CloseSessionRemainingTime.Text = string.Empty;

			// versionNumber returns to the pre-session version, or to 0 when none was recorded.
			string previousVersion = SessionEndsInLabel.Text.Trim();
			if (previousVersion.Length > 0)
			{
				versionNumber = int.Parse(previousVersion);
				return;
			}
			versionNumber = 0;
			return;
		}

		// The remaining time is shown in whole seconds.
		CloseSessionRemainingTime.Text = (MilliTimeRemaining / 1000).ToString();
	}

	private void Topmost_Timer_Tick(object sender, System.EventArgs e)
	{
		// Each one-minute tick spends 60000 ms of the two-hour budget.
		lockRetryRemaining -= Topmost_Timer.Interval;
		// When the budget is spent, the timer stops, and answering Yes starts a fresh two-hour
		// budget.
		if (lockRetryRemaining <= 0)
		{
			Topmost_Timer.Enabled = false;
			if (MessageBox.Show(StringResources.LookupString(1782646594), StringResources.LookupString(1782646406),
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				Topmost_Timer.Enabled = true;
				lockRetryRemaining = 7200000;
			}
			return;
		}

		VersionTimeUserid lockResult = null;
		try
		{
			AudioText.FileService.FileService service = new AudioText.FileService.FileService();
			service.CookieContainer = AppState.cookieJar;
			// A successful retry beeps, stops the timer and starts the session the same way
			// PauseButton_Click does.
			lockResult = service.LockFile(AppState.selectedIndex);
			SystemSounds.Exclamation.Play();
			fileLocked = true;
			if (!loadButton.Enabled)
				loadButton.Enabled = true;
			Topmost_Timer.Enabled = false;
			PauseButton.Text = StringResources.LookupString(1782646511);
			editState = EditState.Editing;
			CloseSessionRemainingTime.Text = MilliTimeRemaining.ToString();
			StartEditSession(lockResult);
			MessageBox.Show(StringResources.LookupString(1782646488), StringResources.LookupString(1782646309));
		}
		catch (SoapException er)
		{
			// A refused retry is only logged, and the timer tries again on its next tick.
			LogWriter.WriteLog(StringResources.LookupString(1782646290) + AppState.selectedIndex +
				StringResources.LookupString(1782698367) + er.Message);
		}
	}

	/// <summary>
	/// Show the profile dialog for the file.
	/// </summary>
	private void ResumeButton_Click(object sender, System.EventArgs e)
	{
		try
		{
			// The dialog is told whether this is a new file; the export paths also call this
			// handler directly with null arguments.
			ProfileEditDialog dialog = new ProfileEditDialog(versionNumber == 1, AppState.zeroIndex, AppState.pendingCount,
				AppState.versionStep, AppState.baseVersion, AppState.selectedValue, mainForm);
			dialog.ShowDialog();
		}
		catch (Exception er)
		{
			MessageBox.Show(er.Message);
		}
	}

	private void LoadFileButton_Click(object sender, System.EventArgs e)
	{
		// Releases the lock after asking the user, and restores the pre-session version.
		ReleaseLock(true);
	}

	private void revertButton_Click(object sender, System.EventArgs e)
	{
		this.Cursor = Cursors.WaitCursor;
		revertButton.Enabled = false;
		// AnnotateRows runs under a wait cursor, and the cursor goes back to an arrow when it
		// returns.
		inputListView.AnnotateRows();
		this.Cursor = Cursors.Arrow;
	}

	#endregion
}
