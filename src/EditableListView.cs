/*
 * Builds a table of editable segment rows on top of ListBaseControl, where each row holds ten
 * embedded controls placed in columns 1 to 10 through SetItem and found again through GetItem and
 * GetRow. AddRow creates the controls, and AddRowWithData and AddRowWithText then load a waveform
 * into the panel and write its duration into the input column. SortRows reorders rows by that
 * duration text, and RemoveRow drops a row's controls and renumbers the rows after it. SortRows
 * and RemoveRow update the Row values in thelist alongside each change to Items.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// A list view whose rows are made of embedded controls, one per column; each control is recorded
/// in thelist as a RowEntry carrying its Row and Column, and that Row must stay equal to the item's
/// index in Items.
/// </summary>
internal sealed class EditableListView : ListBaseControl {
    private ContextMenu m_oContextMenu;
    private MenuItem m_oMenuSelect;
    private MenuItem m_oMenuSort;

    /// <summary>
    /// Attaches a context menu whose first entry removes every checked row and whose second sorts
    /// the rows by duration.
    /// </summary>
    internal EditableListView() {
        // Context menu State
        m_oContextMenu = new ContextMenu();
        m_oMenuSelect = new MenuItem();
        m_oMenuSelect.Index = 0;
        m_oMenuSelect.Text = "Trim Segment";
        m_oMenuSelect.Click += new System.EventHandler(m_oMenuSelect_Click);
        m_oContextMenu.MenuItems.Add(m_oMenuSelect);

        m_oMenuSort = new MenuItem();
        m_oMenuSort.Index = 1;
        m_oMenuSort.Text = "Sort";
        m_oMenuSort.Click += new System.EventHandler(m_oMenuSort_Click);
        m_oContextMenu.MenuItems.Add(m_oMenuSort);

        this.ContextMenu = m_oContextMenu;
    }

    #region Column index
    /// <summary>
    /// Column indices as passed to SetItem and GetItem; AddRow fills all ten of them for each row,
    /// from LabelColumn at 1 to OptionsColumn at 10.
    /// </summary>
    internal static readonly int LabelColumn = 1;

    internal static readonly int PanelColumn = 2;

    internal static readonly int InputColumn = 3;

    internal static readonly int ModeColumn = 4;

    internal static readonly int TagColumn = 5;

    internal static readonly int NotesColumn = 6;

    internal static readonly int DetailColumn = 7;

    internal static readonly int ItemsColumn = 8;

    internal static readonly int CodeColumn = 9;

    internal static readonly int OptionsColumn = 10;
    #endregion

    private void m_oMenuSelect_Click(object index, System.EventArgs e) {
        // Walks from the highest checked index down, so each removal renumbers only rows already
        // handled and the lower indices still to come stay valid.
        for (int i = CheckedIndices.Count - 1; i >= 0; i--) {
            RemoveRow(CheckedIndices[i]);
        }
    }

    private void m_oMenuSort_Click(object index, System.EventArgs e) {
        try {
            SortRows();
        } catch (FormatException ex) {
            Logger.logMessage(Logger.CATASTROPHIC, ex);
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Adds one row per converter, trans first and then variable, and then removes the existing row
    /// that holds the control returned by anns.GetSettings(); a negative index from GetRow means no
    /// row holds it and nothing is removed.
    /// </summary>
    internal void AttachCellToRow(WaveformView anns, AudioConverter trans, AudioConverter variable) {
        this.AddRowWithData(trans);
        this.AddRowWithData(variable);

        try {
            int element = this.GetRow((Control)anns.GetSettings());
            if (element >= 0) {
                RemoveRow(element);
            }
        } catch (Exception ex) {
            Logger.logMessage(Logger.CATASTROPHIC, ex);
            // Every exception is logged, but the message box is skipped when the message equals
            // the string StringResources holds under that key.
            if (!ex.Message.Equals(StringResources.LookupString(1782656247))) {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }

    internal int AddRow() {
        ListViewItem n_oListViewItem = new ListViewItem();

        Items.Add(n_oListViewItem);

        // The item is added first, so Count - 1 is the new row's index; with three rows already
        // present, the new one is row 3 and its label reads "3".
        int l_iPos = Items.Count - 1;

        Label n_oLab0 = new Label();
        n_oLab0.Text = l_iPos.ToString();
        n_oLab0.BackColor = System.Drawing.Color.Aqua;

        SetItem(n_oLab0, LabelColumn, l_iPos);

        ZoomableView n_oDuraVideo = new ZoomableView();
        n_oDuraVideo.SetHost(this);

        SetItem(n_oDuraVideo, PanelColumn, l_iPos);

        TextBox n_oLab3 = new TextBox();

        SetItem(n_oLab3, InputColumn, l_iPos);
        n_oLab3.BackColor = System.Drawing.Color.Aqua;

        ModeSelector n_oComboBoxAnn = new ModeSelector();
        n_oComboBoxAnn.BackColor = System.Drawing.Color.Gainsboro;
        n_oComboBoxAnn.SelectedIndexChanged += new System.EventHandler(m_oTypeRandom_SelectedIndexChanged);
        SetItem(n_oComboBoxAnn, ModeColumn, l_iPos);

        TextBox n_oTextVariable = new TextBox();
        n_oTextVariable.BackColor = System.Drawing.Color.Aqua;

        SetItem(n_oTextVariable, TagColumn, l_iPos);

        EntryTextBox n_oTextBoxAnn = new EntryTextBox();
        n_oTextBoxAnn.Height = 30;
        n_oTextBoxAnn.BackColor = System.Drawing.Color.Gainsboro;
        n_oTextBoxAnn.Multiline = true;

        SetItem(n_oTextBoxAnn, NotesColumn, l_iPos);

        DetailBox l_oTextArea = new DetailBox();
        l_oTextArea.Text = string.Empty;
        l_oTextArea.ReadOnly = true;
        l_oTextArea.Multiline = true;
        l_oTextArea.ScrollBars = ScrollBars.Vertical;
        l_oTextArea.Size = new System.Drawing.Size(100, 40);
        l_oTextArea.BackColor = System.Drawing.Color.Aqua;
        l_oTextArea.DoubleClick += new EventHandler(m_oTextArea_DoubleClick);

        SetItem(l_oTextArea, DetailColumn, l_iPos);

        //creates a new listbox
        ListBox l_oListDemos = new ListBox();
        l_oListDemos.BackColor = System.Drawing.Color.Gainsboro;
        l_oListDemos.Height = 40;
        l_oListDemos.Width = 100;
        l_oListDemos.ScrollAlwaysVisible = true;
        l_oListDemos.HorizontalScrollbar = true;
        // Height 40 divided by 4 gives an item height of 10, so about four entries fit in the box
        // at once.
        l_oListDemos.ItemHeight = l_oListDemos.Height / 4;
        l_oListDemos.DoubleClick += new EventHandler(l_oListDemos_DoubleClick);

        SetItem(l_oListDemos, ItemsColumn, l_iPos);

        TextBox l_oChild = new TextBox();
        l_oChild.Height = 30;
        l_oChild.BackColor = System.Drawing.Color.Gainsboro;
        l_oChild.MaxLength = 3;

        SetItem(l_oChild, CodeColumn, l_iPos);

        ListBox l_oType = new ListBox();

        String[] items = { "Speech Segment", "Gesture Segment" };

        l_oType.BackColor = System.Drawing.Color.Aqua;
        l_oType.Height = 10;
        l_oType.Width = 5;
        l_oType.Items.AddRange(items);

        SetItem(l_oType, OptionsColumn, l_iPos);

        // The returned index is the row later passed to GetItem, as AddRowWithData and
        // AddRowWithText do.
        return l_iPos;
    }

    internal int AddRowWithData(AudioConverter segment) {
        int fRow = AddRow();
        // Reuses the panel that AddRow created: the converter becomes its waveform signal, the
        // file at the converter's path is loaded, and the duration read back is written to
        // InputColumn.
        ZoomableView n_oDuraVideo = (ZoomableView)GetItem(PanelColumn, fRow);
        n_oDuraVideo.GetWaveformView().SetSignal(segment);
        n_oDuraVideo.GetWaveformView().LoadFile(segment.GetPath());
        n_oDuraVideo.SetHost(this);

        TextBox n_oLab3 = (TextBox)GetItem(InputColumn, fRow);
        // "###0.0#" keeps one or two decimals, so 3 seconds shows "3.0" and 7.256 shows "7.26";
        // SortRows later parses this text back as its sort key.
        n_oLab3.Text = n_oDuraVideo.GetWaveformView().GetSignal().Duration().ToString("###0.0#");

        return fRow;
    }

    internal int AddRowWithText(String p_sType) {
        int fRow = AddRow();
        ZoomableView n_oDuraVideo = (ZoomableView)GetItem(PanelColumn, fRow);
        // Unlike AddRowWithData, no signal is set first; the given string is loaded as a file
        // path, and the host is set on the waveform view itself rather than on the panel.
        n_oDuraVideo.GetWaveformView().LoadFile(p_sType);
        n_oDuraVideo.GetWaveformView().SetHost(this);

        TextBox n_oLab3 = (TextBox)GetItem(InputColumn, fRow);
        n_oLab3.Text = n_oDuraVideo.GetWaveformView().GetSignal().Duration().ToString("###0.0#");

        return fRow;
    }

    private void m_oTextArea_DoubleClick(object sender, System.EventArgs e) {
        DetailBox l_oTextArea = (DetailBox)sender;
        // The row is found from the clicked control, so the dialog gets that row's detail box
        // together with its panel; ShowDialog blocks until the dialog closes.
        int l_iPos = this.GetRow(l_oTextArea);

        DetailDialog l_oDetailDialog = new DetailDialog(l_oTextArea, (ZoomableView)GetItem(PanelColumn, l_iPos));

        l_oDetailDialog.ShowDialog();
    }

    private void l_oListDemos_DoubleClick(object sender, System.EventArgs e) {
        ListBox l_oListDemos = (ListBox)sender;

        // The editor is given the clicked list box itself and opened modally.
        SettingsEditorForm l_oSettingsEditor = new SettingsEditorForm(l_oListDemos);

        l_oSettingsEditor.ShowDialog();
    }

    internal void SortRows() {
        /** Sort the segments in the table according to their duration*/
        double[] l_aDur = new double[Items.Count];
        int[] l_aPointer = new int[Items.Count];

        /** Obtain the duration of each segment and set an incremental pointer associated to each position**/
        for (int i = 0; i < l_aDur.Length; i++) {
            // Each duration is parsed with the current culture, the same culture used to format
            // it; a non-numeric entry throws FormatException before anything is reordered.
            TextBox l_olDura = (TextBox)this.GetItem(InputColumn, i);
            l_aDur[i] = Convert.ToDouble(l_olDura.Text);
            l_aPointer[i] = i;
        }

        /** Sort both arrays: the durations and the positional pointers*/
        Array.Sort(l_aDur, l_aPointer);
        // With durations 5.0, 2.0 and 3.5 the pointers sort to 1, 2, 0, so old row 1 becomes row
        // 0, old row 2 becomes row 1 and old row 0 becomes row 2; Array.Sort is not stable, so
        // equal durations may come out in either order.
        ListViewItem[] l_aListItem = new ListViewItem[l_aPointer.Length];
        int[] l_aNewRow = new int[l_aPointer.Length];

        /** ReAssign positions considering the pointer to the sorted array */
        for (int i = 0; i < l_aPointer.Length; i++) {
            int pos = l_aPointer[i];
            l_aListItem[i] = Items[pos];
            // l_aNewRow inverts l_aPointer, mapping an old row index to its new one, which is the
            // mapping the RowEntry update below needs.
            l_aNewRow[pos] = i;
        }

        for (int j = 0; j < thelist.Count; j++) {
            RowEntry myPosit = (RowEntry)thelist[j];
            // Entries whose Row lies outside the current item range are left unchanged.
            if (myPosit.Row >= 0 && myPosit.Row < l_aNewRow.Length) {
                myPosit.Row = l_aNewRow[myPosit.Row];
            }
        }

        // Items are cleared and re-added in sorted order after the Row values are remapped, so the
        // two agree once the loop ends.
        Items.Clear();

        /** Set all items on the listview according to the new order*/
        for (int i = 0; i < l_aPointer.Length; i++) {
            Items.Add(l_aListItem[i]);
        }
    }

    internal void ClearRows() {
        // Removing from the last row down means no remaining row ever needs renumbering.
        for (int i = Items.Count - 1; i >= 0; i--) {
            RemoveRow(i);
        }
    }

    internal void DumpToConsole() {
        StringBuilder fWrite = new StringBuilder(100);

        // Writes one line per RowEntry: its index in thelist, its Row and Column, its item, that
        // item's actual index in Items (-1 when absent) and the cell's type name, with extra text
        // for type names ending in JLabel or Dura.
        for (int i = 0; i < thelist.Count; i++) {
            RowEntry myPosit = (RowEntry)thelist[i];
            fWrite.Append("--- ").Append(i).Append(":_: ").Append(myPosit.Row);
            fWrite.Append(" Entry Position ").Append(myPosit.Column).Append(" in ");
            fWrite.Append(myPosit.Item.ToString()).Append(" ");
            int exactPosLeft = -1;
            int j;
            for (j = 0; j < Items.Count; j++) {
                if (myPosit.Item == Items[j]) {
                    exactPosLeft = j;
                    break;
                }
            }

            String Member = myPosit.Cell.GetType().ToString();
            fWrite.Append(exactPosLeft).Append(" in ").Append(Member);

            if (Member.EndsWith("JLabel")) {
                Label o_olDur = (Label)myPosit.Cell;
                fWrite.Append(" TextArea: ").Append(o_olDur.Text);
            } else if (Member.EndsWith("Dura")) {
                WaveformView o_oDura = (WaveformView)myPosit.Cell;
                fWrite.Append(" TextArea: " + o_oDura.GetFileName());
            }
            fWrite.Append("\n");
        }

        Console.WriteLine(fWrite.ToString());
    }

    internal void RemoveRow(int gridPositi) {
        try {
            if (gridPositi >= 0) {
                // Matching entries are gathered into a separate list first, so the second loop
                // works on a fixed set instead of enumerating thelist while cells are being
                // removed.
                System.Collections.ArrayList procRecords = new System.Collections.ArrayList(10);

                RowEntry n_oElements = null;
                // 1.Search all entry widgets on the view associate to that position
                foreach (Object o in thelist) {
                    n_oElements = (RowEntry)o;
                    if (n_oElements.Row == gridPositi) {
                        procRecords.Add(o);
                    }
                }

                // remove each widget of the row and detach its listeners
                foreach (Object o in procRecords) {
                    n_oElements = (RowEntry)o;
                    if (n_oElements.Row == gridPositi) {
                        this.RemoveEmbeddedControl(n_oElements.Cell);
                        if (n_oElements.Column == DetailColumn) {
                            // A new delegate for the same method on the same instance compares
                            // equal to the one attached in AddRow, so this removes that handler
                            // and the removed control no longer calls back into this view.
                            n_oElements.Cell.DoubleClick -= new System.EventHandler(m_oTextArea_DoubleClick);
                        } else if (n_oElements.Column == ItemsColumn) {
                            n_oElements.Cell.DoubleClick -= new System.EventHandler(l_oListDemos_DoubleClick);
                        } else if (n_oElements.Column == ModeColumn) {
                            ModeSelector n_oComboBoxAnn = (ModeSelector)n_oElements.Cell;
                            n_oComboBoxAnn.SelectedIndexChanged -= new System.EventHandler(this.m_oTypeRandom_SelectedIndexChanged);
                        }
                    }
                }

                this.Items.RemoveAt(gridPositi);
                //shows for debugging purposes
                DumpToConsole();

                foreach (Object o in thelist) {
                    n_oElements = (RowEntry)o;
                    // Rows after the removed one move up by one to match their new Items index;
                    // removing row 1 from rows 0 to 3 turns rows 2 and 3 into 1 and 2.
                    if (n_oElements.Row > gridPositi) {
                        n_oElements.Row = n_oElements.Row - 1;
                    }
                }
            }
            // Runs even when the index is negative and nothing was removed.
            GC.Collect();
        } catch (Exception ex) {
            Logger.logMessage(Logger.CATASTROPHIC, ex);
            if (!ex.Message.Equals(StringResources.LookupString(1782656247))) {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }

    private void m_oTypeRandom_SelectedIndexChanged(object gridState, System.EventArgs e) {
        ModeSelector n_oComboBoxAnn = (ModeSelector)gridState;
        int l_iPos = this.GetRow(n_oComboBoxAnn);

        // The selected item's text decides the state: FirstMode disables the notes, items and code
        // cells of this row and paints them red, SecondMode enables them with Gainsboro for notes
        // and items and Aqua for the code box, and any other selection changes nothing.
        if (n_oComboBoxAnn.SelectedItem.ToString().Equals(ModeSelector.FirstMode)) {
            TextBox l_oArea2 = (TextBox)GetItem(NotesColumn, l_iPos);
            l_oArea2.Enabled = false;
            l_oArea2.BackColor = System.Drawing.Color.Red;

            ListBox l_oListDemos = (ListBox)GetItem(ItemsColumn, l_iPos);
            l_oListDemos.Enabled = false;
            l_oListDemos.BackColor = System.Drawing.Color.Red;

            l_oArea2 = (TextBox)GetItem(CodeColumn, l_iPos);
            l_oArea2.Enabled = false;
            l_oArea2.BackColor = System.Drawing.Color.Red;
        } else if (n_oComboBoxAnn.SelectedItem.ToString().Equals(ModeSelector.SecondMode)) {
            TextBox l_oArea2 = (TextBox)GetItem(NotesColumn, l_iPos);
            l_oArea2.Enabled = true;
            l_oArea2.BackColor = System.Drawing.Color.Gainsboro;


            ListBox l_oListDemos = (ListBox)GetItem(ItemsColumn, l_iPos);
            l_oListDemos.Enabled = true;
            l_oListDemos.BackColor = System.Drawing.Color.Gainsboro;

            l_oArea2 = (TextBox)GetItem(CodeColumn, l_iPos);
            l_oArea2.Enabled = true;
            l_oArea2.BackColor = System.Drawing.Color.Aqua;
        }
    }
}
