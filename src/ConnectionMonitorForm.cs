/*
 * Fills two read-only grids, one for announce entries and one for peers, from the statistics that
 * KernelApi calls return for a downloader handle. UpdateStatus takes the handle and the total
 * size. It checks the handle and the downloader's state, then reads up to four announce entries
 * and fifty peers into fixed arrays. Each new entry goes to FillAnnounceRow or FillPeerRow, which
 * set the row's cells. Rows are only appended past the current row count, so rows already shown
 * keep their first values. InitializeComponent builds both grids, and the column order it sets
 * must match the cell indexes the fill methods write.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;


/// <summary>
/// Shows the trackers and peers of a running download.
/// </summary>
internal sealed class ConnectionMonitorForm : Form
{
	private IContainer components;
	private DataGridView announceGrid;
	private DataGridView peerGrid;
	private DataGridViewTextBoxColumn peerIdColumn;
	private DataGridViewTextBoxColumn addressColumn;
	private DataGridViewTextBoxColumn flagsColumn;
	private DataGridViewTextBoxColumn percentColumn;
	private DataGridViewTextBoxColumn clientColumn;
	private DataGridViewTextBoxColumn downloadRateColumn;
	private DataGridViewTextBoxColumn uploadRateColumn;
	private DataGridViewTextBoxColumn uploadedColumn;
	private DataGridViewTextBoxColumn wastedColumn;
	private DataGridViewTextBoxColumn ratioColumn;
	private DataGridViewTextBoxColumn progressColumn;
	private Label announceLabel;
	private Label peerLabel;
	private Button closeButton;
	private DataGridViewTextBoxColumn urlColumn;
	private DataGridViewTextBoxColumn announceProgressColumn;
	private DataGridViewTextBoxColumn seedCountColumn;
	private DataGridViewTextBoxColumn messageColumn;

	internal ConnectionMonitorForm()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
	}

    /// <summary>
    /// A handle of zero means there is no downloader, so nothing is read. States other than
    /// downloading, seeding or finished also leave both grids unchanged.
    /// </summary>
    internal void UpdateStatus(uint downloader, ulong totalSize)
    {
        if (downloader == 0)
            return;
        
        switch (KernelApi.FtkDownloaderGetState(downloader))
        {
            case KernelApi.DownloaderState.Downloading:
            case KernelApi.DownloaderState.Seeding:
            case KernelApi.DownloaderState.Finished:
                break;
            
            default:
                return;
        }

        // The buffer holds four entries. The call sets announceCount, and the row loop below uses
        // it as its bound.
        KernelApi.AnnounceInfo[] announces = new KernelApi.AnnounceInfo[4];
        int announceCount = 0;
        KernelApi.FtkStatGetAnnounceData(downloader, announces, ref announceCount, announces.Length);
        
        // When the first two entries share a URL, the first one is dropped. For example, a count
        // of 3 with URLs A, A, B becomes A, B with a count of 2.
        if (announceCount > 1 && announces[0].Url.Equals(announces[1].Url))
        {
            List<KernelApi.AnnounceInfo> list = new List<KernelApi.AnnounceInfo>(announces);
            list.RemoveAt(0);
            announces = list.ToArray();
            announceCount--;
        }
        
        // Starting at the existing row count adds only entries not yet shown. With 1 row present
        // and a count of 3, entries 1 and 2 are added.
        for (int i = announceGrid.Rows.Count; i < announceCount; ++i)
        {
            DataGridViewRow row = new DataGridViewRow ();
            row.CreateCells(announceGrid);
            FillAnnounceRow(announces[i], row);
            announceGrid.Rows.Add(row);
        }

        KernelApi.PeerInfo[] peers = new KernelApi.PeerInfo[50];
        int peerCount = 0;
        KernelApi.FtkStatGetPeerData(downloader, peers, ref peerCount, peers.Length);

        // A count larger than the fifty-entry buffer is logged, and the peer grid is left
        // unchanged.
        if (peerCount > peers.Length)
        {
            Logger.Log(StringResources.LookupString(1782658396), StringResources.LookupString(1782658237) + peerCount + StringResources.LookupString(1782658219) + peers.Length + StringResources.LookupString(1782658198));
            return;
        }

        for (int index = peerGrid.Rows.Count; index < peerCount; ++index)
        {
            DataGridViewRow peerRow = new DataGridViewRow ();
            peerRow.CreateCells(peerGrid);
            FillPeerRow(peers[index], peerRow, totalSize);
            peerGrid.Rows.Add(peerRow);
        }            

    }

    /// <summary>
    /// Cell indexes follow the peer grid's column order in InitializeComponent.
    /// </summary>
    private void FillPeerRow(KernelApi.PeerInfo peer, DataGridViewRow row, ulong totalSize)
    {
        row.Cells[0].Value = Encoding.ASCII.GetString(peer.PeerId);
        row.Cells[1].Value = new IPAddress(peer.Address) + StringResources.LookupString(1782698367) + peer.Port;
        // A flags value of exactly 1 picks one label, and any other value picks the other.
        row.Cells[2].Value = peer.Flags == 1 ? StringResources.LookupString(1782658273) : StringResources.LookupString(1782658292);
        // This is integer division, so 250 of 1000 bytes gives 25 and fractions are dropped.
        row.Cells[3].Value = (100 * peer.DownloadedBytes) / totalSize;
        row.Cells[4].Value = peer.ClientName;
        
        row.Cells[5].Value = FileCopier.FormatSize((ulong)peer.DownloadRate);
        row.Cells[6].Value = FileCopier.FormatSize((ulong)peer.UploadRate);
        row.Cells[7].Value = FileCopier.FormatSize(peer.UploadedBytes);
        row.Cells[8].Value = FileCopier.FormatSize(peer.WastedBytes);
        row.Cells[9].Value = FileCopier.FormatSize((ulong)peer.Ratio);
        
        row.Cells[10].Value = (peer.Progress / 60f);

    }

    /// <summary>
    /// Cell 1 is the progress column and cell 2 the seed count, matching the announce grid's column
    /// order.
    /// </summary>
    private void FillAnnounceRow(KernelApi.AnnounceInfo announce, DataGridViewRow row)
    {
        row.Cells[0].Value = announce.Url;
        row.Cells[2].Value = announce.SeedCount;
        row.Cells[1].Value = announce.Progress;
        row.Cells[3].Value = announce.Message;

    }
	private void OnCloseClick(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null) 
		{
			components.Dispose();
		}
		base.Dispose(disposing);
		// The grid fields are cleared after the base dispose, so a later UpdateStatus call that
		// reaches the grids would fail.
		peerGrid = null;
		announceGrid = null;
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.announceGrid = new System.Windows.Forms.DataGridView();
		this.peerGrid = new System.Windows.Forms.DataGridView();
		this.peerIdColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.addressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.flagsColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.percentColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.clientColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.downloadRateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.uploadRateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.uploadedColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.wastedColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.ratioColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.progressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.announceLabel = new System.Windows.Forms.Label();
		this.peerLabel = new System.Windows.Forms.Label();
		this.closeButton = new System.Windows.Forms.Button();
		this.urlColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.announceProgressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.seedCountColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.messageColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
		((System.ComponentModel.ISupportInitialize)(this.announceGrid)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.peerGrid)).BeginInit();
		this.SuspendLayout();
		// 
		// announceGrid
		// 
		this.announceGrid.AllowUserToAddRows = false;
		this.announceGrid.AllowUserToDeleteRows = false;
		this.announceGrid.AllowUserToOrderColumns = true;
		this.announceGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
		this.announceGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.announceGrid.Columns.AddRange(new DataGridViewColumn[] {
															 this.urlColumn,
															 this.announceProgressColumn,
															 this.seedCountColumn,
															 this.messageColumn});
		this.announceGrid.Location = new System.Drawing.Point(12, 30);
		this.announceGrid.Name = StringResources.LookupString(1782658266);
		this.announceGrid.ReadOnly = true;
		this.announceGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		this.announceGrid.Size = new System.Drawing.Size(516, 122);
		this.announceGrid.TabIndex = 1;
		// 
		// peerGrid
		// 
		this.peerGrid.AllowUserToAddRows = false;
		this.peerGrid.AllowUserToDeleteRows = false;
		this.peerGrid.AllowUserToOrderColumns = true;
		this.peerGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
		this.peerGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.peerGrid.Columns.AddRange(new DataGridViewColumn[] {
															 this.peerIdColumn,
															 this.addressColumn,
															 this.flagsColumn,
															 this.percentColumn,
															 this.clientColumn,
															 this.downloadRateColumn,
															 this.uploadRateColumn,
															 this.uploadedColumn,
															 this.wastedColumn,
															 this.ratioColumn,
															 this.progressColumn});
		this.peerGrid.Location = new System.Drawing.Point(12, 181);
		this.peerGrid.MultiSelect = false;
		this.peerGrid.Name = StringResources.LookupString(1782658247);
		this.peerGrid.ReadOnly = true;
		this.peerGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		this.peerGrid.Size = new System.Drawing.Size(735, 274);
		this.peerGrid.TabIndex = 2;
		// 
		// peerIdColumn
		// 
		this.peerIdColumn.HeaderText = StringResources.LookupString(1782658095);
		this.peerIdColumn.Name = StringResources.LookupString(1782658077);
		this.peerIdColumn.ReadOnly = true;
		this.peerIdColumn.Width = 63;
		// 
		// addressColumn
		// 
		this.addressColumn.HeaderText = StringResources.LookupString(1782658061);
		this.addressColumn.Name = StringResources.LookupString(1782658172);
		this.addressColumn.ReadOnly = true;
		this.addressColumn.Width = 74;
		// 
		// flagsColumn
		// 
		this.flagsColumn.HeaderText = StringResources.LookupString(1782658151);
		this.flagsColumn.Name = StringResources.LookupString(1782658128);
		this.flagsColumn.ReadOnly = true;
		this.flagsColumn.Width = 52;
		// 
		// percentColumn
		// 
		this.percentColumn.HeaderText = StringResources.LookupString(1782696501);
		this.percentColumn.Name = StringResources.LookupString(1782659007);
		this.percentColumn.ReadOnly = true;
		this.percentColumn.Width = 40;
		// 
		// clientColumn
		// 
		this.clientColumn.HeaderText = StringResources.LookupString(1782658976);
		this.clientColumn.Name = StringResources.LookupString(1782658961);
		this.clientColumn.ReadOnly = true;
		this.clientColumn.Width = 63;
		// 
		// downloadRateColumn
		// 
		this.downloadRateColumn.HeaderText = StringResources.LookupString(1782695883);
		this.downloadRateColumn.Name = StringResources.LookupString(1782658950);
		this.downloadRateColumn.ReadOnly = true;
		this.downloadRateColumn.Width = 63;
		// 
		// uploadRateColumn
		// 
		this.uploadRateColumn.HeaderText = StringResources.LookupString(1782695713);
		this.uploadRateColumn.Name = StringResources.LookupString(1782659052);
		this.uploadRateColumn.ReadOnly = true;
		this.uploadRateColumn.Width = 63;
		// 
		// uploadedColumn
		// 
		this.uploadedColumn.HeaderText = StringResources.LookupString(1782659024);
		this.uploadedColumn.Name = StringResources.LookupString(1782659009);
		this.uploadedColumn.ReadOnly = true;
		this.uploadedColumn.Width = 63;
		// 
		// wastedColumn
		// 
		this.wastedColumn.HeaderText = StringResources.LookupString(1782658861);
		this.wastedColumn.Name = StringResources.LookupString(1782658842);
		this.wastedColumn.ReadOnly = true;
		this.wastedColumn.Width = 63;
		// 
		// ratioColumn
		// 
		this.ratioColumn.HeaderText = StringResources.LookupString(1782658816);
		this.ratioColumn.Name = StringResources.LookupString(1782658933);
		this.ratioColumn.ReadOnly = true;
		this.ratioColumn.Width = 74;
		// 
		// progressColumn
		// 
		this.progressColumn.HeaderText = StringResources.LookupString(1782658911);
		this.progressColumn.Name = StringResources.LookupString(1782658894);
		this.progressColumn.ReadOnly = true;
		this.progressColumn.Width = 69;
		// 
		// announceLabel
		// 
		this.announceLabel.AutoSize = true;
		this.announceLabel.Location = new System.Drawing.Point(12, 12);
		this.announceLabel.Name = StringResources.LookupString(1782699646);
		this.announceLabel.Size = new System.Drawing.Size(80, 13);
		this.announceLabel.TabIndex = 3;
		this.announceLabel.Text = StringResources.LookupString(1782658741);
		// 
		// peerLabel
		// 
		this.peerLabel.AutoSize = true;
		this.peerLabel.Location = new System.Drawing.Point(12, 165);
		this.peerLabel.Name = StringResources.LookupString(1782690173);
		this.peerLabel.Size = new System.Drawing.Size(34, 13);
		this.peerLabel.TabIndex = 4;
		this.peerLabel.Text = StringResources.LookupString(1782658718);
		// 
		// closeButton
		// 
		this.closeButton.Location = new System.Drawing.Point(666, 21);
		this.closeButton.Name = StringResources.LookupString(1782661934);
		this.closeButton.Size = new System.Drawing.Size(71, 27);
		this.closeButton.TabIndex = 5;
		this.closeButton.Text = StringResources.LookupString(1782658698);
		this.closeButton.UseVisualStyleBackColor = true;
		this.closeButton.Click += new System.EventHandler(this.OnCloseClick);
		// 
		// urlColumn
		// 
		this.urlColumn.HeaderText = StringResources.LookupString(1782658695);
		this.urlColumn.Name = StringResources.LookupString(1782658792);
		this.urlColumn.ReadOnly = true;
		this.urlColumn.Width = 97;
		// 
		// announceProgressColumn
		// 
		this.announceProgressColumn.HeaderText = StringResources.LookupString(1782658783);
		this.announceProgressColumn.Name = StringResources.LookupString(1782658620);
		this.announceProgressColumn.ReadOnly = true;
		this.announceProgressColumn.Width = 106;
		// 
		// seedCountColumn
		// 
		this.seedCountColumn.HeaderText = StringResources.LookupString(1782658585);
		this.seedCountColumn.Name = StringResources.LookupString(1782658570);
		this.seedCountColumn.ReadOnly = true;
		this.seedCountColumn.Width = 74;
		// 
		// messageColumn
		// 
		this.messageColumn.HeaderText = StringResources.LookupString(1782658674);
		this.messageColumn.Name = StringResources.LookupString(1782658671);
		this.messageColumn.ReadOnly = true;
		this.messageColumn.Width = 52;
		// 
		// ConnectionMonitorForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(759, 467);
		this.Controls.Add(this.closeButton);
		this.Controls.Add(this.peerLabel);
		this.Controls.Add(this.announceLabel);
		this.Controls.Add(this.peerGrid);
		this.Controls.Add(this.announceGrid);
		this.Name = StringResources.LookupString(1782658653);
		this.Text = StringResources.LookupString(1782658638);
		((System.ComponentModel.ISupportInitialize)(this.announceGrid)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.peerGrid)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
}
