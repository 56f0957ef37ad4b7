using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data.Common;

/// <summary>
/// This control allows the user to view difference between two file versions 
/// </summary>
internal sealed partial class VersionCompareControl : System.Windows.Forms.UserControl
{
    /// <summary>
    /// The first wave viewer
    /// </summary>
    private SequenceEditor waveViewer1;

    /// <summary>
    /// The second wave viewer
    /// </summary>
    private SequenceEditor waveViewer2;

    /// <summary>
    /// The first compared version
    /// </summary>
    private LyricsDocument firstDocument;

    /// <summary>
    /// The second compared version
    /// </summary>
    private LyricsDocument secondDocument;

    /// <summary>
    /// The toolStripStatusLabel1 from the parent form
    /// </summary>
    /// <remarks>Used to describe the status of the application</remarks>
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;

    /// <summary>
    /// Mapping of versions where the key is a version and the value is the version on which it is based.
    /// </summary>
    private System.Collections.Generic.SortedList<int, int> revisions;

    private System.Resources.ResourceManager resources;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label paragraphCompareLabel;
    private System.Windows.Forms.GroupBox versionCompareGroupBox;
    private System.Windows.Forms.Label bottomLabel;
    private System.Windows.Forms.Label topLabel;
    private System.Windows.Forms.GroupBox texCompareGroupBox;
    private System.Windows.Forms.ComboBox comboBox1;
    private System.Windows.Forms.ComboBox comboBox2;
    private System.Windows.Forms.Label secondLabel;
    private System.Windows.Forms.Label firstLabel;
    private System.Windows.Forms.Button diffButton;
    private System.Windows.Forms.Label ttsText;
    private System.Windows.Forms.Panel waveViewPanel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox uttCheckBox;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label ttsLabel;
    private System.Windows.Forms.Label textLabel;
    private System.Windows.Forms.TreeView treeView1;
    private System.Windows.Forms.DataGridView voteInfoDataGrid;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ContextMenuStrip voteInfoContextMenuStrip;
    private System.Windows.Forms.ToolStripMenuItem applyTextVersionToolAppliedMenuItem;
    private System.Windows.Forms.ToolStripMenuItem applySoundVersionToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem voteResultsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem compareToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem loadVoteResultsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem showVersionsToolStripMenuItem;
    private System.Windows.Forms.Label alignmentLabel;
    private System.Windows.Forms.Label alignmentCompareLabel;
    private System.Windows.Forms.DataGridView alignmentDataGridView;
    private System.Windows.Forms.DataGridViewTextBoxColumn item1Column;
    private System.Windows.Forms.DataGridViewTextBoxColumn item2Column;
    private System.Windows.Forms.DataGridViewTextBoxColumn itemDifferenceErrorColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn VersionColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn UserNameColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn VoteDateColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn NumberOfVotesColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn AverageScoreColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn BaseVersionColumn;

    /// <summary>
    /// Initializes this control
    /// </summary>
    internal VersionCompareControl()
    {
        this.waveViewer1 = new SequenceEditor();
        this.waveViewer2 = new SequenceEditor();
        this.InitializeComponent();

        // Do not support RTL. Forcing users to read text LTR.     
        this.voteInfoDataGrid.RightToLeft = RightToLeft.No;
        this.alignmentDataGridView.RightToLeft = RightToLeft.No;

        this.resources = new System.Resources.ResourceManager(
                StringResources.LookupString(1782665481),
                System.Reflection.Assembly.GetExecutingAssembly());
    }

    internal void ClearAll()
    {
        this.treeView1.Nodes.Clear();
        this.voteInfoDataGrid.Rows.Clear();
        this.alignmentDataGridView.Rows.Clear();
    }

    internal void ApplyResources()
    {
        System.Resources.ResourceManager resources
            = new System.Resources.ResourceManager(typeof(VersionCompareControl));

        foreach (System.Reflection.FieldInfo field in this.GetType().GetFields(
            System.Reflection.BindingFlags.NonPublic
            | System.Reflection.BindingFlags.Instance
            | System.Reflection.BindingFlags.Public))
        {
            if (typeof(System.Windows.Forms.Label) == field.FieldType)
            {
                System.Windows.Forms.Label label
                    = (System.Windows.Forms.Label)field.GetValue(this);

                string labelText = resources.GetString(field.Name + ".Text");

                if (labelText != null && labelText.Length > 0)
                {
                    label.Text = labelText;
                }
            }

            if (typeof(System.Windows.Forms.GroupBox) == field.FieldType)
            {
                System.Windows.Forms.GroupBox box
                    = (System.Windows.Forms.GroupBox)field.GetValue(this);

                box.Text = resources.GetString(field.Name + ".Text");
            }

            if (typeof(System.Windows.Forms.CheckBox) == field.FieldType)
            {
                System.Windows.Forms.CheckBox check
                    = (System.Windows.Forms.CheckBox)field.GetValue(this);

                check.Text = resources.GetString(field.Name + ".Text");
            }

            if (typeof(System.Windows.Forms.Button) == field.FieldType)
            {
                System.Windows.Forms.Button button
                    = (System.Windows.Forms.Button)field.GetValue(this);

                button.Text = resources.GetString(field.Name + ".Text");
            }

            if (typeof(System.Windows.Forms.ToolStripMenuItem) == field.FieldType)
            {
                System.Windows.Forms.ToolStripMenuItem item
                    = (System.Windows.Forms.ToolStripMenuItem)field.GetValue(this);

                item.Text = resources.GetString(field.Name + ".Text");
            }
        }

        foreach (System.Windows.Forms.DataGridViewColumn col in this.voteInfoDataGrid.Columns)
        {
            col.HeaderText = resources.GetString(col.Name + ".HeaderText");
        }

        foreach (System.Windows.Forms.DataGridViewColumn col in this.alignmentDataGridView.Columns)
        {
            col.HeaderText = resources.GetString(col.Name + ".HeaderText");
        }
    }

    internal void LoadScoreMap(System.Collections.Generic.List<System.Xml.XmlElement> voteList,
        bool groupped)
    {
        if (this.revisions == null)
        {
            this.revisions = new System.Collections.Generic.SortedList<int, int>(10);
        }
        else
        {
            this.revisions.Clear();
        }

        // Keys are versions and values are the versions they are based on.
        if (AppState.versionNodes != null)
        {
            foreach (System.Xml.XmlElement element in voteList)
            {
                this.revisions.Add(
                    int.Parse(element.Attributes[StringResources.LookupString(1782687552)].Value),
                    int.Parse(element.Attributes[StringResources.LookupString(1782663675)].Value));
            }
        }

        if (!this.Enabled)
        {
            this.Enabled = true;
        }
    }

    internal void BuildMatchRows(
        SubtitleLine[] ttsList, SubtitleLine[] selections, bool groupped)
    {
        System.Collections.Generic.List<MatchRow> ttsIndexes
            = new System.Collections.Generic.List<MatchRow>(ttsList.Length);
        int ttsIndex;
        string tts;
        double diff;
        int maxIndex;
        int index;
        double sum;
        for (ttsIndex = 0; ttsIndex < ttsList.Length; ttsIndex++)
        {
            if (groupped)
            {
                diff = double.MinValue;
                maxIndex = 0;
                for (index = 0; index < selections.Length; index++)
                {
                    if (selections[index].StartTime() > ttsList[ttsIndex].EndTime())
                    {
                        break;
                    }

                    sum = ttsList[ttsIndex].OverlapWith(selections[index]);
                    if (sum > diff)
                    {
                        diff = sum;
                        maxIndex = index;
                    }
                }

                tts = ttsList[ttsIndex].DifferenceFrom(selections[maxIndex]);
                if (tts.Length > 0)
                {
                    ttsIndexes.Add(new MatchRow(ttsIndex, maxIndex, tts));
                }
            }
            else
            {
                for (index = 0; index < selections.Length; index++)
                {
                    if (selections[index].StartTime() > ttsList[ttsIndex].EndTime())
                    {
                        break;
                    }

                    if (ttsList[ttsIndex].OverlapWith(selections[index]) > 0.02)
                    {
                        tts = ttsList[ttsIndex].DifferenceFrom(selections[index]);
                        if (tts.Length > 0)
                        {
                            ttsIndexes.Add(new MatchRow(ttsIndex, index, tts));
                        }
                    }
                }
            }
        }

        this.alignmentDataGridView.Rows.Clear();
        DataGridViewRow row;
        foreach (MatchRow ttsIdx in ttsIndexes)
        {
            row = new DataGridViewRow();
            row.CreateCells(this.alignmentDataGridView);
            row.Cells[0].Value = ttsIdx.GetFirstIndex();
            row.Cells[1].Value = ttsIdx.GetSecondIndex();
            row.Cells[2].Value = ttsIdx.GetDifference();
            this.alignmentDataGridView.Rows.Add(row);
        }

        ttsIndexes.TrimExcess();
    }

    /// <summary>
    /// Sets the given toolstrip label as this control's toolstrip.
    /// </summary>
    /// <param name="toolStripStatusLabel1">The label to replace this control's label</param>
    internal void SetStatusLabel(System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1)
    {
        this.toolStripStatusLabel1 = toolStripStatusLabel1;
    }

    private void onButton1_Click(object sender, System.EventArgs e)
    {
        if (this.comboBox1.SelectedItem == null || this.comboBox2.SelectedItem == null)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782669846));
            return;
        }

        int firstLineIndex = int.Parse(this.comboBox2.SelectedItem.ToString());
        waveViewer1.DisplayStep(
            this.firstDocument.GetLines()[firstLineIndex],
            firstLineIndex);

        int secondLineIndex = int.Parse(this.comboBox1.SelectedItem.ToString());
        waveViewer2.DisplayStep(
            this.secondDocument.GetLines()[secondLineIndex],
            secondLineIndex);

        this.waveViewer2.SetReadOnly(true);
        this.waveViewer1.SetReadOnly(true);

        this.ttsText.Text
            = this.firstDocument.GetLines()[firstLineIndex].DifferenceFrom(this.secondDocument.GetLines()[secondLineIndex]);
    }

    private void onUttCheckBoxChanged(object sender, System.EventArgs e)
    {
        if (this.uttCheckBox.Checked)
        {
            this.onCompareClick(null, null);
        }
        else
        {
            this.onCompareClick(null, null);
        }
    }

    private System.Windows.Forms.TreeNode findNode(System.Windows.Forms.TreeView view, string text)
    {
        foreach (System.Windows.Forms.TreeNode node in view.Nodes)
        {
            if (node.Text.Equals(text))
            {
                return node;
            }

            System.Windows.Forms.TreeNode result = findNode(node, text);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    private System.Windows.Forms.TreeNode findNode(System.Windows.Forms.TreeNode node, string text)
    {
        foreach (System.Windows.Forms.TreeNode subNode in node.Nodes)
        {
            if (subNode.Text.Equals(text))
            {
                return subNode;
            }

            System.Windows.Forms.TreeNode result = findNode(subNode, text);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    private void showTree(System.Collections.Generic.SortedList<int, int> revisions)
    {
        treeView1.Nodes.Clear();

        if (revisions != null && revisions.Count > 0)
        {
            treeView1.Nodes.Add(StringResources.LookupString(1782687584));
            foreach (int version in revisions.Keys)
            {
                int parentVersion = revisions[version];
                if (parentVersion >= 1)
                {
                    TreeNode parentNode = this.findNode(treeView1, parentVersion.ToString());
                    TreeNode versionNode = this.findNode(treeView1, version.ToString());
                    if (versionNode == null)
                    {
                        parentNode.Nodes.Add(version.ToString());
                    }
                }
            }
        }
    }

    internal void OnLoadVersionsClick(object sender, System.EventArgs e)
    {
        if (AppState.selectedIndex < 0)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782669941));
            return;
        }

        if (!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)this.FindForm()))
        {
            System.Windows.Forms.MessageBox.Show(this.resources.GetString(StringResources.LookupString(1782676015)));
            return;
        }

        this.voteInfoDataGrid.Rows.Clear();
        var fileVersionService = new AudioText.FileVersionService.FileVersionService();
        fileVersionService.CookieContainer = AppState.cookieJar;
        try
        {
            AudioText.FileVersionService.VersionAverageScoreNumberOfVotesParentVersionUserid[] versions
                = fileVersionService.GetVoteNumberScoreOfAllVersions(AppState.selectedIndex);
            System.Collections.Generic.SortedList<int, int> parents
                = new System.Collections.Generic.SortedList<int, int>(10);
            DataGridViewRow row;
            int version;
            string voteDate;
            string userName;
            foreach (AudioText.FileVersionService.VersionAverageScoreNumberOfVotesParentVersionUserid info in versions)
            {
                row = new DataGridViewRow();
                row.CreateCells(this.voteInfoDataGrid);
                row.Cells[0].Value = info.Version;
                version = (int)row.Cells[0].Value;
                voteDate = string.Empty;
                userName = string.Empty;
                if (version == 1)
                {
                    voteDate = StringResources.LookupString(1782674105);
                    userName = AppState.rootName;
                }
                else if (AppState.versionNodes != null && AppState.versionNodes.Count > 0)
                {
                    foreach (System.Xml.XmlElement element in AppState.versionNodes)
                    {
                        if (version == int.Parse(element.Attributes[StringResources.LookupString(1782687552)].Value))
                        {
                            voteDate = element.Attributes[StringResources.LookupString(1782667739)].Value;
                            userName = element.Attributes[StringResources.LookupString(1782685885)].Value;
                            break;
                        }
                    }
                }

                parents.Add(version, info.ParentVersion);
                this.addVersionRow(version, userName, voteDate, info.NumberOfVotes, info.AverageScore, info.ParentVersion);
            }

            this.voteInfoDataGrid.RightToLeft = RightToLeft.No;
            this.showTree(parents);
        }
        catch (System.Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }

        this.alignmentLabel.Visible = true;
        this.alignmentCompareLabel.Visible = false;
    }

    private void onCompareClick(object sender, System.EventArgs e)
    {
        if (this.voteInfoDataGrid.SelectedRows.Count != 2)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782669898));
            return;
        }

        int firstVersion = (int)this.voteInfoDataGrid.SelectedRows[0].Cells[StringResources.LookupString(1782674171)].Value;
        int secondVersion = (int)this.voteInfoDataGrid.SelectedRows[1].Cells[StringResources.LookupString(1782674171)].Value;
        this.alignmentDataGridView.Columns[0].HeaderText = appendVersion(this.alignmentDataGridView.Columns[0].HeaderText, firstVersion);
        this.alignmentDataGridView.Columns[1].HeaderText = appendVersion(this.alignmentDataGridView.Columns[1].HeaderText, secondVersion);
        this.secondLabel.Text = appendVersion(this.secondLabel.Text, firstVersion);
        this.firstLabel.Text = appendVersion(this.firstLabel.Text, secondVersion);
        this.topLabel.Text = appendVersion(this.topLabel.Text, firstVersion);
        this.bottomLabel.Text = appendVersion(this.bottomLabel.Text, secondVersion);

        if (!this.isKnownVersion(firstVersion))
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782652304));
            return;
        }

        if (!this.isKnownVersion(secondVersion))
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782652377));
            return;
        }

        if (AppState.cachedValue == null)
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                this.toolStripStatusLabel1.Text = StringResources.LookupString(1782652206);
                AppState.cachedValue = AudioConverter.Load(AppState.sourceOrigin, 8000);
            }
            catch (System.Exception ex)
            {
                Logger.Error(StringResources.LookupString(1782701141), ex);
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                this.toolStripStatusLabel1.Text = StringResources.LookupString(1782666016);
                this.Cursor = System.Windows.Forms.Cursors.Arrow;
            }
        }

        System.Xml.XmlElement firstElement = PatchXmlCodec.ResolveElementAt(firstVersion, AppState.versionNodes, AppState.versionNames);
        System.Xml.XmlElement secondElement = PatchXmlCodec.ResolveElementAt(secondVersion, AppState.versionNodes, AppState.versionNames);
        this.firstDocument = new LyricsDocument(firstElement);
        this.secondDocument = new LyricsDocument(secondElement);

        System.Text.StringBuilder report = new System.Text.StringBuilder(50);
        System.Xml.XmlElement firstInfo = (System.Xml.XmlElement)firstElement.GetElementsByTagName(StringResources.LookupString(1782665814))[0];
        System.Xml.XmlElement secondInfo = (System.Xml.XmlElement)secondElement.GetElementsByTagName(StringResources.LookupString(1782665814))[0];
        if (firstInfo != null && secondInfo != null)
        {
            string firstValue = firstInfo.Attributes[StringResources.LookupString(1782665792)].Value;
            string secondValue = secondInfo.Attributes[StringResources.LookupString(1782665792)].Value;
            if (!secondValue.Equals(firstValue))
            {
                report.Append(StringResources.LookupString(1782652181)).Append(StringResources.LookupString(1782652269)).Append(firstValue);
                report.Append(StringResources.LookupString(1782652252)).Append(secondValue).Append('\n');
            }
        }
        else if (firstInfo != null && secondInfo == null)
        {
            string firstValue = firstInfo.Attributes[StringResources.LookupString(1782665792)].Value;
            if (firstValue != null && firstValue.Length != 0)
            {
                report.Append(StringResources.LookupString(1782652229)).Append(firstValue).Append(StringResources.LookupString(1782652066));
            }
        }
        else if (secondInfo != null && firstInfo == null)
        {
            string secondValue = secondInfo.Attributes[StringResources.LookupString(1782665792)].Value;
            if (secondValue != null && secondValue.Length != 0)
            {
                report.Append(StringResources.LookupString(1782652153)).Append(secondValue).Append(StringResources.LookupString(1782652134));
            }
        }

        this.ttsLabel.Text = report.ToString();
        this.firstDocument.ApplyTiming((AudioConverter)AppState.cachedValue);
        this.secondDocument.ApplyTiming((AudioConverter)AppState.cachedValue);

        this.comboBox1.Items.Clear();
        this.comboBox2.Items.Clear();
        for (int i = 0; i < this.secondDocument.GetLines().Length; i++)
        {
            this.comboBox1.Items.Add(i.ToString());
        }

        for (int i = 0; i < this.firstDocument.GetLines().Length; i++)
        {
            this.comboBox2.Items.Add(i.ToString());
        }

        this.BuildMatchRows(this.firstDocument.GetLines(), this.secondDocument.GetLines(), this.uttCheckBox.Checked);
        this.texCompareGroupBox.Visible = true;
    }

    private static string appendVersion(string text, int version)
    {
        if (text[text.Length - 1] == ')')
        {
            int open = text.IndexOf('(');
            return text.Substring(0, open + 2) + version + StringResources.LookupString(1782651965);
        }

        return text + StringResources.LookupString(1782651956) + version + StringResources.LookupString(1782651965);
    }

    private void onShowVersionsClick(object sender, System.EventArgs e)
    {
        if (AppState.selectedIndex < 0)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782669941));
            return;
        }

        this.voteInfoDataGrid.Rows.Clear();
        this.addVersionRow(1, AppState.rootName, StringResources.LookupString(1782674105), -1, -1f, 0);
        int version;
        string voteDate;
        string userName;
        foreach (System.Xml.XmlElement element in AppState.versionNodes)
        {
            version = int.Parse(element.Attributes[StringResources.LookupString(1782687552)].Value);
            voteDate = element.Attributes[StringResources.LookupString(1782667739)].Value;
            userName = element.Attributes[StringResources.LookupString(1782685885)].Value;
            this.addVersionRow(version, userName, voteDate, -1, -1f, int.Parse(element.Attributes[StringResources.LookupString(1782663675)].Value));
        }

        this.voteInfoDataGrid.RightToLeft = RightToLeft.No;
        this.showTree(this.revisions);
        this.alignmentLabel.Visible = false;
        this.alignmentCompareLabel.Visible = true;
    }

    private void addVersionRow(int version, string userName, string voteDate, int numberOfVotes, float averageScore, int parentVersion)
    {
        DataGridViewRow row = new DataGridViewRow();
        row.CreateCells(this.voteInfoDataGrid);
        row.Cells[0].Value = version;
        row.Cells[1].Value = userName;
        row.Cells[2].Value = voteDate;
        row.Cells[3].Value = numberOfVotes;
        if (numberOfVotes == -1)
        {
            row.Cells[3].ToolTipText = StringResources.LookupString(1782651950);
        }

        row.Cells[4].Value = averageScore;
        if (averageScore == -1f)
        {
            row.Cells[4].ToolTipText = StringResources.LookupString(1782651950);
        }

        row.Cells[5].Value = parentVersion;
        this.voteInfoDataGrid.Rows.Add(row);
    }

    private bool isKnownVersion(int version)
    {
        if (version == 1)
        {
            return true;
        }

        foreach (int revision in this.revisions.Keys)
        {
            if (version == revision)
            {
                return true;
            }

            if (revision > version)
            {
                return false;
            }
        }

        return false;
    }

    private void applyParagraphConfidence_click(object sender, System.EventArgs e)
    {
        if (this.voteInfoDataGrid.SelectedRows.Count != 1)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782651922));
            return;
        }

        int version = (int)this.voteInfoDataGrid.CurrentRow.Cells[StringResources.LookupString(1782674171)].Value;
        if (this.isKnownVersion(version))
        {
            MainForm form = (MainForm)this.FindForm();
            form.ShowDocumentEntry(version);
            return;
        }

        System.Windows.Forms.MessageBox.Show(
            StringResources.LookupString(1782652004) + version + StringResources.LookupString(1782651989));
    }

    private void applyTtsConfidence_clik(object sender, System.EventArgs e)
    {
        if (this.voteInfoDataGrid.SelectedRows.Count != 1)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782651922));
            return;
        }

        int version = (int)this.voteInfoDataGrid.CurrentRow.Cells[StringResources.LookupString(1782674171)].Value;
        if (this.isKnownVersion(version))
        {
            MainForm form = (MainForm)this.FindForm();
            form.SelectDocumentEntry(version);
            return;
        }

        System.Windows.Forms.MessageBox.Show(
            StringResources.LookupString(1782652004) + version + StringResources.LookupString(1782651989));
    }

    private void openVoteInfo_clik(object sender, System.EventArgs e)
    {
        if (this.voteInfoDataGrid.SelectedRows.Count != 1)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782651922));
            return;
        }

        var fileVersionService = new AudioText.FileVersionService.FileVersionService();
        fileVersionService.CookieContainer = AppState.cookieJar;
        try
        {
            AudioText.FileVersionService.VoteResult result = fileVersionService.GetVoteResult(
                            AppState.selectedIndex,
                            (int)this.voteInfoDataGrid.CurrentRow.Cells[StringResources.LookupString(1782674171)].Value);
            VoteResultDialog voteDialog = new VoteResultDialog(result, this.voteInfoDataGrid.CurrentRow, AppState.selectedIndex);
            voteDialog.Owner = this.FindForm();
            voteDialog.ShowDialog();
        }
        catch (System.Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782685802) + ex.Message);
        }
    }

    private void onParagraphSelected(object sender, System.EventArgs e)
    {
        if (this.alignmentDataGridView.CurrentRow == null)
        {
            return;
        }

        this.waveViewPanel.SuspendLayout();
        SequenceEditor oldWaveViewer = this.waveViewer1;
        this.waveViewer1 = new SequenceEditor();
        this.waveViewer1.Left = oldWaveViewer.Left;
        this.waveViewer1.Top = oldWaveViewer.Top;
        this.waveViewer1.SetReadOnly(true);
        int index = (int)this.alignmentDataGridView.SelectedRows[0].Cells[0].Value;
        this.waveViewer1.DisplayStep(
            this.firstDocument.GetLines()[index],
            index);
        this.waveViewPanel.Controls.Add(this.waveViewer1);
        oldWaveViewer.Dispose();

        oldWaveViewer = this.waveViewer2;
        this.waveViewer2 = new SequenceEditor();
        this.waveViewer2.Left = oldWaveViewer.Left;
        this.waveViewer2.Top = oldWaveViewer.Top;
        this.waveViewer2.SetReadOnly(true);
        index = (int)this.alignmentDataGridView.SelectedRows[0].Cells[1].Value;
        this.waveViewer2.DisplayStep(
            this.secondDocument.GetLines()[index],
            index);
        this.waveViewPanel.Controls.Add(this.waveViewer2);
        oldWaveViewer.Dispose();
        this.waveViewPanel.ResumeLayout();

        ttsText.Text = this.alignmentDataGridView.SelectedRows[0].Cells[2].Value.ToString();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.paragraphCompareLabel = new System.Windows.Forms.Label();
        this.versionCompareGroupBox = new System.Windows.Forms.GroupBox();
        this.waveViewPanel = new System.Windows.Forms.Panel();
        this.topLabel = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.bottomLabel = new System.Windows.Forms.Label();
        this.ttsText = new System.Windows.Forms.Label();
        this.texCompareGroupBox = new System.Windows.Forms.GroupBox();
        this.diffButton = new System.Windows.Forms.Button();
        this.comboBox1 = new System.Windows.Forms.ComboBox();
        this.comboBox2 = new System.Windows.Forms.ComboBox();
        this.secondLabel = new System.Windows.Forms.Label();
        this.firstLabel = new System.Windows.Forms.Label();
        this.uttCheckBox = new System.Windows.Forms.CheckBox();
        this.label1 = new System.Windows.Forms.Label();
        this.ttsLabel = new System.Windows.Forms.Label();
        this.textLabel = new System.Windows.Forms.Label();
        this.treeView1 = new System.Windows.Forms.TreeView();
        this.voteInfoDataGrid = new System.Windows.Forms.DataGridView();
        this.VersionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.UserNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.VoteDateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.NumberOfVotesColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.AverageScoreColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.BaseVersionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.voteInfoContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.loadVoteResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.showVersionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.applyTextVersionToolAppliedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.applySoundVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.voteResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.compareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.label4 = new System.Windows.Forms.Label();
        this.alignmentLabel = new System.Windows.Forms.Label();
        this.alignmentCompareLabel = new System.Windows.Forms.Label();
        this.alignmentDataGridView = new System.Windows.Forms.DataGridView();
        this.item1Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.item2Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.itemDifferenceErrorColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.versionCompareGroupBox.SuspendLayout();
        this.waveViewPanel.SuspendLayout();
        this.texCompareGroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.voteInfoDataGrid)).BeginInit();
        this.voteInfoContextMenuStrip.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.alignmentDataGridView)).BeginInit();
        this.SuspendLayout();
        // 
        // waveViewer1
        // 
        this.waveViewer1.Location = new System.Drawing.Point(1, 24);
        this.waveViewer1.Name = StringResources.LookupString(1782652840);
        this.waveViewer1.Size = new System.Drawing.Size(305, 110);
        this.waveViewer1.TabIndex = 0;
        // 
        // waveViewer2
        // 
        this.waveViewer2.Location = new System.Drawing.Point(0, 165);
        this.waveViewer2.Name = StringResources.LookupString(1782652837);
        this.waveViewer2.Size = new System.Drawing.Size(306, 114);
        this.waveViewer2.TabIndex = 1;
        // 
        // paragraphCompareLabel
        // 
        this.paragraphCompareLabel.AutoSize = true;
        this.paragraphCompareLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.paragraphCompareLabel.Location = new System.Drawing.Point(316, 202);
        this.paragraphCompareLabel.Name = "paragraphCompareLabel";
        this.paragraphCompareLabel.Size = new System.Drawing.Size(131, 12);
        this.paragraphCompareLabel.TabIndex = 2;
        this.paragraphCompareLabel.Text = StringResources.LookupString(1782652802);
        // 
        // versionCompareGroupBox
        // 
        this.versionCompareGroupBox.Controls.Add(this.waveViewPanel);
        this.versionCompareGroupBox.Location = new System.Drawing.Point(607, 19);
        this.versionCompareGroupBox.Name = "versionCompareGroupBox";
        this.versionCompareGroupBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.versionCompareGroupBox.Size = new System.Drawing.Size(333, 427);
        this.versionCompareGroupBox.TabIndex = 3;
        this.versionCompareGroupBox.TabStop = false;
        this.versionCompareGroupBox.Text = StringResources.LookupString(1782652876);
        // 
        // waveViewPanel
        // 
        this.waveViewPanel.AutoScroll = true;
        this.waveViewPanel.Controls.Add(this.topLabel);
        this.waveViewPanel.Controls.Add(this.label3);
        this.waveViewPanel.Controls.Add(this.bottomLabel);
        this.waveViewPanel.Controls.Add(this.waveViewer1);
        this.waveViewPanel.Controls.Add(this.ttsText);
        this.waveViewPanel.Controls.Add(this.waveViewer2);
        this.waveViewPanel.Location = new System.Drawing.Point(12, 18);
        this.waveViewPanel.Name = "waveViewPanel";
        this.waveViewPanel.Size = new System.Drawing.Size(306, 400);
        this.waveViewPanel.TabIndex = 6;
        // 
        // topLabel
        // 
        this.topLabel.AutoSize = true;
        this.topLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.topLabel.Location = new System.Drawing.Point(4, 6);
        this.topLabel.Name = "topLabel";
        this.topLabel.Size = new System.Drawing.Size(101, 12);
        this.topLabel.TabIndex = 2;
        this.topLabel.Text = StringResources.LookupString(1782652681);
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.label3.Location = new System.Drawing.Point(2, 294);
        this.label3.Name = StringResources.LookupString(1782661473);
        this.label3.Size = new System.Drawing.Size(137, 12);
        this.label3.TabIndex = 4;
        this.label3.Text = StringResources.LookupString(1782652777);
        // 
        // bottomLabel
        // 
        this.bottomLabel.AutoSize = true;
        this.bottomLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.bottomLabel.Location = new System.Drawing.Point(4, 146);
        this.bottomLabel.Name = "bottomLabel";
        this.bottomLabel.Size = new System.Drawing.Size(101, 12);
        this.bottomLabel.TabIndex = 4;
        this.bottomLabel.Text = StringResources.LookupString(1782652592);
        // 
        // ttsText
        // 
        this.ttsText.BackColor = System.Drawing.Color.White;
        this.ttsText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.ttsText.Location = new System.Drawing.Point(0, 313);
        this.ttsText.Name = "ttsText";
        this.ttsText.Size = new System.Drawing.Size(306, 87);
        this.ttsText.TabIndex = 4;
        // 
        // texCompareGroupBox
        // 
        this.texCompareGroupBox.Controls.Add(this.diffButton);
        this.texCompareGroupBox.Controls.Add(this.comboBox1);
        this.texCompareGroupBox.Controls.Add(this.comboBox2);
        this.texCompareGroupBox.Controls.Add(this.secondLabel);
        this.texCompareGroupBox.Controls.Add(this.firstLabel);
        this.texCompareGroupBox.Location = new System.Drawing.Point(18, 366);
        this.texCompareGroupBox.Name = "texCompareGroupBox";
        this.texCompareGroupBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.texCompareGroupBox.Size = new System.Drawing.Size(285, 87);
        this.texCompareGroupBox.TabIndex = 5;
        this.texCompareGroupBox.TabStop = false;
        this.texCompareGroupBox.Text = StringResources.LookupString(1782652661);
        this.texCompareGroupBox.Visible = false;
        // 
        // diffButton
        // 
        this.diffButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.diffButton.Location = new System.Drawing.Point(169, 59);
        this.diffButton.Name = "diffButton";
        this.diffButton.Size = new System.Drawing.Size(80, 24);
        this.diffButton.TabIndex = 5;
        this.diffButton.Text = StringResources.LookupString(1782652476);
        this.diffButton.UseVisualStyleBackColor = true;
        this.diffButton.Click += new System.EventHandler(this.onButton1_Click);
        // 
        // comboBox1
        // 
        this.comboBox1.FormattingEnabled = true;
        this.comboBox1.Location = new System.Drawing.Point(143, 36);
        this.comboBox1.Name = "comboBox1";
        this.comboBox1.Size = new System.Drawing.Size(106, 20);
        this.comboBox1.TabIndex = 0;
        // 
        // comboBox2
        // 
        this.comboBox2.FormattingEnabled = true;
        this.comboBox2.Location = new System.Drawing.Point(12, 36);
        this.comboBox2.Name = "comboBox2";
        this.comboBox2.Size = new System.Drawing.Size(110, 20);
        this.comboBox2.TabIndex = 0;
        // 
        // secondLabel
        // 
        this.secondLabel.AutoSize = true;
        this.secondLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.secondLabel.Location = new System.Drawing.Point(8, 17);
        this.secondLabel.Name = "secondLabel";
        this.secondLabel.Size = new System.Drawing.Size(101, 12);
        this.secondLabel.TabIndex = 1;
        this.secondLabel.Text = StringResources.LookupString(1782652420);
        // 
        // firstLabel
        // 
        this.firstLabel.AutoSize = true;
        this.firstLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.firstLabel.Location = new System.Drawing.Point(146, 18);
        this.firstLabel.Name = "firstLabel";
        this.firstLabel.Size = new System.Drawing.Size(101, 12);
        this.firstLabel.TabIndex = 3;
        this.firstLabel.Text = StringResources.LookupString(1782652501);
        // 
        // uttCheckBox
        // 
        this.uttCheckBox.AutoSize = true;
        this.uttCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.uttCheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.uttCheckBox.Location = new System.Drawing.Point(319, 361);
        this.uttCheckBox.Name = "uttCheckBox";
        this.uttCheckBox.Size = new System.Drawing.Size(156, 16);
        this.uttCheckBox.TabIndex = 6;
        this.uttCheckBox.Text = StringResources.LookupString(1782651293);
        this.uttCheckBox.UseVisualStyleBackColor = true;
        this.uttCheckBox.CheckedChanged += new System.EventHandler(this.onUttCheckBoxChanged);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.label1.Location = new System.Drawing.Point(316, 382);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(53, 12);
        this.label1.TabIndex = 4;
        this.label1.Text = StringResources.LookupString(1782651347);
        // 
        // ttsLabel
        // 
        this.ttsLabel.BackColor = System.Drawing.Color.White;
        this.ttsLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.ttsLabel.Location = new System.Drawing.Point(319, 402);
        this.ttsLabel.Name = "ttsLabel";
        this.ttsLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.ttsLabel.Size = new System.Drawing.Size(277, 50);
        this.ttsLabel.TabIndex = 7;
        // 
        // textLabel
        // 
        this.textLabel.AutoSize = true;
        this.textLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.textLabel.Location = new System.Drawing.Point(15, 202);
        this.textLabel.Name = "textLabel";
        this.textLabel.Size = new System.Drawing.Size(53, 12);
        this.textLabel.TabIndex = 9;
        this.textLabel.Text = StringResources.LookupString(1782651139);
        // 
        // treeView1
        // 
        this.treeView1.Location = new System.Drawing.Point(18, 220);
        this.treeView1.Name = "treeView1";
        this.treeView1.Size = new System.Drawing.Size(285, 136);
        this.treeView1.TabIndex = 8;
        // 
        // voteInfoDataGrid
        // 
        this.voteInfoDataGrid.AllowUserToAddRows = false;
        this.voteInfoDataGrid.AllowUserToDeleteRows = false;
        this.voteInfoDataGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        this.voteInfoDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.VersionColumn,
        this.UserNameColumn,
        this.VoteDateColumn,
        this.NumberOfVotesColumn,
        this.AverageScoreColumn,
        this.BaseVersionColumn});
        this.voteInfoDataGrid.ContextMenuStrip = this.voteInfoContextMenuStrip;
        this.voteInfoDataGrid.Location = new System.Drawing.Point(18, 31);
        this.voteInfoDataGrid.Name = StringResources.LookupString(1782694944);
        this.voteInfoDataGrid.ReadOnly = true;
        this.voteInfoDataGrid.RowTemplate.Height = 23;
        this.voteInfoDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.voteInfoDataGrid.Size = new System.Drawing.Size(578, 165);
        this.voteInfoDataGrid.TabIndex = 10;
        // 
        // VersionColumn
        // 
        this.VersionColumn.HeaderText = StringResources.LookupString(1782674171);
        this.VersionColumn.Name = StringResources.LookupString(1782674171);
        this.VersionColumn.ReadOnly = true;
        // 
        // UserNameColumn
        // 
        this.UserNameColumn.HeaderText = StringResources.LookupString(1782651231);
        this.UserNameColumn.Name = "UserNameColumn";
        this.UserNameColumn.ReadOnly = true;
        // 
        // VoteDateColumn
        // 
        this.VoteDateColumn.HeaderText = StringResources.LookupString(1782700939);
        this.VoteDateColumn.Name = StringResources.LookupString(1782700939);
        this.VoteDateColumn.ReadOnly = true;
        // 
        // NumberOfVotesColumn
        // 
        this.NumberOfVotesColumn.HeaderText = StringResources.LookupString(1782651060);
        this.NumberOfVotesColumn.Name = "NumberOfVotesColumn";
        this.NumberOfVotesColumn.ReadOnly = true;
        // 
        // AverageScoreColumn
        // 
        this.AverageScoreColumn.HeaderText = StringResources.LookupString(1782672420);
        this.AverageScoreColumn.Name = "AverageScoreColumn";
        this.AverageScoreColumn.ReadOnly = true;
        // 
        // BaseVersionColumn
        // 
        this.BaseVersionColumn.HeaderText = StringResources.LookupString(1782651033);
        this.BaseVersionColumn.Name = "BaseVersionColumn";
        this.BaseVersionColumn.ReadOnly = true;
        // 
        // voteInfoContextMenuStrip
        // 
        this.voteInfoContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.loadVoteResultsToolStripMenuItem,
        this.showVersionsToolStripMenuItem,
        this.applyTextVersionToolAppliedMenuItem,
        this.applySoundVersionToolStripMenuItem,
        this.voteResultsToolStripMenuItem,
        this.compareToolStripMenuItem});
        this.voteInfoContextMenuStrip.Name = "contextMenuStrip1";
        this.voteInfoContextMenuStrip.Size = new System.Drawing.Size(171, 136);
        // 
        // loadVoteResultsToolStripMenuItem
        // 
        this.loadVoteResultsToolStripMenuItem.Name = StringResources.LookupString(1782651120);
        this.loadVoteResultsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
        this.loadVoteResultsToolStripMenuItem.Text = StringResources.LookupString(1782651090);
        this.loadVoteResultsToolStripMenuItem.Click += new System.EventHandler(this.OnLoadVersionsClick);
        // 
        // showVersionsToolStripMenuItem
        // 
        this.showVersionsToolStripMenuItem.Name = StringResources.LookupString(1782651079);
        this.showVersionsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
        this.showVersionsToolStripMenuItem.Text = StringResources.LookupString(1782650910);
        this.showVersionsToolStripMenuItem.Click += new System.EventHandler(this.onShowVersionsClick);
        // 
        // applyTextVersionToolAppliedMenuItem
        // 
        this.applyTextVersionToolAppliedMenuItem.Name = "applyTextVersionToolAppliedMenuItem";
        this.applyTextVersionToolAppliedMenuItem.Size = new System.Drawing.Size(170, 22);
        this.applyTextVersionToolAppliedMenuItem.Text = StringResources.LookupString(1782689436);
        this.applyTextVersionToolAppliedMenuItem.Click += new System.EventHandler(this.applyParagraphConfidence_click);
        // 
        // applySoundVersionToolStripMenuItem
        // 
        this.applySoundVersionToolStripMenuItem.Name = "applySoundVersionToolStripMenuItem";
        this.applySoundVersionToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
        this.applySoundVersionToolStripMenuItem.Text = StringResources.LookupString(1782666259);
        this.applySoundVersionToolStripMenuItem.Click += new System.EventHandler(this.applyTtsConfidence_clik);
        // 
        // voteResultsToolStripMenuItem
        // 
        this.voteResultsToolStripMenuItem.Name = "voteResultsToolStripMenuItem";
        this.voteResultsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
        this.voteResultsToolStripMenuItem.Text = StringResources.LookupString(1782688175);
        this.voteResultsToolStripMenuItem.Click += new System.EventHandler(this.openVoteInfo_clik);
        // 
        // compareToolStripMenuItem
        // 
        this.compareToolStripMenuItem.Name = "compareToolStripMenuItem";
        this.compareToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
        this.compareToolStripMenuItem.Text = StringResources.LookupString(1782650959);
        this.compareToolStripMenuItem.Click += new System.EventHandler(this.onCompareClick);
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.label4.Location = new System.Drawing.Point(19, 12);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(329, 12);
        this.label4.TabIndex = 11;
        this.label4.Text = StringResources.LookupString(1782651821);
        // 
        // alignmentLabel
        // 
        this.alignmentLabel.AutoSize = true;
        this.alignmentLabel.ForeColor = System.Drawing.SystemColors.HotTrack;
        this.alignmentLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.alignmentLabel.Location = new System.Drawing.Point(505, 12);
        this.alignmentLabel.Name = "alignmentLabel";
        this.alignmentLabel.Size = new System.Drawing.Size(29, 12);
        this.alignmentLabel.TabIndex = 12;
        this.alignmentLabel.Text = StringResources.LookupString(1782651706);
        this.alignmentLabel.Visible = false;
        // 
        // alignmentCompareLabel
        // 
        this.alignmentCompareLabel.AutoSize = true;
        this.alignmentCompareLabel.ForeColor = System.Drawing.SystemColors.HotTrack;
        this.alignmentCompareLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.alignmentCompareLabel.Location = new System.Drawing.Point(541, 12);
        this.alignmentCompareLabel.Name = "alignmentCompareLabel";
        this.alignmentCompareLabel.Size = new System.Drawing.Size(53, 12);
        this.alignmentCompareLabel.TabIndex = 12;
        this.alignmentCompareLabel.Text = StringResources.LookupString(1782651700);
        this.alignmentCompareLabel.Visible = false;
        // 
        // alignmentDataGridView
        // 
        this.alignmentDataGridView.AllowUserToAddRows = false;
        this.alignmentDataGridView.AllowUserToDeleteRows = false;
        this.alignmentDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        this.alignmentDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.alignmentDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.item1Column,
        this.item2Column,
        this.itemDifferenceErrorColumn});
        this.alignmentDataGridView.Location = new System.Drawing.Point(322, 220);
        this.alignmentDataGridView.MultiSelect = false;
        this.alignmentDataGridView.Name = "alignmentDataGridView";
        this.alignmentDataGridView.RowTemplate.Height = 23;
        this.alignmentDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.alignmentDataGridView.Size = new System.Drawing.Size(274, 136);
        this.alignmentDataGridView.TabIndex = 13;
        this.alignmentDataGridView.DoubleClick += new System.EventHandler(this.onParagraphSelected);
        // 
        // item1Column
        // 
        this.item1Column.HeaderText = StringResources.LookupString(1782651669);
        this.item1Column.Name = "item1Column";
        this.item1Column.ReadOnly = true;
        // 
        // item2Column
        // 
        this.item2Column.HeaderText = StringResources.LookupString(1782651745);
        this.item2Column.Name = "item2Column";
        this.item2Column.ReadOnly = true;
        // 
        // itemDifferenceErrorColumn
        // 
        this.itemDifferenceErrorColumn.HeaderText = StringResources.LookupString(1782651581);
        this.itemDifferenceErrorColumn.Name = StringResources.LookupString(1782651581);
        this.itemDifferenceErrorColumn.ReadOnly = true;
        this.itemDifferenceErrorColumn.Visible = false;
        // 
        // VersionCompareControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.alignmentDataGridView);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.treeView1);
        this.Controls.Add(this.alignmentLabel);
        this.Controls.Add(this.alignmentCompareLabel);
        this.Controls.Add(this.texCompareGroupBox);
        this.Controls.Add(this.voteInfoDataGrid);
        this.Controls.Add(this.ttsLabel);
        this.Controls.Add(this.uttCheckBox);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.textLabel);
        this.Controls.Add(this.versionCompareGroupBox);
        this.Controls.Add(this.paragraphCompareLabel);
        this.Name = "VersionCompareControl";
        this.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.Size = new System.Drawing.Size(950, 465);
        this.versionCompareGroupBox.ResumeLayout(false);
        this.waveViewPanel.ResumeLayout(false);
        this.waveViewPanel.PerformLayout();
        this.texCompareGroupBox.ResumeLayout(false);
        this.texCompareGroupBox.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.voteInfoDataGrid)).EndInit();
        this.voteInfoContextMenuStrip.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.alignmentDataGridView)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #region Match row

    private sealed partial class MatchRow
    {
        private int firstIndex;
        private int secondIndex;
        private string description;
        private string difference;

        internal MatchRow(int firstIndex, int secondIndex, string difference)
        {
            this.firstIndex = firstIndex;
            this.secondIndex = secondIndex;
            this.description = "i:" + firstIndex + " j:" + secondIndex + " ttsEdit:";
            this.difference = difference;
        }

        public override string ToString()
        {
            int index = this.GetFirstIndex();
            return index.ToString() + StringResources.LookupString(1782702016) + this.GetSecondIndex().ToString();
        }
    }
    #endregion
}
