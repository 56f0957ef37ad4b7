/*
 * Hosts the client's main window: a menu bar, a tab control of child views, a status strip and a
 * tray icon, with menu commands routed to the child controls. State shared between methods lives
 * in static AppState fields. LoadFile copies a chosen document into the storage folder, decodes
 * and parses it, checks the audio file's hash and calls ShowDocumentFromXml, which fills
 * AppState.versionNames and versionNodes. OpenEntry and RefreshView resolve versions from those
 * lists, and OpenEntry converts and caches the audio once before handing a version to the editor.
 * UploadClick reads the same encoded format, checks ownership and server versions, locks the file
 * when needed and sends it through ServiceHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// The main form of the AudioText client.  
/// This form contains tab pages for all user actions.
/// </summary>

internal sealed class MainForm : Form
{
	/// <summary>
	/// Required designer variable.
	/// </summary>

	private IContainer components;
	private MenuItem menuItemExit;
	private MainMenu mainMenu;
	private OpenFileDialog openFileDialog;
	private MenuItem menuItemFile;
	private MenuItem menuItemSettings;
	private MenuItem menuItemTools;
	private TabPage tabPagePlayer;
	private TabPage tabPageSearch;
	/// <summary>
	/// InitializeComponent fixes each page's position in this control; FindClick, FindNextClick,
	/// TabChanged and SelectTab cast SelectedIndex straight to ViewState, so the enum values and
	/// page positions must stay in step.
	/// </summary>
	private TabControl tabControl;
	private TabPage tabPageEditor;
	/// <summary>
	/// Shows the loaded document's versions; ShowDocumentFromXml and RefreshView feed it, and
	/// OpenEntry reads its current index and transcript.
	/// </summary>
	private AudioTextPlayer player;
	private MenuItem menuItemEdit;
	private MenuItem menuItemFind;
	private MenuItem menuItemFindNext;
	private TabPage tabPageCompare;
	private VersionCompareControl versionCompare;
	private MenuItem menuItemPackages;
	/// <summary>
	/// Receives one version for editing from OpenEntry or PasteClick; LoadFile asks it whether
	/// checked segments would be lost.
	/// </summary>
	private AudioTextEditor editor;
	private TabPage tabPageDownloads;
	private MenuItem menuItemUpload;
	private MenuItem menuItemLogin;
	private MenuItem menuItemLogout;
	private MenuItem menuItemReleaseLock;
	private TabPage tabPageFileList;
	private FileListControl fileList;
	private RecordSearchView recordSearch;
	private ContextMenuStrip trayMenu;
	private ToolStripMenuItem trayMenuItemOpen;
	private NotifyIcon trayIcon;
	private ToolStripMenuItem trayMenuItemAbout;
	private ToolStripMenuItem trayMenuItemExit;
	private MenuItem menuItemClear;
	private StatusStrip statusStrip;
	private ToolStripStatusLabel statusLabel;
	private ToolStripStatusLabel fileLabel;
	/// <summary>
	/// Also returned by GetLogPanel; LoadFile asks it for an entry size when the source audio is
	/// missing from storage.
	/// </summary>
	private DownloadPanel downloadPanel;
	private MenuItem menuItemHelp;
	private MenuItem menuItemAbout;
	private MenuItem menuSeparator2;
	private MenuItem menuSeparator1;
	private TabPage tabPagePosts;
	private ThreadPostsControl threadPosts;
	private MenuItem menuItemLicense;
	private MenuItem menuItemHelpContents;
	private MenuItem menuSeparator3;
	private MenuItem menuItemCheckVersion;
	/// <summary>
	/// Built in the constructor from the executing assembly; LoadMenuTexts creates its own manager
	/// from the MainForm type instead of using this one.
	/// </summary>
	System.Resources.ResourceManager resourceManager;
	private MenuItem menuItemPaste;
	private MenuItem menuSeparator4;
	private TabPage tabPageOptions;
	private OptionsPanel optionsPanel;
	private MenuItem menuItemInstall;
	private TabPage tabPageHelp;
	private HelpBrowserControl helpBrowser;
	/// <summary>
	/// Null for a normal start; when set through SetStartupFile before the form loads, OnFormLoad
	/// skips the notice dialog and the update check and opens this file at the end.
	/// </summary>
	private string startupFile;
	/// <summary>
	/// Set by CheckVersionClick once an upgrade is under way, so OnFormClosing no longer offers the
	/// exit survey.
	/// </summary>
	private bool upgradeStarted;
	#region GetSet
	internal void SetStartupFile(string fileName)
	{
		// Only takes effect if called before Load fires, because OnFormLoad reads it there.
		this.startupFile = fileName;
	}
	#endregion

	/// <summary>
	/// The constructor
	/// Instantiate all the tab pages and build the user interface
	/// </summary>

	internal MainForm()
	{
		// Setting lists are loaded before any child control is constructed.
		DatabaseAccess.LoadSettingLists();
		// The child views are constructed here and not in InitializeComponent, which only sets
		// their properties; if they were created after it, those fields would still be null when
		// it runs.
		fileList = new FileListControl();
		player = new AudioTextPlayer();
		versionCompare = new VersionCompareControl();
		editor = new AudioTextEditor();
		recordSearch = new RecordSearchView();
		downloadPanel = new DownloadPanel();
		threadPosts = new ThreadPostsControl() ;
		optionsPanel = new OptionsPanel();
		InitializeComponent();
		// The child controls' load handlers are invoked directly with null arguments once the
		// layout is built, so they must not rely on sender or event args.
		fileList.OnLoad(null, null);
		player.ManagerControl_Load(null, null);
		editor.OnFormLoad(null, null);
		downloadPanel.HandleLoad(null, null);
		this.Menu = mainMenu;
		resourceManager = new System.Resources.ResourceManager(StringResources.LookupString(1782665481), System.Reflection.Assembly.GetExecutingAssembly());
	}


	/// <summary>
	/// Clean up any resources being used.
	/// </summary>

	protected override void Dispose(bool disposing)
	{
		// Pending jobs are cancelled from the last index back to the first before the worker
		// thread is checked.
		if (AppState.queuedJobs != null && AppState.queuedJobs.Count > 0)
		{
			for (int index = AppState.queuedJobs.Count - 1; index >= 0; index--)
			{
				AppState.queuedJobs[index].Cancel();
			}
		}

		System.Threading.Thread.Sleep(100);
		if (AppState.worker != null && AppState.worker.IsAlive)
		{
			AppState.worker.Abort();
			System.Threading.Thread.Sleep(100);
		}

		// The tray icon is disposed whether or not disposing is true, and the field is cleared so
		// a second call skips it.
		if (trayIcon != null)
		{
			trayIcon.Dispose();
			trayIcon = null;
		}

		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		base.Dispose(disposing);

		// The view fields are cleared after base disposal; ClearCaches null-checks editor and
		// versionCompare, which these assignments can leave null.
		fileList = null;
		editor = null;
		player = null;
		versionCompare = null;
		downloadPanel = null;
		recordSearch = null;
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>

	private void InitializeComponent()
	{
		components = new Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
		menuItemTools = new MenuItem();
		menuItemLogin = new MenuItem();
		menuItemLogout = new MenuItem();
		menuSeparator1 = new System.Windows.Forms.MenuItem();
		menuItemUpload = new MenuItem();
		menuItemReleaseLock = new MenuItem();
		menuSeparator2 = new System.Windows.Forms.MenuItem();
		menuItemPackages = new MenuItem();
		menuItemCheckVersion = new MenuItem();
		menuSeparator3 = new System.Windows.Forms.MenuItem();
		menuItemSettings = new MenuItem();
		menuItemLicense = new MenuItem();
		menuItemFile = new MenuItem();
		menuItemClear = new MenuItem();
		menuItemPaste = new System.Windows.Forms.MenuItem();
		menuItemInstall = new System.Windows.Forms.MenuItem();
		menuSeparator4 = new System.Windows.Forms.MenuItem();
		menuItemExit = new MenuItem();
		openFileDialog = new OpenFileDialog();
		mainMenu = new MainMenu(components);
		menuItemEdit = new MenuItem();
		menuItemFind = new MenuItem();
		menuItemFindNext = new System.Windows.Forms.MenuItem();
		menuItemHelp = new System.Windows.Forms.MenuItem();
		menuItemAbout = new System.Windows.Forms.MenuItem();
		menuItemHelpContents = new System.Windows.Forms.MenuItem();
		tabControl = new System.Windows.Forms.TabControl();
		tabPageSearch = new System.Windows.Forms.TabPage();
		tabPageFileList = new System.Windows.Forms.TabPage();
		tabPagePlayer = new System.Windows.Forms.TabPage();
		tabPageEditor = new System.Windows.Forms.TabPage();
		tabPageCompare = new System.Windows.Forms.TabPage();
		tabPageDownloads = new System.Windows.Forms.TabPage();
		tabPagePosts = new System.Windows.Forms.TabPage();
		tabPageOptions = new System.Windows.Forms.TabPage();
		trayMenu = new ContextMenuStrip(components);
		trayMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
		trayMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
		trayMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
		trayIcon = new NotifyIcon(components);
		statusStrip = new System.Windows.Forms.StatusStrip();
		statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
		fileLabel = new System.Windows.Forms.ToolStripStatusLabel();
		tabPageHelp = new System.Windows.Forms.TabPage();
		helpBrowser = new HelpBrowserControl();
		tabControl.SuspendLayout();
		tabPageSearch.SuspendLayout();
		tabPageFileList.SuspendLayout();
		tabPagePlayer.SuspendLayout();
		tabPageEditor.SuspendLayout();
		tabPageCompare.SuspendLayout();
		tabPageDownloads.SuspendLayout();
		tabPagePosts.SuspendLayout();
		tabPageOptions.SuspendLayout();
		trayMenu.SuspendLayout();
		statusStrip.SuspendLayout();
		tabPageHelp.SuspendLayout();
		SuspendLayout();
		// 
		// fileList
		// 
		fileList.Dock = System.Windows.Forms.DockStyle.Fill;
		fileList.Location = new System.Drawing.Point(0, 0);
		fileList.Name = StringResources.LookupString(1782667865);
		fileList.Size = new System.Drawing.Size(952, 585);
		fileList.TabIndex = 0;
		// 
		// player
		// 
		player.Dock = System.Windows.Forms.DockStyle.Fill;
		player.Enabled = false;
		player.Location = new System.Drawing.Point(0, 0);
		player.Name = StringResources.LookupString(1782667845);
		player.Size = new System.Drawing.Size(952, 585);
		player.TabIndex = 0;
		// 
		// versionCompare
		// 
		versionCompare.Dock = System.Windows.Forms.DockStyle.Fill;
		versionCompare.Enabled = false;
		versionCompare.Location = new System.Drawing.Point(0, 0);
		versionCompare.Name = StringResources.LookupString(1782666679);
		versionCompare.RightToLeft = System.Windows.Forms.RightToLeft.No;
		versionCompare.Size = new System.Drawing.Size(952, 585);
		versionCompare.TabIndex = 0;
		// 
		// editor
		// 
		editor.AutoScroll = true;
		editor.BackColor = System.Drawing.SystemColors.Control;
		editor.Dock = System.Windows.Forms.DockStyle.Fill;
		editor.Location = new System.Drawing.Point(0, 0);
		editor.Name = StringResources.LookupString(1782666650);
		editor.Size = new System.Drawing.Size(952, 585);
		editor.TabIndex = 0;
		// 
		// recordSearch
		// 
		recordSearch.Dock = System.Windows.Forms.DockStyle.Fill;
		recordSearch.Location = new System.Drawing.Point(0, 0);
		recordSearch.Name = StringResources.LookupString(1782666744);
		recordSearch.Size = new System.Drawing.Size(952, 585);
		recordSearch.TabIndex = 0;
		// 
		// downloadPanel
		// 
		downloadPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		downloadPanel.Location = new System.Drawing.Point(0, 0);
		downloadPanel.Name = StringResources.LookupString(1782666731);
		downloadPanel.Size = new System.Drawing.Size(952, 585);
		downloadPanel.TabIndex = 0;
		// 
		// threadPosts
		// 
		threadPosts.Dock = System.Windows.Forms.DockStyle.Fill;
		threadPosts.Enabled = false;
		threadPosts.Location = new System.Drawing.Point(0, 0);
		threadPosts.Name = StringResources.LookupString(1782666716);
		threadPosts.Size = new System.Drawing.Size(952, 585);
		threadPosts.TabIndex = 0;
		// 
		// menuItemTools
		// 
		menuItemTools.Index = 2;
		menuItemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        menuItemLogin,
        menuItemLogout,
        menuSeparator1,
        menuItemUpload,
        menuItemReleaseLock,
        menuSeparator2,
        menuItemPackages,
        menuItemCheckVersion,
        menuSeparator3,
        menuItemSettings,
        menuItemLicense});
		menuItemTools.Text = StringResources.LookupString(1782666698);
		// 
		// menuItemLogin
		// 
		menuItemLogin.Index = 0;
		menuItemLogin.Text = StringResources.LookupString(1782666694);
		menuItemLogin.Click += new System.EventHandler(this.LoginClick);
		// 
		// menuItemLogout
		// 
		menuItemLogout.Index = 1;
		menuItemLogout.Text = StringResources.LookupString(1782666531);
		menuItemLogout.Click += new System.EventHandler(this.LogoutClick);
		// 
		// menuSeparator1
		// 
		menuSeparator1.Index = 2;
		menuSeparator1.Text = StringResources.LookupString(1782709640);
		// 
		// menuItemUpload
		// 
		menuItemUpload.Index = 3;
		menuItemUpload.Text = StringResources.LookupString(1782666513);
		menuItemUpload.Click += new System.EventHandler(this.UploadClick);
		// 
		// menuItemReleaseLock
		// 
		menuItemReleaseLock.Index = 4;
		menuItemReleaseLock.Text = StringResources.LookupString(1782666612);
		menuItemReleaseLock.Click += new System.EventHandler(this.ReleaseLockClick);
		// 
		// menuSeparator2
		// 
		menuSeparator2.Index = 5;
		menuSeparator2.Text = StringResources.LookupString(1782709640);
		// 
		// menuItemPackages
		// 
		menuItemPackages.Index = 6;
		menuItemPackages.Text = StringResources.LookupString(1782666577);
		menuItemPackages.Click += new System.EventHandler(this.CheckPackagesClick);
		// 
		// menuItemCheckVersion
		// 
		menuItemCheckVersion.Index = 7;
		menuItemCheckVersion.Text = StringResources.LookupString(1782666564);
		menuItemCheckVersion.Click += new System.EventHandler(this.CheckVersionClick);
		// 
		// menuSeparator3
		// 
		menuSeparator3.Index = 8;
		menuSeparator3.Text = StringResources.LookupString(1782709640);
		// 
		// menuItemSettings
		// 
		menuItemSettings.Index = 9;
		menuItemSettings.Text = StringResources.LookupString(1782666419);
		menuItemSettings.Click += new System.EventHandler(this.SettingsClick);
		// 
		// menuItemLicense
		// 
		menuItemLicense.Index = 10;
		menuItemLicense.Text = StringResources.LookupString(1782666403);
		menuItemLicense.Click += new System.EventHandler(this.LicenseClick);
		// 
		// menuItemFile
		// 
		menuItemFile.Index = 0;
		menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        menuItemClear,
        menuItemPaste,
        menuItemInstall,
        menuSeparator4,
        menuItemExit});
		menuItemFile.Text = StringResources.LookupString(1782666368);
		// 
		// menuItemClear
		// 
		menuItemClear.Index = 0;
		menuItemClear.Text = StringResources.LookupString(1782666493);
		menuItemClear.Click += new System.EventHandler(this.ClearClick);
		// 
		// menuItemPaste
		// 
		menuItemPaste.Index = 1;
		menuItemPaste.Text = StringResources.LookupString(1782666454);
		menuItemPaste.Click += new System.EventHandler(this.PasteClick);
		// 
		// menuItemInstall
		// 
		menuItemInstall.Index = 2;
		menuItemInstall.Text = StringResources.LookupString(1782666289);
		menuItemInstall.Click += new System.EventHandler(this.InstallClick);
		// 
		// menuSeparator4
		// 
		menuSeparator4.Index = 3;
		menuSeparator4.Text = StringResources.LookupString(1782709640);
		// 
		// menuItemExit
		// 
		menuItemExit.Index = 4;
		menuItemExit.Text = StringResources.LookupString(1782666278);
		menuItemExit.Click += new System.EventHandler(this.ExitClick);
		// 
		// mainMenu
		// 
		mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        menuItemFile,
        menuItemEdit,
        menuItemTools,
        menuItemHelp});
		// 
		// menuItemEdit
		// 
		menuItemEdit.Index = 1;
		menuItemEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        menuItemFind,
        menuItemFindNext});
		menuItemEdit.Text = StringResources.LookupString(1782666259);
		// 
		// menuItemFind
		// 
		menuItemFind.Index = 0;
		menuItemFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
		menuItemFind.Text = StringResources.LookupString(1782666252);
		menuItemFind.Click += new System.EventHandler(this.FindClick);
		// 
		// menuItemFindNext
		// 
		menuItemFindNext.Index = 1;
		menuItemFindNext.Shortcut = System.Windows.Forms.Shortcut.F3;
		menuItemFindNext.Text = StringResources.LookupString(1782666362);
		menuItemFindNext.Click += new System.EventHandler(this.FindNextClick);
		// 
		// menuItemHelp
		// 
		menuItemHelp.Index = 3;
		menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        menuItemAbout,
        menuItemHelpContents});
		menuItemHelp.Text = StringResources.LookupString(1782699525);
		// 
		// menuItemAbout
		// 
		menuItemAbout.Index = 0;
		menuItemAbout.Text = StringResources.LookupString(1782666337);
		menuItemAbout.Click += new System.EventHandler(this.AboutClick);
		// 
		// menuItemHelpContents
		// 
		menuItemHelpContents.Index = 1;
		menuItemHelpContents.Text = StringResources.LookupString(1782666334);
		menuItemHelpContents.Click += new System.EventHandler(this.HelpClick);
		// 
		// tabControl
		// 
		tabControl.Controls.Add(tabPageHelp);
		tabControl.Controls.Add(tabPageSearch);
		tabControl.Controls.Add(tabPageFileList);
		tabControl.Controls.Add(tabPagePlayer);
		tabControl.Controls.Add(tabPageEditor);
		tabControl.Controls.Add(tabPageCompare);
		tabControl.Controls.Add(tabPageDownloads);
		tabControl.Controls.Add(tabPagePosts);
		tabControl.Controls.Add(tabPageOptions);
		tabControl.Dock = System.Windows.Forms.DockStyle.Top;
		tabControl.Location = new System.Drawing.Point(0, 0);
		tabControl.Name = StringResources.LookupString(1782666318);
		tabControl.SelectedIndex = 1;
		tabControl.Size = new System.Drawing.Size(960, 610);
		tabControl.TabIndex = 7;
		tabControl.SelectedIndexChanged += new System.EventHandler(this.TabChanged);
		// 
		// tabPageSearch
		// 
		tabPageSearch.Controls.Add(recordSearch);
		tabPageSearch.Location = new System.Drawing.Point(4, 21);
		tabPageSearch.Name = StringResources.LookupString(1782667197);
		tabPageSearch.Size = new System.Drawing.Size(952, 585);
		tabPageSearch.TabIndex = 2;
		tabPageSearch.Text = StringResources.LookupString(1782667181);
		tabPageSearch.UseVisualStyleBackColor = true;
		// 
		// tabPageFileList
		// 
		tabPageFileList.Controls.Add(fileList);
		tabPageFileList.Location = new System.Drawing.Point(4, 21);
		tabPageFileList.Name = StringResources.LookupString(1782667160);
		tabPageFileList.Size = new System.Drawing.Size(952, 585);
		tabPageFileList.TabIndex = 0;
		tabPageFileList.Text = StringResources.LookupString(1782667148);
		tabPageFileList.UseVisualStyleBackColor = true;
		// 
		// tabPagePlayer
		// 
		tabPagePlayer.Controls.Add(player);
		tabPagePlayer.Location = new System.Drawing.Point(4, 21);
		tabPagePlayer.Name = StringResources.LookupString(1782667250);
		tabPagePlayer.Size = new System.Drawing.Size(952, 585);
		tabPagePlayer.TabIndex = 1;
		tabPagePlayer.Text = StringResources.LookupString(1782689436);
		tabPagePlayer.UseVisualStyleBackColor = true;
		// 
		// tabPageEditor
		// 
		tabPageEditor.BackColor = System.Drawing.Color.Transparent;
		tabPageEditor.Controls.Add(editor);
		tabPageEditor.Location = new System.Drawing.Point(4, 21);
		tabPageEditor.Name = StringResources.LookupString(1782667232);
		tabPageEditor.Size = new System.Drawing.Size(952, 585);
		tabPageEditor.TabIndex = 2;
		tabPageEditor.Text = StringResources.LookupString(1782667230);
		tabPageEditor.UseVisualStyleBackColor = true;
		// 
		// tabPageCompare
		// 
		tabPageCompare.Controls.Add(versionCompare);
		tabPageCompare.Location = new System.Drawing.Point(4, 21);
		tabPageCompare.Name = StringResources.LookupString(1782667202);
		tabPageCompare.Size = new System.Drawing.Size(952, 585);
		tabPageCompare.TabIndex = 3;
		tabPageCompare.Text = StringResources.LookupString(1782667061);
		tabPageCompare.UseVisualStyleBackColor = true;
		// 
		// tabPageDownloads
		// 
		tabPageDownloads.Controls.Add(downloadPanel);
		tabPageDownloads.Location = new System.Drawing.Point(4, 21);
		tabPageDownloads.Name = StringResources.LookupString(1782667036);
		tabPageDownloads.Size = new System.Drawing.Size(952, 585);
		tabPageDownloads.TabIndex = 5;
		tabPageDownloads.Text = StringResources.LookupString(1782667009);
		tabPageDownloads.UseVisualStyleBackColor = true;
		// 
		// tabPagePosts
		// 
		tabPagePosts.Controls.Add(threadPosts);
		tabPagePosts.Location = new System.Drawing.Point(4, 21);
		tabPagePosts.Name = StringResources.LookupString(1782667134);
		tabPagePosts.Size = new System.Drawing.Size(952, 585);
		tabPagePosts.TabIndex = 7;
		tabPagePosts.Text = StringResources.LookupString(1782667117);
		tabPagePosts.UseVisualStyleBackColor = true;
		// 
		// tabPageOptions
		// 
		tabPageOptions.Controls.Add(optionsPanel);
		tabPageOptions.Location = new System.Drawing.Point(4, 21);
		tabPageOptions.Name = StringResources.LookupString(1782667111);
		tabPageOptions.Size = new System.Drawing.Size(952, 585);
		tabPageOptions.TabIndex = 8;
		tabPageOptions.Text = StringResources.LookupString(1782667080);
		tabPageOptions.UseVisualStyleBackColor = true;
		// 
		// optionsPanel
		// 
		optionsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		optionsPanel.Location = new System.Drawing.Point(0, 0);
		optionsPanel.Name = StringResources.LookupString(1782666930);
		optionsPanel.Size = new System.Drawing.Size(952, 585);
		optionsPanel.TabIndex = 0;
		// 
		// trayMenu
		// 
		trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        trayMenuItemOpen,
        trayMenuItemAbout,
        trayMenuItemExit});
		trayMenu.Name = StringResources.LookupString(1782666914);
		trayMenu.ShowImageMargin = false;
		trayMenu.Size = new System.Drawing.Size(86, 70);
		// 
		// trayMenuItemOpen
		// 
		trayMenuItemOpen.Name = StringResources.LookupString(1782666890);
		trayMenuItemOpen.Size = new System.Drawing.Size(85, 22);
		trayMenuItemOpen.Text = StringResources.LookupString(1782666987);
		trayMenuItemOpen.Click += new System.EventHandler(this.TrayOpenClick);
		// 
		// trayMenuItemAbout
		// 
		trayMenuItemAbout.Name = StringResources.LookupString(1782666969);
		trayMenuItemAbout.Size = new System.Drawing.Size(85, 22);
		trayMenuItemAbout.Text = StringResources.LookupString(1782666948);
		trayMenuItemAbout.Click += new System.EventHandler(this.TrayAboutClick);
		// 
		// trayMenuItemExit
		// 
		trayMenuItemExit.Name = StringResources.LookupString(1782666800);
		trayMenuItemExit.Size = new System.Drawing.Size(85, 22);
		trayMenuItemExit.Text = StringResources.LookupString(1782666278);
		trayMenuItemExit.Click += new System.EventHandler(this.TrayExitClick);
		// 
		// trayIcon
		// 
		trayIcon.ContextMenuStrip = trayMenu;
		trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject(StringResources.LookupString(1782666780))));
		trayIcon.Text = StringResources.LookupString(1782666754);
		trayIcon.Visible = true;
		trayIcon.DoubleClick += new System.EventHandler(this.TrayIconDoubleClick);
		// 
		// statusStrip
		// 
		statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        statusLabel,
        fileLabel});
		statusStrip.Location = new System.Drawing.Point(0, 608);
		statusStrip.Name = StringResources.LookupString(1782666858);
		statusStrip.Size = new System.Drawing.Size(960, 22);
		statusStrip.TabIndex = 6;
		statusStrip.Text = StringResources.LookupString(1782666844);
		// 
		// statusLabel
		// 
		statusLabel.AutoSize = false;
		statusLabel.Name = StringResources.LookupString(1782666817);
		statusLabel.Size = new System.Drawing.Size(200, 17);
		statusLabel.Text = StringResources.LookupString(1782668485);
		statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// fileLabel
		// 
		fileLabel.AutoSize = false;
		fileLabel.Name = StringResources.LookupString(1782665632);
		fileLabel.Size = new System.Drawing.Size(250, 17);
		fileLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// tabPageHelp
		// 
		tabPageHelp.Controls.Add(helpBrowser);
		tabPageHelp.Location = new System.Drawing.Point(4, 21);
		tabPageHelp.Name = StringResources.LookupString(1782665602);
		tabPageHelp.Size = new System.Drawing.Size(952, 585);
		tabPageHelp.TabIndex = 9;
		tabPageHelp.Text = StringResources.LookupString(1782699687);
		tabPageHelp.UseVisualStyleBackColor = true;
		// 
		// helpBrowser
		// 
		helpBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
		helpBrowser.Location = new System.Drawing.Point(0, 0);
		helpBrowser.MinimumSize = new System.Drawing.Size(20, 20);
		helpBrowser.Name = StringResources.LookupString(1782665716);
		helpBrowser.Size = new System.Drawing.Size(952, 585);
		helpBrowser.TabIndex = 0;
		// 
		// MainForm
		// 
		ClientSize = new System.Drawing.Size(960, 630);
		Controls.Add(statusStrip);
		Controls.Add(tabControl);
		Icon = ((System.Drawing.Icon)(resources.GetObject(StringResources.LookupString(1782665692))));
		Name = StringResources.LookupString(1782665679);
		Text = StringResources.LookupString(1782665532);
		Resize += new System.EventHandler(this.FormResize);
		Load += new System.EventHandler(this.OnFormLoad);
		tabControl.ResumeLayout(false);
		tabPageSearch.ResumeLayout(false);
		tabPageFileList.ResumeLayout(false);
		tabPagePlayer.ResumeLayout(false);
		tabPageEditor.ResumeLayout(false);
		tabPageCompare.ResumeLayout(false);
		tabPageDownloads.ResumeLayout(false);
		tabPagePosts.ResumeLayout(false);
		tabPageOptions.ResumeLayout(false);
		trayMenu.ResumeLayout(false);
		statusStrip.ResumeLayout(false);
		statusStrip.PerformLayout();
		tabPageHelp.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}

	#endregion


	internal void ShowDocumentFromXml(XmlDocument document, bool useHighestScore, string fileName)
	{
		// Hands the player the expected source hash set by LoadFile; OpenEntry later passes it on
		// to the editor through GetCurrentSource.
		player.SetCurrentSource(AppState.sourceReferer);
		// The root's first child carries the file id; int.Parse throws if the attribute is missing
		// or not numeric, and the same id keys the highest-score lookup below.
		AppState.selectedIndex = int.Parse(document.FirstChild.Attributes[StringResources.LookupString(1782665579)].Value);
		statusLabel.Text = StringResources.LookupString(1782665574);
		// FindPatchNode fills AppState.versionNames and versionNodes by reference, and every later
		// version lookup in this form resolves against these two lists.
		XmlElement element = (XmlElement)PatchXmlCodec.FindPatchNode(document, ref AppState.versionNames, ref AppState.versionNodes);
		// With no version nodes the root author stays the user id; otherwise the last version
		// node's author is used.
		string userId = AppState.rootName;
		if (AppState.versionNodes.Count > 0)
		{
			userId = AppState.versionNodes[AppState.versionNodes.Count - 1].Attributes[StringResources.LookupString(1782685885)].Value;
		}

		// When requested, the server's best-scored version and its contributor replace the local
		// choice.
		if (useHighestScore)
		{
			try
			{
				AudioText.FileVersionService.FileVersionService service = new AudioText.FileVersionService.FileVersionService();
				service.CookieContainer = AppState.cookieJar;
				AudioText.FileVersionService.VersionUserid best = service.GetHighestScoreVersionAndContributorFromFile(AppState.selectedIndex);
				userId = best.Userid;
				element = PatchXmlCodec.ResolveElementAt(best.Version, AppState.versionNodes, AppState.versionNames);
			}
			catch (SoapException se)
			{
				// A SOAP failure only shows a message, and loading continues with whatever element
				// and user id were resolved so far.
				MessageBox.Show(StringResources.LookupString(1782665542) + se.Message);
			}
		}

		statusLabel.Text = StringResources.LookupString(1782665255);
		player.LoadFromXml(element, userId);
		// The comparison view is loaded with showAll false here; RefreshView can pass true.
		versionCompare.LoadScoreMap(AppState.versionNodes, false);
	}


	internal void OpenEntry(int version)
	{
		// Nothing happens when the editor already holds the requested version.
		if (version == editor.GetVersionNumber())
		{
			return;
		}

		LyricsDocument document = null;
		int currentIndex = player.GetCurrentIndex();
		XmlElement element;
		// A version other than the player's current one is rebuilt from the patch chain; the
		// current one reuses the player's transcript without resolving it again.
		if (version != currentIndex)
		{
			statusLabel.Text = StringResources.LookupString(1782665339);
			element = PatchXmlCodec.ResolveElementAt(version, AppState.versionNodes, AppState.versionNames);
			document = new LyricsDocument(element);
			statusLabel.Text = StringResources.LookupString(1782665317);
		}
		else
		{
			document = player.GetTranscript();
		}

		editor.SetContentText(player.GetCurrentSource());
		// The owner form positions the conversion dialog 400 pixels right of and below its own
		// top-left corner.
		MainForm owner = (MainForm)this.FindForm();
		// Converted audio is kept in AppState.cachedValue, so the conversion dialog runs only
		// while that cache is empty.
		if (AppState.cachedValue == null)
		{
			statusLabel.Text = StringResources.LookupString(1782665287);
			// The value 16000 is passed here and again to AudioConverter.Load below; a change
			// belongs in both places.
			ConversionTask stream = new ConversionTask(AppState.sourceOrigin, 16000);
			BackgroundTaskForm task = new BackgroundTaskForm(stream, StringResources.LookupString(1782691582), StringResources.LookupString(1782666151));
			task.Left = owner.Left + 400;
			task.Top = owner.Top + 400;
			// Cancelling disposes the dialog, clears the status text and returns with the editor
			// unchanged.
			if (task.ShowDialog() == DialogResult.Cancel)
			{
				task.Dispose();
				statusLabel.Text = string.Empty;
				return;
			}

			task.Dispose();
			statusLabel.Text = StringResources.LookupString(1782666189);
			AppState.cachedValue = AudioConverter.Load(AppState.sourceOrigin, 16000);
			statusLabel.Text = StringResources.LookupString(1782666016);
		}

		// Timing from the cached audio is applied before the document reaches the editor, which is
		// then enabled, shown on the playback page and focused.
		document.ApplyTiming((AudioConverter)AppState.cachedValue);
		editor.LoadSegments(document, version);
		editor.SetEditingEnabled(true);
		tabControl.SelectedIndex = (int)ViewState.pagePlayback;
		editor.Focus();
	}


	private void OpenFileClick(object sender, EventArgs e)
	{
		openFileDialog.Filter = StringResources.LookupString(1782666006);
		// A confirmed choice goes through LoadFile without asking the server for the
		// highest-scored version.
		if (openFileDialog.ShowDialog() == DialogResult.OK)
		{
			LoadFile(openFileDialog.FileName, false);
		}
	}


	internal bool LoadFile(string fileName, bool useHighestScore)
	{
		// When the editor has checked segments, answering No leaves everything as it was; the
		// caches are cleared only after this check.
		if (editor.HasCheckedSegments() &&
			MessageBox.Show(StringResources.LookupString(1782666086), StringResources.LookupString(1782665939), MessageBoxButtons.YesNo) == DialogResult.No)
		{
			return false;
		}

		// Clearing first resets the views and the shared AppState, so a failure further down
		// leaves no document loaded.
		ClearCaches();
		editor.Enabled = false;
		XmlTextReader reader = null;
		XmlDocument document = null;
		// The original folder is kept so a missing audio file can be looked for beside the chosen
		// document.
		string sourceDirectory = System.IO.Path.GetDirectoryName(fileName);
		try
		{
			// Each document is worked on from a copy in the storage folder; an existing copy of
			// the same name is reused and not overwritten, even if the chosen file differs.
			string localPath = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + System.IO.Path.GetFileName(fileName);
			if (!System.IO.File.Exists(localPath))
			{
				LogWriter.WriteLog(StringResources.LookupString(1782665761) + fileName);
				FileCopier.CopyFile(fileName, localPath, false);
			}

			statusLabel.Text = StringResources.LookupString(1782665754);
			// The stored file is decoded by FileCodec and read as UTF-8 text; Normalization is
			// off, so whitespace and line breaks are not normalized while parsing.
			byte[] decoded = FileCodec.ReadDecodedFile(localPath);
			string text = System.Text.Encoding.UTF8.GetString(decoded);
			reader = new XmlTextReader(new System.IO.StringReader(text));
			reader.Normalization = false;
			document = PatchXmlCodec.ReadDocument(reader);

			// The first source element supplies the expected audio hash and the audio file name,
			// which is resolved inside the storage folder.
			XmlElement source = (XmlElement)document.GetElementsByTagName(StringResources.LookupString(1782695055))[0];
			AppState.sourceReferer = source.Attributes[StringResources.LookupString(1782665735)].Value;
			AppState.sourceOrigin = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + source.Attributes[StringResources.LookupString(1782695162)].Value;
			// If the audio is not in storage yet, it is copied from beside the chosen document; if
			// it is not there either, loading stops.
			if (!System.IO.File.Exists(AppState.sourceOrigin))
			{
				string candidate = sourceDirectory + StringResources.LookupString(1782700581) + System.IO.Path.GetFileName(AppState.sourceOrigin);
				LogWriter.WriteLog(StringResources.LookupString(1782665840) + AppState.sourceOrigin);
				if (!System.IO.File.Exists(candidate))
				{
					MessageBox.Show(StringResources.LookupString(1782665834) + candidate);
					return false;
				}

				LogWriter.WriteLog(StringResources.LookupString(1782665761) + candidate);
				FileCopier.CopyFile(candidate, AppState.sourceOrigin, false);
			}

			AppState.sourceUrl = ((XmlElement)document.GetElementsByTagName(StringResources.LookupString(1782665814))[0]).Attributes[StringResources.LookupString(1782665792)].Value;
			AppState.sourceHash = source.FirstChild.InnerText;
			// UploadClick requires this same root attribute test to pass, so a file that can be
			// uploaded cannot be opened here and the other way round.
			bool isLocalRoot = document.GetElementsByTagName(StringResources.LookupString(1782664638))[0].Attributes[StringResources.LookupString(1782687600)].Value.Equals(StringResources.LookupString(1782687584));
			if (isLocalRoot)
			{
				MessageBox.Show(StringResources.LookupString(1782664621));
				return false;
			}

			// From here on the shared state points at the stored copy, and the root author becomes
			// the default user id for the player.
			AppState.sourceName = localPath;
			AppState.rootName = ((XmlElement)document.GetElementsByTagName(StringResources.LookupString(1782664638))[0]).Attributes[StringResources.LookupString(1782685885)].Value;
			fileLabel.Text = System.IO.Path.GetFileName(fileName);

			// When the audio exists, its hash must equal the document's expected hash; on a
			// mismatch the user is asked whether to pick another file, and any answer but Yes ends
			// the load.
			if (System.IO.File.Exists(AppState.sourceOrigin))
			{
				string hash = HashHelper.ComputeFileHash(AppState.sourceOrigin);
				if (AppState.sourceReferer.Equals(hash))
				{
					ShowDocumentFromXml(document, useHighestScore, fileName);
					return true;
				}

				string message = StringResources.LookupString(1782664688) + AppState.sourceOrigin + StringResources.LookupString(1782664684);
				if (MessageBox.Show(message, StringResources.LookupString(1782664479), MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					return false;
				}
			}
			else
			{
				// With no audio in storage, the download panel's entry size decides: a size from 0
				// to 99 stops with a message, while a negative size or one of 100 or more falls
				// through to the file picker.
				int size = GetLogPanel().GetEntrySize(AppState.sourceOrigin);
				if (size >= 0 && size < 100)
				{
					MessageBox.Show(StringResources.LookupString(1782664571));
					return false;
				}
			}

			// The picker filter is built from the audio file's extension, with its first character
			// removed when it matches the lookup prefix.
			string extension = System.IO.Path.GetExtension(AppState.sourceOrigin);
			if (extension.StartsWith(StringResources.LookupString(1782700538)))
			{
				extension = extension.Substring(1);
			}

			openFileDialog.Filter = extension + StringResources.LookupString(1782664374) + extension + StringResources.LookupString(1782664358) + extension + StringResources.LookupString(1782664339);
			// Loops until the user picks a file whose hash matches the expected one and copies it
			// over the stored audio; cancelling the picker, a failed copy or declining to retry
			// returns false.
			while (true)
			{
				if (openFileDialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}

				string selectedHash = HashHelper.ComputeFileHash(openFileDialog.FileName);
				if (selectedHash.Equals(AppState.sourceReferer))
				{
					if (!FileCopier.CopyFile(openFileDialog.FileName, AppState.sourceOrigin, true))
					{
						return false;
					}
					break;
				}

				if (MessageBox.Show(StringResources.LookupString(1782664445), StringResources.LookupString(1782664314), MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					return false;
				}
			}

			ShowDocumentFromXml(document, useHighestScore, fileName);
			return true;
		}
		catch (System.Xml.XmlException xe)
		{
			// Malformed XML is logged with the file name and the highest-score flag, then
			// reported; other exception types are not caught here.
			Logger.LogError(StringResources.LookupString(1782695312) + fileName + StringResources.LookupString(1782664290) + useHighestScore, xe);
			MessageBox.Show(StringResources.LookupString(1782664284));
			return false;
		}
		finally
		{
			// The reader is closed on every exit path, including the early returns above.
			if (reader != null)
			{
				reader.Close();
			}
		}
	}


	private void ExitClick(object sender, EventArgs e)
	{
		// Declining the confirmation keeps the app running; otherwise downloads are stopped before
		// the form closes.
		if (DialogResult.No == MessageBox.Show(StringResources.LookupString(1782664259), StringResources.LookupString(1782665089), MessageBoxButtons.YesNo))
		{
			return;
		}

		downloadPanel.StopAll();
		Close();
	}


	internal void DisableViews()
	{
		// Only the player and the file list are switched; the other views keep their state.
		player.Enabled = false;
		fileList.Enabled = false;
	}


	internal void EnableViews()
	{
		player.Enabled = true;
		fileList.Enabled = true;
	}


	private void FindClick(object sender, EventArgs e)
	{
		// Each case fires only when the enum value equals the page's position in the tab control;
		// every other page falls to the empty default.
		switch ((ViewState)(tabControl.SelectedIndex))
		{
			case ViewState.pagePlayback:
				{
					editor.FindText();
					break;
				}

			case ViewState.pageRandomStories:
				{
					fileList.Search();
					break;
				}

			case ViewState.pageVersionHistory:
				{
					recordSearch.PromptAndSearch();
					break;
				}

			case ViewState.pageLearnToTypeFast: 
				{
					threadPosts.OpenSearch();
					break;
				}

			default:
				{
					break;
				}
		}
	}

	private void FindNextClick(object sender, EventArgs e)
	{
		// Mirrors FindClick for the same four pages, repeating the last search instead of starting
		// one; with no default branch, other pages do nothing.
		switch ((ViewState)(tabControl.SelectedIndex))
		{
			case ViewState.pagePlayback:
				{
					editor.FindNext();
					break;
				}

			case ViewState.pageRandomStories:
				{
					fileList.FindNext();
					break;
				}

			case ViewState.pageVersionHistory:
				{
					recordSearch.FindNext();

					break;
				}

			case ViewState.pageLearnToTypeFast:
				{
					threadPosts.RepeatSearch();
					break;
				}
		}
	}


	internal void RefreshView(bool showAll, int version)
	{
		// Both views are reloaded from the shared version nodes with the same showAll flag before
		// the chosen version is resolved.
		player.ShowChapters(AppState.versionNodes, showAll);
		versionCompare.LoadScoreMap(AppState.versionNodes, showAll);

		// InitializeComponent creates the player disabled, so it is enabled here once there is
		// content to show.
		if (!player.Enabled)
		{
			player.Enabled = true;
		}

		statusLabel.Text = StringResources.LookupString(1782665574);
		// The element is rebuilt from the patch chain for the given version, as in OpenEntry.
		XmlElement element = PatchXmlCodec.ResolveElementAt(version, AppState.versionNodes, AppState.versionNames);
		statusLabel.Text = StringResources.LookupString(1782665255);
        // The user id falls back to the root author; the last version node's author is used only
        // when there are at least two nodes.
        string userId = AppState.rootName;
        if(AppState.versionNodes.Count>1)
            userId = AppState.versionNodes[AppState.versionNodes.Count - 1].Attributes[StringResources.LookupString(1782685885)].Value;
		player.LoadFromXml(element, userId);
	}


	private void SettingsClick(object sender, EventArgs e)
	{
		// The dialog works on AppState.settings directly and blocks until it is closed.
		SettingsForm settingsForm = new SettingsForm(AppState.settings, this);
		settingsForm.ShowDialog();
	}

	/// <summary>
	/// Startup order matters. The data and temp directories are created, a relative working
	/// directory is made absolute, and then settings are applied. Bundled files are copied and the
	/// temp files are cleared only after the registration sync has run.
	/// </summary>
	private void OnFormLoad(object sender, EventArgs e)
	{
		LogWriter.WriteLog(StringResources.LookupString(1782665178));
		// Publishes this form through AppState.sessionData before the rest of startup runs.
		AppState.sessionData = this;
		if (startupFile == null)
		{
			// The notice is shown modeless at a fixed position, and only for a normal start.
			if (AppState.settings.ShowNoticeAtStartup)
			{
                NoticeDialog notice =  new NoticeDialog();
				notice.Location = new System.Drawing.Point(300, 300);
				notice.Show( this);
			}
		}

		if (!System.IO.Directory.Exists(AppState.appDataDirectory))
		{
			System.IO.Directory.CreateDirectory(AppState.appDataDirectory);
		}

		string tempDirectory = AppState.appDataDirectory + StringResources.LookupString(1782665155);
		if (!System.IO.Directory.Exists(tempDirectory))
		{
			System.IO.Directory.CreateDirectory(tempDirectory);
		}

		// Files, but not subfolders, in two folders beside the local application data folder are
		// deleted on every start.
		string installerPath = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782696312);
		if (System.IO.Directory.Exists(installerPath)) {
			string[] installerFileNames = System.IO.Directory.GetFiles(installerPath);
			foreach (string installerFileName in  installerFileNames) {
				System.IO.File.Delete(installerFileName);
			}
		}

		string localClickOncePath = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782696309);
		if (System.IO.Directory.Exists(localClickOncePath)) {
			string[] localClickOnceFilenames = System.IO.Directory.GetFiles(localClickOncePath);
			foreach (string localClickOnceFile in localClickOnceFilenames) {
				System.IO.File.Delete(localClickOnceFile);
			}
		}

		// A working directory without a directory separator counts as relative and is placed under
		// the user's local application data folder.
		if (AppState.settings.storageFolder.IndexOf(System.IO.Path.DirectorySeparatorChar) < 0)
		{
			AppState.settings.storageFolder = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782700581) + AppState.settings.storageFolder;
		}

		// If the storage folder cannot be prepared, the error is logged and Application.Exit is
		// requested; Exit returns to this method, so the steps below still run.
		try
		{
			AppState.settings.EnsureFolder();
		}
		catch (Exception ex)
		{
			Logger.LogError(StringResources.LookupString(1782665023), ex);
			MessageBox.Show(StringResources.LookupString(1782664992));
			
			System.Windows.Forms.Application.Exit();
		}

		// The two bundled files are copied only when both exist, and each only if it is absent
		// from storage, so existing copies are never overwritten.
		if (System.IO.Directory.Exists(AppState.settings.storageFolder))
		{
			string firstSource = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782665082);
			string secondSource = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782665061);
			if (System.IO.File.Exists(firstSource) && System.IO.File.Exists (secondSource))
			{
				string firstTarget = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + System.IO.Path.GetFileName(firstSource);
				string secondTarget = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + System.IO.Path.GetFileName(secondSource);
				if (!System.IO.File.Exists(firstTarget))
				{
					System.IO.File.Copy(firstSource, firstTarget);
				}
				if (!System.IO.File.Exists(secondTarget))
				{
					System.IO.File.Copy(secondSource, secondTarget);
				}
			}
		}

		if (startupFile == null)
		{
			// The update check runs only for a normal start.
			fileList.CheckForUpdates();
		}

		UsageLog.SyncRegistration();

		tempDirectory = AppState.appDataDirectory + StringResources.LookupString(1782665155);

		// Only files are deleted from the temp folder; its subfolders stay.
		if (System.IO.Directory.Exists(tempDirectory))
		{
			string[] tempFiles = System.IO.Directory.GetFiles(tempDirectory);
			foreach (string tempFile in tempFiles)
			{
				System.IO.File.Delete(tempFile);
			}
		}

		downloadPanel.ShowStatus(1);
		// Hands the shared status label to the editor, comparison view and player, and the file
		// label to the editor.
		editor.SetStatusLabel(statusLabel);
		editor.SetFileLabel(fileLabel);
		versionCompare.SetStatusLabel(statusLabel);
		player.SetStatusLabel(statusLabel);
		// This file name is resolved against the current working directory and copied into storage
		// once, only when it is not there already.
		string localFile = StringResources.LookupString(1782665026);
		if (System.IO.File.Exists(localFile))
		{
			string targetFile = System.IO.Path.Combine(AppState.settings.storageFolder, localFile);

			if (!System.IO.File.Exists(targetFile))
			{
				System.IO.File.Copy(localFile, targetFile);
				LogWriter.WriteLog(StringResources.LookupString(1782664882));
			}
		}

		// The file grid is loaded before any startup file is opened, and the tab switches only
		// when LoadFile succeeds.
		fileList.LoadGrid();

		if (startupFile != null)
		{
			LogWriter.WriteLog(StringResources.LookupString(1782664868) + startupFile);
			if (LoadFile(startupFile, false))
			{
				SelectTab(ViewState.pageClipboard);
			}
		}
	}


	private void CheckPackagesClick(object sender, EventArgs e)
	{
		try
		{
			// The package list is read from an XML file named in the string table; each package
			// node gives a file under the local application data parent folder and its expected
			// hash.
			XmlDocument document = new XmlDocument();
			document.Load(StringResources.LookupString(1782664863));
			XmlNodeList packageNodes = document.GetElementsByTagName(StringResources.LookupString(1782692183));
			System.Collections.ArrayList missing = new System.Collections.ArrayList(3);
			foreach (XmlNode node in packageNodes)
			{
				string path = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath) +
						   StringResources.LookupString(1782700581) + node.Attributes[StringResources.LookupString(1782692166)].Value;

				// A package counts as missing when its file is absent or its hash differs, so a
				// changed file is offered again.
				if (!System.IO.File.Exists(path))
				{
					missing.Add(node);
				}
				else
				{
					string hash = HashHelper.ComputeFileHash(path);
					if (!hash.Equals(node.Attributes[StringResources.LookupString(1782665735)].Value))
					{
						missing.Add(node);
					}
				}
			}

			// When nothing is missing only a message appears; otherwise a modeless list of the
			// missing packages opens.
			if (missing.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782664931));
			}
			else
			{
				PackageListForm packageList = new PackageListForm(this);
				packageList.LoadPackages(missing);
				packageList.Show();
			}
		}
		catch (System.IO.FileNotFoundException fn)
		{
			// A missing package list file only shows its message; any other error is also logged.
			System.Windows.Forms.MessageBox.Show(fn.Message);
		}
		catch (System.Exception e1)
		{
			Logger.LogError(string.Empty, e1);
			System.Windows.Forms.MessageBox.Show(e1.Message);
		}
	}

	private void UploadClick(object sender, EventArgs e)
	{
		openFileDialog.Filter = StringResources.LookupString(1782664906);
		// The picked file is copied into storage when no file of that name is there, and the
		// stored copy is what gets decoded and sent.
		openFileDialog.InitialDirectory = AppState.settings.storageFolder;
		if (openFileDialog.ShowDialog() != DialogResult.OK)
		{
			return;
		}

		string filename = openFileDialog.FileName;

		// The extension test ignores case because the name is lowercased first.
		if (!filename.ToLower().EndsWith(StringResources.LookupString(1782700739)))
		{
			MessageBox.Show(StringResources.LookupString(1782664825));
			return;
		}

		if (!AppState.isLoggedIn)
		{
			// Without a login the settings dialog is shown, and if it reports failure the upload
			// stops; unlike InstallClick, the result is not stored in AppState.isLoggedIn.
			if (!ResourceInstaller.ShowSettingsDialog( this))
			{
				MessageBox.Show(StringResources.LookupString(1782664804));
				return;
			}
		}

		string dest = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + System.IO.Path.GetFileName(filename);
		if (!System.IO.File.Exists(dest))
		{
			System.IO.File.Copy(filename, dest);
		}

		filename = dest;

		try
		{
			// Decoding and parsing follow the same steps as LoadFile, so both read the same file
			// format.
			byte[] decoded = FileCodec.ReadDecodedFile(filename);
			string text = System.Text.Encoding.UTF8.GetString(decoded);

			XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(text));
			reader.Normalization = false;
			XmlDocument document = PatchXmlCodec.ReadDocument (reader);
			
			// int.Parse throws FormatException on a non-numeric id, which the XmlException handler
			// below does not handle.
			int idFromClipboard = int.Parse(document.GetElementsByTagName(StringResources.LookupString(1782664779))[0].Attributes[StringResources.LookupString(1782665579)].Value);
			
			// Upload requires the root attribute value that LoadFile rejects.
			bool isUsingLocalPath = (document.GetElementsByTagName(StringResources.LookupString(1782664638))[0].Attributes[StringResources.LookupString(1782687600)].Value.Equals(StringResources.LookupString(1782687584)));
			if (!isUsingLocalPath)
			{
				MessageBox.Show(StringResources.LookupString(1782663615));
				return;
			}

			string[] lines = null;
			System.Collections.Generic.List<XmlElement> patches = null;
			// FindPatchNode fills local lists here instead of AppState, so uploading leaves the
			// loaded document's version state untouched.
			XmlElement patchNode = (XmlElement)PatchXmlCodec.FindPatchNode(document, ref lines, ref patches);

			// With no patches the file counts as version 1 with start column 0 and scale 1, and
			// its owner is the root author; otherwise all four come from the last patch, the scale
			// via ComputeSizeRatio over every patch.
			int versionFromClipboard = 1;
			int updateStartColumn = 0;
			float playbackScale = 1.0f;
			string useridFromClipboard = null;
			if (patches.Count > 0)
			{
				versionFromClipboard = int.Parse(patches[patches.Count - 1].Attributes[StringResources.LookupString(1782687552)].Value);
				updateStartColumn = int.Parse(patches[patches.Count - 1].Attributes[StringResources.LookupString(1782663675)].Value);
				playbackScale = FileCopier.ComputeSizeRatio(patches);
				useridFromClipboard = patches[patches.Count - 1].Attributes[StringResources.LookupString(1782685885)].Value;
			}
			else
			{
				useridFromClipboard = document.GetElementsByTagName(StringResources.LookupString(1782664638))[0].Attributes[StringResources.LookupString(1782685885)].Value;
			}

			// Only the logged-in user's own edits may be uploaded.
			if (!useridFromClipboard.Equals(AppState.userAgent))
			{
				MessageBox.Show(StringResources.LookupString(1782663662));
				return;
			}

			System.Text.StringBuilder compositeSb = new System.Text.StringBuilder(500);
			XmlNodeList lineNodes = patchNode.GetElementsByTagName(StringResources.LookupString(1782689882));
			double totalDuration = 0;
			// Texts from lines whose text child is not blank are joined with the separator, and
			// only those lines' durations are summed.
			foreach (XmlElement lineNode in lineNodes)
			{
				XmlNodeList textNodes = lineNode.GetElementsByTagName(StringResources.LookupString(1782690738));
				if (textNodes.Count > 0)
				{
					if (textNodes[0].InnerText.Trim().Length > 0)
					{
						compositeSb.Append(textNodes[0].InnerText + StringResources.LookupString(1782698645));
						totalDuration = totalDuration + double.Parse(lineNode.Attributes[StringResources.LookupString(1782689861)].Value);
					}
				}
			}

			// Rate is words times 60 divided by the total duration, truncated: 150 words over 120
			// gives 75. It stays 0 when no duration was summed, which also avoids dividing by
			// zero.
			int rate = 0;
			string[] words = TextHelper.SplitNonBlank(TextHelper.NormalizeWords(compositeSb.ToString()), StringResources.LookupString(1782698645).ToCharArray());
			if (totalDuration > 0)
			{
				rate = (int)((words.Length * 60) / totalDuration);
			}

			bool isUploadMP3 = false;
			AudioText.FileVersionService.FileVersionService versionService;

			int[] versions = null;

			// maxVersion starts at int.MinValue, so an empty list from the server leaves it below
			// any local version.
			int maxVersion = int.MinValue;
			try
			{
				versionService = new AudioText.FileVersionService.FileVersionService();
				versionService.CookieContainer = AppState.cookieJar;
				versions = versionService.GetAllVersionsOfFileID(idFromClipboard);
				foreach (int type in versions)
				{
					if (type > maxVersion)
					{
						maxVersion = type;
					}
				}
			}
			catch (System.Web.Services.Protocols.SoapException se)
			{
				MessageBox.Show(StringResources.LookupString(1782663460) + se.Message);
				return;
			}

			AudioText.FileService.FileService fileService;
			// Server versions, or a local version above 1, make this an update, and the local
			// version must then be newer than every server version: with server 3, local 3 or 2
			// stops here, while local 4 goes on to lock the file.
			if (versions.Length > 0 || versionFromClipboard > 1)
			{
				if (maxVersion == versionFromClipboard)
				{
					MessageBox.Show(StringResources.LookupString(1782663536));
					return;
				}
				if (maxVersion > versionFromClipboard)
				{
					MessageBox.Show(StringResources.LookupString(1782663536));
					return;
				}

				//acquire lock
				try
				{
					// The lock is taken before the upload and recorded in the usage log; a SOAP
					// failure stops the upload.
					fileService = new AudioText.FileService.FileService();
					fileService.CookieContainer = AppState.cookieJar;
					fileService.LockFile(idFromClipboard);

					UsageLog.AppendLogEntry(ActivityKind.LockFile, idFromClipboard, versionFromClipboard, AppState.userAgent);
				}
				catch (System.Web.Services.Protocols.SoapException sc)
				{
					MessageBox.Show(StringResources.LookupString(1782663346) + sc.Message + StringResources.LookupString(1782663375));
					return;
				}
			}

			int profileId = 0;
			int profileMode = 1;
			int profileCategory = 0;
			string description = string.Empty;
			int profileOption = 0;
			ProfileEditDialog record;
			// A version-1 upload is allowed only when the server lists no versions or lists -1
			// first; it is then sent as a new file and needs a description.
			if (versionFromClipboard == 1)
			{
				if (versions.Length == 0 || versions[0] == -1)
				{
					isUploadMP3 = true;

					record = new ProfileEditDialog(true, profileId, profileCategory, profileMode, profileOption, description, this);
					// The dialog saves what the user entered where the Editor reads it too.
					if (record.ShowDialog() == DialogResult.OK)
					{
						profileId = AppState.zeroIndex;
						profileCategory = AppState.pendingCount;
						profileOption = AppState.baseVersion;
						description = AppState.selectedValue;
					}
					// The description must be at least 40 characters long, contain at least 40
					// letters and be at most 512 characters; after a cancelled dialog it is empty
					// and fails the first test.
					if (description.Length < 40)
					{
						MessageBox.Show(StringResources.LookupString(1782663193));
						return;
					}
					int letters = 0;
					for (int index = 0; index < description.Length; index++)
					{
						if (char.IsLetter(description[index]))
						{
							letters++;
						}
					}
					if (letters < 40)
					{
						MessageBox.Show(StringResources.LookupString(1782664084));
						return;
					}

					if (description.Length > 512)
					{
						MessageBox.Show(StringResources.LookupString(1782664131));
						return;
					}
				}
				else
				{
					MessageBox.Show(StringResources.LookupString(1782663536));
					return;
				}
			}

			// The stored file's comment block is toggled off before the upload and toggled back on
			// only when the upload fails.
			PatchXmlCodec.ToggleCommentBlock(false, filename);
			System.Threading.Thread.Sleep(200);
			if(ServiceHelper.UploadFileToService(filename, rate, idFromClipboard, profileId, versionFromClipboard, playbackScale, description, isUploadMP3, updateStartColumn, profileCategory, profileMode, profileOption, false))
			{
				// On success the activity is logged as a new file for version 1 and as a saved
				// version otherwise; the date for AppState.selectedIndex is stamped, older package
				// versions are removed and the file grid reloads.
				string code = ActivityKind.SaveVersion;

				if (versionFromClipboard == 1)
				{
					code = ActivityKind.CreateFile;
				}

				UsageLog.AppendLogEntry(code, idFromClipboard, versionFromClipboard, AppState.userAgent);
				AppState.versionDates[AppState.selectedIndex] = System.DateTime.Now;
				PackageVersion.RemoveOlderVersions(filename, this);
				RefreshScore();
			}
			else
			{
				PatchXmlCodec.ToggleCommentBlock(true, filename);
				// After a failed upload the file list validates the stored file again.
				GetScorePanel().ValidateFile(filename, true, true);
			}
		}
		catch (System.Xml.XmlException we1)
		{
			// Malformed XML is logged with the stored file path and reported to the user.
			Logger.LogError(StringResources.LookupString(1782664053) + filename, we1);
			MessageBox.Show(StringResources.LookupString(1782664038) + filename +
							StringResources.LookupString(1782664007));
		}
	}


	internal DownloadPanel GetLogPanel()
	{
		return this.downloadPanel;
	}


	private void LoginClick(object sender, EventArgs e)
	{
		LoginDialog loginDialog = new LoginDialog(this);
		// An OK result and a successful authentication are both needed before the user name is
		// stored and shown in the title.
		if ((loginDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) &&
			(loginDialog.IsAuthenticated()))
		{
			AppState.userAgent = loginDialog.GetUserName();
			AppState.isLoggedIn = true;
			this.Text = loginDialog.GetUserName() + StringResources.LookupString(1782663852);
		}
	}

	internal void LogoutClick(object sender, EventArgs e)
	{
		// The editor's lock release runs before the logout call, so it happens even when logout
		// fails; on a SOAP failure the login state is kept.
		editor.ReleaseLock(false);

        AudioText.OtherService.OtherWS otherService = new AudioText.OtherService.OtherWS();
		otherService.CookieContainer = AppState.cookieJar;

		try
		{
			otherService.LogOut();
			AppState.isLoggedIn = false;
			AppState.userAgent = string.Empty;
			MessageBox.Show(StringResources.LookupString(1782663824));
		}
		catch (SoapException se)
		{
			MessageBox.Show(StringResources.LookupString(1782663932) +
							se.Message);
		}
	}


	private void ReleaseLockClick(object sender, EventArgs e)
	{
		// Passes true to the editor's lock release, where LogoutClick passes false.
		editor.ReleaseLock(true);
	}


	private void ApplyLanguage()
	{
		// Reapplies localized texts to the menus and to each view that has a localization method.
		LoadMenuTexts();
		fileList.ApplyLocalization();
		player.ApplyLocalizedText();
		recordSearch.LoadLocalizedTexts();
		downloadPanel.ApplyResources();
		versionCompare.ApplyResources();
	}


	internal void RefreshScore()
	{
		fileList.LoadGrid();
	}


	private void LoadMenuTexts()
	{
		//based on the user's selected culture it will text any language resources
		System.Resources.ResourceManager res = new System.Resources.ResourceManager(typeof(MainForm));
		// Every instance field is visited by reflection and updated only when its declared type is
		// exactly MenuItem, ToolStripItem or TabPage; the resource key is the field name plus a
		// fixed suffix, so renaming a field changes its key.
		foreach (System.Reflection.FieldInfo field in this.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
		{
			if (typeof(System.Windows.Forms.MenuItem) == field.FieldType)
			{
				System.Windows.Forms.MenuItem m = ((System.Windows.Forms.MenuItem)(field.GetValue(this)));
				m.Text = res.GetString(field.Name + StringResources.LookupString(1782699300));
			}
			if (typeof(System.Windows.Forms.ToolStripItem) == field.FieldType)
			{
				System.Windows.Forms.ToolStripItem m = ((System.Windows.Forms.ToolStripItem)(field.GetValue(this)));
				m.Text = res.GetString(field.Name + StringResources.LookupString(1782699300));
			}
			if (typeof(System.Windows.Forms.TabPage) == field.FieldType)
			{
				System.Windows.Forms.TabPage m = ((System.Windows.Forms.TabPage)(field.GetValue(this)));
				m.Text = res.GetString(field.Name + StringResources.LookupString(1782699300));
				// Each tab text change is written to the log together with the field name.
				LogWriter.WriteLog(StringResources.LookupString(1782663881) + m.Text + StringResources.LookupString(1782702016) + field.Name);
			}
		}
	}


	internal void ClearCaches()
	{
		// Resets each view and the shared AppState in one place; LoadFile, InstallClick and the
		// Clear menu item use it to drop the current document.
		player.ResetState();
		if (editor != null)
		{
			editor.ResetEditor();
		}
		if (versionCompare != null)
		{
			versionCompare.ClearAll();
		}
		AppState.ResetState();
		threadPosts.ClearView();
	}

	internal void SelectTab(ViewState page)
	{
		// Assignment is skipped when the page is already selected.
		if (tabControl.SelectedIndex != (int)page)
		{
			tabControl.SelectedIndex = (int)page;
		}
	}

	internal FileListControl GetScorePanel()
	{
		return fileList;
	}

	internal AudioTextEditor GetEditorPanel()
	{
		return editor;
	}


	internal bool TryAddLogEntry(string fileName, int size)
	{
		// Only queries downloadPanel.HasEntry; nothing is added here.
		return downloadPanel.HasEntry(fileName, size);
	}

	internal void AddLogEntry(string name, string address, string checksum, int size)
	{
		downloadPanel.AddDownload(name, address, checksum, size);
	}

	internal AudioTextPlayer GetDocumentView()
	{
		return player;
	}

	private void TrayIconDoubleClick(object sender, EventArgs e)
	{
		// Restores a minimized window before activating it; the tray Open item uses the same path.
		if (WindowState == FormWindowState.Minimized)
		{
			WindowState = FormWindowState.Normal;
		}
		Activate();
	}


	private void TrayOpenClick(object sender, EventArgs e)
	{
		TrayIconDoubleClick(null, null);
	}


	private void TrayExitClick(object sender, EventArgs e)
	{
		// Goes through the same confirmation as the menu Exit item.
		ExitClick(null, null);
	}


	private void ClearClick(object sender, EventArgs e)
	{
		ClearCaches();
	}


	internal NotifyIcon GetTrayIcon()
	{
		return trayIcon;
	}


	internal void ShowDocumentEntry(int index)
	{
		SelectTab(ViewState.pageClipboard);
		player.LoadChapter(index);
	}


	internal void SelectDocumentEntry(int position)
	{
		player.SeekTo(position);
	}


	private void FormResize(object sender, EventArgs e)
	{
		// Keeps the tab control 80 pixels shorter than the form: a 710-pixel form gives a
		// 630-pixel tab control.
		tabControl.Height = this.Height - 80;
	}


	internal void ShowResults()
	{
		// Reloads the comparison view's version list and switches to its page.
		versionCompare.OnLoadVersionsClick(null, null);
		SelectTab(ViewState.pageSearchStories);
	}

	#region MenuItem_Help

	private void AboutClick(object sender, EventArgs e)
	{
		AboutDialog about = new AboutDialog();
		about.ShowDialog();

	}

	private void TrayAboutClick(object sender, EventArgs e)
	{
        this.AboutClick(null, null);
	}
	#endregion

	internal ThreadPostsControl GetTrainingPanel()
	{
		return this.threadPosts;
	}

	private void TabChanged(object sender, EventArgs e)
	{
		// The Edit menu is hidden on three pages and shown on all others; the Visible checks avoid
		// assigning an unchanged value.
		switch ((ViewState)(tabControl.SelectedIndex))
		{
			case ViewState.pageClipboard:
			case ViewState.pageSearchStories:
			case ViewState.pageDownloads:
				
				if (menuItemEdit.Visible)
				{
					menuItemEdit.Visible = false;
				}
				
				break;
			default:
				if (!(menuItemEdit.Visible))
				{
					menuItemEdit.Visible =true;
				}
				break;
		}
	}

	private void LicenseClick(object sender, EventArgs e)
	{
        LicenseDialog license = new LicenseDialog();
		license.ShowDialog();
	}


	private void HelpClick(object sender, EventArgs e)
	{
		// Switches to the help tab before navigating, so the page is in view while it loads.
		this.tabControl.SelectedTab = this.tabPageHelp;
		this.helpBrowser.Navigate(StringResources.LookupString(1782698294));
	}

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		// The exit survey is offered only while AppStartup is running and no upgrade has been
		// started; closing goes ahead whatever the answer.
		if (AppStartup.IsRunning() && !this.upgradeStarted)
		{
            string text = StringResources.LookupString(1782663745);
            if (MessageBox.Show(text, StringResources.LookupString(1782699552), MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				ExitSurvey survey = new ExitSurvey();
				survey.SetReason(StringResources.LookupString(1782698470));
				survey.ShowDialog();
			}
		}
		base.OnFormClosing(e);
	}

	private void CheckVersionClick(object sender, EventArgs e)
	{
        using (AudioText.FileSL.FileSL service = new AudioText.FileSL.FileSL())
        {
            // The latest version reported by the service is shown beside the one AboutDialog
            // reports.
            string latestVersion = service.GetLatestDesktopVersion();

            MessageBox.Show(StringResources.LookupString(1782662532) + latestVersion + StringResources.LookupString(1782662639) + new AboutDialog().GetVersionText());
        }
		// If AppStartup is already running, the upgrade is marked as started and the report page
		// opens in the help tab; otherwise its background thread is started.
		if (AppStartup.IsRunning())
		{
			this.upgradeStarted = true;
			MessageBox.Show(StringResources.LookupString(1782662604), StringResources.LookupString(1782662419));
			ShowReportText(StringResources.LookupString(1782698470));
		}
		else
		{
			MessageBox.Show(StringResources.LookupString(1782662407));
			AppStartup.StartBackgroundThread();
		}
	}

	internal void ShowReportText(string url)
	{
		this.tabControl.SelectedTab = this.tabPageHelp;
		this.helpBrowser.Navigate(url);
	}

	private void PasteClick(object sender, EventArgs e)
	{
		string keyword = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782662486), StringResources.LookupString(1782662290), string.Empty);
		// The trimmed answer must match the lookup keyword before any content is asked for; any
		// other answer only shows a message.
		if (keyword.Trim().Equals(StringResources.LookupString(1782662392)))
		{
			string content = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782662390), StringResources.LookupString(1782662336), string.Empty);
			content = content.Trim();
			try
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				// The XML is parsed before the audio cache is checked, so malformed text is
				// reported through the catch below even when no audio is loaded.
				doc.LoadXml(content);

				// Audio converted by OpenEntry must already be cached, because its timing is
				// applied to the pasted document.
				if (AppState.cachedValue == null)
				{
					MessageBox.Show(StringResources.LookupString(1782662193));
					return;
				}

				LyricsDocument to = null;

				XmlElement xml = (XmlElement)doc.FirstChild;
				// The first node must be an element with the document tag that LoadFile also
				// reads; a leading declaration or comment fails the cast above, which the catch
				// below reports.
				if (!xml.Name.Equals(StringResources.LookupString(1782664638)))
				{
					MessageBox.Show(StringResources.LookupString(1782662172));
					return;
				}

				to = new LyricsDocument(xml);

				to.ApplyTiming((AudioConverter)AppState.cachedValue);

				// Pasted content is always loaded as version 1.
				editor.LoadSegments(to, 1);

				tabControl.SelectedIndex = (int)ViewState.pagePlayback;
				editor.Focus();
				return;

			}
			catch (System.Exception e1)
			{
				// Any failure shows the exception message and its stack trace.
				MessageBox.Show(e1.Message + StringResources.LookupString(1782698367) + e1.StackTrace);
			}
		}
		else
		{
			MessageBox.Show(StringResources.LookupString(1782662245));
		}
	}

	private void InstallClick(object sender, EventArgs e)
	{
		// Declining stops the command before any state changes.
		if (DialogResult.No == MessageBox.Show(StringResources.LookupString(1782662213), StringResources.LookupString(1782663040), MessageBoxButtons.YesNo))
		{
			return;
		}

		if (!AppState.isLoggedIn)
		{
			// Unlike UploadClick, the settings dialog's result is stored as the login state.
			AppState.isLoggedIn = ResourceInstaller.ShowSettingsDialog(( MainForm)this.FindForm());
			if (!AppState.isLoggedIn)
			{
				System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782685701));
				return;
			}
		}

		// Caches are cleared before the modal installer runs, and the file grid reloads after it
		// closes.
		ClearCaches();
		
		InstallerForm installer = new InstallerForm(this);
		installer.ShowDialog();
		RefreshScore();
	}
}
