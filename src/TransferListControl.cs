/*
 * Tracks loaded peer-to-peer transfers in parallel lists that stay in step with the rows of a
 * grid, and drives a native transfer engine through KernelApi. AddTorrentFile copies a torrent
 * file into the application data folder, opens it into an engine handle with OpenDownloader, and
 * appends one entry to every list plus a grid row whose hidden last cell holds the list index. The
 * first add starts a background thread that calls UpdateRow for every row each two seconds through
 * Invoke, so list and grid changes all happen on the window's thread. After each change the rate
 * limits are split evenly over the running handles. StopAll closes every handle, stops the thread,
 * releases the engine and clears the lists; LoadSavedTorrents starts the engine again and reloads
 * the saved files.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Xml;

/// <summary>
/// Lists the running peer-to-peer transfers and lets the user manage them through a context menu.
/// </summary>
internal sealed class TransferListControl : UserControl
{
    /// <summary>
    /// Records whether this session has seen a transfer below 100 percent. UpdateRow uses the
    /// change from Downloading to full progress to announce a finished download once; Unknown keeps
    /// a torrent that is already complete when loaded from being announced.
    /// </summary>
    private enum TransferState
    {
        Unknown = -1,
        Downloading = 0,
        Completed = 1
    }

    /// <summary>
    /// Index i in each of these lists, and grid row i, describe the same transfer. Every add
    /// appends to all of them and every removal takes the same index out of each. A handle of zero
    /// marks a transfer whose downloader is closed while its row stays in the grid.
    /// </summary>
    private System.Collections.Generic.List<UInt32> handles = new List<uint>(3);
    private System.Collections.Generic.List<string> infoHashes = new List<string>(3);
    private System.Collections.Generic.List<UInt64> fileSizes = new List<ulong>(3);
    private System.Collections.Generic.List<string> torrentNames = new List<string>(3);
    private System.Collections.Generic.List<TransferState> transferStates = new List<TransferState>(3);
    /// <summary>
    /// Paths of the torrent copies in the application data folder. Resume and seeding reopen from
    /// these paths, and the remove and delete paths delete the file.
    /// </summary>
    private System.Collections.Generic.List<string> torrentFiles = new List<string>(3);

    /// <summary>
    /// StopAll sets it before closing the handles and LoadSavedTorrents clears it; the poll thread
    /// reads it between rows and after each pass.
    /// </summary>
    private bool stopRequested;   // flagging for gracefully shutting down polling thread
    private System.Threading.Thread pollThread;
    private string torrentFolder;
    /// <summary>
    /// Whole limit for all transfers; the apply methods multiply it by 1024 and divide the result
    /// by the number of active handles.
    /// </summary>
    private uint uploadRateLimit;
    private uint downloadRateLimit;
    /// <summary>
    /// May stay null when no label was passed; every write checks for that first.
    /// </summary>
    private ToolStripStatusLabel statusLabel;
    private string localIp;
    private MainForm mainForm;
    private int pollCount;
    /// <summary>
    /// Makes sure the license call runs once per control, even when Restart initializes the engine
    /// again.
    /// </summary>
    private bool licenseSet;
    private string searchText;
    /// <summary>
    /// Row of the last search hit, or -1 before any hit; FindNext continues from the row after it.
    /// </summary>
    private int lastFoundRow = -1;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.DataGridView transferGrid;
    private ContextMenuStrip transferMenu;
    private ToolStripMenuItem addTorrentMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem addTrackerMenuItem;
    private ToolStripMenuItem addPeerMenuItem;
    private ToolStripMenuItem resumeMenuItem;
    private ToolStripMenuItem stopMenuItem;
    private ToolStripMenuItem removeMenuItem;
    private ToolStripMenuItem deleteMenuItem;
    private ToolStripMenuItem reannounceMenuItem;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem connectionsMenuItem;
    private OpenFileDialog openFileDialog;
    private DataGridViewTextBoxColumn nameColumn;
    private DataGridViewTextBoxColumn sizeColumn;
    private DataGridViewTextBoxColumn progressColumn;
    private DataGridViewTextBoxColumn timeLeftColumn;
    private DataGridViewTextBoxColumn downloadedColumn;
    private DataGridViewTextBoxColumn uploadedColumn;
    private DataGridViewTextBoxColumn downloadRateColumn;
    private DataGridViewTextBoxColumn uploadRateColumn;
    private DataGridViewTextBoxColumn statusColumn;
    private DataGridViewTextBoxColumn healthColumn;
    private DataGridViewTextBoxColumn peersColumn;
    private DataGridViewTextBoxColumn indexColumn;
    private ToolStripSeparator toolStripSeparator3;

    internal TransferListControl()
    {
        this.InitializeComponent();
    }

    #region Rate limits

    /// <summary>
    /// Stores the new limit and at once spreads it over the downloads that are running now.
    /// </summary>
    internal void SetDownloadLimit(uint value)
    {
        downloadRateLimit = value;
        ApplyDownloadRateLimit();
    }

    internal void SetUploadLimit(uint value)
    {
        uploadRateLimit = value;
        ApplyUploadRateLimit();
    }

    private void ApplyRateLimits()
    {
        ApplyUploadRateLimit();
        ApplyDownloadRateLimit();
    }

    /// <summary>
    /// Works in two passes: it first counts handles that are running and whose progress cell is
    /// below 100, and then gives each of them an equal share. Finished transfers take no share. For
    /// example, a limit of 300 with three active downloads gives 300 * 1024 / 3 = 102400 to each.
    /// </summary>
    private void ApplyDownloadRateLimit()
    {
        if (handles.Count == 0)
            return;

        int activeCount = 0;
        for (int i = 0; i < handles.Count; i++)
        {
            if (handles[i] > 0u)
            {
                KernelApi.DownloaderState state = KernelApi.FtkDownloaderGetState(handles[i]);
                // The cast depends on UpdateRow having written an int to cell 2. A row with a zero
                // handle never gets here, because the check above stops it first.
                if (state == KernelApi.DownloaderState.Running && (int)transferGrid.Rows[i].Cells[2].Value < 100)
                    activeCount++;
            }
        }
        // With no active download it returns before dividing, so a division by zero can't happen
        // and the limits already set stay in place.
        if (activeCount == 0)
            return;

        // spread the limit evenly over the running downloads
        double rate = downloadRateLimit * 1024d / activeCount;
        for (int i = 0; i < handles.Count; i++)
        {
            if (handles[i] > 0u)
            {
                KernelApi.DownloaderState state = KernelApi.FtkDownloaderGetState(handles[i]);
                if (state == KernelApi.DownloaderState.Running && (int)transferGrid.Rows[i].Cells[2].Value < 100)
                    KernelApi.FtkDownloaderSetFixMaxDownloadRate(handles[i], rate);
            }
        }
    }

    /// <summary>
    /// Counts every running handle, including those at 100 percent, because finished transfers keep
    /// uploading. For example, a limit of 100 over four running handles sets 25600 on each.
    /// </summary>
    private void ApplyUploadRateLimit()
    {
        if (handles.Count == 0)
            return;

        int activeCount = 0;
        for (int i = 0; i < handles.Count; i++)
        {
            if (handles[i] > 0u)
            {
                KernelApi.DownloaderState state = KernelApi.FtkDownloaderGetState(handles[i]);
                if (state == KernelApi.DownloaderState.Running)
                    activeCount++;
            }
        }
        if (activeCount == 0)
            return;

        double rate = uploadRateLimit * 1024d / activeCount;
        for (int i = 0; i < handles.Count; i++)
        {
            if (handles[i] > 0u)
            {
                KernelApi.DownloaderState state = KernelApi.FtkDownloaderGetState(handles[i]);
                if (state == KernelApi.DownloaderState.Running)
                    KernelApi.FtkDownloaderSetFixMaxUploadRate(handles[i], rate);
            }
        }
    }

    #endregion

    internal void SetStatusLabel(ToolStripStatusLabel label)
    {
        statusLabel = label;
    }

    /// <summary>
    /// Exceptions from IsAlreadyLoaded and OpenDownloader reach the caller. A torrent whose name is
    /// already loaded, or that fails to open, adds nothing to the lists.
    /// </summary>
    internal void AddTorrentFile(string torrentFile, bool warnIfLoaded)
    {
        string infoHash = null;
        uint handle = 0u;
        ulong size = 0ul;
        string name = null;
        string localCopy = AppState.appDataDirectory + StringResources.LookupString(1782700573) + Path.GetFileName(torrentFile);

        // When a file of that name already exists in the folder, that existing copy is used and
        // the passed file is not copied. LoadSavedTorrents passes files from this same folder, so
        // it always takes this path.
        if (!File.Exists(localCopy))
            File.Copy(torrentFile, localCopy, true);

        // A duplicate is found by comparing torrent names, not info hashes. Two different torrents
        // with the same name count as the same transfer.
        if (IsAlreadyLoaded(localCopy, out name))
        {
            if (warnIfLoaded)
            {
                MessageBox.Show(StringResources.LookupString(1782697192) + name + StringResources.LookupString(1782697179));
                LogWriter.WriteLog(StringResources.LookupString(1782697192) + name + StringResources.LookupString(1782697179));
            }
            return;
        }

        if (!OpenDownloader(localCopy, AppState.settings.storageFolder, ref handle, ref infoHash, ref name, ref size))
        {
            MessageBox.Show(StringResources.LookupString(1782697160) + Path.GetFileName(localCopy) + StringResources.LookupString(1782697001));
            LogWriter.WriteLog(StringResources.LookupString(1782697160) + Path.GetFileName(localCopy) + StringResources.LookupString(1782697001));
            return;
        }

        // Every list gets exactly one new entry, so all of them keep the same length. The state
        // starts as Unknown, so a torrent that is already complete on load is marked Completed
        // without an announcement.
        handles.Add(handle);
        torrentFiles.Add(localCopy);
        infoHashes.Add(infoHash);
        torrentNames.Add(name);
        fileSizes.Add(size);
        transferStates.Add(TransferState.Unknown);

        DataGridViewRow row = new DataGridViewRow();
        row.CreateCells(transferGrid);
        // The row is filled while it is still outside the grid, using the index of the new last
        // entry. Cell 11 then stores that index, and every menu handler reads it.
        UpdateRow(handles.Count - 1, row);
        row.Cells[11].Value = handles.Count - 1;
        transferGrid.Rows.Add(row);

        // The thread is created only once. StopAll sets the field back to null, so the first add
        // after a restart starts a fresh thread.
        if (pollThread == null)
        {
            pollThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.PollStatus));
            pollThread.IsBackground = true;
            pollThread.Name = StringResources.LookupString(1782696998);
            pollThread.Start();
        }

        // A new handle changes how many transfers share each limit, so both limits are applied
        // again.
        ApplyRateLimits();
    }

    /// <summary>
    /// Opens the torrent only to read its name, closes it right away and then compares that name,
    /// exactly and with case counting, with every loaded name. Files that end in one particular
    /// extension are read through FileIo.ReadProtectedFile and opened from memory; all other files
    /// are opened from their path. If the read returns null it throws ApplicationException, and if
    /// the engine can't open the torrent it logs and throws ServiceException.
    /// </summary>
    private bool IsAlreadyLoaded(string torrentFile, out string torrentName)
    {
        KernelApi.TorrentErrorBuffer error = new KernelApi.TorrentErrorBuffer();
        error.ErrorMessage = string.Empty;
        uint torrent = 0u;

        if (torrentFile.ToLower().EndsWith(StringResources.LookupString(1782701144)))
        {
            byte[] content = FileIo.ReadProtectedFile(torrentFile);
            if (content == null)
                throw new ApplicationException(StringResources.LookupString(1782696975) + torrentFile + StringResources.LookupString(1782697080));

            torrent = KernelApi.FtkTorrentOpenObj(content, content.Length, 65001u, (string)null, false, false, ref error);
        }
        else
        {
            torrent = KernelApi.FtkTorrentSafeOpen(torrentFile, 65001u, (string)null, false, false, ref error);
        }

        if (torrent == 0u)
        {
            string message = StringResources.LookupString(1782697059) + torrentFile + StringResources.LookupString(1782697918) + error.ErrorMessage;
            Logger.LogError(StringResources.LookupString(1782697901), message);
            throw new ServiceException(message);
        }

        torrentName = KernelApi.FtkTorrentGetTorrentName(torrent);
        KernelApi.FtkTorrentClose(torrent);

        foreach (string loadedName in torrentNames)
        {
            if (torrentName.Equals(loadedName))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the state and statistics of the handle at index and writes them into the given row. An
    /// index out of range is logged and ignored. A zero handle returns before any cell is written,
    /// so a stopped row keeps its last values and its status text.
    /// </summary>
    private void UpdateRow(int index, DataGridViewRow row)
    {
        uint handle = 0u;
        if (index < handles.Count && index >= 0)
        {
            handle = handles[index];
        }
        else
        {
            Logger.LogError(StringResources.LookupString(1782697866) + index + StringResources.LookupString(1782697979) + handles.Count + StringResources.LookupString(1782697936), string.Empty);
            return;
        }

        string statusText = null;
        if (handle == 0u)
            return;

        KernelApi.DownloaderState state = KernelApi.FtkDownloaderGetState(handle);
        // States not in this chain leave statusText null, so the status cell becomes empty for
        // them.
        if (state == KernelApi.DownloaderState.Checking)
            statusText = StringResources.LookupString(1782697928);
        else if (state == KernelApi.DownloaderState.Running)
            statusText = StringResources.LookupString(1782697791);
        else if (state == KernelApi.DownloaderState.Failed)
            statusText = StringResources.LookupString(1782697768);
        else if (state == KernelApi.DownloaderState.Released)
            statusText = StringResources.LookupString(1782697753);
        else if (state == KernelApi.DownloaderState.Allocating)
            statusText = StringResources.LookupString(1782697750);
        else if (state == KernelApi.DownloaderState.Finished)
            statusText = StringResources.LookupString(1782697851);

        if (index >= torrentNames.Count)
            return;
        string name = torrentNames[index];
        if (index >= fileSizes.Count)
            return;
        ulong size = fileSizes[index];

        row.Cells[0].Value = name;
        row.Cells[1].Value = FileCopier.FormatSize(size);
        row.Cells[9].Value = KernelApi.FtkStatGetHealthRate(handle).ToString(StringResources.LookupString(1782700551));
        // The engine's time-left value is divided by 60 before formatting; a value of 5400, for
        // example, is shown as 90.
        row.Cells[3].Value = string.Format(StringResources.LookupString(1782697817), KernelApi.FtkStatGetLeftTime(handle) / 60d);
        row.Cells[10].Value = KernelApi.FtkStatGetTotalPeerCount(handle);

        int percent = 0;
        // This test relies on the numeric order of the DownloaderState members: only states from
        // Running up to just before Failed count as transferring. All other states get a progress
        // of 0 and only the status text.
        if (state >= KernelApi.DownloaderState.Running && state < KernelApi.DownloaderState.Failed)
        {
            ulong haveSize = KernelApi.FtkStatGetTotalFileHaveSize(handle);
            row.Cells[4].Value = FileCopier.FormatSize(haveSize);
            row.Cells[6].Value = FileCopier.FormatSize((ulong)KernelApi.FtkStatGetDownloadRate(handle));
            // Integer arithmetic rounds down, so 1190 of 1200 bytes gives 99 and the row counts as
            // complete only when haveSize reaches size.
            percent = (int)(100ul * haveSize / size);

            if (percent < 100)
            {
                if (index >= transferStates.Count)
                    return;
                transferStates[index] = TransferState.Downloading;
                row.Cells[8].Value = statusText;
            }
            else
            {
                if (index >= transferStates.Count)
                    return;

                // just finished during this session: announce it and switch to seeding
                if (transferStates[index] == TransferState.Downloading && percent >= 100)
                {
                    if (name.ToLower().EndsWith(StringResources.LookupString(1782700739)))
                    {
                        string downloadedFile = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + name;
                        if (File.Exists(downloadedFile))
                            mainForm.GetScorePanel().ValidateFile(downloadedFile, true, true);
                    }
                    mainForm.GetTrayIcon().ShowBalloonTip(2000, StringResources.LookupString(1782700672),
                        StringResources.LookupString(1782700777) + name + StringResources.LookupString(1782697814), ToolTipIcon.Info);
                    RestartAsSeed(index);
                }

                // The bound is checked again because the announce path reopens the downloader and
                // calls back into this method. Setting Completed afterwards is what keeps the
                // announcement from repeating on the next poll.
                if (index >= transferStates.Count)
                    return;
                transferStates[index] = TransferState.Completed;
                row.Cells[8].Value = StringResources.LookupString(1782697798);
            }
        }
        else
        {
            row.Cells[8].Value = statusText;
        }

        // Written in every state; states outside the transferring range show 0.
        row.Cells[2].Value = percent;
        row.Cells[5].Value = FileCopier.FormatSize(KernelApi.FtkStatGetUploaded(handle));
        row.Cells[7].Value = FileCopier.FormatSize((ulong)KernelApi.FtkStatGetUploadRate(handle));
    }

    #region Worker thread(s)

    /// <summary>
    /// Runs on the background thread. It returns at once when no transfer is loaded. Otherwise it
    /// repeats a full refresh every two seconds until stopRequested is set. Invoke blocks until the
    /// pass has finished on the window's thread. Any exception other than ThreadAbortException is
    /// logged and ends the thread, and pollThread keeps pointing at it until StopAll runs.
    /// </summary>
    private void PollStatus()
    {
        LogWriter.WriteLog(StringResources.LookupString(1782697651) + Thread.CurrentThread.ManagedThreadId +
            StringResources.LookupString(1782697634) + Thread.CurrentThread.Name +
            StringResources.LookupString(1782697617) + stopRequested);

        if (handles.Count == 0)
        {
            LogWriter.WriteLog(StringResources.LookupString(1782697651) + Thread.CurrentThread.ManagedThreadId +
                StringResources.LookupString(1782697634) + Thread.CurrentThread.Name +
                StringResources.LookupString(1782697716) + stopRequested);
            return;
        }

        while (!stopRequested)
        {
            try
            {
                // The rows are updated on the window's thread, where the lists and the grid change.
                this.Invoke((MethodInvoker)delegate {
                for (int i = 0; i < handles.Count; i++)
                {
                    if (i >= handles.Count)
                        return;

                    // When the lists and the grid differ in length, the pass stops. UpdateRow then
                    // never writes data for index i into a row that belongs to some other
                    // transfer.
                    if (handles.Count != transferGrid.Rows.Count)
                        break;

                    UpdateRow(i, transferGrid.Rows[i]);
                    if (stopRequested)
                        return;
                }
                });
                if (stopRequested)
                    return;

                pollCount++;
                // The same two-second interval that StopAll waits before it aborts the thread.
                Thread.Sleep(2000);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Logger.LogError(string.Empty, e);
                LogWriter.WriteLog(e.StackTrace);
                return;
            }
        }

        LogWriter.WriteLog(StringResources.LookupString(1782697651) + Thread.CurrentThread.ManagedThreadId +
            StringResources.LookupString(1782697634) + Thread.CurrentThread.Name +
            StringResources.LookupString(1782697716) + stopRequested);
    }

    #endregion

    #region Context menu

    /// <summary>
    /// Failures to add a file arrive here as exceptions; each one is shown to the user and logged
    /// with the chosen file name.
    /// </summary>
    private void AddTorrentMenuItem_Click(object sender, EventArgs e)
    {
        openFileDialog.Filter = StringResources.LookupString(1782697685);
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            try
            {
                AddTorrentFile(openFileDialog.FileName, true);
            }
            catch (Exception e2)
            {
                MessageBox.Show(StringResources.LookupString(1782697581) + e2.Message);
                Logger.LogError(StringResources.LookupString(1782697556) + openFileDialog.FileName, e2);
            }
        }
    }

    /// <summary>
    /// The list index comes from hidden cell 11 of the selected row. The dialog starts with
    /// AppState.selectedValue. The text is checked only by constructing a Uri from it, which throws
    /// for text that isn't an absolute URI; that message is shown and nothing is added. Empty text
    /// gets a separate message.
    /// </summary>
    private void AddTrackerMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;

        TextInputDialog dialog = new TextInputDialog();
        dialog.SetText(AppState.selectedValue);
        dialog.SetPrompt(StringResources.LookupString(1782697541));

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            string url = dialog.GetText().Trim();
            if (url.Length > 0)
            {
                try
                {
                    new Uri(url);
                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                    return;
                }

                uint handle = handles[selected];
                KernelApi.FtkDownloaderAddExtAnnounce(handle, url);
                return;
            }
            MessageBox.Show(StringResources.LookupString(1782696344));
        }
    }

    /// <summary>
    /// A paused handle is simply resumed. A zero handle leaves the state at None, so the transfer
    /// is opened again from its saved torrent copy and every list entry at that index is replaced.
    /// For any other state only the limits are applied again. The reopened transfer is set to
    /// Downloading, so it will be announced once it reaches 100 percent.
    /// </summary>
    private void ResumeMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;
        uint handle = handles[selected];
        KernelApi.DownloaderState state = KernelApi.DownloaderState.None;

        if (handle != 0u)
        {
            state = KernelApi.FtkDownloaderGetState(handles[selected]);
            if (state == KernelApi.DownloaderState.Paused)
            {
                KernelApi.FtkDownloaderResume(handle);
                ApplyRateLimits();
                return;
            }
        }

        if (state == KernelApi.DownloaderState.None)
        {
            string infoHash = null;
            uint newHandle = 0u;
            ulong size = 0ul;
            string name = null;

            if (!OpenDownloader(torrentFiles[selected], AppState.settings.storageFolder, ref newHandle, ref infoHash, ref name, ref size))
            {
                MessageBox.Show(StringResources.LookupString(1782697160) + Path.GetFileName(torrentFiles[selected]) + StringResources.LookupString(1782697001));
                return;
            }

            handles[selected] = newHandle;
            infoHashes[selected] = infoHash;
            torrentNames[selected] = name;
            fileSizes[selected] = size;
            transferStates[selected] = TransferState.Downloading;
            UpdateRow(selected, transferGrid.Rows[selected]);
            ApplyRateLimits();
            return;
        }

        ApplyRateLimits();
    }

    /// <summary>
    /// Closes the downloader and puts a status text in the row. Since UpdateRow skips zero handles,
    /// the poll keeps that text until the transfer is resumed.
    /// </summary>
    private void StopMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;
        CloseDownloader(selected);
        transferGrid.Rows[selected].Cells[8].Value = StringResources.LookupString(1782699117);
        ApplyRateLimits();
    }

    /// <summary>
    /// Closes the handle at index and opens the same saved torrent again into the same storage
    /// folder, replacing the entries at that index. If opening fails, a message is shown and the
    /// handle stays zero. It sets Downloading, and the caller in UpdateRow then marks the transfer
    /// Completed.
    /// </summary>
    private void RestartAsSeed(int index)
    {
        CloseDownloader(index);

        string infoHash = null;
        uint handle = 0u;
        ulong size = 0ul;
        string name = null;

        if (!OpenDownloader(torrentFiles[index], AppState.settings.storageFolder, ref handle, ref infoHash, ref name, ref size))
        {
            MessageBox.Show(StringResources.LookupString(1782697160) + Path.GetFileName(torrentFiles[index]) + StringResources.LookupString(1782697001));
            return;
        }

        handles[index] = handle;
        infoHashes[index] = infoHash;
        torrentNames[index] = name;
        fileSizes[index] = size;
        transferStates[index] = TransferState.Downloading;
        UpdateRow(index, transferGrid.Rows[index]);
        ApplyRateLimits();
    }

    /// <summary>
    /// Needs a live handle; for a stopped transfer only a message is shown.
    /// </summary>
    private void ReannounceMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;
        if (handles[selected] == 0u)
        {
            MessageBox.Show(StringResources.LookupString(1782696447));
            return;
        }
        KernelApi.FtkDownloaderReannounceAll(handles[selected]);
    }

    #endregion

    #region Engine start and stop

    /// <summary>
    /// Clears the stop flag and starts the engine. If the engine can't start, it returns with the
    /// context menu disabled. It then loads every file matching each of two search patterns in the
    /// torrent folder. Any exception is logged and shown, and then the whole application exits.
    /// </summary>
    internal void LoadSavedTorrents()
    {
        try
        {
            stopRequested = false;
            if (!InitializeEngine())
                return;

            torrentFolder = AppState.appDataDirectory + StringResources.LookupString(1782700573);

            string[] files = Directory.GetFiles(torrentFolder, StringResources.LookupString(1782696414));
            foreach (string file in files)
                AddTorrentFile(file, true);

            files = Directory.GetFiles(torrentFolder, StringResources.LookupString(1782696398));
            foreach (string file in files)
                AddTorrentFile(file, true);
        }
        catch (Exception e)
        {
            Logger.LogError(string.Empty, e);
            MessageBox.Show(StringResources.LookupString(1782696250));
            Application.Exit();
        }
    }

    /// <summary>
    /// Returns -1 while the engine context isn't initialized.
    /// </summary>
    internal int GetListenPort()
    {
        if (KernelApi.FtkContextIsInit())
            return KernelApi.FtkContextGetListenPort();
        return -1;
    }

    /// <summary>
    /// StopAll must run first, because it releases the engine context and empties the lists before
    /// the engine is started again. It blocks the calling thread for at least two seconds.
    /// </summary>
    internal void Restart()
    {
        StopAll();
        LoadSavedTorrents();
    }

    /// <summary>
    /// Creates two folders under the parent of LocalUserAppDataPath and sets the license once. It
    /// then builds an engine configuration and starts the engine context. With UseFixedPort set,
    /// the configuration gets the port from the settings; otherwise two other keys get the values
    /// 7000 and 65535. If initialization fails, the config is closed, the menu is disabled and
    /// false is returned.
    /// </summary>
    private bool InitializeEngine()
    {
        if (statusLabel != null)
            statusLabel.Text = StringResources.LookupString(1782696223);

        string firstFolder = Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782696312);
        string secondFolder = Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782696309);
        if (!Directory.Exists(firstFolder))
            Directory.CreateDirectory(firstFolder);
        if (!Directory.Exists(secondFolder))
            Directory.CreateDirectory(secondFolder);

        if (!licenseSet)
        {
            string license = StringResources.LookupString(1782696291);
            license += StringResources.LookupString(1782696185);
            license += StringResources.LookupString(1782695957);
            KernelApi.FtkLicenseSet(license);
            licenseSet = true;
        }

        bool ipFound = true;
        // ipFound starts as true and the engine can set it to false; in that case localIp stays
        // null and OpenDownloader doesn't put a local address into downloader configs.
        localIp = KernelApi.FtkWinGetLocalIp(ref ipFound);
        if (!ipFound)
            localIp = null;

        uint config = KernelApi.FtkConfigOpen();
        KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696022), 0ul);
        if (AppState.settings.UseFixedPort)
        {
            KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696888), 1ul);
            KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696873), (ulong)AppState.settings.port);
        }
        else
        {
            KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696888), 0ul);
            KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696866), 7000ul);
            KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696848), 65535ul);
        }

        if (!KernelApi.FtkContextInit2(config, true))
        {
            KernelApi.FtkConfigClose(config);
            transferMenu.Enabled = false;
            return false;
        }

        transferMenu.Enabled = true;
        KernelApi.FtkConfigClose(config);

        // The port the engine actually listens on is written back to the settings, even when no
        // fixed port was asked for.
        ushort port = KernelApi.FtkContextGetListenPort();
        AppState.settings.port = port;
        LogWriter.WriteLog(StringResources.LookupString(1782696846) + port + StringResources.LookupString(1782696950) + KernelApi.FtkContextGetBindIp());

        // The results of port mapping and of opening the firewall are only logged; a failure here
        // doesn't stop the engine from starting.
        if (KernelApi.FtkWinAddUpnpPortMapping(port, (byte)1, (string)null))
            LogWriter.WriteLog(StringResources.LookupString(1782696922));
        else
            LogWriter.WriteLog(StringResources.LookupString(1782696747));

        bool firewallOpened = false;
        bool sharingOpened = false;
        KernelApi.FtkWinOpenWinXpIcsf(port, ref firewallOpened, ref sharingOpened, (byte)1, (string)null, (string)null);
        if (firewallOpened)
            LogWriter.WriteLog(StringResources.LookupString(1782696828));
        else
            LogWriter.WriteLog(StringResources.LookupString(1782696778));

        KernelApi.FtkContextTorrentFile(false, false);
        KernelApi.FtkContextRun();

        if (statusLabel != null)
            statusLabel.Text = string.Empty;
        return true;
    }

    /// <summary>
    /// Undoes the registration that OpenDownloader made, then releases and closes the handle and
    /// sets it to zero. The list entries and the grid row stay. Calling it for a handle that is
    /// already zero does nothing.
    /// </summary>
    private void CloseDownloader(int index)
    {
        if (handles[index] == 0u)
            return;

        KernelApi.FtkGlobalVarRemoveTorrentSha1(infoHashes[index]);
        KernelApi.FtkDownloaderRelease(handles[index]);
        KernelApi.FtkDownloaderClose(handles[index]);
        handles[index] = 0u;
    }

    /// <summary>
    /// Sets the stop flag first so that a running poll pass stops early, then closes every handle.
    /// It waits one poll interval and aborts and joins the thread if that thread is still alive,
    /// ignoring any error from that. Finally it releases the engine context and empties every list
    /// and the grid. Any other exception is only logged. Dispose calls this too.
    /// </summary>
    internal void StopAll()
    {
        try
        {
            stopRequested = true;
            for (int i = 0; i < handles.Count; i++)
                CloseDownloader(i);

            if (statusLabel != null)
                statusLabel.Text = StringResources.LookupString(1782696604);

            Thread.Sleep(2000);

            try
            {
                if (pollThread != null && pollThread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    pollThread.Abort();
                    pollThread.Join();
                }
            }
            catch (Exception)
            {
            }
            pollThread = null;

            if (KernelApi.FtkContextIsInit())
                KernelApi.FtkContextRelease();

            handles.Clear();
            fileSizes.Clear();
            infoHashes.Clear();
            transferStates.Clear();
            torrentFiles.Clear();
            torrentNames.Clear();
            transferGrid.Rows.Clear();

            if (statusLabel != null)
                statusLabel.Text = string.Empty;
        }
        catch (Exception e)
        {
            Logger.LogError(StringResources.LookupString(1782696583), e);
        }
    }

    /// <summary>
    /// Opens the torrent, from memory for files with the protected extension or from its path for
    /// others, and reads its hash, name and total size. It refuses names that resolve outside
    /// saveFolder. It then opens a downloader, configures and starts it, and registers the hash.
    /// Every false return after the downloader opens leaves handle at zero. An engine failure to
    /// open the torrent throws NullReferenceException to the caller.
    /// </summary>
    private bool OpenDownloader(string torrentFile, string saveFolder, ref uint handle, ref string infoHash, ref string name, ref ulong size)
    {
        string basePath = Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782700581);
        KernelApi.TorrentErrorBuffer error = new KernelApi.TorrentErrorBuffer();
        error.ErrorMessage = string.Empty;
        uint torrent = 0u;
        bool isCipher = false;
        byte[] content = null;

        if (torrentFile.ToLower().EndsWith(StringResources.LookupString(1782701144)))
            isCipher = true;

        if (isCipher)
        {
            content = FileIo.ReadProtectedFile(torrentFile);
            if (content == null)
                throw new ApplicationException(StringResources.LookupString(1782696975) + torrentFile + StringResources.LookupString(1782697080));

            torrent = KernelApi.FtkTorrentOpenObj(content, content.Length, 65001u, (string)null, false, false, ref error);
        }
        else
        {
            torrent = KernelApi.FtkTorrentSafeOpen(torrentFile, 65001u, (string)null, false, false, ref error);
        }

        if (torrent == 0u)
            throw new NullReferenceException(StringResources.LookupString(1782696668) + error.ErrorMessage);

        // One priority byte per file in the torrent, all set to zero.
        int fileCount = KernelApi.FtkTorrentGetFilesCount(torrent);
        byte[] filePriorities = new byte[fileCount];
        for (int i = 0; i < fileCount; i++)
            filePriorities[i] = 0;

        infoHash = KernelApi.FtkTorrentGetHexInfoHash(torrent);
        infoHash = infoHash.Replace(StringResources.LookupString(1782696501), string.Empty);
        name = KernelApi.FtkTorrentGetTorrentName(torrent);
        size = KernelApi.FtkTorrentGetFileSize(torrent);
        // Keeps a torrent name with relative path parts from placing the download outside the
        // storage folder; the opened torrent is closed before returning false.
        if (!IsInsideFolder(saveFolder + StringResources.LookupString(1782700581), saveFolder + StringResources.LookupString(1782700581) + name))
        {
            KernelApi.FtkTorrentClose(torrent);
            return false;
        }
        handle = KernelApi.FtkDownloaderOpen();

        bool ok = false;
        uint config = KernelApi.FtkConfigOpen();
        KernelApi.FtkConfigSetInt(config, StringResources.LookupString(1782696493), 1ul);
        if (localIp != null && localIp.Length > 0)
        {
            KernelApi.FtkConfigSetStr(config, StringResources.LookupString(1782696476), localIp);
            LogWriter.WriteLog(StringResources.LookupString(1782696460) + localIp);
        }

        string savePath = saveFolder + StringResources.LookupString(1782700581) + name;
        // Log paths use the first half of the name, so a name of 10 characters gives 5, and the
        // first 30 characters of the cleaned hash. Substring throws if the hash has fewer than 30
        // characters.
        string firstLog = basePath + StringResources.LookupString(1782696575) + name.Substring(0, name.Length / 2) +
            StringResources.LookupString(1782700482) + infoHash.Substring(0, 30) + StringResources.LookupString(1782696552);
        string secondLog = basePath + StringResources.LookupString(1782696549) + name.Substring(0, name.Length / 2) +
            StringResources.LookupString(1782700482) + infoHash.Substring(0, 30) + StringResources.LookupString(1782696531);

        // A plain torrent file is passed to the engine by its path; a protected one is passed as
        // the bytes that were already read.
        if (!isCipher)
        {
            ok = KernelApi.FtkDownloaderInit2(handle, torrentFile, filePriorities, fileCount, false, savePath, config,
                firstLog, secondLog, false, (string)null, 936u);
        }
        else
        {
            ok = KernelApi.FtkDownloaderInit4(handle, content, content.Length, filePriorities, fileCount, false, savePath, config,
                firstLog, secondLog, false, (string)null, 936u);
        }

        KernelApi.FtkConfigClose(config);

        if (!ok)
        {
            KernelApi.FtkDownloaderClose(handle);
            handle = 0u;
            return false;
        }

        ok = KernelApi.FtkDownloaderExecute(handle);
        if (!ok)
        {
            KernelApi.FtkDownloaderClose(handle);
            handle = 0u;
            return false;
        }

        // The hash is registered only after Execute succeeds, and CloseDownloader removes it by
        // the same hash.
        KernelApi.FtkGlobalVarAddTorrentSha1(infoHash, handle);
        KernelApi.FtkTorrentClose(torrent);
        torrent = 0u;
        return true;
    }

    /// <summary>
    /// Both paths are made absolute, and the root gets a trailing separator so that a folder
    /// C:\Store won't match C:\Store2\f. The match is a case-insensitive prefix test. For example,
    /// folder C:\Store with path C:\Store\..\Other\f gives C:\Other\f, which returns false.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        string root = Path.GetFullPath(folder);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Removing transfers

    /// <summary>
    /// Compares the file-name parts of the given path and of each torrent name, ignoring case. Only
    /// the first match is removed; with no match nothing happens.
    /// </summary>
    internal void RemoveTorrent(string fileName)
    {
        string wanted = Path.GetFileName(fileName).ToLower();
        int found = -1;
        for (int i = 0; i < torrentNames.Count; i++)
        {
            if (Path.GetFileName(torrentNames[i]).ToLower().Equals(wanted))
            {
                found = i;
                break;
            }
        }
        if (found >= 0)
            RemoveAt(found);
    }

    /// <summary>
    /// Closes the downloader, waits 500 ms and removes the entry at index from every list and from
    /// the grid. It deletes the saved torrent copy but keeps the downloaded data. The limits are
    /// applied again whether the removal succeeded or not.
    /// </summary>
    private void RemoveAt(int index)
    {
        try
        {
            CloseDownloader(index);
            Thread.Sleep(500);

            // transferStates is always shortened first. The recovery code below compares every
            // other list's count against it to find out which lists have already lost their entry.
            transferStates.RemoveAt(index);
            handles.RemoveAt(index);
            fileSizes.RemoveAt(index);
            infoHashes.RemoveAt(index);
            transferGrid.Rows.RemoveAt(index);
            // The path is still needed here and for the log line, so torrentFiles is shortened
            // last.
            File.Delete(torrentFiles[index]);
            torrentNames.RemoveAt(index);
            LogWriter.WriteLog(torrentFiles[index] + StringResources.LookupString(1782696513));
            torrentFiles.RemoveAt(index);

            // the rows after the removed one move up by one
            for (int i = index; i < transferGrid.Rows.Count; i++)
            {
                int rowIndex = (int)transferGrid.Rows[i].Cells[11].Value;
                transferGrid.Rows[i].Cells[11].Value = rowIndex - 1;
            }
        }
        catch (Exception e)
        {
            Logger.LogError(StringResources.LookupString(1782695347) + index, e);

            // After a partial removal, only the lists that are still one entry longer than
            // transferStates get the index removed, so all of them end up at the same length
            // again.
            if (handles.Count > transferStates.Count)
                handles.RemoveAt(index);
            if (fileSizes.Count > transferStates.Count)
                fileSizes.RemoveAt(index);
            if (infoHashes.Count > transferStates.Count)
                infoHashes.RemoveAt(index);
            if (torrentNames.Count > transferStates.Count)
                torrentNames.RemoveAt(index);
            if (torrentFiles.Count > transferStates.Count)
                torrentFiles.RemoveAt(index);
            if (transferGrid.Rows.Count > transferStates.Count)
                transferGrid.Rows.RemoveAt(index);

            MessageBox.Show(StringResources.LookupString(1782695343) + e.Message);
        }

        ApplyRateLimits();
    }

    /// <summary>
    /// Finds the transfer the same way RemoveTorrent does, but passes the first match to DeleteAt,
    /// which also deletes the downloaded file.
    /// </summary>
    internal void StopByName(string fileName)
    {
        string wanted = Path.GetFileName(fileName).ToLower();
        int found = -1;
        for (int i = 0; i < torrentNames.Count; i++)
        {
            if (Path.GetFileName(torrentNames[i]).ToLower().Equals(wanted))
            {
                found = i;
                break;
            }
        }
        if (found >= 0)
            DeleteAt(found);
    }

    /// <summary>
    /// Works like RemoveAt but waits a full second after closing. It also deletes the downloaded
    /// file from the storage folder when that file exists and its path resolves inside the folder.
    /// torrentNames is shortened only after the downloaded file's path has been built from it.
    /// </summary>
    private void DeleteAt(int index)
    {
        try
        {
            CloseDownloader(index);
            Thread.Sleep(1000);

            transferStates.RemoveAt(index);
            handles.RemoveAt(index);
            fileSizes.RemoveAt(index);
            infoHashes.RemoveAt(index);
            transferGrid.Rows.RemoveAt(index);
            File.Delete(torrentFiles[index]);
            LogWriter.WriteLog(torrentFiles[index] + StringResources.LookupString(1782696513));

            string downloadedFile = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + torrentNames[index];
            // The folder check keeps a torrent name with relative path parts from deleting a file
            // outside the storage folder.
            if (IsInsideFolder(AppState.settings.storageFolder + StringResources.LookupString(1782700581), downloadedFile) && File.Exists(downloadedFile))
            {
                File.Delete(downloadedFile);
                LogWriter.WriteLog(downloadedFile + StringResources.LookupString(1782696513));
            }

            torrentNames.RemoveAt(index);
            torrentFiles.RemoveAt(index);

            for (int i = index; i < transferGrid.Rows.Count; i++)
            {
                int rowIndex = (int)transferGrid.Rows[i].Cells[11].Value;
                transferGrid.Rows[i].Cells[11].Value = rowIndex - 1;
            }
        }
        catch (Exception e)
        {
            Logger.LogError(StringResources.LookupString(1782695312) + index, e);

            if (handles.Count > transferStates.Count)
                handles.RemoveAt(index);
            if (fileSizes.Count > transferStates.Count)
                fileSizes.RemoveAt(index);
            if (infoHashes.Count > transferStates.Count)
                infoHashes.RemoveAt(index);
            if (torrentNames.Count > transferStates.Count)
                torrentNames.RemoveAt(index);
            if (torrentFiles.Count > transferStates.Count)
                torrentFiles.RemoveAt(index);
            if (transferGrid.Rows.Count > transferStates.Count)
                transferGrid.Rows.RemoveAt(index);

            MessageBox.Show(StringResources.LookupString(1782695343) + e.Message);
        }

        ApplyRateLimits();
    }

    /// <summary>
    /// The index from cell 11 is checked by comparing the row's name with torrentNames at that
    /// index. If they differ, the first list entry with the same name is used; if none has it, a
    /// message is shown. The user must confirm with Yes before anything is removed.
    /// </summary>
    private void RemoveMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;
        string name = (string)transferGrid.SelectedRows[0].Cells[0].Value;

        if (!name.Equals(torrentNames[selected]))
        {
            selected = -1;
            for (int i = 0; i < torrentNames.Count; i++)
            {
                if (name.Equals(torrentNames[i]))
                {
                    selected = i;
                    break;
                }
            }
            if (selected < 0)
            {
                MessageBox.Show(StringResources.LookupString(1782695296));
                return;
            }
        }

        string question = torrentFiles[selected] + StringResources.LookupString(1782695387);
        if (MessageBox.Show(question, StringResources.LookupString(1782695208), MessageBoxButtons.YesNo) == DialogResult.No)
            return;

        RemoveAt(selected);
    }

    /// <summary>
    /// Uses the same index check as removal; the confirmation text names both the downloaded file
    /// and the torrent copy, since both get deleted.
    /// </summary>
    private void DeleteMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        string name = (string)transferGrid.SelectedRows[0].Cells[0].Value;
        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;

        if (!name.Equals(torrentNames[selected]))
        {
            selected = -1;
            for (int i = 0; i < torrentNames.Count; i++)
            {
                if (name.Equals(torrentNames[i]))
                {
                    selected = i;
                    break;
                }
            }
            if (selected < 0)
            {
                MessageBox.Show(StringResources.LookupString(1782695296));
                return;
            }
        }

        string question = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + torrentNames[selected] +
            StringResources.LookupString(1782695199) + torrentFiles[selected] + StringResources.LookupString(1782695387);
        if (MessageBox.Show(question, StringResources.LookupString(1782695208), MessageBoxButtons.YesNo) == DialogResult.No)
            return;

        DeleteAt(selected);
    }

    #endregion

    /// <summary>
    /// On every resize the grid is kept 250 pixels shorter than the control.
    /// </summary>
    private void TransferListControl_Resize(object sender, EventArgs e)
    {
        transferGrid.Height = this.Height - 250;
    }

    /// <summary>
    /// Needs a live handle in the Running state. The address must parse as an IPAddress. The port
    /// text must parse as a ushort, so only 0 to 65535 is accepted, and any parse error is shown
    /// before anything reaches the engine. Cancelling the port dialog adds nothing.
    /// </summary>
    private void AddPeerMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;
        uint handle = handles[selected];
        if (handle == 0u)
        {
            MessageBox.Show(StringResources.LookupString(1782696447));
            return;
        }

        KernelApi.DownloaderState state = KernelApi.FtkDownloaderGetState(handle);
        if (state != KernelApi.DownloaderState.Running)
        {
            MessageBox.Show(StringResources.LookupString(1782695179));
            return;
        }

        TextInputDialog ipDialog = new TextInputDialog();
        ipDialog.SetText(AppState.selectedValue);
        ipDialog.SetPrompt(StringResources.LookupString(1782695292));

        if (ipDialog.ShowDialog() == DialogResult.OK)
        {
            string ip = ipDialog.GetText().Trim();
            if (ip.Length > 0)
            {
                try
                {
                    System.Net.IPAddress.Parse(ip);
                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                    return;
                }

                TextInputDialog portDialog = new TextInputDialog();
                portDialog.SetText(StringResources.LookupString(1782695279));
                if (portDialog.ShowDialog() == DialogResult.OK)
                {
                    ushort port = 0;
                    try
                    {
                        port = ushort.Parse(portDialog.GetText().Trim());
                    }
                    catch (Exception e3)
                    {
                        MessageBox.Show(e3.Message);
                        return;
                    }

                    KernelApi.FtkDownloaderAddSource(handle, ip, port, System.Text.Encoding.ASCII.GetBytes(StringResources.LookupString(1782695248)));
                    return;
                }
            }
            else
            {
                MessageBox.Show(StringResources.LookupString(1782696344));
            }
        }
    }

    /// <summary>
    /// Opens the connection monitor modally for the selected handle and its total size; a stopped
    /// transfer only gets a message.
    /// </summary>
    private void ConnectionsMenuItem_Click(object sender, EventArgs e)
    {
        if (transferGrid.SelectedRows.Count <= 0)
            return;

        int selected = (int)transferGrid.SelectedRows[0].Cells[11].Value;
        uint handle = handles[selected];
        if (handle == 0u)
        {
            MessageBox.Show(StringResources.LookupString(1782696447));
            return;
        }

        ConnectionMonitorForm monitor = new ConnectionMonitorForm();
        monitor.UpdateStatus(handle, fileSizes[selected]);
        monitor.ShowDialog();
    }

    #region Search

    /// <summary>
    /// Empty input from the dialog starts no search.
    /// </summary>
    internal void BeginSearch()
    {
        string text = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782695100), StringResources.LookupString(1782695079), string.Empty);
        if (text.Length > 0)
            Search(text, 0);
    }

    /// <summary>
    /// Looks for the text, ignoring case, in the name and status cells from startRow onwards. It
    /// selects the first matching row and remembers its index. The text is stored even when nothing
    /// matches, so FindNext repeats the same query.
    /// </summary>
    private void Search(string text, int startRow)
    {
        searchText = text;
        string wanted = searchText.ToLower();
        bool found = false;
        for (int i = startRow; i < transferGrid.Rows.Count; i++)
        {
            DataGridViewRow row = transferGrid.Rows[i];
            if (row.Cells[0].Value.ToString().ToLower().IndexOf(wanted) >= 0 ||
                row.Cells[8].Value.ToString().ToLower().IndexOf(wanted) >= 0)
            {
                row.Selected = true;
                lastFoundRow = i;
                found = true;
                break;
            }
        }
        if (!found)
            MessageBox.Show(StringResources.LookupString(1782695056));
    }

    /// <summary>
    /// Asks for a new search term when there has been none. Otherwise it continues after the last
    /// hit; a hit at row 3, for example, starts the next search at row 4.
    /// </summary>
    internal void FindNext()
    {
        if (searchText == null)
        {
            BeginSearch();
            return;
        }

        int startRow = 1;
        if (lastFoundRow >= 0)
            startRow = lastFoundRow + 1;
        Search(searchText, startRow);
    }

    #endregion

    /// <summary>
    /// Decodes the file, reads it as XML and builds the downloaded file's path in the storage
    /// folder from an attribute of the first matching element. If that file doesn't exist, any
    /// loaded transfer of that name is removed, and after a two-second wait the base64 content of
    /// another element is written as a torrent file in the torrent folder, unless one is already
    /// there. The new file is not loaded here. Errors are logged and shown, and the finally block
    /// closes the reader and writer, ignoring errors from closing.
    /// </summary>
    internal void ImportFromXml(string path)
    {
        XmlTextReader reader = null;
        BinaryWriter writer = null;
        try
        {
            try
            {
                string xml = System.Text.Encoding.UTF8.GetString(FileCodec.ReadDecodedFile(path));
                reader = new XmlTextReader(new StringReader(xml));
                reader.Normalization = false;
                // Without a resolver, the reader doesn't fetch external resources that the
                // document refers to.
                reader.XmlResolver = null;
                XmlDocument doc = PatchXmlCodec.ReadDocument(reader);

                string downloadedFile = AppState.settings.storageFolder + StringResources.LookupString(1782700581) +
                    doc.GetElementsByTagName(StringResources.LookupString(1782695055))[0].Attributes[StringResources.LookupString(1782695162)].Value;

                if (!File.Exists(downloadedFile))
                {
                    RemoveTorrent(downloadedFile);
                    Thread.Sleep(2000);

                    string torrentFile = AppState.appDataDirectory + StringResources.LookupString(1782700573) +
                        Path.GetFileNameWithoutExtension(downloadedFile) + StringResources.LookupString(1782701144);
                    if (!File.Exists(torrentFile))
                    {
                        string encoded = doc.GetElementsByTagName(StringResources.LookupString(1782695151))[0].InnerText;
                        byte[] content = Convert.FromBase64String(encoded);
                        // FileMode.Create would overwrite a file, but the existence check above
                        // means it only ever creates a new one.
                        writer = new BinaryWriter(new FileStream(torrentFile, FileMode.Create));
                        writer.Write(content);
                        writer.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(StringResources.LookupString(1782695133) + path, e);
                MessageBox.Show(e.Message);
                return;
            }
        }
        finally
        {
            if (reader != null)
            {
                try
                {
                    reader.Close();
                }
                catch (Exception)
                {
                }
            }
            if (writer != null)
            {
                try
                {
                    writer.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Attached to the Load event. UpdateRow's completion path needs the form stored here for the
    /// score panel and the tray icon; the cast throws if the containing form is not a MainForm.
    /// </summary>
    internal void OnFormLoad(object sender, EventArgs e)
    {
        mainForm = (MainForm)this.FindForm();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // StopAll runs before the components are disposed, so native handles, the engine context
        // and the poll thread are all gone first.
        StopAll();

        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);

        this.transferGrid = null;
        pollThread = null;
    }

    #region Component Designer generated code
    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.transferGrid = new System.Windows.Forms.DataGridView();
        this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.sizeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.progressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.timeLeftColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.downloadedColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.uploadedColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.downloadRateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.uploadRateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.statusColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.healthColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.peersColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.indexColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.transferMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.addTorrentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addTrackerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.addPeerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.resumeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.stopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.reannounceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.removeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.connectionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
        ((System.ComponentModel.ISupportInitialize)(this.transferGrid)).BeginInit();
        this.transferMenu.SuspendLayout();
        this.SuspendLayout();
        // 
        // transferGrid
        // 
        this.transferGrid.AllowUserToAddRows = false;
        this.transferGrid.AllowUserToDeleteRows = false;
        this.transferGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.transferGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.nameColumn,
        this.sizeColumn,
        this.progressColumn,
        this.timeLeftColumn,
        this.downloadedColumn,
        this.uploadedColumn,
        this.downloadRateColumn,
        this.uploadRateColumn,
        this.statusColumn,
        this.healthColumn,
        this.peersColumn,
        this.indexColumn});
        this.transferGrid.ContextMenuStrip = this.transferMenu;
        this.transferGrid.Dock = System.Windows.Forms.DockStyle.Fill;
        this.transferGrid.Location = new System.Drawing.Point(0, 0);
        this.transferGrid.MultiSelect = false;
        this.transferGrid.Name = StringResources.LookupString(1782694944);
        this.transferGrid.ReadOnly = true;
        this.transferGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.transferGrid.Size = new System.Drawing.Size(950, 490);
        this.transferGrid.TabIndex = 0;
        // 
        // nameColumn
        // 
        this.nameColumn.HeaderText = StringResources.LookupString(1782694933);
        this.nameColumn.Name = StringResources.LookupString(1782694916);
        this.nameColumn.ReadOnly = true;
        this.nameColumn.Width = 200;
        // 
        // sizeColumn
        // 
        this.sizeColumn.HeaderText = StringResources.LookupString(1782695016);
        this.sizeColumn.Name = StringResources.LookupString(1782695013);
        this.sizeColumn.ReadOnly = true;
        this.sizeColumn.Width = 80;
        // 
        // progressColumn
        // 
        this.progressColumn.HeaderText = StringResources.LookupString(1782694999);
        this.progressColumn.Name = StringResources.LookupString(1782694978);
        this.progressColumn.ReadOnly = true;
        this.progressColumn.Width = 80;
        // 
        // timeLeftColumn
        // 
        this.timeLeftColumn.HeaderText = StringResources.LookupString(1782695860);
        this.timeLeftColumn.Name = StringResources.LookupString(1782695833);
        this.timeLeftColumn.ReadOnly = true;
        this.timeLeftColumn.Width = 80;
        // 
        // downloadedColumn
        // 
        this.downloadedColumn.HeaderText = StringResources.LookupString(1782695819);
        this.downloadedColumn.Name = StringResources.LookupString(1782695814);
        this.downloadedColumn.ReadOnly = true;
        this.downloadedColumn.Width = 80;
        // 
        // uploadedColumn
        // 
        this.uploadedColumn.HeaderText = StringResources.LookupString(1782695914);
        this.uploadedColumn.Name = StringResources.LookupString(1782695897);
        this.uploadedColumn.ReadOnly = true;
        this.uploadedColumn.Width = 80;
        // 
        // downloadRateColumn
        // 
        this.downloadRateColumn.HeaderText = StringResources.LookupString(1782695883);
        this.downloadRateColumn.Name = StringResources.LookupString(1782695736);
        this.downloadRateColumn.ReadOnly = true;
        this.downloadRateColumn.Width = 80;
        // 
        // uploadRateColumn
        // 
        this.uploadRateColumn.HeaderText = StringResources.LookupString(1782695713);
        this.uploadRateColumn.Name = StringResources.LookupString(1782695710);
        this.uploadRateColumn.ReadOnly = true;
        this.uploadRateColumn.Width = 80;
        // 
        // statusColumn
        // 
        this.statusColumn.HeaderText = StringResources.LookupString(1782695685);
        this.statusColumn.Name = StringResources.LookupString(1782695806);
        this.statusColumn.ReadOnly = true;
        this.statusColumn.Width = 80;
        // 
        // healthColumn
        // 
        this.healthColumn.HeaderText = StringResources.LookupString(1782695791);
        this.healthColumn.Name = StringResources.LookupString(1782695770);
        this.healthColumn.ReadOnly = true;
        this.healthColumn.Width = 80;
        // 
        // peersColumn
        // 
        this.peersColumn.HeaderText = StringResources.LookupString(1782695758);
        this.peersColumn.Name = StringResources.LookupString(1782695615);
        this.peersColumn.ReadOnly = true;
        this.peersColumn.Width = 80;
        // 
        // indexColumn
        // 
        this.indexColumn.HeaderText = StringResources.LookupString(1782695596);
        this.indexColumn.Name = StringResources.LookupString(1782695577);
        this.indexColumn.ReadOnly = true;
        this.indexColumn.Visible = false;
        // 
        // transferMenu
        // 
        this.transferMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.addTorrentMenuItem,
        this.addTrackerMenuItem,
        this.addPeerMenuItem,
        this.toolStripSeparator1,
        this.resumeMenuItem,
        this.stopMenuItem,
        this.reannounceMenuItem,
        this.toolStripSeparator2,
        this.removeMenuItem,
        this.deleteMenuItem,
        this.toolStripSeparator3,
        this.connectionsMenuItem});
        this.transferMenu.Name = StringResources.LookupString(1782695564);
        this.transferMenu.Size = new System.Drawing.Size(255, 220);
        // 
        // addTorrentMenuItem
        // 
        this.addTorrentMenuItem.Name = StringResources.LookupString(1782695669);
        this.addTorrentMenuItem.Size = new System.Drawing.Size(254, 22);
        this.addTorrentMenuItem.Text = StringResources.LookupString(1782695646);
        this.addTorrentMenuItem.Click += new System.EventHandler(this.AddTorrentMenuItem_Click);
        // 
        // addTrackerMenuItem
        // 
        this.addTrackerMenuItem.Name = StringResources.LookupString(1782695619);
        this.addTrackerMenuItem.Size = new System.Drawing.Size(254, 22);
        this.addTrackerMenuItem.Text = StringResources.LookupString(1782695461);
        this.addTrackerMenuItem.Click += new System.EventHandler(this.AddTrackerMenuItem_Click);
        // 
        // addPeerMenuItem
        // 
        this.addPeerMenuItem.Name = StringResources.LookupString(1782695426);
        this.addPeerMenuItem.Size = new System.Drawing.Size(254, 22);
        this.addPeerMenuItem.Text = StringResources.LookupString(1782695523);
        this.addPeerMenuItem.Click += new System.EventHandler(this.AddPeerMenuItem_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = StringResources.LookupString(1782695508);
        this.toolStripSeparator1.Size = new System.Drawing.Size(251, 6);
        // 
        // resumeMenuItem
        // 
        this.resumeMenuItem.Name = StringResources.LookupString(1782694334);
        this.resumeMenuItem.Size = new System.Drawing.Size(254, 22);
        this.resumeMenuItem.Text = StringResources.LookupString(1782694300);
        this.resumeMenuItem.Click += new System.EventHandler(this.ResumeMenuItem_Click);
        // 
        // stopMenuItem
        // 
        this.stopMenuItem.Name = StringResources.LookupString(1782694285);
        this.stopMenuItem.Size = new System.Drawing.Size(254, 22);
        this.stopMenuItem.Text = StringResources.LookupString(1782699117);
        this.stopMenuItem.Click += new System.EventHandler(this.StopMenuItem_Click);
        // 
        // reannounceMenuItem
        // 
        this.reannounceMenuItem.Name = StringResources.LookupString(1782694377);
        this.reannounceMenuItem.Size = new System.Drawing.Size(254, 22);
        this.reannounceMenuItem.Text = StringResources.LookupString(1782694348);
        this.reannounceMenuItem.Click += new System.EventHandler(this.ReannounceMenuItem_Click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = StringResources.LookupString(1782694177);
        this.toolStripSeparator2.Size = new System.Drawing.Size(251, 6);
        // 
        // removeMenuItem
        // 
        this.removeMenuItem.Name = StringResources.LookupString(1782694155);
        this.removeMenuItem.Size = new System.Drawing.Size(254, 22);
        this.removeMenuItem.Text = StringResources.LookupString(1782694254);
        this.removeMenuItem.Click += new System.EventHandler(this.RemoveMenuItem_Click);
        // 
        // deleteMenuItem
        // 
        this.deleteMenuItem.Name = StringResources.LookupString(1782694227);
        this.deleteMenuItem.Size = new System.Drawing.Size(254, 22);
        this.deleteMenuItem.Text = StringResources.LookupString(1782694066);
        this.deleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItem_Click);
        // 
        // toolStripSeparator3
        // 
        this.toolStripSeparator3.Name = StringResources.LookupString(1782694025);
        this.toolStripSeparator3.Size = new System.Drawing.Size(251, 6);
        // 
        // connectionsMenuItem
        // 
        this.connectionsMenuItem.Name = StringResources.LookupString(1782694131);
        this.connectionsMenuItem.Size = new System.Drawing.Size(254, 22);
        this.connectionsMenuItem.Text = StringResources.LookupString(1782694101);
        this.connectionsMenuItem.Click += new System.EventHandler(this.ConnectionsMenuItem_Click);
        // 
        // openFileDialog
        // 
        this.openFileDialog.FileName = StringResources.LookupString(1782693944);
        // 
        // TransferListControl
        // 
        this.Controls.Add(this.transferGrid);
        this.Name = StringResources.LookupString(1782693934);
        this.Size = new System.Drawing.Size(950, 490);
        this.Load += new System.EventHandler(this.OnFormLoad);
        this.Resize += new System.EventHandler(this.TransferListControl_Resize);
        ((System.ComponentModel.ISupportInitialize)(this.transferGrid)).EndInit();
        this.transferMenu.ResumeLayout(false);
        this.ResumeLayout(false);
    }
    #endregion
}
