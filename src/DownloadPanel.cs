/*
 * Shows file downloads in a grid, polls their progress on a background thread, and unpacks
 * finished archives into the storage folder. AddDownload builds a DownloadItem and appends it to
 * hostDownloadItemList and a new grid row, so list index i and grid row i describe the same
 * download; the poller, the completion handler and both context-menu handlers rely on that
 * pairing. When an item completes, ProcessDownloadedFile extracts .zip, .rar or .frm contents,
 * writes .dll and .ar entries, and passes each processed .dll to LoadManifest. LoadManifest can
 * call DownloadVersion, which queues a follow-up download through AddDownload. The
 * isAllDownLoadComplete flag is shared by AddDownload, the poller and StopAll: it decides when a
 * poller starts and tells it to stop.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.IO;
using System.Drawing;
using AudioText;
using AudioText.FileVersionService;
using System.Resources;

#endregion

/// <summary>
/// 文件下载界面
/// </summary>
internal sealed class DownloadPanel : System.Windows.Forms.UserControl
{
	/// <summary>
	/// 正在下载的映射任务集合
	/// </summary>
	List<DownloadItem> hostDownloadItemList;

	/// <summary>
	/// 主窗口
	/// </summary>
	MainForm mainServiceFormUpdator;
	#region 控件变量声明

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    /// <summary>
    /// Row i pairs with hostDownloadItemList[i]; its cell indexes follow the column order set in
    /// InitializeComponent (0 file name, 1 progress, 2 length/version value, 4 percent text, 5 size
    /// in KB, 6 completed bytes, 8 percent text).
    /// </summary>
    private System.Windows.Forms.DataGridView NeedFileComplete;
    /// <summary>
    /// Second transfer list docked below the grid; AddFile, ShowStatus, StopAll and ApplyResources
    /// delegate to it.
    /// </summary>
    private TransferPanel downLoadRecord2012;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
    private System.Windows.Forms.ToolStripMenuItem DeleteFile;
    private System.Windows.Forms.ToolStripMenuItem RefreshFile;
    private System.Windows.Forms.DataGridViewTextBoxColumn DFileName;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGProgress;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGFiLength;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGDownloadSpeed;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGDownStatus;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGEachFileSize;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGPercent;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGComplected;
    private System.Windows.Forms.DataGridViewTextBoxColumn DGFileVersion;
	#endregion

	/// <summary>
	/// True while no poller thread runs. AddDownload clears it and starts one; the poller sets it
	/// again when every row shows "100", on a list/grid mismatch or on an exception; StopAll also
	/// sets it, which ends the polling loop.
	/// </summary>
	private bool isAllDownLoadComplete = true;//是否所有的文件都下载完成了
	/// <summary>
	/// 构造函数
	/// </summary>
	internal DownloadPanel()
	{
        // Must exist before InitializeComponent, which sets this panel's Dock, Location and Size
        // and adds it to Controls; a null field there would throw.
        downLoadRecord2012 = new TransferPanel();
		this.InitializeComponent();
	}

	/// <summary>
	/// 添加新的下载任务到DataGridView中并开始下载
	/// </summary>
	internal void AddDownload(string hostUrl, string hostExtractedFolderName, string localFileNameWithExtension, int webFileLength)
	{
		//统计未完成的下载任务数
		int filestatus = 0;
	
		// Cell 4 always holds numeric text ("0" from AddDownload, rounded percentages from the
		// poller, "100" from the completion handler), so double.Parse succeeds for these rows.
		double percentDown;
		foreach( DataGridViewRow Dr in NeedFileComplete.Rows )
		{
			percentDown = double.Parse((string)Dr.Cells[4].Value);
			if(percentDown < 100)
			{
				filestatus ++;
			}
		}

		// With more than eight unfinished rows the request is refused and nothing is added to
		// either the list or the grid.
		if(filestatus>8)
		{
			MessageBox.Show("最多只能允许8个任务并发下载，请稍后再下载。");
			return;
		}
		

		//启动下载文件
		DownloadSession pCfdRecord = null;
		DownloadItem hostDownloadItem = null;
		try
		{
			// The session stores into appDataDirectory/hostExtractedFolderName, and the same name
			// is passed to the DownloadItem as well.
			pCfdRecord = new DownloadSession(hostUrl, AppState.appDataDirectory + System.IO.Path.DirectorySeparatorChar + hostExtractedFolderName, hostExtractedFolderName);
			hostDownloadItem = new DownloadItem(pCfdRecord, 1, hostExtractedFolderName);
		}
		catch (Exception ex)
		{
			// A failed construction returns before anything is appended, so list and grid stay
			// paired.
			Logger.Warn("可能网络中断,不能打开远程文件", ex);
			MessageBox.Show(ex.Message);
			return;
		}

		if (hostDownloadItemList == null)
		{
			// Created lazily on the first accepted download; StopAll and the completion handler
			// both tolerate the null state before that.
			hostDownloadItemList = new List<DownloadItem>(2);
		}
		// Appended before its grid row so both land at the same index.
		hostDownloadItemList.Add(hostDownloadItem);

		// ProcessDownloadedFile receives this DownloadItem as sender and casts it back to find the
		// matching row.
		hostDownloadItem.AddCompletedHandler(new CompletionCallback(ProcessDownloadedFile));

		
		DataGridViewRow dataGridViewRow = new DataGridViewRow();
		dataGridViewRow.CreateCells(NeedFileComplete);

        dataGridViewRow.Cells[0].Value = localFileNameWithExtension;
        dataGridViewRow.Cells[1].Value = "0";


		// Cell 2 stores whatever was passed as webFileLength; DownloadVersion passes its hostCode
		// here, which HasEntry and GetEntrySize later compare as text.
		dataGridViewRow.Cells[2].Value = webFileLength;
		dataGridViewRow.Cells[3].Value = string.Empty;
		// Percent is kept as text because the poller compares with "100" and this method parses it
		// with double.Parse.
		dataGridViewRow.Cells[4].Value = "0";
		dataGridViewRow.Cells[7].Value = string.Empty;
		dataGridViewRow.Cells[8].Value = "0";
        dataGridViewRow.Cells[5].Value = "0";
        dataGridViewRow.Cells[6].Value = string.Empty;
		NeedFileComplete.Rows.Add(dataGridViewRow);

		// The worker starts only after the row exists, so the poller and completion handler find a
		// row at the item's index.
		hostDownloadItem.EnsureWorkerStarted();
		// Only one poller runs at a time; a later AddDownload starts a new one only after the
		// previous one has set the flag.
		if (isAllDownLoadComplete)
		{
			isAllDownLoadComplete = false;
			Thread t = new Thread(new ThreadStart(ThreadUpdateDownloadList));
			// A background thread does not keep the process alive when the window closes.
			t.IsBackground = true;
			t.Name = "Thread Update Download List";
			t.Start();
		}
	}

	/// <summary>
	/// 线程更新下载
	/// </summary>
	private void ThreadUpdateDownloadList()
	{
        // Each pass updates the grid on the UI thread, then sleeps one second on this thread so
        // the UI is never blocked by the wait.
        while (!isAllDownLoadComplete)
		{
            try
            {
                // Invoke runs the delegate synchronously on the UI thread, which owns the grid; if
                // the control's handle is gone, Invoke throws and the catch below ends the loop.
                this.Invoke((MethodInvoker)delegate
                {
                int completeCount = 0;
                foreach (DataGridViewRow dgv in NeedFileComplete.Rows)
                {
                    // Completion is detected by the exact text "100" that this loop, or
                    // ProcessDownloadedFile, wrote on an earlier pass.
                    if (dgv.Cells[4].Value.Equals("100"))
                    {
                        if (dgv.DefaultCellStyle.BackColor != Color.Green)
                            dgv.DefaultCellStyle.BackColor = Color.Green;
                        completeCount += 1;
                    }
                }
                // An empty grid also satisfies this (0 == 0), so the poller stops when there are
                // no rows.
                if (completeCount == NeedFileComplete.Rows.Count)
                {
                    isAllDownLoadComplete = true;
                }

                for (int i = 0; i < hostDownloadItemList.Count; i++)
                {
                    // A list longer than the grid breaks the index pairing; polling is stopped,
                    // and the return leaves only the delegate, with the flag ending the outer
                    // loop.
                    if (i >= NeedFileComplete.Rows.Count)
                    {
                        Logger.Warn("DataGridView下载项目没有和总任务列表保持共时。",hostDownloadItemList.Count + " 任务个数与 " + NeedFileComplete.Rows.Count + " 行数不等");
                        isAllDownLoadComplete = true;
                        return;
                    }
                    DownloadItem item = hostDownloadItemList[i];

                    //获取下载进度
                    NeedFileComplete.Rows[i].Cells[4].Value = item.GetPercentComplete().ToString("0");
                    NeedFileComplete.Rows[i].Cells[8].Value = item.GetPercentComplete().ToString("0");
                    // Total bytes shown as whole kilobytes, e.g. 3072 bytes gives "3".
                    NeedFileComplete.Rows[i].Cells[5].Value = (item.GetTotalSize() / 1024d).ToString("0");
                    NeedFileComplete.Rows[i].Cells[6].Value = item.GetCompletedBytes();


                    // Cell 1 is set to 100 once a file named after cell 0 exists in the storage
                    // folder.
                    String partfilename = AppState.settings.storageFolder+@"\" + NeedFileComplete.Rows[i].Cells[0].Value;
                    if (System.IO.File.Exists(partfilename))
                    {
                        NeedFileComplete.Rows[i].Cells[1].Value = 100;
                    }
                }
                });
                // Sleeping outside Invoke keeps the UI thread free between refreshes.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                Logger.Warn("可能网络中断,不能打开远程文件", ex);
                // Any failure stops polling; a later AddDownload starts a fresh poller because the
                // flag is true again.
                isAllDownLoadComplete = true;
                break;
            }
		}
	}


	#region ProcessDownloadedFile
	/// <summary>
	/// 接收下载完成消息
	/// </summary>
    internal void ProcessDownloadedFile(object sender, FileEntry e)
    {
        // Records the last step reached; it is put into the warning log so a failure can be
        // located.
        int index = 0;
        try
        {
            string fileName = Path.GetFileName(e.GetText());

            FileInfo fi = new FileInfo(e.GetText());

            // File length is truncated to int before it is recorded together with the user agent.
            UsageLog.UpdateOrAddRecord((int)fi.Length, AppState.userAgent);
            index = 1;

            //如果下载的不是.cfg,则解压
            if (!fileName.ToLower().EndsWith(".cfg"))
            {
                // Only archives are extracted; a .cfg skips both branches, and other files only
                // raise a tray notice. All of them then reach the grid update at the end.
                if (fileName.ToLower().EndsWith(".zip") || fileName.ToLower().EndsWith(".rar") || fileName.ToLower().EndsWith(".frm"))
                {
                    // byteList and fileNameList are filled in parallel: entry i's bytes and name
                    // share index i, and every reordering below must keep them paired.
                    List<byte[]> byteList = new List<byte[]>(2);
                    List<string> fileNameList = new List<string>(2);
                    index = 2;
                    if (fileName.ToLower().EndsWith(".frm"))
                    {

                        MemoryStream ms = new MemoryStream(16448);
                        byte[] buf = FileIo.ReadProtectedFile(e.GetText());
                        // The buffer from ReadProtectedFile replaces the stream created on the
                        // line above, and its contents are then read as zip entries.
                        ms = new MemoryStream(buf);
                        ZipHelper.ReadZipEntries(ms, byteList, fileNameList);
                        index = 3;
                    }
                    else
                    {
                        //解压字打的东西
                        ZipHelper.ReadZipEntriesFromPath(e.GetText(), byteList, fileNameList);
                        index = 4;
                    }
                    //将所有名字都设置为没有.frm 结尾
                    for (int i = 0; i < fileNameList.Count; i++)
                    {
                        if (fileNameList[i].ToLower().EndsWith(".frm"))
                        {
                            // GetFileNameWithoutExtension also drops any folder part, so
                            // "sub/a.frm" becomes "a.ar".
                            fileNameList[i] = Path.GetFileNameWithoutExtension(fileNameList[i]) + ".ar";
                        }
                        index = 5;
                    }
                   //将配置文件dat调整到第一个
                    for (int i = 0; i < fileNameList.Count; i++)
                    {
                        index = 6;
                        if (fileNameList[i].ToLower().EndsWith(".dat"))
                        {
                            if (i == 0)
                                break;
                            string bakFileName = fileNameList[i];
                            byte[] bakByteList = byteList[i];//备份一下dat文件名和数组
                            fileNameList[i] = fileNameList[0];//与第一个文件交换位置
                            fileNameList[0] = bakFileName;
                            byteList[i] = byteList[0];
                            byteList[0] = bakByteList;
                            break;//已完成将dat文件放到第一个，跳出循环
                        }
                    }
                    index = 7;
                    //写解压后的文件
                    for (int i = 0; i < byteList.Count; i++)
                    {
                        // The lower-cased name is used only for extension checks; paths and
                        // messages keep the original case.
                        String FileNameTemp = fileNameList[i].ToLower();
                        FileStream fs = null;
                        try
                        {
                            // Only .dll and .ar entries are written; every other entry is skipped.
                            if (FileNameTemp.EndsWith(".dll") || FileNameTemp.EndsWith(".ar"))
                            {
                                LogWriter.WriteLog("写文件" + fileNameList[i]);
                                string fullpath = AppState.settings.storageFolder + @"\" + fileNameList[i];
                                // Names that resolve outside the storage folder, such as
                                // "..\x.dll", are logged and skipped.
                                if (!IsUnderFolder(AppState.settings.storageFolder, fullpath))
                                {
                                    Logger.Warn("文件路径超出数据目录", fileNameList[i]);
                                    continue;
                                }
                                index = 8;
                                // Existing files are never overwritten, but an existing .dll still
                                // goes through RemoveOlderVersions and LoadManifest below.
                                if (!File.Exists(fullpath))
                                {

                                    bool canNew = true;

                                    //是设置文件则比较版本
                                    if (FileNameTemp.EndsWith(".dll"))
                                    {
                                        index = 9;
                                        PackageVersion newVersion = PackageVersion.Parse(fileNameList[i]);
                                        index = 10;
                                        // Finds stored siblings named "<package name>.*"; a file
                                        // ending with the new version's key is the same version
                                        // and is not compared.
                                        string[] storedFiles = Directory.GetFiles(AppState.settings.storageFolder, Path.GetFileName(newVersion.GetName()) + ".*");
                                        if (storedFiles.Length > 0)
                                        {
                                            foreach (string storedFile in storedFiles)
                                            {
                                                index = 11;
                                                if (!storedFile.EndsWith(newVersion.ToKey()))
                                                {
                                                    PackageVersion storedVersion = null;
                                                    try
                                                    {
                                                        storedVersion = PackageVersion.Parse(storedFile);
                                                        index = 12;

                                                    }
                                                    catch (PackageFormatException ex)
                                                    {
                                                        // A stored file that cannot be parsed is logged and
                                                        // ignored, so it cannot block the new version.
                                                        Logger.Warn("文件解密出错", "文件未解密，可能会影响使用：" + ex.Message + "teststack" + ex.StackTrace);
                                                        continue;
                                                    }

                                                    // One stored version at least as new is enough to
                                                    // skip writing; the continue on canNew also skips
                                                    // the manifest step for this entry.
                                                    if (!newVersion.IsNewerThan(storedVersion))
                                                    {
                                                        canNew = false;
                                                        break;
                                                    }

                                                }
                                            }
                                        }
                                    }

                                    if (!canNew)
                                        continue;

                                    index = 13;
                                    // The path was just checked as absent, so OpenOrCreate creates
                                    // it; fs is nulled after closing so the finally block does not
                                    // close it again.
                                    fs = new FileStream(fullpath, FileMode.OpenOrCreate);
                                    fs.Write(byteList[i], 0, byteList[i].Length);
                                    fs.Close();
                                    fs = null;
                                    index = 14;

                                    //显示安装提示
                                    if (FileNameTemp.EndsWith(".dll") && mainServiceFormUpdator != null)
                                    {
                                        mainServiceFormUpdator.GetTrayIcon().ShowBalloonTip(1500, "安装提示", Path.GetFileName(fileNameList[i]) + " 已成功写入本地数据库。", ToolTipIcon.Info);
                                    }

                                    //设置文件只读
                                    if (FileNameTemp.EndsWith(".ar"))
                                    {
                                        // .ar files are marked read-only. Grid rows whose cell 0
                                        // text starts the file name are set to 100 in cell 1, so
                                        // row "abc" matches "abc.ar".
                                        File.SetAttributes(fullpath, FileAttributes.ReadOnly);
                                        foreach (DataGridViewRow dd in NeedFileComplete.Rows)
                                        {
                                            index = 15;
                                            if (Path.GetFileName(fullpath).StartsWith(dd.Cells[0].Value.ToString()))
                                            {
                                                dd.Cells[1].Value = 100;
                                            }
                                        }
                                        if (mainServiceFormUpdator != null)
                                        {
                                            mainServiceFormUpdator.GetTrayIcon().ShowBalloonTip(1500, "安装提示", Path.GetFileName(fileNameList[i]) + " 已成功写入本地数据库。", ToolTipIcon.Info);
                                        }
                                    }
                                }
                                //解析下载下文件 是否dll是否是.ar文件
                                if (FileNameTemp.EndsWith(".dll"))
                                {
                                    index = 16;
                                    if (mainServiceFormUpdator == null)
                                    {
                                        Logger.Warn("主窗口未准备好,使用下载完成后更新界面", "主窗口=null 加载解析完成文件" + e.GetText());
                                        // FindForm supplies the main form if the Load handler has
                                        // not yet set it; a containing form of another type makes
                                        // the cast throw, which the catch below handles.
                                        mainServiceFormUpdator = (MainForm)this.FindForm();
                                    }
                                    // Older stored versions are removed before the manifest is
                                    // read, which may queue a further download.
                                    PackageVersion.RemoveOlderVersions(fullpath, mainServiceFormUpdator);
                                    LoadManifest(fullpath);
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entry is logged and shown, and the loop goes on
                            // with the next entry.
                            Logger.Warn("处理文件出错-" + index, ex + "teststackerror:" + e.GetText());
                            MessageBox.Show(ex.Message);
                        }
                        finally
                        {
                            if (fs != null)
                            {
                                try
                                {
                                    fs.Close();
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                    // The archive is deleted only after all entries are processed; an exception
                    // caught by the outer handler leaves it in place.
                    File.Delete(e.GetText());
                    index = 17;
                }
                else
                {
                    if (mainServiceFormUpdator != null)
                    {
                        mainServiceFormUpdator.GetTrayIcon().ShowBalloonTip(1500, "安装提示", "安装提示。。。为了让下载的" + fileName + "文件升级生效，请结束精灵并且重启，保证在下载新的文件时。赋值vss版本1", ToolTipIcon.Info);
                    }
                }
            }

            // Finds the completed item's index in the list and writes "100" to cells 4 and 8 of
            // the row at that index, which the poller then reads as complete.
            foreach (DataGridViewRow dr in NeedFileComplete.Rows)
            {
                if (hostDownloadItemList == null)
                {
                    return;
                }
                for (int i = 0; i < hostDownloadItemList.Count; i++)
                {
                    if (sender == null)
                    {
                        return;
                    }
                    if (hostDownloadItemList[i] == null)
                    {
                        return;
                    }
                    DownloadItem hostDownloadItemComplete = (DownloadItem)sender;
                    index = 18;
                    if (hostDownloadItemList[i] == hostDownloadItemComplete)
                    {
                        NeedFileComplete.Rows[i].Cells[4].Value = "100";
                        NeedFileComplete.Rows[i].Cells[8].Value = "100";
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn("处理文件出错-" + index, ex + "teststackerror:" + e.GetText());
            MessageBox.Show(ex.Message);
        }
    }
	#endregion

    /// <summary>
    /// The separator appended before GetFullPath makes "C:\data2\a" fail for base "C:\data" (root
    /// "C:\data\"), and "C:\data\..\x.dll" normalizes to "C:\x.dll", which also fails; the
    /// comparison ignores case.
    /// </summary>
    private static bool IsUnderFolder(string baseFolder, string path)
    {
        string root = Path.GetFullPath(baseFolder + @"\");
        string target = Path.GetFullPath(path);
        return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Decodes the file, reads its first ZipRelativePathHashHostCode element, and downloads the
    /// named file if it is not yet in the storage folder. A missing element or attribute throws,
    /// and the caller's per-entry handler catches it.
    /// </summary>
    internal void LoadManifest(string destFilePath)
    {
        byte[] atext = FileCodec.ReadDecodedFile(destFilePath);
        string s = System.Text.Encoding.UTF8.GetString(atext);

        XmlTextReader reader = new System.Xml.XmlTextReader(new StringReader(s));
        reader.Normalization = false;
        // With no resolver, references in the document to external resources such as DTDs are not
        // fetched.
        reader.XmlResolver = null;

        XmlDocument xd = PatchXmlCodec.ReadDocument(reader);

        // FileVersion must be integer text, or int.Parse throws.
        int fileversion = int.Parse(xd.GetElementsByTagName("ZipRelativePathHashHostCode")[0].Attributes["FileVersion"].Value);
        string hostExtractedFolderName = AppState.settings.storageFolder + @"\" + xd.GetElementsByTagName("ZipRelativePathHashHostCode")[0].Attributes["LocalFileName"].Value;
        // The package name comes from the stored file name and becomes the grid name of the
        // follow-up download.
        PackageVersion packageVersion = PackageVersion.Parse(System.IO.Path.GetFileName(destFilePath));

        if (File.Exists(hostExtractedFolderName))
        {
            return;
        }
        else
        {
            //调用下载文件方法
            DownloadVersion(fileversion, 1, packageVersion.GetName());
        }
    }

    protected override void Dispose(bool disposing)
	{
		// Stopping first sets the flag, so the poller exits instead of invoking on a disposed
		// control.
		StopAll();

		if (disposing && (components != null))
		{
			components.Dispose();
		}

		base.Dispose(disposing);

		//置空所有控件变量
        NeedFileComplete = null;
		downLoadRecord2012 = null;
		hostDownloadItemList = null;
	}

	/// <summary>
	/// 停止所有下载任务
	/// </summary>
    internal void StopAll()
    {
        // Set before cancelling so the poller leaves its loop on its next check.
        isAllDownLoadComplete = true;

        if (hostDownloadItemList == null)
        {
            return;
        }
        foreach (DownloadItem hostDownloadItem in hostDownloadItemList)
        {
            hostDownloadItem.Cancel();
        }
        downLoadRecord2012.StopAllJobs();
    }

	/// <summary>
	/// 应用本地化文本
	/// </summary>
    internal void ApplyResources()
    {
        // Keys take the form "label1.Text" and "<column name>.HeaderText"; a missing key yields
        // null text.
        ResourceManager rm = new ResourceManager(typeof(DownloadPanel));

        downLoadRecord2012.ApplyLocalizedTexts();

        //提示
        label1.Text = rm.GetString(label1.Name + ".Text");

        foreach (DataGridViewColumn dgc in NeedFileComplete.Columns)
        {
            dgc.HeaderText = rm.GetString(dgc.Name + ".HeaderText");
        }
    }


	/// <summary>
	/// 添加文件到传输列表
	/// </summary>
    internal void AddFile(string hostUrl, string hostHashCode)
    {
        downLoadRecord2012.AddJob(hostUrl, hostHashCode, null, 4, null);
    }


    /// <summary>
    /// 下载指定版本的文件
    /// </summary>
    internal void DownloadVersion(int hostHashCode, int hostCode, string fileVersion)
    {
        try
        {
            AudioText.FileVersionService.FileVersionService service = new AudioText.FileVersionService.FileVersionService();
            service.CookieContainer = AppState.cookieJar;

            AudioText.FileVersionService.ZipRelativePathHashHostCode fileLocation = service.GetSomeVersionFileLocation(hostHashCode, hostCode);
            string url;
            // Paths starting with this prefix use a fixed host, others are put under
            // dataFolderName.
            if (!fileLocation.ZipRelativePath.StartsWith(@"/up_load/deal_with_version_textrepository_shoulu"))//走压缩文件是不必加任何东西的，不会添加的
            {
                //接受更新方式,拼接更新的网址
                url = AppState.dataFolderName + @"/" + fileLocation.ZipRelativePath;
            }
            else
            {
                url = @"http://files.example:88" + fileLocation.ZipRelativePath;
            }
            // A non-empty HostCode overrides both choices with the replacement table's base for
            // that code.
            if (fileLocation.HostCode != null && fileLocation.HostCode.Length > 0)
            {
                url = AppState.replacementTable[fileLocation.HostCode] + @"/" + fileLocation.ZipRelativePath;
            }
            // Hash becomes the session folder name, fileVersion the grid name, and hostCode the
            // cell 2 value.
            AddDownload(url, fileLocation.Hash, fileVersion, hostCode);
        }
        catch (Exception ex)
        {
            // Service or lookup failures are only shown; nothing is queued.
            MessageBox.Show(ex.Message);
        }
    }


	/// <summary>
	/// 显示传输状态
	/// </summary>
    internal void ShowStatus(int count)
    {
        downLoadRecord2012.LoadExistingJobs(count);
    }


	/// <summary>
	/// 通过字符串数组更新下载的进度
	/// </summary>
    internal void ParseProgressList(string downloadStatus)
    {
        // Expects "name=fraction" pairs joined by ';', e.g. "a.ar=0.5;b.ar=1" sets row "a" to 50
        // and row "b" to 100. Every segment must contain '='; an empty segment, such as after a
        // trailing ';', throws IndexOutOfRangeException.
        string[] arrStatus = downloadStatus.Split(';');
        string[] arrCurrentStatus;
        foreach (string sVal in arrStatus)
        {
            arrCurrentStatus = sVal.Split('=');
            UpdateProgress(arrCurrentStatus[0], float.Parse(arrCurrentStatus[1]));
        }
    }


	/// <summary>
	///  通过文件路径更新下载的进度
	/// </summary>
    internal void UpdateProgress(string filename, float downloadStatus)
    {
        // Compares cell 0 with the name without extension, so cell 0 must hold a string without
        // one; only the first matching row is updated.
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);

        foreach (DataGridViewRow dataGridViewRow in NeedFileComplete.Rows)
        {
            if (dataGridViewRow.Cells[0].Value.Equals(fileNameWithoutExtension))
            {

                // A fraction is stored as a percentage: 0.25 becomes 25.
                dataGridViewRow.Cells[1].Value = downloadStatus * 100;

                break;
            }
        }
    }

    /// <summary>
    /// Returns cell 1 truncated to int for the first row with a matching name whose cell 2 is "1"
    /// (e.g. 99.7 gives 99), or -1 when no row matches.
    /// </summary>
    internal int GetEntrySize(string filename)
    {
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
        foreach (DataGridViewRow dataGridViewRow in NeedFileComplete.Rows)
        {
            if (dataGridViewRow.Cells[0].Value.ToString().Equals(fileNameWithoutExtension) && dataGridViewRow.Cells[2].Value.ToString().Equals("1"))
            {
                return (int)double.Parse(dataGridViewRow.Cells[1].Value.ToString());
            }
        }
        return -1;
    }
	/// <summary>
	/// 右键删除单项
	/// </summary>
	private void cmDeleteList_Click(object sender, System.EventArgs e)
	{
        if (NeedFileComplete.CurrentRow == null)
        {
            return;
        }

        for (int i = 0; i < NeedFileComplete.Rows.Count; i++)
        {
            if (NeedFileComplete.Rows[i] == NeedFileComplete.CurrentRow)
            {
                // Cancel, row removal and list removal use the same index, so the pairing of later
                // rows is kept.
                hostDownloadItemList[i].Cancel();
                NeedFileComplete.Rows.RemoveAt(i);
                hostDownloadItemList.RemoveAt(i);
            }
        }
	}
	
	/// <summary>
	/// 判断所需文件是否已在下载列表中
	/// </summary>
    internal bool HasEntry(string needFileName, int fileVendsion)
    {
        // Extensions are stripped on both sides, so "a.ar" matches a row named "a" or "a.dll";
        // cell 2 must equal the given number as text.
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(needFileName);


        foreach (DataGridViewRow dataGridViewRow in NeedFileComplete.Rows)
        {
            if (Path.GetFileNameWithoutExtension(dataGridViewRow.Cells[0].Value.ToString()).Equals(fileNameWithoutExtension) &&
               dataGridViewRow.Cells[2].Value.ToString().Equals(fileVendsion.ToString()))
            {
                return true;
            }
        }
        return false;
    }


	/// <summary>
	/// 右键重新下载选中项
	/// </summary>
	private void cmClearList_Click(object sender, System.EventArgs e)
	{
		for (int i = 0; i < NeedFileComplete.Rows.Count; i++)
		{
            if (NeedFileComplete.Rows[i] == NeedFileComplete.CurrentRow)
			{
                // Restarts the selected item's worker; the grid row is left as it is.
                hostDownloadItemList[i].EnsureWorkerStarted();
			}
		}
	}



	/// <summary>
	/// 加载时把主窗口交给传输列表
	/// </summary>
    internal void HandleLoad(object sender, EventArgs e)
    {
        // Wired to Load in InitializeComponent; the main form found here is also used by
        // ProcessDownloadedFile for tray balloons.
        if (mainServiceFormUpdator == null)
        {
            mainServiceFormUpdator = (MainForm)this.FindForm();
        }
        downLoadRecord2012.SetTrayNotifier(mainServiceFormUpdator);
    }

	#region 控件初始化

	/// <summary>
	/// The order in Columns.AddRange fixes the cell indexes used throughout; columns 3, 7 and 8 are
	/// hidden. The grid is read-only with single full-row selection, and its context menu wires
	/// Delete and Refresh to cmDeleteList_Click and cmClearList_Click.
	/// </summary>
	private void InitializeComponent()
	{
        this.components = new System.ComponentModel.Container();
        this.label1 = new System.Windows.Forms.Label();
        this.NeedFileComplete = new System.Windows.Forms.DataGridView();
        this.DFileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGProgress = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGFiLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGDownloadSpeed = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGDownStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGEachFileSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGPercent = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGComplected = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.DGFileVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.DeleteFile = new System.Windows.Forms.ToolStripMenuItem();
        this.RefreshFile = new System.Windows.Forms.ToolStripMenuItem();
        ((System.ComponentModel.ISupportInitialize)(this.NeedFileComplete)).BeginInit();
        this.contextMenuStrip.SuspendLayout();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.label1.Location = new System.Drawing.Point(14, 14);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(82, 13);
        this.label1.TabIndex = 8;
        this.label1.Text = "下载文件进度：";
        // 
        // NeedFileComplete
        // 
        this.NeedFileComplete.AllowUserToAddRows = false;
        this.NeedFileComplete.AllowUserToDeleteRows = false;
        this.NeedFileComplete.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        this.NeedFileComplete.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.NeedFileComplete.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.DFileName,
        this.DGProgress,
        this.DGFiLength,
        this.DGDownloadSpeed,
        this.DGDownStatus,
        this.DGEachFileSize,
        this.DGPercent,
        this.DGComplected,
        this.DGFileVersion});
        this.NeedFileComplete.ContextMenuStrip = this.contextMenuStrip;
        this.NeedFileComplete.Location = new System.Drawing.Point(16, 29);
        this.NeedFileComplete.MultiSelect = false;
        this.NeedFileComplete.Name = "NeedFileComplete";
        this.NeedFileComplete.ReadOnly = true;
        this.NeedFileComplete.RowTemplate.Height = 23;
        this.NeedFileComplete.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.NeedFileComplete.Size = new System.Drawing.Size(915, 228);
        this.NeedFileComplete.TabIndex = 7;
        // 
        // DFileName
        // 
        this.DFileName.HeaderText = "文件名";
        this.DFileName.Name = "DFileName";
        this.DFileName.ReadOnly = true;
        // 
        // DGProgress
        // 
        this.DGProgress.HeaderText = "文件进度";
        this.DGProgress.Name = "DGProgress";
        this.DGProgress.ReadOnly = true;
        // 
        // DGFiLength
        // 
        this.DGFiLength.HeaderText = "文件大小（kb）";
        this.DGFiLength.Name = "DGFiLength";
        this.DGFiLength.ReadOnly = true;
        // 
        // DGDownloadSpeed
        // 
        this.DGDownloadSpeed.HeaderText = "下载速度（kb/s）";
        this.DGDownloadSpeed.Name = "DGDownloadSpeed";
        this.DGDownloadSpeed.ReadOnly = true;
        this.DGDownloadSpeed.Visible = false;
        // 
        // DGDownStatus
        // 
        this.DGDownStatus.HeaderText = "下载状态";
        this.DGDownStatus.Name = "DGDownStatus";
        this.DGDownStatus.ReadOnly = true;
        // 
        // DGEachFileSize
        // 
        this.DGEachFileSize.HeaderText = "断点续传字节数统计";
        this.DGEachFileSize.Name = "DGEachFileSize";
        this.DGEachFileSize.ReadOnly = true;
        // 
        // DGPercent
        // 
        this.DGPercent.HeaderText = "断点续传文件转化百分比";
        this.DGPercent.Name = "DGPercent";
        this.DGPercent.ReadOnly = true;
        // 
        // DGComplected
        // 
        this.DGComplected.HeaderText = "完成文件个数";
        this.DGComplected.Name = "DGComplected";
        this.DGComplected.ReadOnly = true;
        this.DGComplected.Visible = false;
        // 
        // DGFileVersion
        // 
        this.DGFileVersion.HeaderText = "文本库版本号";
        this.DGFileVersion.Name = "DGFileVersion";
        this.DGFileVersion.ReadOnly = true;
        this.DGFileVersion.Visible = false;
        // 
        // contextMenuStrip
        // 
        this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.DeleteFile,
        this.RefreshFile});
        this.contextMenuStrip.Name = "contextMenuStrip";
        this.contextMenuStrip.ShowImageMargin = false;
        this.contextMenuStrip.Size = new System.Drawing.Size(153, 70);
        // 
        // DeleteFile
        // 
        this.DeleteFile.Name = "DeleteFile";
        this.DeleteFile.Size = new System.Drawing.Size(152, 22);
        this.DeleteFile.Text = "删除该文件";
        this.DeleteFile.Click += new System.EventHandler(this.cmDeleteList_Click);
        // 
        // RefreshFile
        // 
        this.RefreshFile.Name = "RefreshFile";
        this.RefreshFile.Size = new System.Drawing.Size(152, 22);
        this.RefreshFile.Text = "刷新该文件下载";
        this.RefreshFile.Click += new System.EventHandler(this.cmClearList_Click);
        // 
        // downLoadRecord2012
        // 
        this.downLoadRecord2012.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.downLoadRecord2012.Location = new System.Drawing.Point(0, 282);
        this.downLoadRecord2012.Name = "downLoadRecord2012";
        this.downLoadRecord2012.Size = new System.Drawing.Size(950, 208);
        this.downLoadRecord2012.TabIndex = 9;
        // 
        // DownLoad
        // 
        this.Controls.Add(this.downLoadRecord2012);
        this.Controls.Add(this.NeedFileComplete);
        this.Controls.Add(this.label1);
        this.Name = "DownLoad";
        this.Size = new System.Drawing.Size(950, 490);
        this.Load += new System.EventHandler(this.HandleLoad);
        ((System.ComponentModel.ISupportInitialize)(this.NeedFileComplete)).EndInit();
        this.contextMenuStrip.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();

	}
	#endregion
}
