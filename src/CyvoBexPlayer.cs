/*
 * A Windows Forms control that plays an audio file next to its timed transcript. It highlights the
 * word being spoken, shows each line's comments and translations, and pauses on multiple-choice
 * questions. LoadChapter and LoadFromXml build a LyricsDocument. LoadTranscript flattens its lines
 * into the text pane and precomputes translation and anchor ranges. LoadAudio routes player
 * progress into OnPositionChanged, which maps each time to a line and rebuilds the panels when the
 * line changes. The question buttons and PlayNext step through activeQuestions with
 * currentQuestionIndex, and ResetState returns every index and range to its sentinel before a new
 * chapter loads.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Xml;

internal sealed partial class AudioTextPlayer : UserControl
{
    /// <summary>
    /// Holds the tooltip and context menu, which are created with it, so Dispose releases them
    /// along with it.
    /// </summary>
    private IContainer components;
    private GroupBox grpOptions;
    private RadioButton rbtnTestMode;
    private GroupBox grpDisplay;
    private CheckBox cbShowTranslation;
    private CheckBox cbReplayAll;
    private RadioButton rbtnLearnMode;
    private GroupBox grpMode;
    private CheckBox cbShowComments;
    private RichTextPane textPane;
    private CheckBox cbMultiChoices;
    private Label lblProgressCaption;
    private Label lblProgress;
    private QuizPanel questionDetailPanel;
    private Panel pnlTranslation;
    private Panel pnlComments;
    private Label lblTranslation;
    private Label lblComments;
    private Button btnPlayer;
    private Button btnStop;
    private Button btnForward;
    private Button btnNextQuestion;
    private Button btnPrevQuestion;
    private Button btnBack;
    private ToolTip toolTip1;
    private CheckBox cbShowText;
    private Label lblRemaining;
    private Label lblRemainingCaption;
    private CheckBox cbRandomOption;
    private Button btnClearAnswers;
    private GroupBox grpVersion;
    private GroupBox grpSpeed;
    private ComboBox cboSpeed;
    /// <summary>
    /// Vertical track bar used as the seek bar. OnPositionChanged sets its Maximum to the media
    /// length in whole seconds, so its Value reads as seconds.
    /// </summary>
    private TrackBar resumeButton;
    private VersionSelector versionSelector;
    private Label positionLabel;
    private Label lblTimeCaption;
    private Label lblPositionCaption;
    private Label timeLabel2;
    private ContextMenuStrip contextMenu;
    private ToolStripMenuItem mnuReload;
    private ToolStripMenuItem mnuViewRank;
    private Label lblMenu;
    private ToolStripMenuItem mnuShowResults;
    /// <summary>
    /// The one direct child button that cbExport_Click leaves enabled while it disables the others.
    /// </summary>
    private Button excludedButton;
    private Label lblSourceCaption;
    private Label lblSourceName;
    private Label lblVersionCaption;
    private Label lblVersionName;
    private LinkLabel linkTraining;
    private ToolStripMenuItem mnuEditProfile;
    private ToolStripSeparator mnuSeparator;
    private ToolStripMenuItem mnuOpen;
    private ToolStripMenuItem mnuOpenHidden;
    private ToolStripMenuItem mnuOpenVisible;
    private ToolStripMenuItem mnuLoadSelected;
    private Label lblWarning;
    private TrackBar trackVolume;
    private Label lblVolume;
    private Label lblTextCaption;
    private ToolStripStatusLabel statusLabel;
    /// <summary>
    /// Supplies the play and pause images that are swapped onto btnPlayer as playback state
    /// changes.
    /// </summary>
    private ResourceManager buttonImages;
    private WmpMediaPlayer player;
    private MainForm mainForm;
    /// <summary>
    /// Null before the first load and after ResetState. btnPlayer_Click and the seek-bar
    /// right-click handler do nothing while it is null.
    /// </summary>
    private LyricsDocument transcript;
    /// <summary>
    /// Line handled by the last full pass of OnPositionChanged, or -1 after reset so the first line
    /// always counts as a change. OnShowPrevQuestonParts searches backwards from it.
    /// </summary>
    private int prevLineIndex;
    /// <summary>
    /// Questions queued for the current line. currentQuestionIndex points into this list, and -1
    /// means no queued question is showing.
    /// </summary>
    private ArrayList activeQuestions;
    /// <summary>
    /// Written as a side effect of GetSentencePosition, which runs before anything in
    /// OnPositionChanged reads it.
    /// </summary>
    private int currentLineIndex;
    /// <summary>
    /// Filled by LoadTranscript with the text length accumulated before each line.
    /// GetSentencePosition adds an offset within the line to it.
    /// </summary>
    private int[] linePositions;        //text position of each line in the text pane
    /// <summary>
    /// End time of the last transcript line. It is the base for the progress and remaining-time
    /// labels and is separate from the media length in playerDuration.
    /// </summary>
    private double audioDuration;
    private int currentQuestionIndex;
    /// <summary>
    /// Index into anchors of the range whose question is on screen, or -1. It keeps a range's
    /// question from being shown again on every line inside that range.
    /// </summary>
    private int currentAnchorIndex;
    /// <summary>
    /// -1 after reset and kept at zero or below until the player reports a length. Until then the
    /// seek bar is neither scaled nor usable for seeking.
    /// </summary>
    private double playerDuration;
    /// <summary>
    /// Compared with the matched range in ShowAnswerPanel to decide whether to rebuild the
    /// translation panel; set to -1 when no range matches.
    /// </summary>
    private int prevTranslationIndex;
    /// <summary>
    /// One range per line that holds a translation item, in line order. It stays null when the
    /// document has none.
    /// </summary>
    private TimeRange[] translations;
    /// <summary>
    /// One range per scored question with a non-negative MinSelections. Each range runs from that
    /// line to the question's own line and stays null when none qualify.
    /// </summary>
    private TimeRange[] anchors;
    private string currentSource;
    /// <summary>
    /// Set once the review form has opened, so the media-ended state does not open a second one.
    /// </summary>
    private bool reviewShown;
    /// <summary>
    /// Becomes true when playback is started from btnPlayer and goes back to false only in
    /// ResetState.
    /// </summary>
    private bool playRequested;
    /// <summary>
    /// Line whose start time PlayNext seeks to once the queued questions are done: either the line
    /// after a question's line or the line after an anchor range's end.
    /// </summary>
    private int nextLineIndex;
    /// <summary>
    /// Set by cbExport_Click together with StartPlaybackWindow and with all other buttons disabled.
    /// </summary>
    private bool isRewinding;
    private System.Windows.Forms.Timer windowTimer;

    /// <summary>
    /// The component container is disposed only on the disposing path. The player is released
    /// whenever it exists, on either path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        if (player != null)
        {
            player.ReleaseAll();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the child controls, lays them out and wires their events to the handlers below, with
    /// layout suspended until everything is set. The text pane and the translation and comment
    /// panels start hidden; OnPositionChanged shows them according to mode. Learn mode and every
    /// display option start checked. btnPlayer_Click and OnSpeedChanged parse each speed entry by
    /// dropping its last character and reading the rest as a number.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(AudioTextPlayer));
        grpOptions = new GroupBox();
        grpSpeed = new GroupBox();
        cboSpeed = new ComboBox();
        grpVersion = new GroupBox();
        lblMenu = new Label();
        contextMenu = new ContextMenuStrip(components);
        mnuReload = new ToolStripMenuItem();
        mnuEditProfile = new ToolStripMenuItem();
        mnuSeparator = new ToolStripSeparator();
        mnuOpen = new ToolStripMenuItem();
        mnuOpenHidden = new ToolStripMenuItem();
        mnuOpenVisible = new ToolStripMenuItem();
        mnuLoadSelected = new ToolStripMenuItem();
        mnuViewRank = new ToolStripMenuItem();
        mnuShowResults = new ToolStripMenuItem();
        lblPositionCaption = new Label();
        lblTimeCaption = new Label();
        timeLabel2 = new Label();
        positionLabel = new Label();
        grpMode = new GroupBox();
        rbtnLearnMode = new RadioButton();
        rbtnTestMode = new RadioButton();
        grpDisplay = new GroupBox();
        cbRandomOption = new CheckBox();
        cbShowText = new CheckBox();
        cbMultiChoices = new CheckBox();
        cbShowComments = new CheckBox();
        cbShowTranslation = new CheckBox();
        cbReplayAll = new CheckBox();
        lblProgressCaption = new Label();
        lblProgress = new Label();
        pnlTranslation = new Panel();
        lblTranslation = new Label();
        pnlComments = new Panel();
        lblComments = new Label();
        toolTip1 = new ToolTip(components);
        resumeButton = new TrackBar();
        excludedButton = new Button();
        btnClearAnswers = new Button();
        btnPrevQuestion = new Button();
        btnBack = new Button();
        btnNextQuestion = new Button();
        btnForward = new Button();
        btnStop = new Button();
        btnPlayer = new Button();
        trackVolume = new TrackBar();
        lblRemaining = new Label();
        lblRemainingCaption = new Label();
        lblSourceCaption = new Label();
        lblSourceName = new Label();
        lblVersionCaption = new Label();
        lblVersionName = new Label();
        linkTraining = new LinkLabel();
        lblWarning = new Label();
        lblVolume = new Label();
        lblTextCaption = new Label();
        grpOptions.SuspendLayout();
        grpSpeed.SuspendLayout();
        grpVersion.SuspendLayout();
        contextMenu.SuspendLayout();
        grpMode.SuspendLayout();
        grpDisplay.SuspendLayout();
        ((ISupportInitialize)resumeButton).BeginInit();
        ((ISupportInitialize)trackVolume).BeginInit();
        this.SuspendLayout();
        // 
        // versionSelector
        // 
        versionSelector.BackColor = SystemColors.Control;
        versionSelector.Location = new Point(3, 15);
        versionSelector.Name = StringResources.LookupString(1782688915);
        versionSelector.Size = new Size(156, 61);
        versionSelector.TabIndex = 0;
        // 
        // questionDetailPanel
        // 
        questionDetailPanel.AutoScroll = true;
        questionDetailPanel.BorderStyle = BorderStyle.FixedSingle;
        questionDetailPanel.Location = new Point(217, 125);
        questionDetailPanel.Name = StringResources.LookupString(1782688902);
        questionDetailPanel.Size = new Size(644, 204);
        questionDetailPanel.TabIndex = 11;
        // 
        // textPane
        // 
        textPane.Font = new Font(StringResources.LookupString(1782690845), 12f);
        textPane.Location = new Point(217, 48);
        textPane.Name = StringResources.LookupString(1782688984);
        textPane.ScrollBars = RichTextBoxScrollBars.Vertical;
        textPane.Size = new Size(644, 70);
        textPane.TabIndex = 8;
        textPane.Text = string.Empty;
        textPane.Visible = false;
        // 
        // grpOptions
        // 
        grpOptions.Controls.Add(grpSpeed);
        grpOptions.Controls.Add(grpVersion);
        grpOptions.Controls.Add(grpMode);
        grpOptions.Controls.Add(grpDisplay);
        grpOptions.Location = new Point(13, 15);
        grpOptions.Name = StringResources.LookupString(1782688968);
        grpOptions.Size = new Size(189, 460);
        grpOptions.TabIndex = 0;
        grpOptions.TabStop = false;
        grpOptions.Text = StringResources.LookupString(1782688827);
        // 
        // grpSpeed
        // 
        grpSpeed.Controls.Add(cboSpeed);
        grpSpeed.Location = new Point(14, 404);
        grpSpeed.Name = StringResources.LookupString(1782688809);
        grpSpeed.Size = new Size(162, 47);
        grpSpeed.TabIndex = 20;
        grpSpeed.TabStop = false;
        grpSpeed.Text = StringResources.LookupString(1782688806);
        // 
        // cboSpeed
        // 
        cboSpeed.FormattingEnabled = true;
        cboSpeed.Items.AddRange(new object[] {
            StringResources.LookupString(1782688786),
            StringResources.LookupString(1782688782),
            StringResources.LookupString(1782688891),
            StringResources.LookupString(1782688887),
            StringResources.LookupString(1782688878),
            StringResources.LookupString(1782688858)});
        cboSpeed.Location = new Point(6, 17);
        cboSpeed.Name = StringResources.LookupString(1782688853);
        cboSpeed.Size = new Size(106, 21);
        cboSpeed.TabIndex = 20;
        cboSpeed.SelectedIndexChanged += new EventHandler(OnSpeedChanged);
        // 
        // grpVersion
        // 
        grpVersion.Controls.Add(lblMenu);
        grpVersion.Controls.Add(lblPositionCaption);
        grpVersion.Controls.Add(lblTimeCaption);
        grpVersion.Controls.Add(timeLabel2);
        grpVersion.Controls.Add(positionLabel);
        grpVersion.Controls.Add(versionSelector);
        grpVersion.Location = new Point(14, 18);
        grpVersion.Name = StringResources.LookupString(1782688834);
        grpVersion.Size = new Size(162, 160);
        grpVersion.TabIndex = 19;
        grpVersion.TabStop = false;
        grpVersion.Text = StringResources.LookupString(1782689717);
        // 
        // lblMenu
        // 
        lblMenu.BackColor = SystemColors.Control;
        lblMenu.BorderStyle = BorderStyle.Fixed3D;
        lblMenu.ContextMenuStrip = contextMenu;
        lblMenu.ForeColor = Color.Sienna;
        lblMenu.ImeMode = ImeMode.NoControl;
        lblMenu.Location = new Point(8, 83);
        lblMenu.Name = StringResources.LookupString(1782689690);
        lblMenu.Size = new Size(148, 30);
        lblMenu.TabIndex = 21;
        lblMenu.Text = StringResources.LookupString(1782689667);
        // 
        // contextMenu
        // 
        contextMenu.Items.AddRange(new ToolStripItem[] {
            mnuReload,
            mnuEditProfile,
            mnuSeparator,
            mnuOpen,
            mnuViewRank,
            mnuShowResults});
        contextMenu.Name = StringResources.LookupString(1782689759);
        contextMenu.Size = new Size(200, 120);
        // 
        // mnuReload
        // 
        mnuReload.Name = StringResources.LookupString(1782689597);
        mnuReload.Size = new Size(199, 22);
        mnuReload.Text = StringResources.LookupString(1782689561);
        mnuReload.Click += new EventHandler(OnReloadClick);
        // 
        // mnuEditProfile
        // 
        mnuEditProfile.Name = StringResources.LookupString(1782689538);
        mnuEditProfile.Size = new Size(199, 22);
        mnuEditProfile.Text = StringResources.LookupString(1782689627);
        mnuEditProfile.Click += new EventHandler(OnEditProfileClick);
        // 
        // mnuSeparator
        // 
        mnuSeparator.Name = StringResources.LookupString(1782695508);
        mnuSeparator.Size = new Size(196, 6);
        // 
        // mnuOpen
        // 
        mnuOpen.DropDownItems.AddRange(new ToolStripItem[] {
            mnuOpenHidden,
            mnuOpenVisible,
            mnuLoadSelected});
        mnuOpen.Name = StringResources.LookupString(1782689466);
        mnuOpen.Size = new Size(199, 22);
        mnuOpen.Text = StringResources.LookupString(1782689436);
        // 
        // mnuOpenHidden
        // 
        mnuOpenHidden.Name = StringResources.LookupString(1782689417);
        mnuOpenHidden.Size = new Size(194, 22);
        mnuOpenHidden.Text = StringResources.LookupString(1782689510);
        mnuOpenHidden.Click += new EventHandler(OnOpenHiddenClick);
        // 
        // mnuOpenVisible
        // 
        mnuOpenVisible.Name = StringResources.LookupString(1782689479);
        mnuOpenVisible.Size = new Size(194, 22);
        mnuOpenVisible.Text = StringResources.LookupString(1782689305);
        mnuOpenVisible.Click += new EventHandler(OnOpenVisibleClick);
        // 
        // mnuLoadSelected
        // 
        mnuLoadSelected.Name = StringResources.LookupString(1782689287);
        mnuLoadSelected.Size = new Size(194, 22);
        mnuLoadSelected.Text = StringResources.LookupString(1782689379);
        mnuLoadSelected.Click += new EventHandler(OnLoadSelectedClick);
        // 
        // mnuViewRank
        // 
        mnuViewRank.Name = StringResources.LookupString(1782689347);
        mnuViewRank.Size = new Size(199, 22);
        mnuViewRank.Text = StringResources.LookupString(1782688175);
        mnuViewRank.Click += new EventHandler(mnuViewRank_Click);
        // 
        // mnuShowResults
        // 
        mnuShowResults.Name = StringResources.LookupString(1782688152);
        mnuShowResults.Size = new Size(199, 22);
        mnuShowResults.Text = StringResources.LookupString(1782688245);
        mnuShowResults.Click += new EventHandler(OnShowResultsClick);
        // 
        // lblPositionCaption
        // 
        lblPositionCaption.AutoSize = true;
        lblPositionCaption.BackColor = SystemColors.Control;
        lblPositionCaption.ImeMode = ImeMode.NoControl;
        lblPositionCaption.Location = new Point(10, 118);
        lblPositionCaption.Name = StringResources.LookupString(1782688214);
        lblPositionCaption.Size = new Size(80, 13);
        lblPositionCaption.TabIndex = 20;
        lblPositionCaption.Text = StringResources.LookupString(1782688196);
        // 
        // lblTimeCaption
        // 
        lblTimeCaption.AutoSize = true;
        lblTimeCaption.ImeMode = ImeMode.NoControl;
        lblTimeCaption.Location = new Point(10, 139);
        lblTimeCaption.Name = StringResources.LookupString(1782688042);
        lblTimeCaption.Size = new Size(78, 13);
        lblTimeCaption.TabIndex = 20;
        lblTimeCaption.Text = StringResources.LookupString(1782688024);
        // 
        // timeLabel2
        // 
        timeLabel2.AutoSize = true;
        timeLabel2.ImeMode = ImeMode.NoControl;
        timeLabel2.Location = new Point(109, 139);
        timeLabel2.Name = StringResources.LookupString(1782688014);
        timeLabel2.Size = new Size(13, 13);
        timeLabel2.TabIndex = 20;
        timeLabel2.Text = StringResources.LookupString(1782701009);
        // 
        // positionLabel
        // 
        positionLabel.AutoSize = true;
        positionLabel.BackColor = Color.FromArgb(192, 192, 255);
        positionLabel.ImeMode = ImeMode.NoControl;
        positionLabel.Location = new Point(109, 118);
        positionLabel.Name = StringResources.LookupString(1782688119);
        positionLabel.Size = new Size(13, 13);
        positionLabel.TabIndex = 20;
        positionLabel.Text = StringResources.LookupString(1782701009);
        // 
        // grpMode
        // 
        grpMode.Controls.Add(rbtnLearnMode);
        grpMode.Controls.Add(rbtnTestMode);
        grpMode.Location = new Point(14, 187);
        grpMode.Name = StringResources.LookupString(1782688102);
        grpMode.Size = new Size(162, 40);
        grpMode.TabIndex = 4;
        grpMode.TabStop = false;
        grpMode.Text = StringResources.LookupString(1782688084);
        // 
        // rbtnLearnMode
        // 
        rbtnLearnMode.AutoSize = true;
        rbtnLearnMode.Checked = true;
        rbtnLearnMode.ImeMode = ImeMode.NoControl;
        rbtnLearnMode.Location = new Point(83, 16);
        rbtnLearnMode.Name = StringResources.LookupString(1782688065);
        rbtnLearnMode.Size = new Size(61, 17);
        rbtnLearnMode.TabIndex = 1;
        rbtnLearnMode.TabStop = true;
        rbtnLearnMode.Text = StringResources.LookupString(1782687934);
        rbtnLearnMode.UseVisualStyleBackColor = true;
        rbtnLearnMode.CheckedChanged += new EventHandler(AnswerControls_Enable);
        // 
        // rbtnTestMode
        // 
        rbtnTestMode.AutoSize = true;
        rbtnTestMode.ImeMode = ImeMode.NoControl;
        rbtnTestMode.Location = new Point(6, 16);
        rbtnTestMode.Name = StringResources.LookupString(1782687917);
        rbtnTestMode.Size = new Size(51, 17);
        rbtnTestMode.TabIndex = 0;
        rbtnTestMode.Text = StringResources.LookupString(1782687896);
        rbtnTestMode.UseVisualStyleBackColor = true;
        rbtnTestMode.CheckedChanged += new EventHandler(AnswerControls_Disable);
        // 
        // grpDisplay
        // 
        grpDisplay.Controls.Add(cbRandomOption);
        grpDisplay.Controls.Add(cbShowText);
        grpDisplay.Controls.Add(cbMultiChoices);
        grpDisplay.Controls.Add(cbShowComments);
        grpDisplay.Controls.Add(cbShowTranslation);
        grpDisplay.Controls.Add(cbReplayAll);
        grpDisplay.Location = new Point(14, 236);
        grpDisplay.Name = StringResources.LookupString(1782687893);
        grpDisplay.Size = new Size(162, 164);
        grpDisplay.TabIndex = 3;
        grpDisplay.TabStop = false;
        grpDisplay.Text = StringResources.LookupString(1782687875);
        // 
        // cbRandomOption
        // 
        cbRandomOption.AutoSize = true;
        cbRandomOption.Checked = true;
        cbRandomOption.CheckState = CheckState.Checked;
        cbRandomOption.ImeMode = ImeMode.NoControl;
        cbRandomOption.Location = new Point(6, 133);
        cbRandomOption.Name = StringResources.LookupString(1782687996);
        cbRandomOption.Size = new Size(123, 17);
        cbRandomOption.TabIndex = 8;
        cbRandomOption.Text = StringResources.LookupString(1782687968);
        cbRandomOption.UseVisualStyleBackColor = true;
        // 
        // cbShowText
        // 
        cbShowText.AutoSize = true;
        cbShowText.Checked = true;
        cbShowText.CheckState = CheckState.Checked;
        cbShowText.ImeMode = ImeMode.NoControl;
        cbShowText.Location = new Point(6, 111);
        cbShowText.Name = StringResources.LookupString(1782687946);
        cbShowText.Size = new Size(53, 17);
        cbShowText.TabIndex = 7;
        cbShowText.Text = StringResources.LookupString(1782687802);
        cbShowText.UseVisualStyleBackColor = true;
        // 
        // cbMultiChoices
        // 
        cbMultiChoices.AutoSize = true;
        cbMultiChoices.Checked = true;
        cbMultiChoices.CheckState = CheckState.Checked;
        cbMultiChoices.ImeMode = ImeMode.NoControl;
        cbMultiChoices.Location = new Point(6, 88);
        cbMultiChoices.Name = StringResources.LookupString(1782687785);
        cbMultiChoices.Size = new Size(61, 17);
        cbMultiChoices.TabIndex = 6;
        cbMultiChoices.Text = StringResources.LookupString(1782700964);
        cbMultiChoices.UseVisualStyleBackColor = true;
        // 
        // cbShowComments
        // 
        cbShowComments.AutoSize = true;
        cbShowComments.Checked = true;
        cbShowComments.CheckState = CheckState.Checked;
        cbShowComments.ImeMode = ImeMode.NoControl;
        cbShowComments.Location = new Point(6, 66);
        cbShowComments.Name = StringResources.LookupString(1782687769);
        cbShowComments.Size = new Size(70, 17);
        cbShowComments.TabIndex = 5;
        cbShowComments.Text = StringResources.LookupString(1782700939);
        cbShowComments.UseVisualStyleBackColor = true;
        // 
        // cbShowTranslation
        // 
        cbShowTranslation.AutoSize = true;
        cbShowTranslation.Checked = true;
        cbShowTranslation.CheckState = CheckState.Checked;
        cbShowTranslation.ImeMode = ImeMode.NoControl;
        cbShowTranslation.Location = new Point(6, 44);
        cbShowTranslation.Name = StringResources.LookupString(1782687752);
        cbShowTranslation.Size = new Size(78, 17);
        cbShowTranslation.TabIndex = 4;
        cbShowTranslation.Text = StringResources.LookupString(1782687871);
        cbShowTranslation.UseVisualStyleBackColor = true;
        // 
        // cbReplayAll
        // 
        cbReplayAll.AutoSize = true;
        cbReplayAll.Checked = true;
        cbReplayAll.CheckState = CheckState.Checked;
        cbReplayAll.ImeMode = ImeMode.NoControl;
        cbReplayAll.Location = new Point(6, 22);
        cbReplayAll.Name = StringResources.LookupString(1782687841);
        cbReplayAll.Size = new Size(130, 17);
        cbReplayAll.TabIndex = 3;
        cbReplayAll.Text = StringResources.LookupString(1782687828);
        cbReplayAll.UseVisualStyleBackColor = true;
        // 
        // lblProgressCaption
        // 
        lblProgressCaption.AutoSize = true;
        lblProgressCaption.ImeMode = ImeMode.NoControl;
        lblProgressCaption.Location = new Point(55, 481);
        lblProgressCaption.Name = StringResources.LookupString(1782688688);
        lblProgressCaption.Size = new Size(73, 13);
        lblProgressCaption.TabIndex = 9;
        lblProgressCaption.Text = StringResources.LookupString(1782688675);
        // 
        // lblProgress
        // 
        lblProgress.AutoSize = true;
        lblProgress.ImeMode = ImeMode.NoControl;
        lblProgress.Location = new Point(128, 481);
        lblProgress.Name = StringResources.LookupString(1782688663);
        lblProgress.Size = new Size(21, 13);
        lblProgress.TabIndex = 10;
        lblProgress.Text = StringResources.LookupString(1782688762);
        // 
        // pnlTranslation
        // 
        pnlTranslation.BorderStyle = BorderStyle.FixedSingle;
        pnlTranslation.Location = new Point(291, 339);
        pnlTranslation.Name = StringResources.LookupString(1782688757);
        pnlTranslation.Size = new Size(570, 62);
        pnlTranslation.TabIndex = 12;
        pnlTranslation.Visible = false;
        // 
        // lblTranslation
        // 
        lblTranslation.AutoSize = true;
        lblTranslation.ImeMode = ImeMode.NoControl;
        lblTranslation.Location = new Point(214, 339);
        lblTranslation.Name = StringResources.LookupString(1782688730);
        lblTranslation.Size = new Size(62, 13);
        lblTranslation.TabIndex = 0;
        lblTranslation.Text = StringResources.LookupString(1782688705);
        lblTranslation.Visible = false;
        // 
        // pnlComments
        // 
        pnlComments.BorderStyle = BorderStyle.FixedSingle;
        pnlComments.Location = new Point(291, 407);
        pnlComments.Name = StringResources.LookupString(1782688562);
        pnlComments.Size = new Size(570, 59);
        pnlComments.TabIndex = 13;
        pnlComments.Visible = false;
        // 
        // lblComments
        // 
        lblComments.AutoSize = true;
        lblComments.ImeMode = ImeMode.NoControl;
        lblComments.Location = new Point(214, 410);
        lblComments.Name = StringResources.LookupString(1782688551);
        lblComments.Size = new Size(54, 13);
        lblComments.TabIndex = 1;
        lblComments.Text = StringResources.LookupString(1782688534);
        lblComments.Visible = false;
        // 
        // resumeButton
        // 
        resumeButton.AutoSize = false;
        resumeButton.ImeMode = ImeMode.NoControl;
        resumeButton.LargeChange = 10;
        resumeButton.Location = new Point(867, 20);
        resumeButton.Name = StringResources.LookupString(1782688519);
        resumeButton.Orientation = Orientation.Vertical;
        resumeButton.Size = new Size(45, 456);
        resumeButton.TabIndex = 18;
        resumeButton.TickStyle = TickStyle.Both;
        toolTip1.SetToolTip(resumeButton, StringResources.LookupString(1782688628));
        resumeButton.Scroll += new EventHandler(TimeTracker1_verticalScroll);
        resumeButton.MouseDown += new MouseEventHandler(ManagerControl_MouseDown);
        // 
        // excludedButton
        // 
        excludedButton.BackColor = Color.White;
        excludedButton.Font = new Font(StringResources.LookupString(1782690845), 9.75f, FontStyle.Bold);
        excludedButton.Image = Images.GetBitmap14();
        excludedButton.ImeMode = ImeMode.NoControl;
        excludedButton.Location = new Point(916, 168);
        excludedButton.Name = StringResources.LookupString(1782688593);
        excludedButton.Size = new Size(26, 26);
        excludedButton.TabIndex = 15;
        toolTip1.SetToolTip(excludedButton, StringResources.LookupString(1782688577));
        excludedButton.UseVisualStyleBackColor = true;
        excludedButton.Click += new EventHandler(cbExport_Click);
        // 
        // btnClearAnswers
        // 
        btnClearAnswers.BackColor = Color.White;
        btnClearAnswers.Font = new Font(StringResources.LookupString(1782690845), 9.75f, FontStyle.Bold);
        btnClearAnswers.Image = (Image)resources.GetObject(StringResources.LookupString(1782688444));
        btnClearAnswers.ImeMode = ImeMode.NoControl;
        btnClearAnswers.Location = new Point(916, 194);
        btnClearAnswers.Name = StringResources.LookupString(1782688419);
        btnClearAnswers.Size = new Size(26, 26);
        btnClearAnswers.TabIndex = 15;
        toolTip1.SetToolTip(btnClearAnswers, StringResources.LookupString(1782688400));
        btnClearAnswers.UseVisualStyleBackColor = true;
        btnClearAnswers.Click += new EventHandler(OnClearAnsLinks);
        // 
        // btnPrevQuestion
        // 
        btnPrevQuestion.BackColor = Color.White;
        btnPrevQuestion.Image = Images.GetBitmap08();
        btnPrevQuestion.ImeMode = ImeMode.NoControl;
        btnPrevQuestion.Location = new Point(916, 116);
        btnPrevQuestion.Name = StringResources.LookupString(1782688488);
        btnPrevQuestion.Size = new Size(26, 26);
        btnPrevQuestion.TabIndex = 15;
        toolTip1.SetToolTip(btnPrevQuestion, StringResources.LookupString(1782688486));
        btnPrevQuestion.UseVisualStyleBackColor = false;
        btnPrevQuestion.Click += new EventHandler(OnShowPrevQuestonParts);
        // 
        // btnBack
        // 
        btnBack.BackColor = Color.White;
        btnBack.Image = Images.GetBitmap09();
        btnBack.ImeMode = ImeMode.NoControl;
        btnBack.Location = new Point(916, 142);
        btnBack.Name = StringResources.LookupString(1782688462);
        btnBack.Size = new Size(26, 26);
        btnBack.TabIndex = 15;
        toolTip1.SetToolTip(btnBack, StringResources.LookupString(1782688318));
        btnBack.UseVisualStyleBackColor = false;
        btnBack.Click += new EventHandler(OnBack5Sec);
        // 
        // btnNextQuestion
        // 
        btnNextQuestion.BackColor = Color.White;
        btnNextQuestion.Image = Images.GetBitmap05();
        btnNextQuestion.ImeMode = ImeMode.NoControl;
        btnNextQuestion.Location = new Point(916, 90);
        btnNextQuestion.Name = StringResources.LookupString(1782688288);
        btnNextQuestion.Size = new Size(26, 26);
        btnNextQuestion.TabIndex = 15;
        toolTip1.SetToolTip(btnNextQuestion, StringResources.LookupString(1782688286));
        btnNextQuestion.UseVisualStyleBackColor = false;
        btnNextQuestion.Click += new EventHandler(OnShowAllQuestonParts);
        // 
        // btnForward
        // 
        btnForward.BackColor = Color.White;
        btnForward.Image = Images.GetBitmap04();
        btnForward.ImeMode = ImeMode.NoControl;
        btnForward.Location = new Point(916, 64);
        btnForward.Name = StringResources.LookupString(1782688258);
        btnForward.Size = new Size(26, 26);
        btnForward.TabIndex = 15;
        toolTip1.SetToolTip(btnForward, StringResources.LookupString(1782688373));
        btnForward.UseVisualStyleBackColor = false;
        btnForward.Click += new EventHandler(OnForward5Sec);
        // 
        // btnStop
        // 
        btnStop.BackColor = Color.White;
        btnStop.Image = Images.GetBitmap10();
        btnStop.ImeMode = ImeMode.NoControl;
        btnStop.Location = new Point(916, 38);
        btnStop.Name = StringResources.LookupString(1782688358);
        btnStop.Size = new Size(26, 26);
        btnStop.TabIndex = 15;
        toolTip1.SetToolTip(btnStop, StringResources.LookupString(1782699327));
        btnStop.UseVisualStyleBackColor = false;
        btnStop.Click += new EventHandler(OnPlayerStopped);
        // 
        // btnPlayer
        // 
        btnPlayer.BackColor = Color.White;
        btnPlayer.Image = (Image)resources.GetObject(StringResources.LookupString(1782688340));
        btnPlayer.ImeMode = ImeMode.NoControl;
        btnPlayer.Location = new Point(916, 12);
        btnPlayer.Name = StringResources.LookupString(1782687160);
        btnPlayer.Size = new Size(26, 26);
        btnPlayer.TabIndex = 14;
        toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782689436));
        btnPlayer.UseVisualStyleBackColor = false;
        btnPlayer.Click += new EventHandler(btnPlayer_Click);
        // 
        // trackVolume
        // 
        trackVolume.Location = new Point(916, 342);
        trackVolume.Name = StringResources.LookupString(1782687158);
        trackVolume.Orientation = Orientation.Vertical;
        trackVolume.Size = new Size(45, 133);
        trackVolume.TabIndex = 22;
        trackVolume.TickStyle = TickStyle.TopLeft;
        toolTip1.SetToolTip(trackVolume, StringResources.LookupString(1782687133));
        trackVolume.Value = 5;
        trackVolume.Scroll += new EventHandler(OnTrackVolumeChanged);
        // 
        // lblRemaining
        // 
        lblRemaining.AutoSize = true;
        lblRemaining.ImeMode = ImeMode.NoControl;
        lblRemaining.Location = new Point(128, 499);
        lblRemaining.Name = StringResources.LookupString(1782687105);
        lblRemaining.Size = new Size(36, 13);
        lblRemaining.TabIndex = 17;
        lblRemaining.Text = StringResources.LookupString(1782687222);
        // 
        // lblRemainingCaption
        // 
        lblRemainingCaption.AutoSize = true;
        lblRemainingCaption.ImeMode = ImeMode.NoControl;
        lblRemainingCaption.Location = new Point(55, 499);
        lblRemainingCaption.Name = StringResources.LookupString(1782687205);
        lblRemainingCaption.Size = new Size(57, 13);
        lblRemainingCaption.TabIndex = 16;
        lblRemainingCaption.Text = StringResources.LookupString(1782687190);
        // 
        // lblSourceCaption
        // 
        lblSourceCaption.AutoSize = true;
        lblSourceCaption.Location = new Point(211, 479);
        lblSourceCaption.Name = StringResources.LookupString(1782687174);
        lblSourceCaption.Size = new Size(124, 13);
        lblSourceCaption.TabIndex = 19;
        lblSourceCaption.Text = StringResources.LookupString(1782687010);
        // 
        // lblSourceName
        // 
        lblSourceName.ImeMode = ImeMode.NoControl;
        lblSourceName.Location = new Point(344, 479);
        lblSourceName.Name = StringResources.LookupString(1782686981);
        lblSourceName.Size = new Size(91, 13);
        lblSourceName.TabIndex = 19;
        lblSourceName.Text = StringResources.LookupString(1782687085);
        // 
        // lblVersionCaption
        // 
        lblVersionCaption.AutoSize = true;
        lblVersionCaption.ImeMode = ImeMode.NoControl;
        lblVersionCaption.Location = new Point(444, 479);
        lblVersionCaption.Name = StringResources.LookupString(1782687076);
        lblVersionCaption.Size = new Size(143, 13);
        lblVersionCaption.TabIndex = 19;
        lblVersionCaption.Text = StringResources.LookupString(1782687043);
        // 
        // lblVersionName
        // 
        lblVersionName.ImeMode = ImeMode.NoControl;
        lblVersionName.Location = new Point(593, 479);
        lblVersionName.Name = StringResources.LookupString(1782686886);
        lblVersionName.Size = new Size(91, 13);
        lblVersionName.TabIndex = 19;
        lblVersionName.Text = StringResources.LookupString(1782687085);
        // 
        // linkTraining
        // 
        linkTraining.AutoSize = true;
        linkTraining.Location = new Point(742, 479);
        linkTraining.Name = StringResources.LookupString(1782686849);
        linkTraining.Size = new Size(96, 13);
        linkTraining.TabIndex = 20;
        linkTraining.TabStop = true;
        linkTraining.Text = StringResources.LookupString(1782686972);
        linkTraining.LinkClicked += new LinkLabelLinkClickedEventHandler(OnHyperLinkClicked);
        // 
        // lblWarning
        // 
        lblWarning.AutoSize = true;
        lblWarning.BackColor = Color.White;
        lblWarning.ForeColor = Color.Red;
        lblWarning.Location = new Point(259, 503);
        lblWarning.Name = StringResources.LookupString(1782686950);
        lblWarning.Size = new Size(657, 13);
        lblWarning.TabIndex = 21;
        lblWarning.Text = StringResources.LookupString(1782686924);
        // 
        // lblVolume
        // 
        lblVolume.AutoSize = true;
        lblVolume.Location = new Point(913, 325);
        lblVolume.Name = StringResources.LookupString(1782687664);
        lblVolume.Size = new Size(42, 13);
        lblVolume.TabIndex = 23;
        lblVolume.Text = StringResources.LookupString(1782687650);
        // 
        // lblTextCaption
        // 
        lblTextCaption.AutoSize = true;
        lblTextCaption.ImeMode = ImeMode.NoControl;
        lblTextCaption.Location = new Point(219, 26);
        lblTextCaption.Name = StringResources.LookupString(1782687633);
        lblTextCaption.Size = new Size(439, 13);
        lblTextCaption.TabIndex = 24;
        lblTextCaption.Text = StringResources.LookupString(1782687623);
        lblTextCaption.Visible = false;
        // 
        // AudioTextPlayer
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(lblTextCaption);
        this.Controls.Add(trackVolume);
        this.Controls.Add(lblVolume);
        this.Controls.Add(lblWarning);
        this.Controls.Add(lblVersionName);
        this.Controls.Add(lblSourceCaption);
        this.Controls.Add(lblSourceName);
        this.Controls.Add(lblVersionCaption);
        this.Controls.Add(linkTraining);
        this.Controls.Add(resumeButton);
        this.Controls.Add(lblRemaining);
        this.Controls.Add(lblTranslation);
        this.Controls.Add(lblRemainingCaption);
        this.Controls.Add(excludedButton);
        this.Controls.Add(btnClearAnswers);
        this.Controls.Add(btnPrevQuestion);
        this.Controls.Add(btnBack);
        this.Controls.Add(btnNextQuestion);
        this.Controls.Add(pnlTranslation);
        this.Controls.Add(lblComments);
        this.Controls.Add(btnForward);
        this.Controls.Add(btnStop);
        this.Controls.Add(btnPlayer);
        this.Controls.Add(pnlComments);
        this.Controls.Add(questionDetailPanel);
        this.Controls.Add(lblProgress);
        this.Controls.Add(lblProgressCaption);
        this.Controls.Add(textPane);
        this.Controls.Add(grpOptions);
        this.Name = StringResources.LookupString(1782687514);
        this.Size = new Size(950, 542);
        this.Load += new EventHandler(ManagerControl_Load);
        grpOptions.ResumeLayout(false);
        grpSpeed.ResumeLayout(false);
        grpVersion.ResumeLayout(false);
        grpVersion.PerformLayout();
        contextMenu.ResumeLayout(false);
        grpMode.ResumeLayout(false);
        grpMode.PerformLayout();
        grpDisplay.ResumeLayout(false);
        grpDisplay.PerformLayout();
        ((ISupportInitialize)resumeButton).EndInit();
        ((ISupportInitialize)trackVolume).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #region common public methods

    /// <summary>
    /// True once btnPlayer has started playback, and until ResetState.
    /// </summary>
    internal bool IsPlayRequested()
    {
        return playRequested;
    }

    internal string GetCurrentSource()
    {
        return currentSource;
    }

    internal void SetCurrentSource(string source)
    {
        currentSource = source;
    }

    /// <summary>
    /// The chapter id lives only as text in positionLabel, so int.Parse throws if the label does
    /// not hold an integer.
    /// </summary>
    internal int GetCurrentIndex()
    {
        return int.Parse(positionLabel.Text);
    }

    internal LyricsDocument GetTranscript()
    {
        return transcript;
    }

    /// <summary>
    /// Stores the document and derives everything that playback lookups need: the pane text,
    /// linePositions, audioDuration, and the translation and anchor ranges. It assumes at least one
    /// line, because the end time is read from the last one.
    /// </summary>
    internal void LoadTranscript(LyricsDocument document)
    {
        transcript = document;
        // A null document is stored, but the previous ranges, positions and pane text are left as
        // they were.
        if (transcript == null)
        {
            return;
        }
        anchors = null;
        translations = null;
        System.Text.StringBuilder sentences = new System.Text.StringBuilder(200);
        SubtitleLine[] lines = transcript.GetLines();
        linePositions = new int[lines.Length];
        ArrayList translationRanges = new ArrayList(10);
        ArrayList anchorRanges = new ArrayList(10);
        for (int i = 0; i < lines.Length; i++)
        {
            // Recorded before line i's text is appended, so it is the offset where that line
            // starts. A line without an annotation gets the same offset as the next line.
            linePositions[i] = sentences.Length;
            SubtitleLine line = lines[i];
            ArrayList elements = line.Elements();
            if (elements != null)
            {
                for (int j = 0; j < elements.Count; j++)
                {
                    SerializedItem item = (SerializedItem)elements[j];
                    if (item.GetOwner() == ItemKind.Translation)
                    {
                        TranslationItem translation = (TranslationItem)elements[j];
                        // The item's LineIndex becomes startLine and the line holding it becomes
                        // endLine. ShowAnswerPanel treats a negative startLine as matching only
                        // the end line.
                        translationRanges.Add(new TimeRange(translation.LineIndex(), i, j, ItemKind.Translation, 0));
                        // This break ends the scan of the line's elements, so nothing after the
                        // first translation on that line is examined here.
                        break;
                    }
                    //for multiple-choice questions
                    if (item.GetOwner() == ItemKind.Question)
                    {
                        OptionsQuestion question = (OptionsQuestion)elements[j];
                        // Only scored questions with a non-negative MinSelections open an anchor
                        // range; MinSelections serves as the range's first line.
                        if (question.HasScore && question.MinSelections >= 0)
                        {
                            double offset = 0;
                            // Adds up duration plus trailing gap for every line from the start
                            // line through line i inclusive. For start 2 and i 4, with durations
                            // 3, 4 and 5 and gaps of 1 each, the offset is 15. OnPositionChanged
                            // uses it as the countdown for the whole range.
                            for (int p = question.MinSelections; p <= i; p++)
                            {
                                offset += lines[p].Duration() + lines[p].TrailingGap();
                            }
                            anchorRanges.Add(new TimeRange(question.MinSelections, i, j, ItemKind.QuestionOptionsAnswer, offset));
                        }
                    }
                }
            }
            if (line.Annotation() != null && line.Annotation().Length > 0)
            {
                sentences.Append(line.Annotation());
                if (i < lines.Length - 1)
                {
                    SubtitleLine nextLine = lines[i + 1];
                    // Adds a space between consecutive annotations unless either side of the
                    // boundary already has the separator string. No space is added when the next
                    // line has no annotation.
                    if (nextLine.Annotation() != null && !line.Annotation().EndsWith(StringResources.LookupString(1782698645)) &&
                        !nextLine.Annotation().StartsWith(StringResources.LookupString(1782698645)))
                    {
                        sentences.Append(' ');
                    }
                }
            }
        }
        textPane.Text = sentences.ToString();
        audioDuration = lines[lines.Length - 1].EndTime();
        if (translationRanges.Count > 0)
        {
            translations = (TimeRange[])translationRanges.ToArray(typeof(TimeRange));
        }
        // The warning label is shown exactly when the document has at least one anchor range.
        if (anchorRanges.Count > 0)
        {
            lblWarning.Visible = true;
            anchors = (TimeRange[])anchorRanges.ToArray(typeof(TimeRange));
            return;
        }
        lblWarning.Visible = false;
    }

    internal ToolStripStatusLabel GetStatusLabel()
    {
        return statusLabel;
    }

    internal void SetStatusLabel(ToolStripStatusLabel label)
    {
        statusLabel = label;
    }

    /// <summary>
    /// Opens the media and then subscribes OnPositionChanged, which drives all per-line display.
    /// </summary>
    internal void LoadAudio(string url)
    {
        player.Open(url);
        player.SubscribeStateChanged(new PositionCallback(OnPositionChanged));
    }

    #endregion

    #region local methods

    #region query and clear methods

    /// <summary>
    /// Maps a playback time in seconds to a character offset in the pane and sets currentLineIndex
    /// to the first line ending after that time. For a line starting at 10 with duration 4 and 9
    /// characters (delimiter included), time 12 gives 2*9/4, which truncates to 4. In the gap after
    /// the spoken part, it returns the line's last character. It returns -1 for times at or below
    /// zero or beyond the last line, and currentLineIndex then keeps its old value.
    /// </summary>
    private int GetSentencePosition(double p)
    {
        if (p <= 0)
        {
            return -1;
        }

        SubtitleLine[] lines = transcript.GetLines();
        if (lines == null)
        {
            return -1;
        }

        for (int i = 0; i < lines.Length; i++)
        {
            SubtitleLine line = lines[i];
            if (line.EndTime() > p)
            {
                currentLineIndex = i;
                if (line.Annotation() != null)
                {
                    string str = line.Annotation();
                    if (line.Delimiter() != '\0')
                    {
                        str = str + line.Delimiter();
                    }

                    int at = str.Length - 1;
                    if (p < line.StartTime() + line.Duration())
                    {
                        at = (int)((p - line.StartTime()) * str.Length / line.Duration());
                    }

                    return linePositions[i] + at;
                }
                return linePositions[i];
            }
        }
        return -1;
    }

    /// <summary>
    /// Empties the comment panel and the question queue and hides the text pane. The translation
    /// panel is left for ShowAnswerPanel to manage.
    /// </summary>
    private void ClearDynamicControls()
    {
        pnlComments.Controls.Clear();
        activeQuestions.Clear();
        textPane.Visible = false;
        lblTextCaption.Visible = false;
        currentQuestionIndex = -1;
    }

    #endregion

    #region test methods

    /// <summary>
    /// Lists every multiple-choice question with its line and element index. With the replay option
    /// checked every question is listed; otherwise only scored ones are.
    /// </summary>
    private void HandleViewResult()
    {
        List<RangeEntry> entries = new List<RangeEntry>(10);
        SubtitleLine[] lines = transcript.GetLines();
        for (int i = 0; i < lines.Length; i++)
        {
            ArrayList arlsub = lines[i].Elements();
            if (arlsub != null)
            {
                for (int j = 0; j < arlsub.Count; j++)
                {
                    if (arlsub[j] is OptionsQuestion)
                    {
                        OptionsQuestion q = (OptionsQuestion)arlsub[j];
                        if (cbReplayAll.Checked)
                        {
                            entries.Add(new RangeEntry(q, i, j));
                        }
                        else if (q.HasScore)
                        {
                            entries.Add(new RangeEntry(q, i, j));
                        }
                    }
                }
            }
        }

        ReviewForm review = new ReviewForm(entries);
        review.Show();
        reviewShown = true;
    }

    /// <summary>
    /// Shows the next queued question if one remains. Otherwise it opens the review when
    /// nextLineIndex is past the last line, or seeks to the start of that line and resumes. Either
    /// way the queue is cleared afterwards.
    /// </summary>
    internal void PlayNext()
    {
        if (currentQuestionIndex < activeQuestions.Count - 1)
        {
            ShowQuestionDetailPanel();
            return;
        }
        SubtitleLine[] lines = transcript.GetLines();
        if (nextLineIndex >= lines.Length)
        {
            HandleViewResult();
        }
        else
        {
            player.SetPosition(lines[nextLineIndex].StartTime());
            if (player.GetPlayState() != PlaybackState.Playing)
            {
                player.Play();
            }
        }
        currentQuestionIndex = -1;
        activeQuestions.Clear();
    }

    private void ShowQuestionDetailPanel()
    {
        // The index is advanced before the lookup, so callers call this only while
        // currentQuestionIndex is below Count - 1.
        currentQuestionIndex++;
        questionDetailPanel.ShowQuestion((OptionsQuestion)activeQuestions[currentQuestionIndex],
            rbtnTestMode.Checked, cbMultiChoices.Checked, cbRandomOption.Checked);
        questionDetailPanel.StartCountdown();
    }

    #endregion

    #endregion

    /// <summary>
    /// Finds the translation range covering the line. A range with a non-negative startLine matches
    /// any line in [startLine, endLine], while a negative startLine matches only endLine. The panel
    /// is rebuilt from the items on the range's end line only when the match differs from
    /// prevTranslationIndex.
    /// </summary>
    private void ShowAnswerPanel(int lineIndex)
    {
        if (!pnlTranslation.Visible)
        {
            pnlTranslation.Visible = true;
        }
        if (!lblTranslation.Visible)
        {
            lblTranslation.Visible = true;
        }

        if (translations == null)
        {
            return;
        }

        int questionID = -1;
        for (int i = 0; i < translations.Length; i++)
        {
            // Lines past the last range's end cannot match, so the search stops without trying the
            // rest.
            if (lineIndex > translations[translations.Length - 1].endLine)
            {
                break;
            }
            if (translations[i].startLine >= 0)
            {
                if (lineIndex < translations[i].startLine || lineIndex > translations[i].endLine)
                {
                    continue;
                }
                questionID = i;
                break;
            }
            if (lineIndex == translations[i].endLine)
            {
                questionID = i;
                break;
            }
        }
        if (questionID < 0)
        {
            pnlTranslation.Controls.Clear();
            prevTranslationIndex = -1;
            return;
        }
        if (questionID != prevTranslationIndex)
        {
            pnlTranslation.Controls.Clear();
            ArrayList arl = transcript.GetLines()[translations[questionID].endLine].Elements();
            for (int j = 0; j < arl.Count; j++)
            {
                if (arl[j] is TranslationItem)
                {
                    TranslationItem translation = (TranslationItem)arl[j];
                    LinkLabel llabel = new LinkLabel();
                    llabel.AutoSize = true;
                    llabel.Text = translation.GetText();
                    pnlTranslation.Controls.Add(llabel);
                }
            }
        }
    }

    internal void LoadFromXml(XmlElement element, string tmName)
    {
        element.Attributes[StringResources.LookupString(1782687600)].Value.Equals(StringResources.LookupString(1782687584));
        if (AppState.currentVersion == 0)
        {
            AppState.currentVersion = int.Parse(element.Attributes[StringResources.LookupString(1782687576)].Value);
        }
        // LoadTranscript runs before the audio is opened, so the transcript is in place when
        // position callbacks start.
        LoadTranscript(new LyricsDocument(element));
        // Audio is opened only when the player has no URL yet, so switching chapters keeps the
        // media already loaded.
        if (player.CurrentUrl() == null || player.CurrentUrl().Length < 1)
        {
            LoadAudio(AppState.sourceOrigin);
        }
        versionSelector.LoadVersions(AppState.versionNodes, false);
        // positionLabel holds the loaded element's id. GetCurrentIndex, LoadChapter and
        // OnReloadClick parse it back, so it doubles as the current chapter id.
        positionLabel.Text = element.Attributes[StringResources.LookupString(1782687552)].Value;
        timeLabel2.Text = AppState.RequireParentVersion(int.Parse(positionLabel.Text)).ToString();
        lblSourceName.Text = AppState.rootName;
        lblVersionName.Text = tmName;
        // Re-enables the control that ResetState disabled.
        this.Enabled = true;
        this.Focus();
    }

    internal void ShowChapters(List<XmlElement> chapters, bool allowReplyAll)
    {
        versionSelector.LoadVersions(AppState.versionNodes, allowReplyAll);
    }

    private void btnPlayer_Click(object sender, EventArgs e)
    {
        if (transcript == null)
        {
            return;
        }

        if (player == null)
        {
            MessageBox.Show(StringResources.LookupString(1782687410));
            return;
        }

        btnStop.Enabled = true;

        // Any state other than Playing starts playback; Playing pauses it and also halts the
        // question countdown.
        PlaybackState state = player.GetPlayState();
        if (state != PlaybackState.Playing)
        {
            player.Play();
            playRequested = true;
            string str = cboSpeed.SelectedItem.ToString();
            // Drops the last character of the selected entry and parses the rest with the current
            // culture. An entry such as "1.5x" gives 1.5. The rate call is skipped at exactly 1.0.
            double speed = double.Parse(str.Substring(0, str.Length - 1));
            if (speed != 1.0)
            {
                player.SetPlaybackRate(speed);
            }

            btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687378));
            toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782687363));
            btnPlayer.Enabled = true;

            AudioText.FileSL.FileSL logService = new AudioText.FileSL.FileSL();
            // Logs the play asynchronously with the selected item and the current chapter id, then
            // returns before the pause branch.
            logService.LogPlayHistoryAsync(AppState.selectedIndex, GetCurrentIndex(), StringResources.LookupString(1782687487), StringResources.LookupString(1782687469));
            return;
        }
        btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687453));
        toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782689436));
        player.Pause();
        questionDetailPanel.PauseCountdown();
    }

    /// <summary>
    /// Runs on each player progress callback. It updates the seek bar and labels and highlights the
    /// current word. The rest runs only when the line changes: it handles a pending question queue,
    /// rebuilds the comment and translation panels, queues the new line's questions, and shows
    /// either an anchor range's question or the first queued one.
    /// </summary>
    private void OnPositionChanged(object sender, PositionEventArgs args)
    {
        double position = args.GetProgressValue();
        // The first callbacks only read the media length. After that, a length of 125.6 gives
        // Maximum 125, and position 60 maps to 60*125/125.6, which truncates to 59.
        if (playerDuration <= 0)
        {
            playerDuration = player.Duration();
            if (playerDuration > 0)
            {
                resumeButton.Maximum = (int)playerDuration;
            }
        }
        else
        {
            resumeButton.Value = (int)(position * resumeButton.Maximum / playerDuration);
        }
        // Percent uses the transcript end time: position 30 of 120 gives 25.
        double percent = 100 * position / audioDuration;
        lblProgress.Text = percent.ToString(StringResources.LookupString(1782700551)) + StringResources.LookupString(1782696501);
        lblRemaining.Text = (audioDuration - position).ToString(StringResources.LookupString(1782700551)) + StringResources.LookupString(1782687435);

        int textPosition = GetSentencePosition(position);
        // Words are highlighted only in learn mode. HideSelection is cleared so the highlight
        // stays visible while the pane lacks focus.
        if (textPosition > 0 && rbtnLearnMode.Checked)
        {
            int length = 0;
            int start = TextHelper.GetWordBounds(textPane.Text, textPosition, ref length);
            textPane.HideSelection = false;
            textPane.Select(start, length);
        }

        // On the same line, it only refreshes the countdown: line end minus position plus the
        // question's Score. For end 40, position 35 and Score 10, that gives 15.
        if (currentLineIndex == prevLineIndex)
        {
            if (currentQuestionIndex >= 0)
            {
                questionDetailPanel.SetRemainingTime(transcript.GetLines()[currentLineIndex].EndTime() - position + ((OptionsQuestion)activeQuestions[currentQuestionIndex]).Score);
            }
            return;
        }

        if (activeQuestions == null || player == null)
        {
            return;
        }
        // When a line ends with the first question still pending, playback pauses instead of
        // moving on. prevLineIndex is not advanced, so this repeats until the queue is cleared.
        if (currentQuestionIndex == 0)
        {
            if (activeQuestions.Count > 1 || ((OptionsQuestion)activeQuestions[currentQuestionIndex]).Score > 0)
            {
                LogWriter.WriteLog(StringResources.LookupString(1782687428));
                player.Pause();
                // A question with no Score moves the queue forward through
                // ShowQuestionDetailPanel; a scored one keeps its current display.
                if (((OptionsQuestion)activeQuestions[currentQuestionIndex]).Score <= 0)
                {
                    ShowQuestionDetailPanel();
                }
                questionDetailPanel.StartCountdown();
                return;
            }
        }

        prevLineIndex = currentLineIndex;
        ClearDynamicControls();
        if (rbtnLearnMode.Checked && cbShowText.Checked)
        {
            textPane.Visible = true;
            lblTextCaption.Visible = true;
        }

        SubtitleLine[] lines = transcript.GetLines();
        ArrayList comments = new ArrayList();
        ArrayList elements = lines[currentLineIndex].Elements();
        if (elements != null)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                SerializedItem item = (SerializedItem)elements[i];
                if (item.GetOwner() == ItemKind.Comment)
                {
                    comments.Add(item);
                }
                else if (item.GetOwner() == ItemKind.Question)
                {
                    OptionsQuestion question = (OptionsQuestion)elements[i];
                    // With the replay option checked every question is queued; otherwise only
                    // scored ones are. Any question moves nextLineIndex to the following line.
                    if (!cbReplayAll.Checked)
                    {
                        if (question.HasScore)
                        {
                            activeQuestions.Add(question);
                        }
                    }
                    else
                    {
                        activeQuestions.Add(question);
                    }
                    nextLineIndex = currentLineIndex + 1;
                }
            }
        }

        if (rbtnLearnMode.Checked)
        {
            if (cbShowComments.Checked)
            {
                lblComments.Visible = true;
                pnlComments.Visible = true;
                int top = 0;
                for (int i = 0; i < comments.Count; i++)
                {
                    Annotation comment = (Annotation)comments[i];
                    Label label = new Label();
                    label.AutoSize = false;
                    label.Size = new Size(pnlComments.Width - 2, 30);
                    label.Text = comment.GetText();
                    label.Location = new Point(0, top);
                    top += label.Height;
                    pnlComments.Controls.Add(label);
                }
            }
            if (cbShowTranslation.Checked)
            {
                ShowAnswerPanel(currentLineIndex);
            }
        }
        else
        {
            pnlComments.Visible = false;
            lblComments.Visible = false;
            lblTranslation.Visible = false;
            pnlTranslation.Visible = false;
        }

        if (anchors != null && anchors.Length > 0)
        {
            int anchorIndex = -1;
            for (int i = 0; i < anchors.Length; i++)
            {
                // Skips the search when the line falls outside the overall span of all anchor
                // ranges.
                if (currentLineIndex < anchors[0].startLine || currentLineIndex > anchors[anchors.Length - 1].endLine)
                {
                    break;
                }
                if (currentLineIndex >= anchors[i].startLine && currentLineIndex <= anchors[i].endLine)
                {
                    anchorIndex = i;
                    break;
                }
            }
            if (anchorIndex >= 0)
            {
                // Reaching the range's last line marks the first question as pending, so the next
                // line change pauses playback.
                if (currentLineIndex == anchors[anchorIndex].endLine)
                {
                    currentQuestionIndex = 0;
                }
                // A range's question is shown once, on entry, with its countdown set to the summed
                // duration from LoadTranscript. Staying inside the range returns early without
                // touching the normal queue.
                if (anchorIndex != currentAnchorIndex)
                {
                    nextLineIndex = anchors[anchorIndex].endLine + 1;
                    currentAnchorIndex = anchorIndex;
                    ArrayList anchorElements = lines[anchors[anchorIndex].endLine].Elements();
                    if (questionDetailPanel.Visible)
                    {
                        questionDetailPanel.ResetView();
                    }
                    questionDetailPanel.Visible = true;
                    questionDetailPanel.ShowQuestion((OptionsQuestion)anchorElements[anchors[anchorIndex].itemIndex],
                        rbtnTestMode.Checked, cbMultiChoices.Checked, cbRandomOption.Checked);
                    questionDetailPanel.SetRemainingTime(anchors[anchorIndex].timeOffset);
                    questionDetailPanel.StartCountdown();
                }
                return;
            }
            // Leaving every range hides its question and clears currentAnchorIndex.
            if (questionDetailPanel.Visible)
            {
                questionDetailPanel.ResetView();
                questionDetailPanel.Visible = false;
            }
            currentAnchorIndex = -1;
        }

        if (activeQuestions.Count == 0)
        {
            return;
        }
        OptionsQuestion first = (OptionsQuestion)activeQuestions[0];
        currentQuestionIndex = 0;
        questionDetailPanel.Visible = true;
        questionDetailPanel.ShowQuestion(first, rbtnTestMode.Checked, cbMultiChoices.Checked, cbRandomOption.Checked);
        // The countdown is not started here; it starts at 1291 when this line ends.
        questionDetailPanel.SetRemainingTime(lines[currentLineIndex].EndTime() - position + first.Score);
    }

    /// <summary>
    /// Learn-mode setup: enables the display options and shows the seek bar and navigation buttons.
    /// AnswerControls_Disable reverses this for test mode.
    /// </summary>
    private void AnswerControls_Enable(object sender, EventArgs e)
    {
        cbMultiChoices.Enabled = true;
        cbShowComments.Enabled = true;
        cbShowText.Enabled = true;
        cbShowTranslation.Enabled = true;
        cbRandomOption.Enabled = true;
        resumeButton.Visible = true;

        btnForward.Visible = true;
        btnNextQuestion.Visible = true;
        btnBack.Visible = true;
        btnPrevQuestion.Visible = true;
        excludedButton.Visible = true;
    }

    private void AnswerControls_Disable(object sender, EventArgs e)
    {
        cbMultiChoices.Enabled = false;
        cbShowComments.Enabled = false;
        cbShowText.Enabled = false;
        cbShowTranslation.Enabled = false;
        cbRandomOption.Enabled = false;
        resumeButton.Visible = false;

        btnForward.Visible = false;
        btnNextQuestion.Visible = false;
        btnBack.Visible = false;
        btnPrevQuestion.Visible = false;
        excludedButton.Visible = false;
    }

    /// <summary>
    /// Stop button: resets the seek bar to zero and disables itself until btnPlayer is pressed
    /// again.
    /// </summary>
    private void OnPlayerStopped(object sender, EventArgs e)
    {
        player.Stop();
        btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687453));
        toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782689436));
        btnStop.Enabled = false;
        questionDetailPanel.PauseCountdown();
        resumeButton.Value = 0;
    }

    /// <summary>
    /// move position 5 seconds forward
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnForward5Sec(object sender, EventArgs e)
    {
        if (player == null)
        {
            return;
        }

        questionDetailPanel.PauseCountdown();
        questionDetailPanel.Visible = false;

        // The target is clamped to the media length. Playback is resumed when paused or stopped,
        // so the jump is heard at once.
        double target = player.GetPosition() + 5;
        if (target > player.Duration())
        {
            player.SetPosition(player.Duration());
        }
        else
        {
            player.SetPosition(target);
        }

        if (player.GetPlayState() == PlaybackState.Paused ||
            player.GetPlayState() == PlaybackState.Stopped)
        {
            player.Play();
        }
    }

    /// <summary>
    /// Moves back 5 seconds, clamped at 0. Only a paused player is resumed; a stopped one is not.
    /// </summary>
    private void OnBack5Sec(object sender, EventArgs e)
    {
        if (player == null)
        {
            return;
        }
        if (player.GetPlayState() == PlaybackState.Paused)
        {
            player.Play();
        }
        double target = player.GetPosition() - 5;
        if (target < 0)
        {
            target = 0;
        }
        questionDetailPanel.PauseCountdown();
        questionDetailPanel.Visible = false;
        player.SetPosition(target);
    }

    /// <summary>
    /// Empties CorrectAnswers on every multiple-choice question in the loaded document. It changes
    /// only the in-memory transcript.
    /// </summary>
    private void OnClearAnsLinks(object sender, EventArgs e)
    {
        SubtitleLine[] lines = transcript.GetLines();
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i] != null && lines[i].Elements() != null)
            {
                for (int j = 0; j < lines[i].Elements().Count; j++)
                {
                    if (lines[i].Elements()[j] is OptionsQuestion)
                    {
                        OptionsQuestion q = (OptionsQuestion)lines[i].Elements()[j];
                        if (q.CorrectAnswers != null)
                        {
                            q.CorrectAnswers.Clear();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Next button. Inside a queue it shows the next question. At the last queued question, or with
    /// an empty queue, it finds the first later line holding a question and seeks to its start;
    /// OnPositionChanged then queues that line's questions on arrival.
    /// </summary>
    private void OnShowAllQuestonParts(object sender, EventArgs e)
    {
        if (activeQuestions.Count == 0 || currentQuestionIndex == activeQuestions.Count - 1)
        {
            SubtitleLine[] lines = transcript.GetLines();
            bool found = false;
            int c = currentLineIndex + 1;
            for (; c < lines.Length; c++)
            {
                if (lines[c].Elements() != null)
                {
                    for (int k = 0; k < lines[c].Elements().Count; k++)
                    {
                        if (lines[c].Elements()[k] is OptionsQuestion)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
            if (found)
            {
                currentQuestionIndex = -1;
                activeQuestions.Clear();
                if (player.GetPlayState() == PlaybackState.Paused)
                {
                    player.Play();
                }
                questionDetailPanel.PauseCountdown();
                questionDetailPanel.Visible = false;
                player.SetPosition(lines[c].StartTime());
            }
            return;
        }
        if (currentQuestionIndex < activeQuestions.Count - 1)
        {
            ShowQuestionDetailPanel();
        }
    }

    /// <summary>
    /// Previous button. It steps back within the queue, or, at the first question or with an empty
    /// queue, seeks to the nearest earlier line holding a question, searching from the line before
    /// prevLineIndex.
    /// </summary>
    private void OnShowPrevQuestonParts(object sender, EventArgs e)
    {
        if (activeQuestions.Count == 0 || currentQuestionIndex == 0)
        {
            SubtitleLine[] lines = transcript.GetLines();
            bool found = false;
            int c = prevLineIndex - 1;
            for (; c >= 0; --c)
            {
                if (lines[c].Elements() != null)
                {
                    for (int k = lines[c].Elements().Count - 1; k >= 0; --k)
                    {
                        if (lines[c].Elements()[k] is OptionsQuestion)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
            if (found)
            {
                currentQuestionIndex = -1;
                activeQuestions.Clear();
                if (player.GetPlayState() == PlaybackState.Paused)
                {
                    player.Play();
                }
                questionDetailPanel.PauseCountdown();
                questionDetailPanel.Visible = false;
                player.SetPosition(lines[c].StartTime());
            }
            return;
        }
        if (currentQuestionIndex > 0)
        {
            currentQuestionIndex--;
            questionDetailPanel.ShowQuestion((OptionsQuestion)activeQuestions[currentQuestionIndex],
                rbtnTestMode.Checked, cbMultiChoices.Checked, cbRandomOption.Checked);
            questionDetailPanel.StartCountdown();
        }
    }

    private void OnSpeedChanged(object sender, EventArgs e)
    {
        string str = cboSpeed.SelectedItem.ToString();
        // Same parsing as btnPlayer_Click, but here the rate is applied even at 1.0. This also
        // runs when ResetState selects index 3.
        double speed = double.Parse(str.Substring(0, str.Length - 1));
        if (player != null)
        {
            player.SetPlaybackRate(speed);
        }
    }

    #region timer

    //
    //go to the point where the user moved the position track and play.
    //
    private void TimeTracker1_verticalScroll(object sender, EventArgs e)
    {
        if (playerDuration > 0)
        {
            // The value is in whole seconds because Maximum was set from the truncated media
            // length.
            player.SetPosition((double)resumeButton.Value);
            questionDetailPanel.PauseCountdown();
            questionDetailPanel.Visible = false;

            // Dragging to the very end only seeks and does not restart playback.
            if (resumeButton.Value == resumeButton.Maximum)
            {
                return;
            }
            LogWriter.WriteLog(StringResources.LookupString(1782687331) + player.GetPosition() +
                               StringResources.LookupString(1782686129) + player.GetPosition());
            if (player.GetPlayState() == PlaybackState.Paused || player.GetPlayState() == PlaybackState.Stopped)
            {
                LogWriter.WriteLog(StringResources.LookupString(1782686117));
                btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687378));
                btnStop.Enabled = true;
                toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782686178));
            }
            player.Play();
            LogWriter.WriteLog(StringResources.LookupString(1782686175) + player.GetPosition() +
                               StringResources.LookupString(1782686129) + player.GetPosition());
        }
    }

    private void MediaPlayer_PlayStateChange(int newState)
    {
        if (statusLabel != null)
        {
            // The raw state number is cast to PlaybackState just for the status text. The branches
            // below compare raw values.
            statusLabel.Text = ((PlaybackState)newState).ToString();
        }

        // State 8 clears both labels, restores the play look, and opens the review unless it has
        // already opened; state 3 gives the pause look.
        if (newState == 8)
        {
            lblProgress.Text = StringResources.LookupString(1782685973);
            lblRemaining.Text = StringResources.LookupString(1782685966);
            btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687453));
            toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782689436));
            if (!reviewShown)
            {
                HandleViewResult();
            }
        }
        else if (newState == 3)
        {
            btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687378));
            toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782687363));
        }
    }

    private void OnLoadSelectedClick(object sender, EventArgs e)
    {
        LoadChapter(versionSelector.GetSelectedVersion());
    }

    /// <summary>
    /// Does nothing when the requested id equals the one in positionLabel. Otherwise it resets,
    /// resolves the chapter's XML from the shared version lists, and loads it. The displayed
    /// version name comes from the last entry of versionNodes.
    /// </summary>
    internal void LoadChapter(int doneItemID)
    {
        if (doneItemID != int.Parse(positionLabel.Text))
        {
            ResetState();
            statusLabel.Text = StringResources.LookupString(1782686077);
            XmlElement xDoc = PatchXmlCodec.ResolveElementAt(doneItemID, AppState.versionNodes, AppState.versionNames);
            statusLabel.Text = StringResources.LookupString(1782686041);
            string tmName = AppState.versionNodes[AppState.versionNodes.Count - 1].Attributes[StringResources.LookupString(1782685885)].Value;
            LoadFromXml(xDoc, tmName);
        }
    }

    private void OnReloadClick(object sender, EventArgs e)
    {
        // Passes the chapter id held in positionLabel to SeekTo.
        SeekTo(int.Parse(positionLabel.Text));
    }

    internal void ResetState()
    {
        try
        {
            // Setting SelectedIndex raises SelectedIndexChanged, so OnSpeedChanged runs while the
            // player is still loaded, before it is released.
            if (cboSpeed.SelectedIndex != 3)
            {
                cboSpeed.SelectedIndex = 3;
            }
            if (player != null)
            {
                player.ReleaseAll();
            }
            transcript = null;
            playRequested = false;
            prevLineIndex = -1;
            if (activeQuestions != null)
            {
                activeQuestions.Clear();
            }
            currentLineIndex = 0;
            linePositions = null;
            audioDuration = 0;
            currentQuestionIndex = -1;
            currentAnchorIndex = -1;
            playerDuration = -1;
            prevTranslationIndex = -1;
            translations = null;
            nextLineIndex = -1;
            anchors = null;
            currentSource = null;
            lblProgress.Text = string.Empty;
            lblRemaining.Text = string.Empty;
            // The control stays disabled until LoadFromXml enables it again.
            this.Enabled = false;
            textPane.Text = string.Empty;
            pnlComments.Controls.Clear();
            pnlTranslation.Controls.Clear();
            questionDetailPanel.ResetView();
            questionDetailPanel.Visible = false;
        }
        catch (Exception e)
        {
            Logger.Error(StringResources.LookupString(1782701141), e);
            MessageBox.Show(e.Message);
        }
    }

    internal void ApplyLocalizedText()
    {
        ResourceManager res = new ResourceManager(typeof(AudioTextPlayer));

        // Fields are matched by exact declared type, so linkTraining, declared as LinkLabel, is
        // skipped by the Label check. Labels keep their text when the resource is missing or
        // empty. Group boxes, radio buttons, check boxes and menu items take whatever GetString
        // returns, including null. Buttons get tooltips from a key with a different suffix.
        foreach (System.Reflection.FieldInfo fi in this.GetType().GetFields(System.Reflection.BindingFlags.Instance |
               System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
        {
            if (typeof(Label) == fi.FieldType)
            {
                Label l = (Label)fi.GetValue(this);
                string v = res.GetString(fi.Name + StringResources.LookupString(1782699300));
                if (v != null && v.Length > 0)
                {
                    l.Text = v;
                }
            }
            if (typeof(GroupBox) == fi.FieldType)
            {
                GroupBox l = (GroupBox)fi.GetValue(this);
                l.Text = res.GetString(fi.Name + StringResources.LookupString(1782699300));
            }
            if (typeof(RadioButton) == fi.FieldType)
            {
                RadioButton l = (RadioButton)fi.GetValue(this);
                l.Text = res.GetString(fi.Name + StringResources.LookupString(1782699300));
            }
            if (typeof(CheckBox) == fi.FieldType)
            {
                CheckBox l = (CheckBox)fi.GetValue(this);
                l.Text = res.GetString(fi.Name + StringResources.LookupString(1782699300));
            }
            if (typeof(Button) == fi.FieldType)
            {
                Button b = (Button)fi.GetValue(this);
                string bhelp = res.GetString(fi.Name + StringResources.LookupString(1782685716));
                this.toolTip1.SetToolTip(b, bhelp);
            }
            if (typeof(ToolStripMenuItem) == fi.FieldType)
            {
                ToolStripMenuItem l = (ToolStripMenuItem)fi.GetValue(this);
                l.Text = res.GetString(fi.Name + StringResources.LookupString(1782699300));
            }
        }
        questionDetailPanel.LocalizeText();
    }

    private void mnuViewRank_Click(object sender, EventArgs e)
    {
        // Proceeds only when already logged in or when the settings dialog succeeds.
        if (!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)FindForm()))
        {
            MessageBox.Show(StringResources.LookupString(1782685701));
            return;
        }

        AudioText.FileVersionService.FileVersionService ws = new AudioText.FileVersionService.FileVersionService();
        // Shares the application's cookie container so the service call carries the current
        // session. Any failure in the call or the dialog is shown in a message box.
        ws.CookieContainer = AppState.cookieJar;
        AudioText.FileVersionService.VoteResult result = null;
        try
        {
            result = ws.GetVoteResult(AppState.selectedIndex, versionSelector.GetSelectedVersion());

            VoteResultDialog vrForm = new VoteResultDialog(result, versionSelector.GetSelectedVersion(), AppState.selectedIndex);
            vrForm.Owner = this.FindForm();
            vrForm.ShowDialog();
        }
        catch (Exception ee)
        {
            MessageBox.Show(StringResources.LookupString(1782685802) + ee.Message);
        }
    }

    private void OnShowResultsClick(object sender, EventArgs e)
    {
        // Assumes the top-level control is the main form; the cast throws otherwise.
        MainForm f = (MainForm)TopLevelControl;
        f.ShowResults();
    }

    private void OnOpenHiddenClick(object sender, EventArgs e)
    {
        // The second argument is the only difference from OnOpenVisibleClick. The document tab is
        // selected only when loading succeeds.
        if (mainForm.LoadFile(AppState.sourceName, true))
        {
            mainForm.SelectTab(ViewState.Document);
        }
    }

    private void OnOpenVisibleClick(object sender, EventArgs e)
    {
        if (mainForm.LoadFile(AppState.sourceName, false))
        {
            mainForm.SelectTab(ViewState.Document);
        }
    }

    private void cbExport_Click(object sender, EventArgs e)
    {
        if (player != null)
        {
            // A playing player is paused first, and a paused one proceeds directly. Any other
            // state only shows a message. Both paths disable every direct child button except
            // excludedButton, plus the seek bar, before StartPlaybackWindow.
            if (player.GetPlayState() != PlaybackState.Paused)
            {
                if (player.GetPlayState() == PlaybackState.Playing)
                {
                    player.Pause();
                    foreach (Control c in Controls)
                    {
                        if (c is Button && c != excludedButton)
                        {
                            c.Enabled = false;
                        }
                    }
                    resumeButton.Enabled = false;
                    isRewinding = true;
                    StartPlaybackWindow();
                    return;
                }
                MessageBox.Show(StringResources.LookupString(1782686716));
                return;
            }
            foreach (Control c in Controls)
            {
                if (c is Button && c != excludedButton)
                {
                    c.Enabled = false;
                }
            }
            resumeButton.Enabled = false;
            isRewinding = true;
            StartPlaybackWindow();
        }
    }

    private void OnHyperLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        mainForm.GetTrainingPanel().LoadPosts(AppState.selectedIndex);
        mainForm.SelectTab(ViewState.Training);
    }

    private void OnEditProfileClick(object sender, EventArgs e)
    {
        try
        {
            ProfileEditDialog form = new ProfileEditDialog(false, AppState.zeroIndex, AppState.pendingCount, AppState.versionStep, AppState.baseVersion, AppState.selectedValue, mainForm);
            form.ShowDialog();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void OnTrackVolumeChanged(object sender, EventArgs e)
    {
        if (player != null)
        {
            // The track bar's default 0 to 10 range maps to volume 0 to 100; the initial value 5
            // gives 50.
            player.SetVolume(trackVolume.Value * 10);
        }
    }

    internal void ManagerControl_Load(object sender, EventArgs e)
    {
        if (mainForm == null)
        {
            // Caches the hosting form once. The open and training handlers use it, so they rely on
            // this having run.
            mainForm = (MainForm)FindForm();
        }
    }

    private void ManagerControl_MouseDown(object sender, MouseEventArgs e)
    {
        // A right-click on the seek bar pauses playback and the countdown without seeking.
        if (e.Button == MouseButtons.Right && player != null)
        {
            if (transcript == null)
            {
                return;
            }

            btnStop.Enabled = true;
            if (player.GetPlayState() == PlaybackState.Playing)
            {
                btnPlayer.Image = (Image)buttonImages.GetObject(StringResources.LookupString(1782687453));
                toolTip1.SetToolTip(btnPlayer, StringResources.LookupString(1782689436));
                player.Pause();
                questionDetailPanel.PauseCountdown();
            }
        }
    }

    #endregion

    /// <summary>
    /// A run of transcript lines tied to one item. For translations, startLine is the item's
    /// LineIndex and endLine is the line holding it. For anchors, the range runs from MinSelections
    /// to the question's line, with timeOffset as the countdown. itemIndex is the item's position
    /// in endLine's Elements. The constructor takes startLine before endLine, the reverse of the
    /// field order.
    /// </summary>
    private sealed class TimeRange
    {
        internal int endLine;
        internal int startLine;
        internal ItemKind kind;
        internal int itemIndex;
        internal double timeOffset;

        internal TimeRange(int startLine, int endLine, int itemIndex, ItemKind kind, double timeOffset)
        {
            this.endLine = endLine;
            this.startLine = startLine;
            this.kind = kind;
            this.itemIndex = itemIndex;
            this.timeOffset = timeOffset;
        }
    }
}
