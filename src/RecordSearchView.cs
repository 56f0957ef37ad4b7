/// <summary>
/// A search panel that lets the user query records by keyword, by a set of filter conditions, by
/// record id, or through two preset lists, and shows the results in a grid ten rows per page. Each
/// search path builds a QueryState and hands it, with a SearchMode, to RunQuery. RunQuery reuses
/// one TableDialogHost, takes the total count from ShowDialogForResult, and builds a fresh
/// PagedTableCache that ShowPage reads cell by cell. The paging buttons and the page combo keep
/// currentPage and pageComboBox.SelectedIndex in step, and they move only when ShowPage reports
/// that it displayed something. A text search within the grid remembers its lowered text and the
/// last matching row so FindNext can resume from there, and double-clicking a row passes that row's
/// hidden columns to ResourceInstaller.
/// </summary>
internal sealed class RecordSearchView : System.Windows.Forms.UserControl {
    /// <summary>
    /// Replaced on every RunQuery with a new cache over tableHost and null before the first search,
    /// so ShowPage can only run after a query has set it.
    /// </summary>
    private PagedTableCache pageCache;
    /// <summary>
    /// Created on the first query and reused afterwards; each later query resets its query state,
    /// mode and cached result instead of building a new host.
    /// </summary>
    private TableDialogHost tableHost;
    /// <summary>
    /// Row count returned by the last query; it sets the number of pages in FillPageList and the
    /// bounds that ShowPage checks.
    /// </summary>
    private int totalCount;
    /// <summary>
    /// Lower-cased text of the last in-grid search; it stays null until one runs, which is how
    /// FindNext decides whether to prompt first.
    /// </summary>
    private string lastSearchText;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TextBox keywordTextBox;
    private System.Windows.Forms.Button keywordSearchButton;
    private System.Windows.Forms.DataGridView resultGrid;
    private System.Windows.Forms.Label resultFooterLabel;
    private System.Windows.Forms.GroupBox filterGroupBox;
    private System.Windows.Forms.ComboBox rateOperatorComboBox;
    private System.Windows.Forms.ComboBox primaryFilterComboBox;
    private System.Windows.Forms.Label rateLabel;
    private System.Windows.Forms.Label primaryFilterLabel;
    private System.Windows.Forms.TextBox ratioValueTextBox;
    private System.Windows.Forms.ComboBox ratioOperatorComboBox;
    private System.Windows.Forms.Label ratioLabel;
    private System.Windows.Forms.TextBox rateValueTextBox;
    private System.Windows.Forms.TextBox countValueTextBox;
    private System.Windows.Forms.ComboBox countOperatorComboBox;
    private System.Windows.Forms.Label countLabel;
    private System.Windows.Forms.Button filterSearchButton;
    private System.Windows.Forms.Label filterKeywordLabel;
    private System.Windows.Forms.TextBox filterKeywordTextBox;
    private System.Windows.Forms.GroupBox searchGroupBox;
    private System.Windows.Forms.Label comparisonLabel;
    private System.Windows.Forms.Label totalCountLabel;
    private System.Windows.Forms.Label totalCountUnitLabel;
    private System.Windows.Forms.Button nextPageButton;
    private System.Windows.Forms.Button previousPageButton;
    private System.Windows.Forms.Button firstPageButton;
    private System.Windows.Forms.Button lastPageButton;
    private System.Windows.Forms.GroupBox resultGroupBox;
    private System.Windows.Forms.ComboBox pageComboBox;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.Label periodLabel;
    private System.Windows.Forms.DateTimePicker datePicker;
    private System.Windows.Forms.ComboBox periodComboBox;
    private System.Windows.Forms.LinkLabel firstPresetLink;
    private System.Windows.Forms.LinkLabel secondPresetLink;
    private System.Windows.Forms.ComboBox secondaryFilterComboBox;
    private System.Windows.Forms.Label secondaryFilterLabel;
    private System.Windows.Forms.Label tertiaryFilterLabel;
    private System.Windows.Forms.ComboBox tertiaryFilterComboBox;
    private System.Windows.Forms.TextBox recordIdTextBox;
    private System.Windows.Forms.Label keywordLabel;
    private System.Windows.Forms.Label recordIdLabel;
    private System.Windows.Forms.Button recordIdSearchButton;
    private System.Windows.Forms.Button resetButton;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn0;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn1;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn2;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn3;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn4;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn5;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn6;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn7;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn8;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn9;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn10;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn11;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn12;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn13;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn14;
    private System.Windows.Forms.DataGridViewTextBoxColumn gridColumn15;

    /// <summary>
    /// Zero-based page now shown, or -1 when the last query returned no rows.
    /// </summary>
    private int currentPage = -1;
    /// <summary>
    /// Seven period choices; entry 0 has an empty value and means no period, which
    /// OnFilterSearchClick skips because the value's length is 0.
    /// </summary>
    private ComboItem[] periodItems = new ComboItem[7];
    private readonly int pageSize = 10;
    /// <summary>
    /// Grid row of the last in-grid match, -1 before any match; FindNext resumes one row after it.
    /// </summary>
    private int lastMatchIndex = -1;

    /// <summary>
    /// Runs after InitializeComponent so periodComboBox exists. Each period item uses the same
    /// lookup string as both text and value, so OnFilterSearchClick can compare SelectedValue
    /// against those same lookups to pick a date rule.
    /// </summary>
    internal RecordSearchView() {
        InitializeComponent();
        periodItems[0] = new ComboItem(string.Empty, string.Empty);
        periodItems[1] = new ComboItem(StringResources.LookupString(1782632864), StringResources.LookupString(1782632864));
        periodItems[2] = new ComboItem(StringResources.LookupString(1782632860), StringResources.LookupString(1782632860));
        periodItems[3] = new ComboItem(StringResources.LookupString(1782632846), StringResources.LookupString(1782632846));
        periodItems[4] = new ComboItem(StringResources.LookupString(1782632958), StringResources.LookupString(1782632958));
        periodItems[5] = new ComboItem(StringResources.LookupString(1782632950), StringResources.LookupString(1782632950));
        periodItems[6] = new ComboItem(StringResources.LookupString(1782632942), StringResources.LookupString(1782632942));
        periodComboBox.DataSource = periodItems;
        LogWriter.WriteLog(StringResources.LookupString(1782632934) + periodItems.Length);
        periodComboBox.DisplayMember = StringResources.LookupString(1782690738);
        periodComboBox.ValueMember = StringResources.LookupString(1782676922);
        LogWriter.WriteLog(StringResources.LookupString(1782632728));
    }

    /// <summary>
    /// Reads the current row by fixed cell positions: 12 record id, 2 category, 11 size, 13 file
    /// name, 14 target name, 15 replacement key and 0 title, several of which are hidden columns.
    /// Cells 2 and 11 are cast to string and parsed, so they must hold numeric text.
    /// </summary>
    private void OnGridDoubleClick(object sender, System.EventArgs args) {
        if (resultGrid.CurrentRow != null) {
            int recordId = int.Parse(resultGrid.CurrentRow.Cells[12].Value.ToString());
            int category = int.Parse((string)resultGrid.CurrentRow.Cells[2].Value);
            double size = double.Parse((string)resultGrid.CurrentRow.Cells[11].Value);
            MainForm mainForm = (MainForm)this.FindForm();
            string fileName = resultGrid.CurrentRow.Cells[13].Value.ToString();
            string location;
            // A file name without the given prefix is placed under the data folder; a name with it
            // gets a different fixed prefix instead.
            if (!fileName.StartsWith(StringResources.LookupString(1782645533))) {
                location = AppState.dataFolderName + StringResources.LookupString(1782694614) + fileName;
            } else {
                location = StringResources.LookupString(1782699508) + fileName;
            }
            string targetName = resultGrid.CurrentRow.Cells[14].Value.ToString();
            string replacementKey = resultGrid.CurrentRow.Cells[15].Value.ToString();
            // A non-empty replacement key overrides both locations above with the replacementTable
            // entry for that key, joined to the file name.
            if (replacementKey != null && replacementKey.Length > 0) {
                location = AppState.replacementTable[replacementKey] + StringResources.LookupString(1782645526) + fileName;
            }
            LogWriter.WriteLog(StringResources.LookupString(1782632831) + targetName);
            // Usage is recorded as an install before InstallFile is called, so the entry is
            // written even if the install itself fails.
            UsageLog.AppendLogEntry(ActivityKind.Install, recordId, category, AppState.userAgent);
            string title = resultGrid.CurrentRow.Cells[0].Value.ToString();
            ResourceInstaller.InstallFile(location, targetName, mainForm, recordId, category, size, title);
        }
    }

    /// <summary>
    /// Input of length 0 does nothing; any other text starts a fresh search from row 0.
    /// </summary>
    internal void PromptAndSearch() {
        string text = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782695100), StringResources.LookupString(1782695079), string.Empty);
        if (text.Length > 0) {
            SearchInGrid(text, 0);
        }
    }

    /// <summary>
    /// Matching is a case-insensitive substring test made by lowering both sides, over cells 0, 1,
    /// 5, 6, 7 and 3 in that order. For example, "Ab" becomes "ab" and matches a cell reading
    /// "CAB". The first matching row at or after startIndex is selected and recorded, and the
    /// search stops there. With no match a message is shown and lastMatchIndex keeps its old value.
    /// </summary>
    private void SearchInGrid(string text, int startIndex) {
        lastSearchText = text.ToLower();
        bool found = false;
        for (int index = startIndex; index < resultGrid.Rows.Count; index++) {
            System.Windows.Forms.DataGridViewRow row = resultGrid.Rows[index];
            if (row.Cells[0].Value.ToString().ToLower().IndexOf(lastSearchText) >= 0 || row.Cells[1].Value.ToString().ToLower().IndexOf(lastSearchText) >= 0 || row.Cells[5].Value.ToString().ToLower().IndexOf(lastSearchText) >= 0 || row.Cells[6].Value.ToString().ToLower().IndexOf(lastSearchText) >= 0 || row.Cells[7].Value.ToString().ToLower().IndexOf(lastSearchText) >= 0 || row.Cells[3].Value.ToString().ToLower().IndexOf(lastSearchText) >= 0) {
                row.Selected = true;
                lastMatchIndex = index;
                found = true;
                break;
            }
        }
        if (!found) {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632798));
        }
    }

    /// <summary>
    /// Prompts when nothing has been searched yet. Otherwise it resumes one row past the last
    /// match, so a match at row 4 continues from row 5, and it starts from row 1 when there has
    /// been no match. It does not wrap: reaching the end shows the not-found message.
    /// </summary>
    internal void FindNext() {
        if (lastSearchText == null) {
            PromptAndSearch();
            return;
        }
        int startIndex = 1;
        if (lastMatchIndex >= 0) {
            startIndex = lastMatchIndex + 1;
        }
        SearchInGrid(lastSearchText, startIndex);
    }
    /// <summary>
    /// Walks this control's instance fields by reflection and localizes those whose declared type
    /// is exactly Label, GroupBox or Button. Because the test is type equality, LinkLabel fields
    /// are skipped. The resource key is the field name plus a fixed suffix. A label keeps its text
    /// when the lookup is null or empty, while group boxes and buttons take the result as it is.
    /// Column headers then come from each column's Name plus a different suffix.
    /// </summary>
    internal void LoadLocalizedTexts() {
        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RecordSearchView));
        foreach (System.Reflection.FieldInfo field in this.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)) {
            if (typeof(System.Windows.Forms.Label) == field.FieldType) {
                System.Windows.Forms.Label label = (System.Windows.Forms.Label)field.GetValue(this);
                string text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
                if (text != null && text.Length > 0) {
                    label.Text = text;
                }
            }
            if (typeof(System.Windows.Forms.GroupBox) == field.FieldType) {
                System.Windows.Forms.GroupBox groupBox = (System.Windows.Forms.GroupBox)field.GetValue(this);
                groupBox.Text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
            }
            if (typeof(System.Windows.Forms.Button) == field.FieldType) {
                System.Windows.Forms.Button button = (System.Windows.Forms.Button)field.GetValue(this);
                button.Text = resources.GetString(field.Name + StringResources.LookupString(1782699300));
            }
        }
        foreach (System.Windows.Forms.DataGridViewColumn column in resultGrid.Columns) {
            column.HeaderText = resources.GetString(column.Name + StringResources.LookupString(1782669860));
        }
    }
    /// <summary>
    /// A trimmed keyword shorter than two characters is refused. An accepted keyword is added to
    /// the box's suggestion list and becomes the only field set on the query.
    /// </summary>
    private void OnKeywordSearchClick(object sender, System.EventArgs args) {
        string keyword = keywordTextBox.Text.Trim();
        if (keyword.Length < 2) {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632782));
            return;
        }
        keywordTextBox.AutoCompleteCustomSource.Add(keyword);
        QueryState query;
        query = default(QueryState);
        query.SearchText = keyword;
        RunQuery(query, SearchMode.Keyword);
    }
    /// <summary>
    /// The page count is a ceiling division: 25 rows gives 25/10 = 2 plus one for the remainder, so
    /// 3 pages. The items added are 0, 1 and 2, so each item's text equals its index, which
    /// OnPageSelected relies on when it parses the item.
    /// </summary>
    private void FillPageList() {
        int pageCount = totalCount / pageSize;
        if (totalCount % pageSize > 0) {
            pageCount++;
        }
        pageComboBox.Items.Clear();
        for (int page = 0; page < pageCount; page++) {
            pageComboBox.Items.Add(page);
        }
    }
    /// <summary>
    /// Enter starts a search only when the raw text has more than one character;
    /// OnKeywordSearchClick checks the length again after trimming.
    /// </summary>
    private void OnKeywordKeyDown(object sender, System.Windows.Forms.KeyEventArgs args) {
        if (args.KeyCode == System.Windows.Forms.Keys.Return && keywordTextBox.Text.Length > 1) {
            OnKeywordSearchClick(null, null);
        }
    }
    /// <summary>
    /// Builds one criteria string by appending a fixed fragment and a value for each filled
    /// condition and counts the conditions in conditionCount. Any failed check shows a message and
    /// returns before a query runs, so earlier fragments are discarded.
    /// </summary>
    private void OnFilterSearchClick(object sender, System.EventArgs args) {
        int conditionCount = 0;
        System.Text.StringBuilder criteria = new System.Text.StringBuilder(100);
        // A combo condition needs a selected item with non-empty Text whose Value parses as an
        // integer of 0 or more. int.Parse throws when the Value is not numeric.
        if (primaryFilterComboBox.SelectedItem != null && ((ComboItem)primaryFilterComboBox.SelectedItem).Text.Length > 0) {
            ComboItem primaryItem = (ComboItem)primaryFilterComboBox.SelectedItem;
            int primaryValue = int.Parse(primaryItem.Value);
            if (primaryValue >= 0) {
                criteria.Append(StringResources.LookupString(1782632615)).Append(primaryValue);
                conditionCount++;
            }
        }
        if (secondaryFilterComboBox.SelectedItem != null && ((ComboItem)secondaryFilterComboBox.SelectedItem).Text.Length > 0) {
            ComboItem secondaryItem = (ComboItem)secondaryFilterComboBox.SelectedItem;
            int secondaryValue = int.Parse(secondaryItem.Value);
            if (secondaryValue >= 0) {
                criteria.Append(StringResources.LookupString(1782632589)).Append(secondaryValue);
                conditionCount++;
            }
        }
        if (tertiaryFilterComboBox.SelectedItem != null && ((ComboItem)tertiaryFilterComboBox.SelectedItem).Text.Length > 0) {
            ComboItem tertiaryItem = (ComboItem)tertiaryFilterComboBox.SelectedItem;
            int tertiaryValue = int.Parse(tertiaryItem.Value);
            if (tertiaryValue >= 0) {
                criteria.Append(StringResources.LookupString(1782632690)).Append(tertiaryValue);
                conditionCount++;
            }
        }
        string ratioText = ratioValueTextBox.Text.Trim();
        double ratio = -1d;
        // The ratio applies only when both the value and an operator are given. It must parse and
        // lie between -1 and 1 inclusive, so 0.5 passes and 1.2 is refused. The operator item's
        // text is appended as it is, followed by the number.
        if (ratioText.Length > 0 && ratioOperatorComboBox.SelectedItem != null) {
            try {
                ratio = double.Parse(ratioText);
            } catch (System.FormatException) {
                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632669));
                return;
            }
            if (ratio < -1d || ratio > 1d) {
                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632652));
                return;
            }
            criteria.Append(StringResources.LookupString(1782632508)).Append(ratioOperatorComboBox.SelectedItem.ToString());
            criteria.Append(ratio);
            conditionCount++;
        }
        string rateText = rateValueTextBox.Text.Trim();
        double rate = -1d;
        // The rate follows the same pattern but must be 0 or more, and a closing fragment is
        // appended after the number.
        if (rateText.Length > 0 && rateOperatorComboBox.SelectedItem != null) {
            try {
                rate = double.Parse(rateText);
            } catch (System.FormatException) {
                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632669));
                return;
            }
            if (rate < 0d) {
                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632472));
                return;
            }
            criteria.Append(StringResources.LookupString(1782632456)).Append(rateOperatorComboBox.SelectedItem.ToString());
            criteria.Append(rate).Append(StringResources.LookupString(1782632572));
            conditionCount++;
        }
        string countText = countValueTextBox.Text.Trim();
        int count = -1;
        // The count must parse as an integer of 0 or more; -3 is refused with its own message.
        if (countText.Length > 0 && countOperatorComboBox.SelectedItem != null) {
            try {
                count = int.Parse(countText);
            } catch (System.FormatException) {
                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632669));
                return;
            }
            if (count < 0) {
                System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632536));
                return;
            }
            criteria.Append(StringResources.LookupString(1782632514)).Append(countOperatorComboBox.SelectedItem.ToString());
            criteria.Append(count);
            conditionCount++;
        }
        // An empty period value adds nothing. The first three choices compare against today minus
        // 0, 3 or 7 days. The last three use datePicker.Value with different leading fragments.
        // Every choice wraps the formatted date in the same closing fragment.
        if (periodComboBox.SelectedItem != null) {
            string period = periodComboBox.SelectedValue.ToString();
            if (period.Length > 0) {
                conditionCount++;
                if (period == StringResources.LookupString(1782632864)) {
                    criteria.Append(StringResources.LookupString(1782633384) + TextHelper.FormatDate(System.DateTime.Today) + StringResources.LookupString(1782633364));
                } else if (period == StringResources.LookupString(1782632860)) {
                    System.DateTime threeDaysAgo = System.DateTime.Today.Subtract(new System.TimeSpan(3, 0, 0, 0));
                    criteria.Append(StringResources.LookupString(1782633384) + TextHelper.FormatDate(threeDaysAgo) + StringResources.LookupString(1782633364));
                } else if (period == StringResources.LookupString(1782632846)) {
                    System.DateTime sevenDaysAgo = System.DateTime.Today.Subtract(new System.TimeSpan(7, 0, 0, 0));
                    criteria.Append(StringResources.LookupString(1782633384) + TextHelper.FormatDate(sevenDaysAgo) + StringResources.LookupString(1782633364));
                } else if (period == StringResources.LookupString(1782632942)) {
                    criteria.Append(StringResources.LookupString(1782633359) + TextHelper.FormatDate(datePicker.Value) + StringResources.LookupString(1782633364));
                } else if (period == StringResources.LookupString(1782632950)) {
                    criteria.Append(StringResources.LookupString(1782633448) + TextHelper.FormatDate(datePicker.Value) + StringResources.LookupString(1782633364));
                } else if (period == StringResources.LookupString(1782632958)) {
                    criteria.Append(StringResources.LookupString(1782633429) + TextHelper.FormatDate(datePicker.Value) + StringResources.LookupString(1782633364));
                }
            }
        }
        // A single-character keyword is refused with the same message as the keyword search. An
        // empty keyword is skipped. Any other keyword is wrapped between two fragments and
        // remembered for suggestions.
        string filterKeyword = filterKeywordTextBox.Text.Trim();
        if (filterKeyword.Length < 2 && filterKeyword.Length > 0) {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782632782));
            return;
        }
        if (filterKeyword.Length > 0) {
            criteria.Append(StringResources.LookupString(1782633278) + filterKeyword + StringResources.LookupString(1782633231));
            conditionCount++;
            filterKeywordTextBox.AutoCompleteCustomSource.Add(filterKeyword);
        }
        // At least one condition is required; with none, no query is sent.
        if (conditionCount == 0) {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782633337));
            return;
        }
        QueryState query = default(QueryState);
        query.SearchText = criteria.ToString();
        RunQuery(query, SearchMode.Filter);
    }
    /// <summary>
    /// The search triggers stay disabled while ShowDialogForResult blocks. The host is given its
    /// query and mode and its cached result is cleared before the new cache is built over it and
    /// the count is read. Setting pageComboBox.SelectedIndex to 0 after the list is refilled raises
    /// SelectedIndexChanged, so OnPageSelected draws page 0 a second time. On any exception the
    /// error is logged and shown, and EndBusy still runs.
    /// </summary>
    private void RunQuery(QueryState query, SearchMode mode) {
        BeginBusy();
        try {
            if (tableHost == null) {
                tableHost = new TableDialogHost(query, mode);
            }
            tableHost.SetQueryState(query);
            tableHost.SetDisplayMode(mode);
            tableHost.ResetCachedResult();
            pageCache = null;
            pageCache = new PagedTableCache(tableHost, pageSize);
            totalCount = tableHost.ShowDialogForResult();
            if (totalCount > 0) {
                totalCountLabel.Text = totalCount.ToString();
                FillPageList();
                ShowPage(0);
                currentPage = 0;
                pageComboBox.SelectedIndex = 0;
            } else {
                totalCountLabel.Text = StringResources.LookupString(1782701009);
                resultGrid.Rows.Clear();
                pageComboBox.Items.Clear();
                pageComboBox.SelectedIndex = -1;
                currentPage = -1;
            }
            if (totalCount > 0) {
                resultGrid.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells);
            }
        } catch (System.Exception ex) {
            Logger.LogError(StringResources.LookupString(1782701141), ex);
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782633296) + ex.Message);
            EndBusy();
            return;
        }
        EndBusy();
    }
    /// <summary>
    /// Disables the five controls that start a query and shows the wait cursor; the paging controls
    /// stay enabled. EndBusy reverses exactly these changes.
    /// </summary>
    private void BeginBusy() {
        keywordSearchButton.Enabled = false;
        filterSearchButton.Enabled = false;
        recordIdSearchButton.Enabled = false;
        firstPresetLink.Enabled = false;
        secondPresetLink.Enabled = false;
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
    }
    private void EndBusy() {
        keywordSearchButton.Enabled = true;
        filterSearchButton.Enabled = true;
        recordIdSearchButton.Enabled = true;
        firstPresetLink.Enabled = true;
        secondPresetLink.Enabled = true;
        this.Cursor = System.Windows.Forms.Cursors.Arrow;
    }
    /// <summary>
    /// The last valid page is (totalCount - 1) / pageSize, so 25 rows give 24/10 = 2 and page 3 is
    /// refused. With 0 rows, integer division gives -1/10 = 0, so page 0 passes the check, but the
    /// loop stops at once because row 0 &gt;= 0. The grid is then cleared and the method returns
    /// false. The method returns true only when at least one cell was filled.
    /// </summary>
    private bool ShowPage(int page) {
        if (page > (totalCount - 1) / pageSize || page < 0) {
            return false;
        }
        bool anyShown = false;
        resultGrid.Rows.Clear();
        for (int rowOffset = 0; rowOffset < pageSize; rowOffset++) {
            // Converts a page offset to an absolute row, for example page 2, offset 3 gives row
            // 23.
            int rowIndex = rowOffset + page * pageSize;
            if (rowIndex >= totalCount) {
                break;
            }
            bool endReached = false;
            bool rowFilled = false;
            System.Windows.Forms.DataGridViewRow row = new System.Windows.Forms.DataGridViewRow();
            row.CreateCells(resultGrid);
            for (int column = 0; column < resultGrid.Columns.Count; column++) {
                string value = pageCache.GetValue(rowIndex, column);
                if (value != null) {
                    if (column == 3) {
                        // Columns 3, 6, 5 and 7 hold codes that are turned into display text
                        // through the AppState lists. The first entry whose Value matches wins,
                        // and a code with no match leaves the cell empty.
                        for (int i = 0; i < AppState.pendingItems.Count; i++) {
                            if (value.Equals(AppState.pendingItems[i].Value)) {
                                row.Cells[column].Value = AppState.pendingItems[i].Text;
                                break;
                            }
                        }
                    } else if (column == 6) {
                        for (int i = 0; i < AppState.failedItems.Count; i++) {
                            if (value.Equals(AppState.failedItems[i].Value)) {
                                row.Cells[column].Value = AppState.failedItems[i].Text;
                                break;
                            }
                        }
                    } else if (column == 5) {
                        for (int i = 0; i < AppState.completedItems.Count; i++) {
                            if (value.Equals(AppState.completedItems[i].Value)) {
                                row.Cells[column].Value = AppState.completedItems[i].Text;
                                break;
                            }
                        }
                    } else if (column == 7) {
                        // A matched code in column 7 also paints the whole row red, except when
                        // the code equals one particular lookup string.
                        for (int i = 0; i < AppState.skippedItems.Count; i++) {
                            if (value.Equals(AppState.skippedItems[i].Value)) {
                                row.Cells[column].Value = AppState.skippedItems[i].Text;
                                if (value.Equals(StringResources.LookupString(1782701009))) break;
                                row.DefaultCellStyle.BackColor = System.Drawing.Color.Red;
                                break;
                            }
                        }
                    } else {
                        row.Cells[column].Value = value;
                    }
                    anyShown = true;
                    rowFilled = true;
                } else {
                    endReached = true;
                    break;
                }
            }
            if (rowFilled) {
                resultGrid.Rows.Add(row);
            }
            if (endReached) {
                break;
            }
        }
        return anyShown;
    }

    /// <summary>
    /// Each filter combo gets a placeholder entry first and then the matching AppState list, bound
    /// through the same display and value member names used for the period combo. Selecting index 4
    /// on the primary combo requires pendingItems to supply at least four entries; otherwise the
    /// assignment throws.
    /// </summary>
    private void OnControlLoad(object sender, System.EventArgs args) {
        System.Collections.Generic.List<ComboItem> primaryItems = new System.Collections.Generic.List<ComboItem>(20);
        primaryItems.Add(new ComboItem(string.Empty, StringResources.LookupString(1782633098)));
        primaryItems.AddRange(AppState.pendingItems);
        primaryFilterComboBox.DataSource = primaryItems;
        primaryFilterComboBox.DisplayMember = StringResources.LookupString(1782690738);
        primaryFilterComboBox.ValueMember = StringResources.LookupString(1782676922);
        primaryFilterComboBox.SelectedIndex = 4;

        System.Collections.Generic.List<ComboItem> secondaryItems = new System.Collections.Generic.List<ComboItem>(5);
        secondaryItems.Add(new ComboItem(string.Empty, StringResources.LookupString(1782633098)));
        secondaryItems.AddRange(AppState.completedItems);
        secondaryFilterComboBox.DataSource = secondaryItems;
        secondaryFilterComboBox.DisplayMember = StringResources.LookupString(1782690738);
        secondaryFilterComboBox.ValueMember = StringResources.LookupString(1782676922);

        System.Collections.Generic.List<ComboItem> tertiaryItems = new System.Collections.Generic.List<ComboItem>(10);
        tertiaryItems.Add(new ComboItem(string.Empty, StringResources.LookupString(1782633098)));
        tertiaryItems.AddRange(AppState.skippedItems);
        tertiaryFilterComboBox.DataSource = tertiaryItems;
        tertiaryFilterComboBox.DisplayMember = StringResources.LookupString(1782690738);
        tertiaryFilterComboBox.ValueMember = StringResources.LookupString(1782676922);
    }

    /// <summary>
    /// currentPage changes only when ShowPage accepts the new page. The SelectedIndex assignment
    /// then raises OnPageSelected, which redraws the same page. With no results, currentPage is -1,
    /// so this tries page 0, which returns false when there are no rows.
    /// </summary>
    private void OnNextPageClick(object sender, System.EventArgs args) {
        if (ShowPage(currentPage + 1)) {
            currentPage++;
            pageComboBox.SelectedIndex = currentPage;
        }
    }
    /// <summary>
    /// Uses the same last-page formula as ShowPage's bound, for example 25 rows gives page 2.
    /// </summary>
    private void OnLastPageClick(object sender, System.EventArgs args) {
        int lastPage = (totalCount - 1) / pageSize;
        if (ShowPage(lastPage)) {
            currentPage = lastPage;
            pageComboBox.SelectedIndex = currentPage;
        }
    }
    /// <summary>
    /// From page 0 this asks for page -1, which ShowPage refuses, so nothing changes.
    /// </summary>
    private void OnPreviousPageClick(object sender, System.EventArgs args) {
        if (ShowPage(currentPage - 1)) {
            currentPage--;
            pageComboBox.SelectedIndex = currentPage;
        }
    }
    private void OnFirstPageClick(object sender, System.EventArgs args) {
        if (ShowPage(0)) {
            currentPage = 0;
            pageComboBox.SelectedIndex = currentPage;
        }
    }
    /// <summary>
    /// Reads the page number from the item text, which FillPageList made equal to its index.
    /// currentPage is updated only when the page is actually shown.
    /// </summary>
    private void OnPageSelected(object sender, System.EventArgs args) {
        int page = int.Parse(pageComboBox.SelectedItem.ToString());
        if (ShowPage(page)) {
            currentPage = page;
        }
    }
    /// <summary>
    /// Enter in the filter keyword box runs the whole filter search, including all of its checks.
    /// </summary>
    private void OnFilterKeywordKeyDown(object sender, System.Windows.Forms.KeyEventArgs args) {
        if (args.KeyCode == System.Windows.Forms.Keys.Return && filterSearchButton.Text.Length > 1) {
            OnFilterSearchClick(null, null);
        }
    }
    /// <summary>
    /// The date picker is enabled only when the selected period value is exactly one character
    /// long; an empty value or a longer one disables it.
    /// </summary>
    private void OnPeriodChanged(object sender, System.EventArgs args) {
        if (periodComboBox.SelectedValue.ToString().Length > 1 || periodComboBox.SelectedValue.ToString().Length == 0) {
            datePicker.Enabled = false;
            return;
        }
        datePicker.Enabled = true;
    }
    /// <summary>
    /// Both preset links send an empty query and differ only in the SearchMode they pass.
    /// </summary>
    private void OnFirstPresetLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs args) {
        RunQuery(default(QueryState), SearchMode.FirstList);
    }
    private void OnSecondPresetLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs args) {
        RunQuery(default(QueryState), SearchMode.SecondList);
    }
    /// <summary>
    /// Empty input is refused, and text that is not an integer shows the parser's own message. The
    /// parsed id is the only field set on the query.
    /// </summary>
    private void OnRecordIdSearchClick(object sender, System.EventArgs args) {
        int recordId = -1;
        string text = recordIdTextBox.Text.Trim();
        if (text.Length == 0) {
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782633093));
            return;
        }
        try {
            recordId = int.Parse(text);
        } catch (System.FormatException ex) {
            System.Windows.Forms.MessageBox.Show(ex.Message);
            return;
        }
        QueryState query = default(QueryState);
        query.RecordId = recordId;
        RunQuery(query, SearchMode.ById);
    }
    /// <summary>
    /// Clears every filter input so the next filter search sees none of them as a condition. The
    /// period goes to index 0, the empty entry, rather than -1, so SelectedValue stays non-null for
    /// OnPeriodChanged and OnFilterSearchClick. The date picker, keyword box and record id box are
    /// left unchanged.
    /// </summary>
    private void OnResetClick(object sender, System.EventArgs args) {
        secondaryFilterComboBox.SelectedIndex = -1;
        ratioOperatorComboBox.SelectedIndex = -1;
        primaryFilterComboBox.SelectedIndex = -1;
        tertiaryFilterComboBox.SelectedIndex = -1;
        countOperatorComboBox.SelectedIndex = -1;
        periodComboBox.SelectedIndex = 0;
        rateOperatorComboBox.SelectedIndex = -1;
        ratioValueTextBox.Text = string.Empty;
        rateValueTextBox.Text = string.Empty;
        filterKeywordTextBox.Text = string.Empty;
        countValueTextBox.Text = string.Empty;
    }
    /// <summary>
    /// Enter in the record id box runs the same path as its search button.
    /// </summary>
    private void OnRecordIdKeyDown(object sender, System.Windows.Forms.KeyEventArgs args) {
        if (args.KeyCode == System.Windows.Forms.Keys.Return && filterSearchButton.Text.Length > 1) {
            OnRecordIdSearchClick(null, null);
        }
    }
    /// <summary>
    /// When disposing, frees the designer container, which owns the tooltip. The resultGrid field
    /// is set to null after the base class has finished disposing.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
        resultGrid = null;
    }
    /// <summary>
    /// Creates and lays out all child controls with layout suspended, names them through lookups
    /// and wires their events, including Load, which fills the filter combos. The grid gets sixteen
    /// read-only columns; 11, 13, 14 and 15 are hidden but still carry the size, file name, target
    /// name and replacement key that OnGridDoubleClick reads. The four operator combos and the
    /// secondary and tertiary filter combos each get the same five preset items here.
    /// </summary>
    private void InitializeComponent() {
        components = new System.ComponentModel.Container();
        keywordTextBox = new System.Windows.Forms.TextBox();
        keywordSearchButton = new System.Windows.Forms.Button();
        resultGrid = new System.Windows.Forms.DataGridView();
        gridColumn0 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn11 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn12 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn13 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn14 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        gridColumn15 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        resultFooterLabel = new System.Windows.Forms.Label();
        filterGroupBox = new System.Windows.Forms.GroupBox();
        tertiaryFilterLabel = new System.Windows.Forms.Label();
        datePicker = new System.Windows.Forms.DateTimePicker();
        periodLabel = new System.Windows.Forms.Label();
        comparisonLabel = new System.Windows.Forms.Label();
        filterKeywordLabel = new System.Windows.Forms.Label();
        countValueTextBox = new System.Windows.Forms.TextBox();
        secondaryFilterLabel = new System.Windows.Forms.Label();
        periodComboBox = new System.Windows.Forms.ComboBox();
        secondaryFilterComboBox = new System.Windows.Forms.ComboBox();
        countOperatorComboBox = new System.Windows.Forms.ComboBox();
        countLabel = new System.Windows.Forms.Label();
        resetButton = new System.Windows.Forms.Button();
        filterSearchButton = new System.Windows.Forms.Button();
        filterKeywordTextBox = new System.Windows.Forms.TextBox();
        ratioValueTextBox = new System.Windows.Forms.TextBox();
        ratioOperatorComboBox = new System.Windows.Forms.ComboBox();
        ratioLabel = new System.Windows.Forms.Label();
        rateValueTextBox = new System.Windows.Forms.TextBox();
        tertiaryFilterComboBox = new System.Windows.Forms.ComboBox();
        rateOperatorComboBox = new System.Windows.Forms.ComboBox();
        primaryFilterComboBox = new System.Windows.Forms.ComboBox();
        rateLabel = new System.Windows.Forms.Label();
        primaryFilterLabel = new System.Windows.Forms.Label();
        searchGroupBox = new System.Windows.Forms.GroupBox();
        recordIdSearchButton = new System.Windows.Forms.Button();
        recordIdTextBox = new System.Windows.Forms.TextBox();
        recordIdLabel = new System.Windows.Forms.Label();
        keywordLabel = new System.Windows.Forms.Label();
        totalCountLabel = new System.Windows.Forms.Label();
        totalCountUnitLabel = new System.Windows.Forms.Label();
        nextPageButton = new System.Windows.Forms.Button();
        previousPageButton = new System.Windows.Forms.Button();
        firstPageButton = new System.Windows.Forms.Button();
        lastPageButton = new System.Windows.Forms.Button();
        resultGroupBox = new System.Windows.Forms.GroupBox();
        pageComboBox = new System.Windows.Forms.ComboBox();
        toolTip = new System.Windows.Forms.ToolTip(components);
        firstPresetLink = new System.Windows.Forms.LinkLabel();
        secondPresetLink = new System.Windows.Forms.LinkLabel();
        ((System.ComponentModel.ISupportInitialize)resultGrid).BeginInit();
        filterGroupBox.SuspendLayout();
        searchGroupBox.SuspendLayout();
        resultGroupBox.SuspendLayout();
        this.SuspendLayout();
        keywordTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        keywordTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
        keywordTextBox.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 9.75f);
        keywordTextBox.Location = new System.Drawing.Point(6, 38);
        keywordTextBox.Name = StringResources.LookupString(1782633185);
        keywordTextBox.Size = new System.Drawing.Size(153, 22);
        keywordTextBox.TabIndex = 0;
        keywordTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeywordKeyDown);
        keywordSearchButton.Location = new System.Drawing.Point(165, 38);
        keywordSearchButton.Name = StringResources.LookupString(1782633182);
        keywordSearchButton.Size = new System.Drawing.Size(58, 24);
        keywordSearchButton.TabIndex = 1;
        keywordSearchButton.Text = StringResources.LookupString(1782667181);
        keywordSearchButton.UseVisualStyleBackColor = true;
        keywordSearchButton.Click += new System.EventHandler(OnKeywordSearchClick);
        resultGrid.AllowUserToAddRows = false;
        resultGrid.AllowUserToDeleteRows = false;
        resultGrid.AllowUserToOrderColumns = true;
        resultGrid.ColumnHeadersHeight = 32;
        resultGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            gridColumn0, gridColumn1, gridColumn2, gridColumn3, gridColumn4, gridColumn5, gridColumn6, gridColumn7, gridColumn8, gridColumn9, gridColumn10, gridColumn11, gridColumn12, gridColumn13, gridColumn14, gridColumn15
        });
        resultGrid.Location = new System.Drawing.Point(11, 18);
        resultGrid.MultiSelect = false;
        resultGrid.Name = StringResources.LookupString(1782694944);
        resultGrid.ReadOnly = true;
        resultGrid.RowTemplate.Height = 23;
        resultGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        resultGrid.Size = new System.Drawing.Size(925, 292);
        resultGrid.TabIndex = 2;
        resultGrid.DoubleClick += new System.EventHandler(OnGridDoubleClick);
        gridColumn0.HeaderText = StringResources.LookupString(1782633159);
        gridColumn0.Name = StringResources.LookupString(1782633004);
        gridColumn0.ReadOnly = true;
        gridColumn0.Width = 109;
        gridColumn1.HeaderText = StringResources.LookupString(1782632990);
        gridColumn1.Name = StringResources.LookupString(1782632963);
        gridColumn1.ReadOnly = true;
        gridColumn1.Width = 56;
        gridColumn2.HeaderText = StringResources.LookupString(1782633065);
        gridColumn2.Name = StringResources.LookupString(1782633052);
        gridColumn2.ReadOnly = true;
        gridColumn2.Width = 80;
        gridColumn3.HeaderText = StringResources.LookupString(1782633024);
        gridColumn3.Name = StringResources.LookupString(1782631868);
        gridColumn3.ReadOnly = true;
        gridColumn3.Width = 56;
        gridColumn4.HeaderText = StringResources.LookupString(1782631853);
        gridColumn4.Name = StringResources.LookupString(1782631826);
        gridColumn4.ReadOnly = true;
        gridColumn4.Width = 115;
        gridColumn5.HeaderText = StringResources.LookupString(1782631811);
        gridColumn5.Name = StringResources.LookupString(1782631934);
        gridColumn5.ReadOnly = true;
        gridColumn5.Width = 80;
        gridColumn6.HeaderText = StringResources.LookupString(1782631918);
        gridColumn6.Name = StringResources.LookupString(1782631898);
        gridColumn6.ReadOnly = true;
        gridColumn6.Width = 56;
        gridColumn7.HeaderText = StringResources.LookupString(1782631883);
        gridColumn7.Name = StringResources.LookupString(1782631728);
        gridColumn7.ReadOnly = true;
        gridColumn7.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        gridColumn7.Width = 104;
        gridColumn8.HeaderText = StringResources.LookupString(1782631714);
        gridColumn8.Name = StringResources.LookupString(1782631702);
        gridColumn8.ReadOnly = true;
        gridColumn8.Width = 68;
        gridColumn9.HeaderText = StringResources.LookupString(1782631804);
        gridColumn9.Name = StringResources.LookupString(1782631777);
        gridColumn9.ReadOnly = true;
        gridColumn9.Width = 68;
        gridColumn10.HeaderText = StringResources.LookupString(1782631766);
        gridColumn10.Name = StringResources.LookupString(1782631608);
        gridColumn10.ReadOnly = true;
        gridColumn10.Width = 104;
        gridColumn11.HeaderText = StringResources.LookupString(1782631594);
        gridColumn11.Name = StringResources.LookupString(1782631565);
        gridColumn11.ReadOnly = true;
        gridColumn11.Visible = false;
        gridColumn11.Width = 166;
        gridColumn12.HeaderText = StringResources.LookupString(1782631667);
        gridColumn12.Name = StringResources.LookupString(1782631662);
        gridColumn12.ReadOnly = true;
        gridColumn12.Width = 59;
        gridColumn13.HeaderText = StringResources.LookupString(1782631646);
        gridColumn13.Name = StringResources.LookupString(1782631620);
        gridColumn13.ReadOnly = true;
        gridColumn13.Visible = false;
        gridColumn13.Width = 108;
        gridColumn14.HeaderText = StringResources.LookupString(1782631471);
        gridColumn14.Name = StringResources.LookupString(1782631453);
        gridColumn14.ReadOnly = true;
        gridColumn14.Visible = false;
        gridColumn14.Width = 72;
        gridColumn15.HeaderText = StringResources.LookupString(1782631436);
        gridColumn15.Name = StringResources.LookupString(1782631436);
        gridColumn15.ReadOnly = true;
        gridColumn15.Visible = false;
        resultFooterLabel.AutoSize = true;
        resultFooterLabel.Location = new System.Drawing.Point(9, 323);
        resultFooterLabel.Name = StringResources.LookupString(1782699646);
        resultFooterLabel.Size = new System.Drawing.Size(185, 12);
        resultFooterLabel.TabIndex = 3;
        resultFooterLabel.Text = StringResources.LookupString(1782631549);
        filterGroupBox.Controls.Add(tertiaryFilterLabel);
        filterGroupBox.Controls.Add(datePicker);
        filterGroupBox.Controls.Add(periodLabel);
        filterGroupBox.Controls.Add(comparisonLabel);
        filterGroupBox.Controls.Add(filterKeywordLabel);
        filterGroupBox.Controls.Add(countValueTextBox);
        filterGroupBox.Controls.Add(secondaryFilterLabel);
        filterGroupBox.Controls.Add(periodComboBox);
        filterGroupBox.Controls.Add(secondaryFilterComboBox);
        filterGroupBox.Controls.Add(countOperatorComboBox);
        filterGroupBox.Controls.Add(countLabel);
        filterGroupBox.Controls.Add(resetButton);
        filterGroupBox.Controls.Add(filterSearchButton);
        filterGroupBox.Controls.Add(filterKeywordTextBox);
        filterGroupBox.Controls.Add(ratioValueTextBox);
        filterGroupBox.Controls.Add(ratioOperatorComboBox);
        filterGroupBox.Controls.Add(ratioLabel);
        filterGroupBox.Controls.Add(rateValueTextBox);
        filterGroupBox.Controls.Add(tertiaryFilterComboBox);
        filterGroupBox.Controls.Add(rateOperatorComboBox);
        filterGroupBox.Controls.Add(primaryFilterComboBox);
        filterGroupBox.Controls.Add(rateLabel);
        filterGroupBox.Controls.Add(primaryFilterLabel);
        filterGroupBox.Location = new System.Drawing.Point(249, 11);
        filterGroupBox.Name = StringResources.LookupString(1782631504);
        filterGroupBox.Size = new System.Drawing.Size(687, 151);
        filterGroupBox.TabIndex = 4;
        filterGroupBox.TabStop = false;
        filterGroupBox.Text = StringResources.LookupString(1782631490);
        tertiaryFilterLabel.AutoSize = true;
        tertiaryFilterLabel.Location = new System.Drawing.Point(179, 93);
        tertiaryFilterLabel.Name = StringResources.LookupString(1782632360);
        tertiaryFilterLabel.Size = new System.Drawing.Size(101, 12);
        tertiaryFilterLabel.TabIndex = 14;
        tertiaryFilterLabel.Text = StringResources.LookupString(1782632346);
        datePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
        datePicker.Location = new System.Drawing.Point(205, 62);
        datePicker.MaxDate = new System.DateTime(2100, 12, 31, 0, 0, 0, 0);
        datePicker.MinDate = new System.DateTime(2006, 12, 1, 0, 0, 0, 0);
        datePicker.Name = StringResources.LookupString(1782632323);
        datePicker.Size = new System.Drawing.Size(223, 21);
        datePicker.TabIndex = 13;
        periodLabel.AutoSize = true;
        periodLabel.Location = new System.Drawing.Point(5, 68);
        periodLabel.Name = StringResources.LookupString(1782632438);
        periodLabel.Size = new System.Drawing.Size(113, 12);
        periodLabel.TabIndex = 12;
        periodLabel.Text = StringResources.LookupString(1782632412);
        comparisonLabel.AutoSize = true;
        comparisonLabel.Location = new System.Drawing.Point(551, 75);
        comparisonLabel.Name = StringResources.LookupString(1782690173);
        comparisonLabel.Size = new System.Drawing.Size(77, 12);
        comparisonLabel.TabIndex = 11;
        comparisonLabel.Text = StringResources.LookupString(1782632391);
        filterKeywordLabel.AutoSize = true;
        filterKeywordLabel.Location = new System.Drawing.Point(13, 98);
        filterKeywordLabel.Name = StringResources.LookupString(1782632232);
        filterKeywordLabel.Size = new System.Drawing.Size(95, 12);
        filterKeywordLabel.TabIndex = 10;
        filterKeywordLabel.Text = StringResources.LookupString(1782632218);
        toolTip.SetToolTip(filterKeywordLabel, StringResources.LookupString(1782632192));
        countValueTextBox.Location = new System.Drawing.Point(623, 124);
        countValueTextBox.Name = StringResources.LookupString(1782632285);
        countValueTextBox.Size = new System.Drawing.Size(46, 21);
        countValueTextBox.TabIndex = 9;
        secondaryFilterLabel.AutoSize = true;
        secondaryFilterLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        secondaryFilterLabel.Location = new System.Drawing.Point(469, 30);
        secondaryFilterLabel.Name = StringResources.LookupString(1782632271);
        secondaryFilterLabel.Size = new System.Drawing.Size(41, 12);
        secondaryFilterLabel.TabIndex = 4;
        secondaryFilterLabel.Text = StringResources.LookupString(1782631811);
        periodComboBox.FormattingEnabled = true;
        periodComboBox.Location = new System.Drawing.Point(124, 63);
        periodComboBox.Name = StringResources.LookupString(1782632127);
        periodComboBox.Size = new System.Drawing.Size(66, 20);
        periodComboBox.TabIndex = 8;
        periodComboBox.SelectedIndexChanged += new System.EventHandler(OnPeriodChanged);
        secondaryFilterComboBox.FormattingEnabled = true;
        secondaryFilterComboBox.Items.AddRange(new object[] {
            StringResources.LookupString(1782632950),
            StringResources.LookupString(1782632958),
            StringResources.LookupString(1782632109),
            StringResources.LookupString(1782632942),
            StringResources.LookupString(1782632100)
        });
        secondaryFilterComboBox.Location = new System.Drawing.Point(471, 48);
        secondaryFilterComboBox.Name = StringResources.LookupString(1782632095);
        secondaryFilterComboBox.Size = new System.Drawing.Size(207, 20);
        secondaryFilterComboBox.TabIndex = 5;
        countOperatorComboBox.FormattingEnabled = true;
        countOperatorComboBox.Items.AddRange(new object[] {
            StringResources.LookupString(1782632950),
            StringResources.LookupString(1782632958),
            StringResources.LookupString(1782632109),
            StringResources.LookupString(1782632942),
            StringResources.LookupString(1782632100)
        });
        countOperatorComboBox.Location = new System.Drawing.Point(551, 123);
        countOperatorComboBox.Name = StringResources.LookupString(1782632079);
        countOperatorComboBox.Size = new System.Drawing.Size(66, 20);
        countOperatorComboBox.TabIndex = 8;
        countLabel.Location = new System.Drawing.Point(493, 118);
        countLabel.Name = StringResources.LookupString(1782632183);
        countLabel.Size = new System.Drawing.Size(56, 24);
        countLabel.TabIndex = 7;
        countLabel.Text = StringResources.LookupString(1782632153);
        resetButton.Location = new System.Drawing.Point(405, 117);
        resetButton.Name = StringResources.LookupString(1782632140);
        resetButton.Size = new System.Drawing.Size(78, 24);
        resetButton.TabIndex = 1;
        resetButton.Text = StringResources.LookupString(1782660719);
        resetButton.UseVisualStyleBackColor = true;
        resetButton.Click += new System.EventHandler(OnResetClick);
        filterSearchButton.Location = new System.Drawing.Point(283, 118);
        filterSearchButton.Name = StringResources.LookupString(1782631997);
        filterSearchButton.Size = new System.Drawing.Size(78, 24);
        filterSearchButton.TabIndex = 1;
        filterSearchButton.Text = StringResources.LookupString(1782667181);
        filterSearchButton.UseVisualStyleBackColor = true;
        filterSearchButton.Click += new System.EventHandler(OnFilterSearchClick);
        filterKeywordTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        filterKeywordTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
        filterKeywordTextBox.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 9.75f);
        filterKeywordTextBox.Location = new System.Drawing.Point(13, 119);
        filterKeywordTextBox.Name = StringResources.LookupString(1782631973);
        filterKeywordTextBox.Size = new System.Drawing.Size(264, 22);
        filterKeywordTextBox.TabIndex = 0;
        filterKeywordTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnFilterKeywordKeyDown);
        ratioValueTextBox.Location = new System.Drawing.Point(623, 95);
        ratioValueTextBox.Name = StringResources.LookupString(1782631959);
        ratioValueTextBox.Size = new System.Drawing.Size(46, 21);
        ratioValueTextBox.TabIndex = 6;
        ratioOperatorComboBox.FormattingEnabled = true;
        ratioOperatorComboBox.Items.AddRange(new object[] {
            StringResources.LookupString(1782632950),
            StringResources.LookupString(1782632958),
            StringResources.LookupString(1782632109),
            StringResources.LookupString(1782632942),
            StringResources.LookupString(1782632100)
        });
        ratioOperatorComboBox.Location = new System.Drawing.Point(551, 94);
        ratioOperatorComboBox.Name = StringResources.LookupString(1782632061);
        ratioOperatorComboBox.Size = new System.Drawing.Size(66, 20);
        ratioOperatorComboBox.TabIndex = 5;
        ratioLabel.Location = new System.Drawing.Point(493, 91);
        ratioLabel.Name = StringResources.LookupString(1782632027);
        ratioLabel.Size = new System.Drawing.Size(56, 27);
        ratioLabel.TabIndex = 4;
        ratioLabel.Text = StringResources.LookupString(1782672420);
        rateValueTextBox.Location = new System.Drawing.Point(102, 27);
        rateValueTextBox.Name = StringResources.LookupString(1782632010);
        rateValueTextBox.Size = new System.Drawing.Size(57, 21);
        rateValueTextBox.TabIndex = 3;
        tertiaryFilterComboBox.FormattingEnabled = true;
        tertiaryFilterComboBox.Items.AddRange(new object[] {
            StringResources.LookupString(1782632950),
            StringResources.LookupString(1782632958),
            StringResources.LookupString(1782632109),
            StringResources.LookupString(1782632942),
            StringResources.LookupString(1782632100)
        });
        tertiaryFilterComboBox.Location = new System.Drawing.Point(284, 90);
        tertiaryFilterComboBox.Name = StringResources.LookupString(1782630843);
        tertiaryFilterComboBox.Size = new System.Drawing.Size(199, 20);
        tertiaryFilterComboBox.TabIndex = 2;
        rateOperatorComboBox.FormattingEnabled = true;
        rateOperatorComboBox.Items.AddRange(new object[] {
            StringResources.LookupString(1782632950),
            StringResources.LookupString(1782632958),
            StringResources.LookupString(1782632109),
            StringResources.LookupString(1782632942),
            StringResources.LookupString(1782632100)
        });
        rateOperatorComboBox.Location = new System.Drawing.Point(49, 26);
        rateOperatorComboBox.Name = StringResources.LookupString(1782630829);
        rateOperatorComboBox.Size = new System.Drawing.Size(45, 20);
        rateOperatorComboBox.TabIndex = 2;
        primaryFilterComboBox.FormattingEnabled = true;
        primaryFilterComboBox.Location = new System.Drawing.Point(205, 28);
        primaryFilterComboBox.Name = StringResources.LookupString(1782630802);
        primaryFilterComboBox.Size = new System.Drawing.Size(195, 20);
        primaryFilterComboBox.TabIndex = 2;
        rateLabel.AutoSize = true;
        rateLabel.ForeColor = System.Drawing.Color.Red;
        rateLabel.Location = new System.Drawing.Point(7, 28);
        rateLabel.Name = StringResources.LookupString(1782630787);
        rateLabel.Size = new System.Drawing.Size(35, 12);
        rateLabel.TabIndex = 0;
        rateLabel.Text = StringResources.LookupString(1782688806);
        primaryFilterLabel.AutoSize = true;
        primaryFilterLabel.ForeColor = System.Drawing.Color.Red;
        primaryFilterLabel.Location = new System.Drawing.Point(165, 30);
        primaryFilterLabel.Name = StringResources.LookupString(1782630896);
        primaryFilterLabel.Size = new System.Drawing.Size(35, 12);
        primaryFilterLabel.TabIndex = 0;
        primaryFilterLabel.Text = StringResources.LookupString(1782633024);
        searchGroupBox.Controls.Add(recordIdSearchButton);
        searchGroupBox.Controls.Add(keywordSearchButton);
        searchGroupBox.Controls.Add(recordIdTextBox);
        searchGroupBox.Controls.Add(recordIdLabel);
        searchGroupBox.Controls.Add(keywordLabel);
        searchGroupBox.Controls.Add(keywordTextBox);
        searchGroupBox.Location = new System.Drawing.Point(14, 11);
        searchGroupBox.Name = StringResources.LookupString(1782630881);
        searchGroupBox.Size = new System.Drawing.Size(229, 116);
        searchGroupBox.TabIndex = 5;
        searchGroupBox.TabStop = false;
        searchGroupBox.Text = StringResources.LookupString(1782630871);
        recordIdSearchButton.Location = new System.Drawing.Point(165, 82);
        recordIdSearchButton.Name = StringResources.LookupString(1782630715);
        recordIdSearchButton.Size = new System.Drawing.Size(58, 24);
        recordIdSearchButton.TabIndex = 1;
        recordIdSearchButton.Text = StringResources.LookupString(1782667181);
        recordIdSearchButton.UseVisualStyleBackColor = true;
        recordIdSearchButton.Click += new System.EventHandler(OnRecordIdSearchClick);
        recordIdTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        recordIdTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
        recordIdTextBox.Font = new System.Drawing.Font(StringResources.LookupString(1782690845), 9.75f);
        recordIdTextBox.Location = new System.Drawing.Point(6, 84);
        recordIdTextBox.Name = StringResources.LookupString(1782630689);
        recordIdTextBox.Size = new System.Drawing.Size(153, 22);
        recordIdTextBox.TabIndex = 0;
        recordIdTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnRecordIdKeyDown);
        recordIdLabel.AutoSize = true;
        recordIdLabel.Location = new System.Drawing.Point(6, 65);
        recordIdLabel.Name = StringResources.LookupString(1782689044);
        recordIdLabel.Size = new System.Drawing.Size(47, 12);
        recordIdLabel.TabIndex = 12;
        recordIdLabel.Text = StringResources.LookupString(1782630673);
        keywordLabel.AutoSize = true;
        keywordLabel.Location = new System.Drawing.Point(6, 19);
        keywordLabel.Name = StringResources.LookupString(1782689106);
        keywordLabel.Size = new System.Drawing.Size(47, 12);
        keywordLabel.TabIndex = 12;
        keywordLabel.Text = StringResources.LookupString(1782630671);
        totalCountLabel.Location = new System.Drawing.Point(600, 323);
        totalCountLabel.Name = StringResources.LookupString(1782630781);
        totalCountLabel.Size = new System.Drawing.Size(36, 12);
        totalCountLabel.TabIndex = 6;
        totalCountLabel.Text = StringResources.LookupString(1782630753);
        totalCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        totalCountUnitLabel.AutoSize = true;
        totalCountUnitLabel.Location = new System.Drawing.Point(642, 323);
        totalCountUnitLabel.Name = StringResources.LookupString(1782630744);
        totalCountUnitLabel.Size = new System.Drawing.Size(83, 12);
        totalCountUnitLabel.TabIndex = 6;
        totalCountUnitLabel.Text = StringResources.LookupString(1782630728);
        nextPageButton.BackColor = System.Drawing.Color.White;
        nextPageButton.Image = Images.GetBitmap04();
        nextPageButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        nextPageButton.Location = new System.Drawing.Point(874, 316);
        nextPageButton.Name = StringResources.LookupString(1782688288);
        nextPageButton.Size = new System.Drawing.Size(26, 24);
        nextPageButton.TabIndex = 16;
        toolTip.SetToolTip(nextPageButton, StringResources.LookupString(1782630588));
        nextPageButton.UseVisualStyleBackColor = true;
        nextPageButton.Click += new System.EventHandler(OnNextPageClick);
        previousPageButton.BackColor = System.Drawing.Color.White;
        previousPageButton.Image = Images.GetBitmap09();
        previousPageButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        previousPageButton.Location = new System.Drawing.Point(802, 317);
        previousPageButton.Name = StringResources.LookupString(1782688488);
        previousPageButton.Size = new System.Drawing.Size(26, 24);
        previousPageButton.TabIndex = 17;
        toolTip.SetToolTip(previousPageButton, StringResources.LookupString(1782630572));
        previousPageButton.UseVisualStyleBackColor = true;
        previousPageButton.Click += new System.EventHandler(OnPreviousPageClick);
        firstPageButton.BackColor = System.Drawing.Color.White;
        firstPageButton.Image = Images.GetBitmap08();
        firstPageButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        firstPageButton.Location = new System.Drawing.Point(777, 317);
        firstPageButton.Name = StringResources.LookupString(1782653787);
        firstPageButton.Size = new System.Drawing.Size(26, 24);
        firstPageButton.TabIndex = 19;
        toolTip.SetToolTip(firstPageButton, StringResources.LookupString(1782630544));
        firstPageButton.UseVisualStyleBackColor = true;
        firstPageButton.Click += new System.EventHandler(OnFirstPageClick);
        lastPageButton.BackColor = System.Drawing.Color.White;
        lastPageButton.Image = Images.GetBitmap05();
        lastPageButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        lastPageButton.Location = new System.Drawing.Point(899, 316);
        lastPageButton.Name = StringResources.LookupString(1782653817);
        lastPageButton.Size = new System.Drawing.Size(26, 24);
        lastPageButton.TabIndex = 18;
        toolTip.SetToolTip(lastPageButton, StringResources.LookupString(1782630528));
        lastPageButton.UseVisualStyleBackColor = true;
        lastPageButton.Click += new System.EventHandler(OnLastPageClick);
        resultGroupBox.Controls.Add(pageComboBox);
        resultGroupBox.Controls.Add(resultGrid);
        resultGroupBox.Controls.Add(firstPageButton);
        resultGroupBox.Controls.Add(resultFooterLabel);
        resultGroupBox.Controls.Add(lastPageButton);
        resultGroupBox.Controls.Add(nextPageButton);
        resultGroupBox.Controls.Add(previousPageButton);
        resultGroupBox.Controls.Add(totalCountLabel);
        resultGroupBox.Controls.Add(totalCountUnitLabel);
        resultGroupBox.Dock = System.Windows.Forms.DockStyle.Bottom;
        resultGroupBox.Location = new System.Drawing.Point(0, 186);
        resultGroupBox.Name = StringResources.LookupString(1782630640);
        resultGroupBox.Size = new System.Drawing.Size(950, 354);
        resultGroupBox.TabIndex = 20;
        resultGroupBox.TabStop = false;
        resultGroupBox.Text = StringResources.LookupString(1782630627);
        pageComboBox.FormattingEnabled = true;
        pageComboBox.Location = new System.Drawing.Point(833, 319);
        pageComboBox.Name = StringResources.LookupString(1782653815);
        pageComboBox.Size = new System.Drawing.Size(39, 20);
        pageComboBox.TabIndex = 20;
        pageComboBox.SelectedIndexChanged += new System.EventHandler(OnPageSelected);
        firstPresetLink.AutoSize = true;
        firstPresetLink.Location = new System.Drawing.Point(12, 134);
        firstPresetLink.Name = StringResources.LookupString(1782630615);
        firstPresetLink.Size = new System.Drawing.Size(107, 12);
        firstPresetLink.TabIndex = 21;
        firstPresetLink.TabStop = true;
        firstPresetLink.Text = StringResources.LookupString(1782630599);
        firstPresetLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(OnFirstPresetLinkClicked);
        secondPresetLink.AutoSize = true;
        secondPresetLink.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        secondPresetLink.Location = new System.Drawing.Point(12, 157);
        secondPresetLink.Name = StringResources.LookupString(1782630447);
        secondPresetLink.Size = new System.Drawing.Size(167, 12);
        secondPresetLink.TabIndex = 21;
        secondPresetLink.TabStop = true;
        secondPresetLink.Text = StringResources.LookupString(1782630418);
        secondPresetLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(OnSecondPresetLinkClicked);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(secondPresetLink);
        this.Controls.Add(firstPresetLink);
        this.Controls.Add(resultGroupBox);
        this.Controls.Add(searchGroupBox);
        this.Controls.Add(filterGroupBox);
        this.Name = StringResources.LookupString(1782630516);
        this.Size = new System.Drawing.Size(950, 540);
        Load += new System.EventHandler(OnControlLoad);
        ((System.ComponentModel.ISupportInitialize)resultGrid).EndInit();
        filterGroupBox.ResumeLayout(false);
        filterGroupBox.PerformLayout();
        searchGroupBox.ResumeLayout(false);
        searchGroupBox.PerformLayout();
        resultGroupBox.ResumeLayout(false);
        resultGroupBox.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
