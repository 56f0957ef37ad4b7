/*
 * A user control that lists download jobs, one ListView row per DownloadItem. playerArrayList and
 * listView1 are kept at matching indices, so a selected row index finds its job. Jobs enter
 * through AddJobWithHandler, whether added directly, from the add-URL dialog, or rebuilt from
 * segment files by LoadExistingJobs. The first job starts a background thread running
 * checkingProgress, which marshals onto the UI thread once a second to refresh the progress, speed
 * and status columns, and stops once every row shows the finished marker. When a job completes,
 * jobCompleted shows a tray balloon, may post-process the file and fills in the row's final
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

sealed class TransferPanel : UserControl {
	MainForm mainForm;
	/// <summary>
	/// One state for the whole panel, not per job. toggleJob pauses or resumes the selected job
	/// according to it and then flips it.
	/// </summary>
	private PlayState playState = PlayState.Running;
	ArrayList playerArrayList;
	/// <summary>
	/// Index of the last selected row. The progress loop reuses it to keep that row selected and
	/// its info shown in msgLabel.
	/// </summary>
	int playingSelectIndex;
	/// <summary>
	/// Counts progress ticks; a summary is logged when it is a multiple of 4.
	/// </summary>
	int checkCount;

	/// <summary>
	/// bExit true means no progress loop is running. AddJobWithHandler starts a thread only while
	/// it is true, and setting it true makes the loop stop.
	/// </summary>
	private bool bExit = true, showSizes = true;
	#region Controls
	private IContainer components;
	private ListView listView1;
	private ColumnHeader columnHeader1;
	private ColumnHeader columnHeader2;
	private ColumnHeader columnHeader3;
	private ColumnHeader columnHeader4;
	private Label label2;
	private ColumnHeader columnHeader7;
	private Button button1;
	private ColumnHeader columnHeader11;
	private Label msgLabel;
	private ContextMenu contextMenu1;
	private MenuItem playMenuItem;
	private MenuItem deleteMenuItem;
	private ColumnHeader columnHeader12;
	private MenuItem deleteFilesMenuItem;
	private Label label1;
	#endregion

	internal TransferPanel() {
		InitializeComponent();

		// Turns off the WinForms cross-thread call check for all controls in the process, not just
		// this one.
		Control.CheckForIllegalCrossThreadCalls = false;
		playerArrayList = new ArrayList();
		msgLabel.Text = string.Empty;
		listView1.ContextMenu = contextMenu1;
	}

	internal void SetTrayNotifier(MainForm form) { mainForm = form; }

	internal void AddFile(string url, string savePath) {
		AddJob(url, savePath, null, 1, null);
	}
	internal void AddJob(string url, string savePath, string name, int reqType, DownloadItem item) {
		AddJobWithHandler(url, savePath, name, reqType, item, null);
	}
	internal void SetShowSizes(bool show) {
		showSizes = show;
	}
	internal bool GetShowSizes() {
		return showSizes;
	}
	internal void AddJobWithHandler(string url, string savePath, string name, int reqType, DownloadItem item, CompletionCallback refresh) {
		DownloadSession session = null;
		if (item == null) {
			try {
				session = new DownloadSession(url, savePath, name);
				item = new DownloadItem(session, reqType);
			}
			catch (Exception pd) {
				Logger.Error(StringResources.LookupString(1782701141), pd);
				MessageBox.Show(pd.Message);
				return;
			}
		} else {
			session = item.GetOwner();
		}
		// Every job gets jobCompleted; refresh, when given, is registered as an extra handler.
		item.AddCompletedHandler(new CompletionCallback(jobCompleted));
		if (refresh != null) {
			item.AddCompletedHandler(new CompletionCallback(refresh.Invoke));
		}
		// The job is appended before its row is added, keeping both lists at matching indices for
		// checkingProgress and the menu handlers.
		playerArrayList.Add(item);
		// Seven cells matching the seven columns: file name, size, source path (or a placeholder
		// when sizes are hidden), progress, speed, status and folder. Cells 1 and 3 to 5 are
		// overwritten later.
		ListViewItem li = new ListViewItem(Path.GetFileName(session.GetHiddenPath()));
		li.SubItems.Add(StringResources.LookupString(1782701009));
		if (!showSizes) li.SubItems.Add(StringResources.LookupString(1782701001));
		else li.SubItems.Add(session.GetSourcePath());
		li.SubItems.Add(StringResources.LookupString(1782701009));
		li.SubItems.Add(StringResources.LookupString(1782701009));
		li.SubItems.Add(StringResources.LookupString(1782700997));
		li.SubItems.Add(Path.GetDirectoryName(session.GetHiddenPath()));
		listView1.Items.Add(li);
		item.EnsureWorkerStarted();
		// Only one progress thread is started at a time. IsBackground lets the process exit
		// without waiting for it.
		if (bExit) {
			bExit = false;
			Thread t = new Thread(new ThreadStart(this.checkingProgress));
			t.IsBackground = true;
			t.Name = StringResources.LookupString(1782700862);
			t.Start();
			LogWriter.WriteLog(string.Concat(StringResources.LookupString(1782700828), t.Name, StringResources.LookupString(1782700815), bExit));
		} else {
			LogWriter.WriteLog(StringResources.LookupString(1782700893) + bExit);
		}
	}
	/// <summary>
	/// Runs when a job reports completion. sender must be the DownloadItem, since the row update
	/// below casts it.
	/// </summary>
	private void jobCompleted(object sender, FileEntry entry) {
		if (mainForm != null) {
			mainForm.GetTrayIcon().ShowBalloonTip(1500, StringResources.LookupString(1782700672),
				StringResources.LookupString(1782700777) + entry.GetText() + StringResources.LookupString(1782700755), ToolTipIcon.Info);
		}
		string fileName = Path.GetFileName(entry.GetText());
		// A name ending with the first suffix triggers RemoveOlderVersions. A name ending with
		// either other suffix is read through ZipHelper and its matching entries are written out.
		if (fileName.ToLower().EndsWith(StringResources.LookupString(1782700739))) {
			PackageVersion.RemoveOlderVersions(entry.GetText(), mainForm);
		} else if (fileName.ToLower().EndsWith(StringResources.LookupString(1782700604))
			|| fileName.ToLower().EndsWith(StringResources.LookupString(1782700584))) {
			List<byte[]> contents = new List<byte[]>(2);
			List<string> names = new List<string>(2);
			ZipHelper.ReadZipEntriesFromPath(entry.GetText(), contents, names);
			// First pass: entries ending with the same suffix as the top-level check go under the
			// storage folder. Entries whose path would resolve outside that folder are skipped.
			for (int i = 0; i < contents.Count; i++) {
				string entryName = names[i].ToLower();
				FileStream fs = null;
				try {
					if (entryName.EndsWith(StringResources.LookupString(1782700739))) {
						string prefix = AppState.settings.storageFolder + StringResources.LookupString(1782700581);
						string target = prefix + names[i];
						if (!IsWithinFolder(prefix, names[i])) {
							continue;
						}
						fs = new FileStream(target, FileMode.Create);
						fs.Write(contents[i], 0, contents[i].Length);
						fs.Close();
					}
				}
				catch (Exception pd) {
					Logger.Error(StringResources.LookupString(1782701141), string.Concat(pd, StringResources.LookupString(1782701049), names[i]));
					MessageBox.Show(pd.Message);
				}
				finally {
					if (fs != null) {
						try {
							fs.Close();
						}
						catch (Exception) {
						}
					}
				}
			}
			// Second pass writes entries with a different suffix under the application data
			// directory, using the same folder check.
			for (int i = 0; i < contents.Count; i++) {
				string entryName = names[i].ToLower();
				FileStream fs = null;
				try {
					if (entryName.EndsWith(StringResources.LookupString(1782701144))) {
						string prefix = AppState.appDataDirectory + StringResources.LookupString(1782700573);
						string target = prefix + names[i];
						if (!IsWithinFolder(prefix, names[i])) {
							continue;
						}
						fs = new FileStream(target, FileMode.Create);
						fs.Write(contents[i], 0, contents[i].Length);
						fs.Close();
					}
				}
				catch (Exception pd) {
					Logger.Error(StringResources.LookupString(1782701141), string.Concat(pd, StringResources.LookupString(1782701049), names[i]));
					MessageBox.Show(pd.Message);
				}
				finally {
					if (fs != null) {
						try {
							fs.Close();
						}
						catch (Exception) {
						}
					}
				}
			}
		}
		// Rows are matched by file name, so every row with this name gets the final size, finished
		// marker, speed in thousands of bytes per second and status.
		foreach (ListViewItem item in listView1.Items) {
			if (item != null && item.SubItems[0].Text.Equals(fileName)) {
				DownloadItem job = (DownloadItem)sender;
				item.SubItems[1].Text = job.GetTotalSize().ToString();
				item.SubItems[3].Text = StringResources.LookupString(1782700557);
				item.SubItems[4].Text = (job.GetBytesPerSecond() / 1000d).ToString(StringResources.LookupString(1782700551));
				item.SubItems[5].Text = job.GetStatus();
			}
		}
	}

	/// <summary>
	/// Accepts prefix + entryName only if its full path lies strictly inside the folder that prefix
	/// itself resolves to. Appending "_" makes GetDirectoryName return that folder even when prefix
	/// ends in a separator. For example, with prefix C:\data\ the entry ..\x.txt resolves to
	/// C:\x.txt, which fails the StartsWith test against C:\data\.
	/// </summary>
	private static bool IsWithinFolder(string prefix, string entryName) {
		string folder = Path.GetDirectoryName(Path.GetFullPath(prefix + "_"));
		string target = Path.GetFullPath(prefix + entryName);
		if (folder == null) return false;
		if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
			folder += Path.DirectorySeparatorChar;
		}
		return target.StartsWith(folder, StringComparison.OrdinalIgnoreCase) && target.Length > folder.Length;
	}

	private void checkingProgress() {
		while (!bExit) {
			try {
				// The body runs on the UI thread through Invoke. The sleep below runs on the
				// worker thread, so the UI stays free between ticks.
				this.Invoke((MethodInvoker)delegate {
				int tdFinished = 0;
				foreach (ListViewItem item in listView1.Items) {
					if (item != null && item.SubItems[3].Text.Equals(StringResources.LookupString(1782700557))) {
						tdFinished++;
					}
				}
				if (checkCount % 4 == 0) {
					LogWriter.WriteLog(string.Concat(StringResources.LookupString(1782700670), tdFinished,
						StringResources.LookupString(1782700616), listView1.Items.Count,
						StringResources.LookupString(1782699449), DateTime.Now.ToLocalTime()));
				}
				checkCount++;
				// Ends the loop once the finished count reaches the row count; with zero rows this
				// holds at once.
				if (tdFinished >= listView1.Items.Count) {
					bExit = true;
					return;
				}
				// Relies on row i of listView1 belonging to job i in playerArrayList. Speed here
				// is shown in units of 1024 bytes per second.
				for (int i = 0; i < playerArrayList.Count; i++) {
					DownloadItem job = (DownloadItem)playerArrayList[i];
					if (job == null) continue;
					ListViewItem li = listView1.Items[i];
					if (li != null && li.SubItems.Count != 0) {
						li.SubItems[3].Text = job.GetPercentComplete().ToString(StringResources.LookupString(1782699442));
						li.SubItems[4].Text = (job.GetBytesPerSecond() / 1024d).ToString(StringResources.LookupString(1782699442));
						LogWriter.WriteLog(string.Concat(StringResources.LookupString(1782699437), i,
							StringResources.LookupString(1782699430), li.SubItems[4].Text));
						li.SubItems[5].Text = job.GetStatus();
						if (bExit) {
							return;
						}
					}
				}
				if (playingSelectIndex >= 0 && playingSelectIndex < listView1.Items.Count) {
					if (listView1.Items.Count > 0) {
						listView1.Items[playingSelectIndex].Selected = true;
					}
					msgLabel.Text = ((DownloadItem)playerArrayList[playingSelectIndex]).GetInfo();
				}
				});
				// bExit may have been set inside the delegate or by StopAllJobs; checking it here
				// ends the loop without another sleep.
				if (bExit) {
					break;
				}
				Thread.Sleep(1000);
			}
			catch (ThreadAbortException) {
				bExit = true;
				break;
			}
			catch (Exception me) {
				Logger.Error(StringResources.LookupString(1782701141), me);
				bExit = true;
				break;
			}
		}
	}

	private void stopAllItems() {
		if (playerArrayList == null) return;
		foreach (DownloadItem box in playerArrayList) {
			if (box != null)
				box.Cancel();
		}
	}

	/// <summary>
	/// The Uri constructor is used only to validate. An invalid URL shows the parser's message and
	/// adds nothing, and empty input shows a separate message.
	/// </summary>
	private void addUrlButton_Click(object sender, EventArgs e) {
		TextInputDialog dlg = new TextInputDialog();
		dlg.SetPrompt(StringResources.LookupString(1782699400));
		dlg.SetText(StringResources.LookupString(1782699508));
		if (dlg.ShowDialog() == DialogResult.OK) {
			string url = dlg.GetText().Trim();
			if (url.Length > 0) {
				try {
					new Uri(url);
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message);
					return;
				}
				AddFile(url, AppState.settings.storageFolder);
				return;
			}
			MessageBox.Show(StringResources.LookupString(1782699490));
		}
	}
	private void showSelectedInfo(object sender, EventArgs e) {
		if (listView1.SelectedIndices.Count == 0) return;
		playingSelectIndex = listView1.SelectedIndices[0];
		if (playingSelectIndex >= 0 && playingSelectIndex < listView1.Items.Count)
			msgLabel.Text = ((DownloadItem)playerArrayList[playingSelectIndex]).GetInfo();
	}
	/// <summary>
	/// Pausing calls Cancel and resuming calls Resume on the same selected item.
	/// </summary>
	private void toggleJob(object sender, EventArgs e) {
		if (listView1.SelectedIndices.Count == 0) return;
		playingSelectIndex = listView1.SelectedIndices[0];
		DownloadItem item = (DownloadItem)playerArrayList[playingSelectIndex];
		if (item == null)
			return;
		if (playState == PlayState.Running) {
			item.Cancel();
			playMenuItem.Text = StringResources.LookupString(1782699459);
			playState = PlayState.Paused;
			return;
		}
		item.Resume();
		playMenuItem.Text = StringResources.LookupString(1782699327);
		playState = PlayState.Running;
	}
	/// <summary>
	/// Cancels the job, waits one second on the UI thread, then removes the job and its row at the
	/// same index so the two lists stay aligned.
	/// </summary>
	private void deleteMp3(object sender, EventArgs e) {
		if (listView1.SelectedIndices.Count == 0) return;
		playingSelectIndex = listView1.SelectedIndices[0];
		DownloadItem box = (DownloadItem)playerArrayList[playingSelectIndex];
		if (box != null) {
			box.Cancel();
			System.Threading.Thread.Sleep(1000);
		}
		playerArrayList.RemoveAt(playingSelectIndex);
		listView1.Items.RemoveAt(playingSelectIndex);
		msgLabel.Text = string.Empty;
	}
	/// <summary>
	/// Recreates a job for each segment file in the storage folder that matches the lookup pattern.
	/// A file that SegmentFile.Load returns null for is deleted. Each job gets its segment through
	/// SetManifest before AddJob attaches handlers and starts it.
	/// </summary>
	internal void LoadExistingJobs(int reqType) {
		if (System.IO.Directory.Exists(AppState.settings.storageFolder)) {
			string[] files = System.IO.Directory.GetFiles(AppState.settings.storageFolder, StringResources.LookupString(1782699304));
			if (playerArrayList == null) {
				playerArrayList = new ArrayList();
			}
			foreach (string file in files) {
				SegmentFile segment = SegmentFile.Load(file);
				if (segment == null) {
					System.IO.File.Delete(file);
					continue;
				}
				DownloadSession session = new DownloadSession(segment.GetName(), AppState.settings.storageFolder, segment.GetLabel());
				DownloadItem player = new DownloadItem(session, reqType);
				player.SetManifest(segment);
				AddJob(session.GetSourcePath(), AppState.settings.storageFolder, segment.GetLabel(), reqType, player);
			}
		}
	}
	/// <summary>
	/// Walks the instance fields by reflection. For each field whose type is exactly Label,
	/// GroupBox, Button or ColumnHeader, it looks up a resource named after the field plus a fixed
	/// suffix. Labels keep their text when the lookup is empty or missing; the other types take
	/// whatever comes back.
	/// </summary>
	internal void ApplyLocalizedTexts() {
		ResourceManager resources = new ResourceManager(typeof(TransferPanel));
		foreach (FieldInfo field in this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
			if (typeof(Label) == field.FieldType) {
				Label label = (Label)field.GetValue(this);
				string text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
				if (text != null && text.Length > 0) {
					label.Text = text;
				}
			}
			if (typeof(GroupBox) == field.FieldType) {
				GroupBox group = (GroupBox)field.GetValue(this);
				group.Text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
			}
			if (typeof(Button) == field.FieldType) {
				Button button = (Button)field.GetValue(this);
				button.Text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
			}
			if (typeof(ColumnHeader) == field.FieldType) {
				ColumnHeader header = (ColumnHeader)field.GetValue(this);
				header.Text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
			}
		}
	}
	internal void HideAddUrlButton() {
		button1.Visible = false;
	}
	/// <summary>
	/// True only when every row's progress cell parses to exactly 100. An empty cell gives false,
	/// and a list with no rows gives true.
	/// </summary>
	internal bool AllJobsComplete() {
		int finished = 0;
		foreach (ListViewItem item in listView1.Items) {
			string progress = item.SubItems[3].Text.Trim();
			if (progress.Length == 0) {
				return false;
			}
			if (double.Parse(progress) != 100d) {
				return false;
			}
			finished++;
		}
		return finished == listView1.Items.Count;
	}
	/// <summary>
	/// Setting bExit first lets the progress loop stop after its current tick; then every job is
	/// cancelled.
	/// </summary>
	internal void StopAllJobs() {
		bExit = true;
		stopAllItems();
	}
	internal void SetListWidth(int width) {
		listView1.Width = width;
	}
	/// <summary>
	/// Like deleteMp3, but also deletes the job's hidden download file and its manifest file. A
	/// deletion error is logged and shown, and the row is removed anyway.
	/// </summary>
	private void deleteWithFiles(object sender, EventArgs e) {
		if (listView1.SelectedIndices.Count == 0) return;
		playingSelectIndex = listView1.SelectedIndices[0];
		DownloadItem box = (DownloadItem)playerArrayList[playingSelectIndex];
		if (box != null) {
			box.Cancel();
			System.Threading.Thread.Sleep(1000);
		}
		msgLabel.Text = string.Empty;
		try {
			if (File.Exists(box.GetOwner().GetHiddenPath())) {
				File.Delete(box.GetOwner().GetHiddenPath());
			}
			if (File.Exists(box.GetManifest().GetFilePath())) {
				File.Delete(box.GetManifest().GetFilePath());
			}
		}
		catch (Exception me) {
			Logger.Error(StringResources.LookupString(1782701141), me);
			MessageBox.Show(me.Message);
		}
		playerArrayList.RemoveAt(playingSelectIndex);
		listView1.Items.RemoveAt(playingSelectIndex);
	}

	#region Initialize, dispose
	/// <summary>
	/// The column order set here fixes the SubItems indices used by AddJobWithHandler, jobCompleted
	/// and checkingProgress.
	/// </summary>
	private void InitializeComponent() {
		this.listView1 = new System.Windows.Forms.ListView();
		this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
		this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
		this.msgLabel = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.button1 = new System.Windows.Forms.Button();
		this.contextMenu1 = new System.Windows.Forms.ContextMenu();
		this.playMenuItem = new System.Windows.Forms.MenuItem();
		this.deleteMenuItem = new System.Windows.Forms.MenuItem();
		this.deleteFilesMenuItem = new System.Windows.Forms.MenuItem();
		this.label1 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// listView1
		// 
		this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.columnHeader1,
        this.columnHeader12,
        this.columnHeader2,
        this.columnHeader7,
        this.columnHeader3,
        this.columnHeader4,
        this.columnHeader11});
		this.listView1.FullRowSelect = true;
		this.listView1.GridLines = true;
		this.listView1.HideSelection = false;
		this.listView1.Location = new System.Drawing.Point(12, 26);
		this.listView1.MultiSelect = false;
		this.listView1.Name = StringResources.LookupString(1782699280);
		this.listView1.Size = new System.Drawing.Size(755, 170);
		this.listView1.TabIndex = 0;
		this.listView1.UseCompatibleStateImageBehavior = false;
		this.listView1.View = System.Windows.Forms.View.Details;
		this.listView1.SelectedIndexChanged += new System.EventHandler(this.showSelectedInfo);
		// 
		// columnHeader1
		// 
		this.columnHeader1.Text = StringResources.LookupString(1782699265);
		this.columnHeader1.Width = 150;
		// 
		// columnHeader12
		// 
		this.columnHeader12.Text = StringResources.LookupString(1782699390);
		// 
		// columnHeader2
		// 
		this.columnHeader2.Text = StringResources.LookupString(1782699371);
		this.columnHeader2.Width = 241;
		// 
		// columnHeader7
		// 
		this.columnHeader7.Text = StringResources.LookupString(1782699365);
		this.columnHeader7.Width = 51;
		// 
		// columnHeader3
		// 
		this.columnHeader3.Text = StringResources.LookupString(1782699346);
		this.columnHeader3.Width = 85;
		// 
		// columnHeader4
		// 
		this.columnHeader4.Text = StringResources.LookupString(1782699333);
		this.columnHeader4.Width = 107;
		// 
		// columnHeader11
		// 
		this.columnHeader11.Text = StringResources.LookupString(1782699180);
		this.columnHeader11.Width = 150;
		// 
		// msgLabel
		// 
		this.msgLabel.Font = new System.Drawing.Font(StringResources.LookupString(1782699163), 9.75F, System.Drawing.FontStyle.Bold);
		this.msgLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.msgLabel.Location = new System.Drawing.Point(778, 78);
		this.msgLabel.Name = StringResources.LookupString(1782699149);
		this.msgLabel.Size = new System.Drawing.Size(170, 87);
		this.msgLabel.TabIndex = 1;
		this.msgLabel.Text = StringResources.LookupString(1782699261);
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(779, 59);
		this.label2.Name = StringResources.LookupString(1782699038);
		this.label2.Size = new System.Drawing.Size(112, 13);
		this.label2.TabIndex = 3;
		this.label2.Text = StringResources.LookupString(1782699008);
		// 
		// button1
		// 
		this.button1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.button1.Location = new System.Drawing.Point(782, 24);
		this.button1.Name = StringResources.LookupString(1782699201);
		this.button1.Size = new System.Drawing.Size(138, 29);
		this.button1.TabIndex = 2;
		this.button1.Text = StringResources.LookupString(1782699056);
		this.button1.UseVisualStyleBackColor = true;
		this.button1.Click += new System.EventHandler(this.addUrlButton_Click);
		// 
		// contextMenu1
		// 
		this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        this.playMenuItem,
        this.deleteMenuItem,
        this.deleteFilesMenuItem});
		// 
		// playMenuItem
		// 
		this.playMenuItem.Index = 0;
		this.playMenuItem.Text = StringResources.LookupString(1782699117);
		this.playMenuItem.Click += new System.EventHandler(this.toggleJob);
		// 
		// deleteMenuItem
		// 
		this.deleteMenuItem.Index = 1;
		this.deleteMenuItem.Text = StringResources.LookupString(1782699110);
		this.deleteMenuItem.Click += new System.EventHandler(this.deleteMp3);
		// 
		// deleteFilesMenuItem
		// 
		this.deleteFilesMenuItem.Index = 2;
		this.deleteFilesMenuItem.Text = StringResources.LookupString(1782699095);
		this.deleteFilesMenuItem.Click += new System.EventHandler(this.deleteWithFiles);
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(9, 4);
		this.label1.Name = StringResources.LookupString(1782699964);
		this.label1.Size = new System.Drawing.Size(195, 13);
		this.label1.TabIndex = 4;
		this.label1.Text = StringResources.LookupString(1782699946);
		// 
		// TransferPanel
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.label1);
		this.Controls.Add(this.button1);
		this.Controls.Add(this.listView1);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.msgLabel);
		this.Name = StringResources.LookupString(1782699911);
		this.Size = new System.Drawing.Size(966, 204);
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	/// <summary>
	/// Stops the progress loop and cancels every job before the controls are disposed; the two list
	/// fields are cleared only after base disposal.
	/// </summary>
	protected override void Dispose(bool disposing) {
		StopAllJobs();
		if (disposing && (components != null)) {
			components.Dispose();
		}
		base.Dispose(disposing);
		listView1 = null;
		playerArrayList = null;
	}
	#endregion
}
