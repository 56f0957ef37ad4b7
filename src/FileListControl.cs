/*
 * Shows the files in the storage folder as a read-only grid whose rows mirror an ODBC table, with
 * extra values pulled from two web services. LoadGrid rebuilds the rows from the table.
 * ValidateFile parses one stored file, can query FileVersionService, and compares the file with
 * any row that has the same version number (cell 17). It then writes the record and the row. The
 * refresh handler runs a fixed command, re-validates every file, reloads the grid and fetches
 * scores in bulk from FileService. Context-menu handlers act on the current row through MainForm,
 * which is looked up with FindForm and cached in _main. All of this code depends on the cell
 * layout that setRowValues writes.
 */
using System;
using System.IO;
using System.Data.Odbc;
using System.Diagnostics;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using AudioText.FileVersionService;
using AudioText.FileService;
using System.Resources;
using System.Data;

internal sealed class FileListControl : UserControl {
    /// <summary>
    /// Result of ValidateFile. NEW is the starting value and stays when no row has the file's
    /// version number. UPDATED means a matching row has a lower vid, or the same vid with a score
    /// at most the file's. UNCHANGED covers any other match, and also a file that does not exist.
    /// </summary>
    internal enum FileStatus {
        UNCHANGED = 0,
        UPDATED = 1,
        NEW = 2
    }

    /// <summary>
    /// The previous highlighted row. It is reset to the grid's default back color before another
    /// row is painted.
    /// </summary>
    DataGridViewRow _markedRow;
    /// <summary>
    /// The row last opened successfully. It is painted LightGreen until another row is opened.
    /// </summary>
    DataGridViewRow _currentRow;
    ResourceManager _resourceManager;
    /// <summary>
    /// Host form, filled lazily from FindForm by OnLoad and several handlers.
    /// startToolStripMenuItem_Click and CheckVersionUpper use it without that check, so they need
    /// OnLoad to have run first.
    /// </summary>
    MainForm _main;
    IContainer components;
    ContextMenuStrip filesContextMenuStrip;
    ToolStripMenuItem startToolStripMenuItem;
    ToolStripMenuItem deleteFileToolStripMenuItem;
    ToolStripMenuItem refreshToolStripMenuItem;
    DataGridView filesDataGridView;
    ToolStripMenuItem replaceTextToolStripMenuItem;
    ToolStripMenuItem backupToolStripMenuItem;
    ToolStripSeparator toolStripSeparator2;
    ToolStripMenuItem openTextToolStripMenuItem;
    ToolStripSeparator toolStripSeparator3;
    ToolStripMenuItem checkUpdateToolStripMenuItem;
    ToolStripSeparator toolStripSeparator1;
    ToolStripMenuItem redownloadToolStripMenuItem;
    Label messageLabel1;
    Label messageLabel2;
    ToolStripMenuItem openProjectToolStripMenuItem;
    ToolStripSeparator toolStripSeparator4;
    ToolStripMenuItem checkUpdatesToolStripMenuItem;
    DataGridViewTextBoxColumn displayNameColumn;
    DataGridViewTextBoxColumn versionIDColumn;
    DataGridViewTextBoxColumn versionColumn;
    DataGridViewTextBoxColumn totalScoreColumn;
    DataGridViewTextBoxColumn playLengthColumn;
    DataGridViewTextBoxColumn aveMakerScoreColumn;
    DataGridViewTextBoxColumn totalCommentScoreColumn;
    DataGridViewTextBoxColumn aveCommentScoreColumn;
    DataGridViewTextBoxColumn fileNameColumn;
    DataGridViewTextBoxColumn avtMakerVerColumn;
    DataGridViewTextBoxColumn descriptionColumn;
    DataGridViewTextBoxColumn updateDateColumn;
    DataGridViewTextBoxColumn aVTTextColumn;
    DataGridViewTextBoxColumn createDateColumn;
    DataGridViewTextBoxColumn descriptionLengthColumn;
    DataGridViewCheckBoxColumn myFileColumn;
    DataGridViewCheckBoxColumn authFileColumn;
    DataGridViewTextBoxColumn textColumn;
    /// <summary>
    /// Serialises the grid scan and the record writes inside ValidateFile.
    /// </summary>
    object locker = new object();
    /// <summary>
    /// Index of the row last matched by searchFrom, or -1 before any match. FindNext resumes one
    /// row past it.
    /// </summary>
    int searching = - 1;
    internal FileListControl() {
        InitializeComponent();
        _resourceManager = new ResourceManager(StringResources.LookupString(1782665481), Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// Rebuilds every row from the query result. Old rows are cleared first, so calling this after
    /// any table change resyncs the grid.
    /// </summary>
    internal void LoadGrid() {
        if(filesDataGridView.Rows.Count > 0) {
            filesDataGridView.Rows.Clear();
        }
        String sSQL = null;
        sSQL = StringResources.LookupString(1782642621);
        sSQL += StringResources.LookupString(1782642488);
        OdbcConnection myConnection = null;
        OdbcCommand myCommand = null;
        OdbcDataReader myReader = null;
        try {
            myConnection = DatabaseAccess.OpenConnection();
            myCommand = new OdbcCommand(sSQL, myConnection);
            myReader = myCommand.ExecuteReader();
            while(myReader.Read()) {
                // Reader columns map to addRow by position: 0 file name, 1 label, 2 vid, 14 score,
                // 15 compared to 1 for authRequired, 3 nickname, 12 owner, 17 version number, 4
                // point, 5 minRevolution, 6 speech length, 7 play, 8 comment, 11 auth flag, 9 play
                // length, 10 description, 16 byte compared to 1 for responsible. Each cast unboxes
                // exactly, so a column of another type throws here and ends loading with the rows
                // added so far. isOwnFile is always false, so reloaded rows are never green.
                addRow(false, (string)myReader[0], (int)myReader[1], (int)myReader[2], (double)myReader[14], (((int)myReader[15]) == 1), (string)myReader[3], (string)myReader[12], (int)myReader[17], (float)myReader[4], (int)myReader[5], (int)myReader[6], (int)myReader[7], (int)myReader[8], (int)myReader[11], (string)myReader[9], (string)myReader[10], ((byte)myReader[16]) == 1);
            }
        }
        catch(Exception er) {
            // Any failure, in the query or in a cast, is logged and shown, and the grid stays
            // partly filled.
            Logger.Error(StringResources.LookupString(1782642351), er);
            MessageBox.Show(er.Message);
        }
        finally {
            // The reader is closed before the connection. Each close has its own empty catch, so a
            // failing reader close still lets the connection close.
            if(myReader != null) {
                try { myReader.Close(); } catch(Exception) {}
            }
            if(myConnection != null) {
                try { myConnection.Close(); } catch(Exception) {}
            }
        }
    }

    /// <summary>
    /// Updates the first row whose version number is vno and whose vid is vid. It runs the SQL
    /// first and then writes value into cell 5 and pointAve into cell 4. If no row matches, nothing
    /// is written.
    /// </summary>
    internal void UpdateRowVersion(int vno, int vid, int value, float pointAve) {
        foreach(DataGridViewRow row in this.filesDataGridView.Rows) {
            if((int)row.Cells[17].Value == vno && ((int)row.Cells[2].Value) == vid) {
                // The statement text is assembled from resource fragments around value, pointAve,
                // AppState.selectedIndex and vid.
                String sql = StringResources.LookupString(1782642323) + value + StringResources.LookupString(1782642421) + pointAve + StringResources.LookupString(1782642404) + AppState.selectedIndex + StringResources.LookupString(1782642379) + vid;
                DatabaseAccess.ExecuteCommand(sql);
                row.Cells[5].Value= value;
                row.Cells[4].Value = pointAve;
                break;
            }
        }
    }

    /// <summary>
    /// Opens the current row's file in the document view and moves the LightGreen highlight onto
    /// that row.
    /// </summary>
    private void startToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.CurrentRow == null) return;
        // Applies only when a document is already selected and the document view reports a play
        // request. If the usage is not registered and the user answers Yes, opening is abandoned;
        // No continues.
        if(AppState.selectedIndex > 0 && _main.GetDocumentView().IsPlayRequested()) {
            if(!UsageLog.IsRegistered(AppState.selectedIndex, AppState.userAgent)) {
                String message = StringResources.LookupString(1782642224)+Path.GetFileName(AppState.sourceOrigin)+StringResources.LookupString(1782642302);
                message += StringResources.LookupString(1782641033);
                if(MessageBox.Show(message, StringResources.LookupString(1782640915), MessageBoxButtons.YesNo) == DialogResult.Yes) return;
            }
        }
        // Cell 16 holds the responsible flag that setRowValues stores. Such rows are refused.
        bool responsible = (bool)filesDataGridView.CurrentRow.Cells[16].Value;
        if(responsible) {
            MessageBox.Show(StringResources.LookupString(1782641011));
            return;
        }
        string fileName = (string)filesDataGridView.CurrentRow.Cells[0].Value;
        // The path is the storage folder, a backslash and the file name from cell 0.
        string fullfilePath = AppState.settings.storageFolder + "\\" + fileName;

        if(!File.Exists(fullfilePath)) {
            MessageBox.Show(StringResources.LookupString(1782640966), StringResources.LookupString(1782640791),MessageBoxButtons.OK, MessageBoxIcon.Error);
            // A missing file triggers a full refresh, which rebuilds the table and grid from disk
            // so the row reflects what is actually there.
            refreshToolStripMenuItem_Click(null, null);
            return;
        }
        // The highlight moves only after a successful load. The previous row returns to the grid's
        // default color before the new one turns LightGreen.
        if(_main.LoadFile(fullfilePath, false)) {
            _main.SelectTab(ViewState.Document);
            _markedRow = _currentRow;
            if(_markedRow != null) _markedRow.DefaultCellStyle.BackColor = filesDataGridView.DefaultCellStyle.BackColor;
            _currentRow = filesDataGridView.CurrentRow;
            _currentRow.DefaultCellStyle.BackColor = Color.LightGreen;
            try {
                // When logged in, searchable fields are loaded for the version number in cell 17.
                // Otherwise the nickname from cell 3 is stored in AppState.selectedValue.
                if(AppState.isLoggedIn) ServiceHelper.LoadSearchableFields(int.Parse(filesDataGridView.CurrentRow.Cells[17].Value.ToString()));
                else AppState.selectedValue = filesDataGridView.CurrentRow.Cells[3].Value.ToString();
            }
            catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// Compares only the file-name part of value with cell 0, ordinally and case-sensitively. For
    /// example, "C:\dir\song.dat" matches a row holding "song.dat". All rows are counted, although
    /// one match is enough.
    /// </summary>
    internal Boolean ContainsFile(string value) {
        int length = 0;
        string fileName = Path.GetFileName(value);
        foreach(DataGridViewRow row in filesDataGridView.Rows) {
            if(row.Cells[0].Value.ToString().Equals(fileName)) length++;
        }
        if(length == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same test as ContainsFile, but against the version number in cell 17.
    /// </summary>
    internal bool ContainsId(int value) {
        int length = 0;
        foreach(DataGridViewRow row in filesDataGridView.Rows) {
            if((int)row.Cells[17].Value == value) length++;
        }
        if(length == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes one record and returns the affected-row count, or -1 after an OdbcException is logged
    /// and shown. Other exception types propagate to the caller.
    /// </summary>
    internal int InsertRecord(string fileName, int label, int vid, float score, bool authRequired, string nickName, string textFileName, string owner, int versionNumber, float point, int minRevolution, int speechLength, int play, int comment, int authFlag, string playLength, string description, bool responsible) {
        OdbcConnection connection = null;
        try {
            connection = DatabaseAccess.OpenConnection();
            // String values go through EscapeSqlText. Floats use the invariant culture so the
            // decimal separator is a period in every locale. Bools become one of two fixed
            // resource strings. Each value follows its own fragment.
            string sql = StringResources.LookupString(1782640895) + DatabaseAccess.EscapeSqlText(fileName)
                + StringResources.LookupString(1782640851) + label
                + StringResources.LookupString(1782640834) + play
                + StringResources.LookupString(1782640693) + comment
                + StringResources.LookupString(1782640677) + vid
                + StringResources.LookupString(1782640662) + score.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + StringResources.LookupString(1782640765) + (authRequired ? StringResources.LookupString(1782687584) : StringResources.LookupString(1782701009))
                + StringResources.LookupString(1782640739) + DatabaseAccess.EscapeSqlText(textFileName)
                + StringResources.LookupString(1782640711) + DatabaseAccess.EscapeSqlText(owner)
                + StringResources.LookupString(1782641590) + point.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + StringResources.LookupString(1782641561) + minRevolution
                + StringResources.LookupString(1782641558) + speechLength
                + StringResources.LookupString(1782641543) + authFlag
                + StringResources.LookupString(1782641643) + DatabaseAccess.EscapeSqlText(playLength)
                + StringResources.LookupString(1782641621) + DatabaseAccess.EscapeSqlText(description)
                + StringResources.LookupString(1782641471) + (responsible ? StringResources.LookupString(1782687584) : StringResources.LookupString(1782701009))
                + StringResources.LookupString(1782642404) + versionNumber;
            OdbcCommand command = new OdbcCommand(sql, connection);
            // nickName is the only value sent as a parameter (NText, size 512). ODBC binds
            // parameters by position, so it fills the first placeholder in the assembled text.
            OdbcParameter parameter = new OdbcParameter();
            parameter.OdbcType = OdbcType.NText;
            parameter.Size = 512;
            parameter.Value = nickName;
            command.Parameters.Add(parameter);
            return command.ExecuteNonQuery();
        }
        catch(OdbcException er) {
            Logger.Error(StringResources.LookupString(1782642351), er);
            MessageBox.Show(StringResources.LookupString(1782641443) + er.Message);
            return -1;
        }
        finally {
            // The empty catch also covers the case where OpenConnection threw and connection is
            // still null.
            try { connection.Close(); } catch(Exception) {}
        }
    }

    /// <summary>
    /// Writes the same eighteen values as InsertRecord, in a different order. Returns the
    /// affected-row count, or -1 on an OdbcException.
    /// </summary>
    internal int UpdateRecord(string fileName, int label, int vid, float score, bool authRequired, string nickName, string textFileName, string owner, int versionNumber, float point, int minRevolution, int speechLength, int play, int comment, int authFlag, string playLength, string description, bool responsible) {
        OdbcConnection connection = null;
        // Declared outside the try so the catch block can log the statement text built so far.
        StringBuilder sql = new StringBuilder(100);
        try {
            connection = DatabaseAccess.OpenConnection();
            sql.Append(StringResources.LookupString(1782641530));
            sql.Append(StringResources.LookupString(1782641474));
            sql.Append(StringResources.LookupString(1782641395));
            sql.Append(StringResources.LookupString(1782641172)).Append(DatabaseAccess.EscapeSqlText(fileName));
            // Numeric values are joined by the same separator fragment. Text values use their own
            // fragments around the escaped strings.
            sql.Append(StringResources.LookupString(1782641158)).Append(label).Append(StringResources.LookupString(1782702016)).Append(vid);
            sql.Append(StringResources.LookupString(1782702016)).Append(score.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(StringResources.LookupString(1782702016)).Append(authRequired ? StringResources.LookupString(1782687584) : StringResources.LookupString(1782701009));
            sql.Append(StringResources.LookupString(1782641265)).Append(DatabaseAccess.EscapeSqlText(textFileName));
            sql.Append(StringResources.LookupString(1782641258)).Append(DatabaseAccess.EscapeSqlText(owner)).Append(StringResources.LookupString(1782641158)).Append(versionNumber);
            sql.Append(StringResources.LookupString(1782702016)).Append(point.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(StringResources.LookupString(1782702016)).Append(minRevolution).Append(StringResources.LookupString(1782702016)).Append(speechLength);
            sql.Append(StringResources.LookupString(1782702016)).Append(play).Append(StringResources.LookupString(1782702016)).Append(comment).Append(StringResources.LookupString(1782702016)).Append(authFlag);
            sql.Append(StringResources.LookupString(1782641252)).Append(DatabaseAccess.EscapeSqlText(playLength)).Append(StringResources.LookupString(1782641258)).Append(DatabaseAccess.EscapeSqlText(description)).Append(StringResources.LookupString(1782641158));
            sql.Append(responsible ? StringResources.LookupString(1782687584) : StringResources.LookupString(1782701009)).Append(StringResources.LookupString(1782651965));
            OdbcCommand command = new OdbcCommand(sql.ToString(), connection);
            OdbcParameter parameter = new OdbcParameter();
            parameter.OdbcType = OdbcType.NText;
            parameter.Size = 512;
            parameter.Value = nickName;
            command.Parameters.Add(parameter);
            return command.ExecuteNonQuery();
        }
        catch(OdbcException er) {
            // The log entry carries the message, the stack trace and the full statement text,
            // which is needed to see which value broke it.
            Logger.Error(StringResources.LookupString(1782642351), StringResources.LookupString(1782668518) + er.Message + StringResources.LookupString(1782701049) + er.StackTrace + StringResources.LookupString(1782641247) + sql.ToString());
            MessageBox.Show(er.Message);
            return -1;
        }
        finally {
            try { connection.Close(); } catch(Exception) {}
        }
    }

    /// <summary>
    /// After a Yes, deletes the current row's record by version number, deletes its file, then
    /// reloads. A No returns without reloading.
    /// </summary>
    private void deleteFileToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.SelectedRows.Count <= 0) return;
        string message = StringResources.LookupString(1782641227)+((string)filesDataGridView.CurrentRow.Cells[0].Value)+StringResources.LookupString(1782640042);
        if(_main == null) _main = (MainForm)this.FindForm();

        if(MessageBox.Show(message, StringResources.LookupString(1782686578), MessageBoxButtons.YesNo) == DialogResult.Yes) {
            int voNo = (int)filesDataGridView.CurrentRow.Cells[17].Value;
            string sqlDelFile = StringResources.LookupString(1782640037)+voNo;
            DatabaseAccess.ExecuteCommand(sqlDelFile);
            try {
                String targetPath = AppState.settings.storageFolder +"\\"+ (string)filesDataGridView.CurrentRow.Cells[0].Value;
                // The record is already gone when the file delete runs. If the delete fails, the
                // reload still drops the row even though the file stays.
                if(File.Exists(targetPath)) File.Delete(targetPath);
            }
            catch(Exception ex) {
                Logger.Error(StringResources.LookupString(1782701141),ex);
                MessageBox.Show(ex.Message);
            }
        }
        else return;
        LoadGrid();
    }

    /// <summary>
    /// Reads the version number of fileName and reports the first other file in the storage folder
    /// with the same number. The scan stops after one report.
    /// </summary>
    private static void warnDuplicateVersion(string fileName) {
        try {
            int version = PatchXmlCodec.ReadVersionNumber(fileName);
            string[] files = Directory.GetFiles(AppState.settings.storageFolder, StringResources.LookupString(1782640124));
            if(files.Length > 0) {
                foreach(string file in files) {
                    // Callers pass paths taken from Directory.GetFiles, so Equals skips the file
                    // itself. A path in another form would match itself.
                    if(version == PatchXmlCodec.ReadVersionNumber(file) && !file.Equals(fileName)) {
                        string message = fileName + StringResources.LookupString(1782640104) + file + StringResources.LookupString(1782640103);
                        MessageBox.Show(message);
                        Logger.Error(StringResources.LookupString(1782640066), message);
                        break;
                    }
                }
            }
        }
        catch(Exception er) {
            MessageBox.Show(er.Message);
        }
    }

    /// <summary>
    /// Resyncs grid, table and folder. Called with null arguments from other methods when a file is
    /// missing.
    /// </summary>
    private void refreshToolStripMenuItem_Click(object sender, EventArgs e) {
        this.Cursor = Cursors.WaitCursor;
        // Runs a fixed database command and reloads, so ValidateFile compares files against a grid
        // that matches the table.
        DatabaseAccess.ExecuteCommand(StringResources.LookupString(1782639896));
        LoadGrid();
        string[] files = Directory.GetFiles(AppState.settings.storageFolder, StringResources.LookupString(1782640124));
        foreach(string file in files) {
            // Each file is validated without the server. A result other than NEW means a row
            // already had that version number, which triggers the duplicate check. Each check
            // reads every file again.
            if(ValidateFile(file, false, false) != FileStatus.NEW) {
                warnDuplicateVersion(file);
            }
        }
        // Reloads to show the records that ValidateFile just wrote.
        LoadGrid();
        if(filesDataGridView.Rows.Count == 0) {
            this.Cursor = Cursors.Default;
            return;
        }
        // Parallel arrays: entry i of both comes from grid row i.
        int[] versionNumbers = new int[filesDataGridView.Rows.Count];
        int[] vids = new int[filesDataGridView.Rows.Count];
        for(int i = 0; i < versionNumbers.Length; i++) {
            versionNumbers[i] = (int)filesDataGridView.Rows[i].Cells[17].Value;
            vids[i] = (int)filesDataGridView.Rows[i].Cells[2].Value;
        }
        try {
            AudioText.FileService.FileService fs = new AudioText.FileService.FileService();
            fs.CookieContainer = AppState.cookieJar;
            // One bulk request returns rows keyed by versionID. Row i is tried first on the
            // assumption that the order is kept; otherwise every grid row is searched.
            DataTable scoreTable = fs.GetLotsOfVoteNumberScoreSearchables(versionNumbers, vids);
            for(int i = 0; i < scoreTable.Rows.Count; i++) {
                DataRow content = scoreTable.Rows[i];
                // These columns arrive as boxed uint, so they are unboxed to uint and then
                // converted. A direct (int) unbox would throw. The auth flag column is a byte.
                int versionNumber = (int)(uint)content["versionID"];
                int label = (int)(uint)content["ラベル"];
                int play = (int)(uint)content["再生数"];
                int comment = (int)(uint)content["コメント数"];
                int authFlag = (byte)content["追カ済フラグ"];
                string nickName = (string)content["ニックネーム"];
                float point = (float)content["指定評価"];
                int minRevolution = (int)(uint)content["追カ最低回数"];
                DataGridViewRow target = null;
                if(versionNumber == (int)filesDataGridView.Rows[i].Cells[17].Value) {
                    target = filesDataGridView.Rows[i];
                }
                else {
                    for(int j = 0; j < filesDataGridView.Rows.Count; j++) {
                        if(versionNumber == (int)filesDataGridView.Rows[j].Cells[17].Value) {
                            target = filesDataGridView.Rows[j];
                            break;
                        }
                    }
                }
                // Result rows with no matching grid row are ignored.
                if(target == null) continue;
                target.Cells[1].Value = ComboItem.FindTextByValue(label, AppState.pendingItems);
                target.Cells[7].Value = ComboItem.FindTextByValue(play, AppState.completedItems);
                target.Cells[8].Value = ComboItem.FindTextByValue(comment, AppState.failedItems);
                target.Cells[11].Value = ComboItem.FindTextByValue(authFlag, AppState.skippedItems);
                // Red is only ever added here, never cleared.
                if(authFlag > 0) target.DefaultCellStyle.BackColor = Color.Red;
                target.Cells[3].Value = nickName;
                target.Cells[4].Value = point;
                target.Cells[5].Value = minRevolution;
                // Stores the refreshed values so the next LoadGrid shows them.
                DatabaseAccess.SaveRecord(label, nickName, versionNumber, point, minRevolution, play, comment, authFlag);
            }
        }
        catch(SoapException er) {
            MessageBox.Show(er.Message);
        }
        // Reached after a shown SoapException as well as after success.
        this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Offers a refresh when the record count and the file count differ.
    /// </summary>
    internal void CheckForUpdates() {
        int count = DatabaseAccess.QueryCount();
        string[] files = Directory.GetFiles(AppState.settings.storageFolder, StringResources.LookupString(1782640124));
        // One file and no records triggers a refresh without asking. For example, 0 files and 0
        // records does nothing, and 3 records with 5 files prompts first.
        if(files.Length == 1 && count == 0) {
            refreshToolStripMenuItem_Click(null, null);
            return;
        }
        if(count != files.Length && MessageBox.Show(StringResources.LookupString(1782639744), StringResources.LookupString(1782639818), MessageBoxButtons.YesNo) == DialogResult.Yes) {
            refreshToolStripMenuItem_Click(null, null);
        }
    }

    /// <summary>
    /// Cells are created from the grid's columns, so index n always belongs to the nth column in
    /// Columns.
    /// </summary>
    void addRow(bool isOwnFile, string fileName, int label, int vid, double score, bool authRequired, string nickName, string owner, int versionNumber, float point, int minRevolution, int speechLength, int play, int comment, int authFlag, string playLength, string description, bool responsible) {
        DataGridViewRow row = new DataGridViewRow();
        row.CreateCells(filesDataGridView);
        setRowValues(row, isOwnFile, fileName, label, vid, score, authRequired, nickName, owner, versionNumber, point, minRevolution, speechLength, play, comment, authFlag, playLength, description, responsible);
        filesDataGridView.Rows.Add(row);
    }

    /// <summary>
    /// The only place that defines the cell layout. Every other method reads cells by these
    /// indices.
    /// </summary>
    void setRowValues(DataGridViewRow row, bool isOwnFile, string fileName, int label, int vid, double score, bool authRequired, string nickName, string owner, int versionNumber, float point, int minRevolution, int speechLength, int play, int comment, int authFlag, string playLength, string description, bool responsible) {
        // Numeric codes become display text through the ComboItem lists, and a code with no match
        // becomes an empty string.
        string labelText = ComboItem.FindTextByValue(label, AppState.pendingItems);
        if(labelText == null) labelText = string.Empty;
        string playText = ComboItem.FindTextByValue(play, AppState.completedItems);
        if(playText == null) playText = string.Empty;
        string commentText = ComboItem.FindTextByValue(comment, AppState.failedItems);
        if(commentText == null) commentText = string.Empty;
        string authText = ComboItem.FindTextByValue(authFlag, AppState.skippedItems);
        if(authText == null) authText = string.Empty;
        row.Cells[0].Value = fileName;
        row.Cells[12].Value = owner;
        row.Cells[4].Value = point;
        row.Cells[1].Value = labelText;
        row.Cells[3].Value = nickName;
        row.Cells[2].Value = vid;
        row.Cells[5].Value = minRevolution;
        row.Cells[6].Value = speechLength;
        row.Cells[7].Value = playText;
        row.Cells[8].Value = commentText;
        row.Cells[15].Value = authRequired;
        // Cell 13 is the file name plus a fixed suffix, the same text passed as textFileName to
        // the record writes.
        row.Cells[13].Value = fileName + StringResources.LookupString(1782701144);
        row.Cells[14].Value = score;
        row.Cells[17].Value = versionNumber;
        row.Cells[11].Value = authText;
        // Color precedence: red when the auth flag is above zero, then green for an own file,
        // which overrides it, otherwise yellow when responsible. A row matching none of these
        // keeps its earlier color.
        if(authFlag > 0) row.DefaultCellStyle.BackColor = Color.Red;
        row.Cells[9].Value = playLength;
        row.Cells[10].Value = description;
        row.Cells[16].Value = responsible;
        if(isOwnFile) {
            row.DefaultCellStyle.BackColor = Color.Green;
            return;
        }
        if(responsible) row.DefaultCellStyle.BackColor = Color.Yellow;
    }

    /// <summary>
    /// Parses one stored file and returns its FileStatus. For NEW it also writes the record and
    /// adds a row; for UPDATED it writes the record and rewrites every matching row.
    /// </summary>
    internal FileStatus ValidateFile(string fileName, bool needsServerConnection, bool isOwnFile) {
        if(_main == null) _main = (MainForm)this.FindForm();
        XmlTextReader reader = null;
        // Records the last step reached. The outer catch puts it in the log message, so new steps
        // need their own phase values.
        int phase = 0;
        FileStatus result = FileStatus.NEW;
        try {
            // A missing file returns UNCHANGED and touches neither the grid nor the table.
            if(!File.Exists(fileName)) {
                return FileStatus.UNCHANGED;
            }
            string data = Encoding.UTF8.GetString(FileCodec.ReadDecodedFile(fileName));
            // The file is decoded by FileCodec, read as UTF-8, and parsed with normalization off
            // so text and attribute whitespace are kept as written.
            reader = new XmlTextReader(new StringReader(data)); reader.Normalization = false;
            XmlDocument doc = PatchXmlCodec.ReadDocument(reader);
            phase = 1;
            // Both values come from the first AvatarText element. isContinuous is later passed as
            // the responsible flag.
            bool isContinuous = doc.GetElementsByTagName("AvatarText")[0].Attributes["isContinuous"].Value.Equals("true");
            string playLength = doc.GetElementsByTagName("AvatarText")[0].Attributes["playLength"].Value;
            XmlNodeList vidList = doc.GetElementsByTagName("Action");
            int vid = 1;
            float score = 1.0f;
            float point = 0;
            int minRevolution = 0;
            phase = 2;
            // With no Action elements, vid stays 1 and score stays 1.0. Otherwise vid is the last
            // Action's voteID and the score is computed over all Actions.
            if(vidList.Count > 0) {
                vid = int.Parse(vidList[vidList.Count - 1].Attributes["voteID"].Value);
                List<XmlElement> l = new List<XmlElement>(vidList.Count);
                phase = 3;
                foreach(XmlNode node in vidList) l.Add((XmlElement)node);
                score = FileCopier.getScore(l);
            }
            string descpt = String.Empty;
            // The description is the last Action's playLength, or the AvatarText playLength when
            // there is no Action.
            if(vidList.Count == 0) descpt = playLength;
            else descpt = vidList[vidList.Count - 1].Attributes["playLength"].Value;
            phase = 4;
            // False only when vid equals the Action count plus one. For example, 3 Actions with
            // last voteID 4 gives false, voteID 5 gives true, and no Actions gives 1 == 0+1, so
            // false.
            bool authrequired = (vid != (vidList.Count + 1));
            string owner = doc.GetElementsByTagName("Author")[0].Attributes["synthLib"].Value;
            phase = 5;
            int versionNumber = int.Parse(doc.GetElementsByTagName("Header")[0].Attributes["versionID"].Value);
            int play = 0;
            int comment = 1;
            int label = 0;
            int authFlag = 0;
            string nickName = String.Empty;
            // On the server path, an empty or missing result table returns NEW at once with
            // nothing written. A SoapException is shown and the defaults are kept: play 0, comment
            // 1, label 0.
            if(needsServerConnection) {
                try {
                    AudioText.FileVersionService.FileVersionService fvs = new AudioText.FileVersionService.FileVersionService();
                    fvs.CookieContainer = AppState.cookieJar;
                    DataTable scoreTable = fvs.GetVoteNumberScoreSearchables(versionNumber, vid);
                    DataRow content = null;
                    if(scoreTable != null && scoreTable.Rows.Count > 0) content = scoreTable.Rows[0];
                    else return result;
                    play = (int)(uint)content["再生数"];
                    comment = (int)(uint)content["コメント数"];
                    label = (int)(uint)content["ラベル"];
                    authFlag = (byte)content["追カ済フラグ"];
                    nickName = (string)content["ニックネーム"];
                    point = (float)content["指定評価"];
                    minRevolution = (int)(uint)content["追カ最低回数"];
                    phase = 6;
                }
                catch(SoapException er) {
                    MessageBox.Show(StringResources.LookupString(1782639660)+er.Message+StringResources.LookupString(1782639737));
                }
            }
            string[] value = null;
            List<XmlElement> voteList = null;
            XmlElement langValues = (XmlElement)PatchXmlCodec.FindPatchNode(doc, ref value, ref voteList);
            phase = 7;
            StringBuilder textlist = new StringBuilder(500);
            XmlNodeList speechElms = langValues.GetElementsByTagName(StringResources.LookupString(1782689882));
            double duration = 0.0d;
            phase = 8;
            // Only speech elements with non-blank text count. Each adds one line of text and its
            // duration attribute, parsed in the current culture.
            foreach(XmlElement synthesis in speechElms) {
                XmlNodeList textElm = synthesis.GetElementsByTagName(StringResources.LookupString(1782690738));
                phase = 9;
                if(textElm.Count > 0 && textElm[0].InnerText.Trim().Length > 0) {
                    textlist.Append(textElm[0].InnerText + "\n");
                    duration += Double.Parse(synthesis.Attributes[StringResources.LookupString(1782689861)].Value);
                }
            }
            string[] texts = TextHelper.SplitNonBlank(TextHelper.NormalizeWords(textlist.ToString()), "\n".ToCharArray());
            phase = 10;
            // Lines per 60 units of the summed duration. For example, 12 lines over a duration of
            // 240 gives 12*60/240 = 3.
            int speechLen = (int)(texts.Length * 60 / duration);
            string name = Path.GetFileName(fileName);
            phase = 11;
            {
                // The lock spans both the comparison and the writes, so two validations cannot
                // both decide NEW for the same version number.
                lock (locker) {
                    try {
                        foreach(DataGridViewRow row in filesDataGridView.Rows) {
                            int currentOnServer = (int)row.Cells[2].Value;
                            phase = 12;
                            // Only rows with the file's version number are compared. With row vid
                            // 2 and file vid 3 the result is UPDATED. With row vid 3, row score
                            // 0.8 and file score 0.9 it is UPDATED. With row vid 4 it is
                            // UNCHANGED.
                            if((int)row.Cells[17].Value == versionNumber) {
                                if(currentOnServer < vid) {
                                    result = FileStatus.UPDATED;
                                    break;
                                }
                                else if(currentOnServer == vid) {
                                    double rowScore = (double)row.Cells[14].Value;
                                    if(rowScore <= score) {
                                        result = FileStatus.UPDATED;
                                        break;
                                    }
                                }
                               result = FileStatus.UNCHANGED;
                            }
                        }
                        // NEW goes through UpdateRecord and then addRow. UPDATED goes through
                        // InsertRecord and then setRowValues on each row with this version number.
                        if(result == FileStatus.NEW) {
                            phase = 13;
                            UpdateRecord(name, label, vid, score, authrequired, nickName, name + StringResources.LookupString(1782701144), owner, versionNumber, point, minRevolution, speechLen, play, comment, authFlag, playLength, descpt, isContinuous);
                            addRow(isOwnFile, name, label, vid, (double)score, authrequired, nickName, owner, versionNumber, point, minRevolution, speechLen, play, comment, authFlag, playLength, descpt, isContinuous);
                        }
                        else if(result == FileStatus.UPDATED) {
                            phase = 14;
                            InsertRecord(name, label, vid, score, authrequired, nickName, name + StringResources.LookupString(1782701144), owner, versionNumber, point, minRevolution, speechLen, play, comment, authFlag, playLength, descpt, isContinuous);
                            foreach(DataGridViewRow row in filesDataGridView.Rows) {
                                if((int)row.Cells[17].Value == versionNumber) {
                                    setRowValues(row, isOwnFile, name, label, vid, (double)score, authrequired, nickName, owner, versionNumber, point, minRevolution, speechLen, play, comment, authFlag, playLength, descpt, isContinuous);
                                }
                            }
                        }
                    }
                    catch(Exception er) {
                        Console.Error.WriteLine(er.StackTrace);
                        LogWriter.WriteLog(er + StringResources.LookupString(1782640553) + fileName + StringResources.LookupString(1782702016) + needsServerConnection);
                    }
                }
            }
        }
        catch(Exception er) {
            String msg = StringResources.LookupString(1782640534)+phase;
            Logger.Error(msg, er + StringResources.LookupString(1782640553) + fileName + StringResources.LookupString(1782702016) + needsServerConnection);
            MessageBox.Show(StringResources.LookupString(1782640629)+er.Message);
        }
        finally {
            if(reader != null) {
                try { reader.Close(); }
                catch(Exception) {}
            }
        }
        return result;
    }

    /// <summary>
    /// Deletes the current row's record, its data file, and the file named in cell 12, after
    /// asking. The grid is reloaded whether or not the user agrees.
    /// </summary>
    private void replaceTextToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.SelectedRows.Count <= 0) return;
        string fileName = (string)filesDataGridView.CurrentRow.Cells[0].Value;
        string textFullname = (string)filesDataGridView.CurrentRow.Cells[12].Value;
        int count = 0;
        if(_main == null) _main = (MainForm)this.FindForm();
        for(int i = 0; i < filesDataGridView.Rows.Count; i++) {
            // Counts rows sharing the cell 12 name, using Equals(object), so a cell value that is
            // not a string never matches. More than one match refuses the replacement.
            if(textFullname.Equals(filesDataGridView.Rows[i].Cells[12].Value)) count++;
        }
        if(count > 1) {
            MessageBox.Show(StringResources.LookupString(1782640578)+textFullname);
            return;
        }
        string message = StringResources.LookupString(1782640511) + fileName+ StringResources.LookupString(1782702025)+textFullname + StringResources.LookupString(1782640456);

        if(MessageBox.Show(message, StringResources.LookupString(1782686578), MessageBoxButtons.YesNo) == DialogResult.Yes) {
            int vNo = (int)filesDataGridView.CurrentRow.Cells[17].Value;
            string sqlDelFile = StringResources.LookupString(1782640037) + vNo;
            DatabaseAccess.ExecuteCommand(sqlDelFile);

            try {
                String targetPath = AppState.settings.storageFolder +"\\"+ fileName;
                if(File.Exists(targetPath)) File.Delete(targetPath);
                textFullname =   AppState.settings.storageFolder +"\\"+ textFullname;
                if(File.Exists(textFullname)) {
                    // Attributes are reset first because File.Delete throws on a read-only file.
                    File.SetAttributes(textFullname, FileAttributes.Normal);
                    File.Delete(textFullname);
                }
            }
            catch(Exception er) {
                Logger.Error(StringResources.LookupString(1782701141), er);
                MessageBox.Show(er.Message);
            }
        }
        LoadGrid();
    }

    private void filesDataGridView_DoubleClick(object sender, EventArgs e) {
        // Double-clicking behaves exactly like the Open menu item.
        startToolStripMenuItem_Click(null, null);
    }

    /// <summary>
    /// Decides whether an incoming vid and score may replace the stored row with version number
    /// vno. Only a lower stored vid, or the same vid with a lower score, allows it; no matching row
    /// also allows it.
    /// </summary>
    internal Boolean CanReplace(int vno, int vid, double score) {
        for(int i = 0;i < filesDataGridView.Rows.Count; i++) {
            DataGridViewCellCollection cells = filesDataGridView.Rows[i].Cells;
            int _vno = (int)cells[17].Value;
            if(_vno == vno) {
                int currentOnserver = (int)cells[2].Value;
                // For example, with stored vid 3 and score 0.5, (vno, 3, 0.7) returns true and
                // (vno, 3, 0.5) returns false. A tie refuses here, while ValidateFile treats a tie
                // as UPDATED.
                if(currentOnserver > vid) return false;
                else if(currentOnserver == vid) {
                    double rowScore = (double)cells[14].Value;
                    if(rowScore >= score) return false;
                }
                else return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Reads menu texts and column headers from the resources keyed by Name plus ".Text" or
    /// ".HeaderText", for the current UI culture. A missing key yields null and a blank label.
    /// </summary>
    internal void ApplyLocalization() {
        ResourceManager resources = new ResourceManager(typeof(FileListControl));
        foreach(ToolStripItem item in filesDataGridView.ContextMenuStrip.Items) {
            item.Text = resources.GetString(item.Name + ".Text");
        }
        foreach(DataGridViewColumn column in filesDataGridView.Columns) {
            column.HeaderText = resources.GetString(column.Name + ".HeaderText");
        }
    }

    /// <summary>
    /// Restores the current row. It refuses responsible rows, needs a login or a confirmed settings
    /// dialog, opens the file through the Open handler, then selects the document entry for the
    /// row's vid.
    /// </summary>
    private void backupToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.CurrentRow == null) return;
        if((bool)filesDataGridView.CurrentRow.Cells[16].Value) {
            MessageBox.Show(StringResources.LookupString(1782640450));
            return;
        }
        if(!AppState.isLoggedIn && !ResourceInstaller.ShowSettingsDialog((MainForm)this.FindForm())) {
            MessageBox.Show(StringResources.LookupString(1782640278));
            return;
        }
        // Taken before the Open step, which can rebuild the grid when the file is missing.
        int editor = (int)filesDataGridView.CurrentRow.Cells[2].Value;
        MainForm main = (MainForm)this.FindForm();
        main.ClearCaches();
        startToolStripMenuItem_Click(null, null);
        // The Open step can stop early, so the selected index and source file are checked before
        // continuing.
        if(AppState.selectedIndex < 0 || !File.Exists(AppState.sourceOrigin)) {
            MessageBox.Show(StringResources.LookupString(1782640380));
            return;
        }
        main.SelectDocumentEntry(editor);
        try {
            ServiceHelper.LoadSearchableFields(int.Parse(filesDataGridView.CurrentRow.Cells[17].Value.ToString()));
        }
        catch(Exception ex) {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Copies the AppState values for the selected document into the matching row and saves them.
    /// The current row is tried first, then every row.
    /// </summary>
    internal void RefreshCurrentRow() {
        DataGridViewRow matchRow = null;
        if((int)filesDataGridView.CurrentRow.Cells[17].Value == AppState.selectedIndex) {
            matchRow = filesDataGridView.CurrentRow;
        }
        if(matchRow == null) {
            foreach(DataGridViewRow row in filesDataGridView.Rows) {
                if((int)row.Cells[17].Value == AppState.selectedIndex) {
                    matchRow = row; 
                    break;
                }
            }
        }
        if(matchRow == null) {
            MessageBox.Show(StringResources.LookupString(1782640161));
            return;
        }
        matchRow.Cells[1].Value = ComboItem.FindTextByValue(AppState.zeroIndex, AppState.pendingItems);
        matchRow.Cells[7].Value = ComboItem.FindTextByValue(AppState.pendingCount, AppState.completedItems);
        matchRow.Cells[8].Value = ComboItem.FindTextByValue(AppState.versionStep, AppState.failedItems);
        matchRow.Cells[11].Value = ComboItem.FindTextByValue(AppState.baseVersion, AppState.skippedItems);
        // As in refresh, red is only added, never cleared.
        if(AppState.baseVersion > 0) matchRow.DefaultCellStyle.BackColor = Color.Red;
        matchRow.Cells[3].Value = AppState.selectedValue;
        float score = (float)matchRow.Cells[4].Value;
        int play = (int)matchRow.Cells[5].Value;
        // Same argument order as in refresh: cell 5 fills the slot that minRevolution fills there.
        DatabaseAccess.SaveRecord(AppState.zeroIndex, AppState.selectedValue, AppState.selectedIndex, score, play, AppState.pendingCount, AppState.versionStep, AppState.baseVersion);
    }

    /// <summary>
    /// Opens the current row in text mode. Both the data file and the file named in cell 12 must
    /// exist.
    /// </summary>
    private void openTextToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.SelectedRows.Count <= 0) return;
        if((bool)filesDataGridView.CurrentRow.Cells[16].Value) {
            MessageBox.Show(StringResources.LookupString(1782640236));
            return;
        }

        if(_main == null) _main = (MainForm)this.FindForm();
        if(filesDataGridView.CurrentRow == null) return;
        string fN = (string)filesDataGridView.CurrentRow.Cells[0].Value;
        string cfilePath = AppState.settings.storageFolder + "\\" + fN;
        if(!File.Exists(cfilePath)) {
            MessageBox.Show(StringResources.LookupString(1782639019), StringResources.LookupString(1782639096), MessageBoxButtons.OK, MessageBoxIcon.Error);
            refreshToolStripMenuItem_Click(null, null);
            return;
        }

        string fN2 = (string)filesDataGridView.CurrentRow.Cells[12].Value;
        string targetfilePath = AppState.settings.storageFolder + "\\" + fN2;
        if(!File.Exists(targetfilePath)) {
            MessageBox.Show(StringResources.LookupString(1782639073)+fN2+ StringResources.LookupString(1782639053));
            return;
        }
        _markedRow = _currentRow;
        // Unlike Open, the previous highlight is cleared before loading, so a failed load leaves
        // no row green.
        if(_markedRow != null) _markedRow.DefaultCellStyle.BackColor = filesDataGridView.DefaultCellStyle.BackColor;
        if(_main.LoadFile(cfilePath, true)) {
            _main.SelectTab(ViewState.Document);
            _currentRow = filesDataGridView.CurrentRow;
            _currentRow.DefaultCellStyle.BackColor = Color.LightGreen;
            try {
                if(AppState.isLoggedIn) ServiceHelper.LoadSearchableFields(int.Parse(filesDataGridView.CurrentRow.Cells[17].Value.ToString()));
                else AppState.selectedValue = filesDataGridView.CurrentRow.Cells[3].Value.ToString();
            }
            catch(Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// An empty answer does nothing.
    /// </summary>
    internal void Search() {
        string value = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782638896), StringResources.LookupString(1782667181),string.Empty);
        if(value.Length > 0) {
            searchFrom(value, 0);
        }
    }
    /// <summary>
    /// Case-insensitive substring search over cells 12, 3 and 1 from startIndex. The first hit is
    /// selected and its index stored. If nothing is found, searching keeps its old value.
    /// </summary>
    void searchFrom(string str, int startIndex) {
        _searchWord=str.ToLower();
        Boolean isfind = false;
        for(int i = startIndex; i < filesDataGridView.Rows.Count; i++) {
            DataGridViewRow _row = filesDataGridView.Rows[i];
            if(_row.Cells[12].Value.ToString().ToLower().IndexOf(_searchWord) >= 0
            || _row.Cells[3].Value.ToString().ToLower().IndexOf(_searchWord) >= 0
            || _row.Cells[1].Value.ToString().ToLower().IndexOf(_searchWord) >= 0)
            {
                _row.Selected = true;
               searching = i;
                isfind = true;
                break;
            }
        }
        if(!isfind) {
            MessageBox.Show(StringResources.LookupString(1782638857));
        }
    }

    string _searchWord;
    /// <summary>
    /// Opens the input dialog when no word has been searched yet. Otherwise it resumes after the
    /// last hit, or at row 1 when no hit has been recorded.
    /// </summary>
    internal void FindNext() {
        if(_searchWord == null) {
            Search();
            return;
        }
        int nxt = 1;
        if(searching >= 0)  nxt = searching + 1;
        searchFrom(_searchWord, nxt);
    }

    /// <summary>
    /// Asks FileService for the latest version of vno and downloads it into the log tab when it is
    /// newer than vid. Messages for up-to-date files and SOAP failures appear only when quietly is
    /// true.
    /// </summary>
    private void CheckVersionUpper(int vno, int vid, string nickname, bool quietly) {
        try {
            AudioText.FileService.FileService fs = new AudioText.FileService.FileService();
            fs.CookieContainer = AppState.cookieJar;
            int latest = fs.GetLatestVersion(vno);
            if(latest > vid) {
                _main.SelectTab(ViewState.Log);
                _main.GetLogPanel().DownloadVersion(vno, latest, nickname);
            }
            else {
                if(quietly) MessageBox.Show(StringResources.LookupString(1782638970));
            }
        }
        catch(SoapException er) {
            if(quietly) {
                MessageBox.Show(StringResources.LookupString(1782638936) + er.Message);
            }
        }
    }

    private void checkUpdateToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.SelectedRows.Count == 0) return;
        int editor = (int)filesDataGridView.CurrentRow.Cells[2].Value;
        int audioid = (int)filesDataGridView.CurrentRow.Cells[17].Value;
        // Passes the version number (cell 17), the vid (cell 2) and the cell 12 name.
        CheckVersionUpper(audioid, editor, (string)filesDataGridView.CurrentRow.Cells[12].Value, true);
    }

    private void redownloadToolStripMenuItem_Click(object sender, EventArgs e) {
        if(filesDataGridView.SelectedRows.Count == 0) return;
        this.Cursor = Cursors.WaitCursor;
        string fileName = AppState.settings.storageFolder + "\\" + filesDataGridView.CurrentRow.Cells[0].Value.ToString();
        // Validates against the server with isOwnFile true, so a NEW or UPDATED row is painted
        // green.
        ValidateFile(fileName, true, true);
        this.Cursor = Cursors.Default;
    }

    private void updateFilesControl(object sender, EventArgs e) {
        this.SuspendLayout();
        // Keeps the grid below the 28-pixel band holding the two labels and gives it the rest of
        // the height.
        filesDataGridView.Location = new Point(0, 28);
        filesDataGridView.Height = this.Height - 28;
        this.ResumeLayout();
    }

    private void openProjectToolStripMenuItem_Click(object sender, EventArgs e) {
        try {
            Process p = new Process();
            p.StartInfo.FileName = "explorer.exe";
            // Opens Explorer with the storage folder as its argument.
            p.StartInfo.Arguments = AppState.settings.storageFolder;
            p.Start();
        }
        catch(Exception er) {
            MessageBox.Show(er.Message);
        }
    }

    internal void OnLoad(object sender, EventArgs e) {
        // Caches the host form once the control is on it.
        if(_main == null) _main = (MainForm)this.FindForm();
    }

    /// <summary>
    /// Sends all version numbers as one comma-separated list, for example "12,15,40", or an empty
    /// string for an empty grid. A download starts for each row whose server value is above cell 2.
    /// </summary>
    private void checkUpdatesToolStripMenuItem_Click(object sender, EventArgs e) {
        this.Cursor = Cursors.WaitCursor;
        StringBuilder voNos = new StringBuilder(50);
        int counter = 0;
        foreach(DataGridViewRow row in filesDataGridView.Rows) {
            int aid = (int)row.Cells[17].Value;
            if(counter == 0) voNos.Append(aid);
            else voNos.Append("," + aid);
            counter++;
        }
        try {
            AudioText.FileVersionService.FileVersionService fvs = new AudioText.FileVersionService.FileVersionService();
            fvs.CookieContainer = AppState.cookieJar;
            DataTable _tempTable = fvs.GetLatestVersionFileLocationsByFileIDs(voNos.ToString());
            foreach(DataRow dr in _tempTable.Rows) {
                // Same uint unboxing as in refresh.
                int fileAudioVersionNumber = (int)(uint)dr["versionID"];
                int fileAudioEditor = (int)(uint)dr[StringResources.LookupString(1782639877)];
                foreach(DataGridViewRow parsedRow in filesDataGridView.Rows) {
                    if(fileAudioVersionNumber == (int)parsedRow.Cells[17].Value) {
                        // A server value equal to or below the row's vid means the row is current,
                        // so the inner loop stops.
                        if(fileAudioEditor <= (int)parsedRow.Cells[2].Value) break;
                        _main.SelectTab(ViewState.Log);
                        _main.GetLogPanel().DownloadVersion(fileAudioVersionNumber, fileAudioEditor, (string)parsedRow.Cells[12].Value);
                        break;
                    }
                }
            }
        }
        catch(SoapException er) {
            MessageBox.Show(StringResources.LookupString(1782638758) + er.Message);
        }
        this.Cursor = Cursors.Arrow;
    }

    /// <summary>
    /// Disposes the designer container, which owns the context menu, then drops the grid reference.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
        filesDataGridView = null;
    }

    /// <summary>
    /// Designer layout. The Columns.AddRange order fixes the cell indices used everywhere above;
    /// users may reorder columns on screen because that changes only DisplayIndex, not the index.
    /// </summary>
    void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        this.filesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.openTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.checkUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.checkUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.backupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.redownloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.deleteFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.replaceTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
        this.openProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.filesDataGridView = new System.Windows.Forms.DataGridView();
        this.displayNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.versionIDColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.versionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.totalScoreColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.playLengthColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.aveMakerScoreColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.totalCommentScoreColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.aveCommentScoreColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.fileNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.avtMakerVerColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.updateDateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.aVTTextColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.createDateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.descriptionLengthColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.myFileColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.authFileColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.textColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.messageLabel1 = new System.Windows.Forms.Label();
        this.messageLabel2 = new System.Windows.Forms.Label();
        this.filesContextMenuStrip.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.filesDataGridView)).BeginInit();
        this.SuspendLayout();
        // 
        // filesContextMenuStrip
        // 
        this.filesContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.startToolStripMenuItem,
        this.openTextToolStripMenuItem,
        this.toolStripSeparator3,
        this.checkUpdateToolStripMenuItem,
        this.checkUpdatesToolStripMenuItem,
        this.backupToolStripMenuItem,
        this.toolStripSeparator1,
        this.refreshToolStripMenuItem,
        this.redownloadToolStripMenuItem,
        this.toolStripSeparator2,
        this.deleteFileToolStripMenuItem,
        this.replaceTextToolStripMenuItem,
        this.toolStripSeparator4,
        this.openProjectToolStripMenuItem});
        this.filesContextMenuStrip.Name = "filesContextMenuStrip";
        this.filesContextMenuStrip.ShowImageMargin = false;
        this.filesContextMenuStrip.Size = new System.Drawing.Size(256, 270);
        // 
        // startToolStripMenuItem
        // 
        this.startToolStripMenuItem.Name = "startToolStripMenuItem";
        this.startToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.startToolStripMenuItem.Text = "開く";
        this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
        // 
        // openTextToolStripMenuItem
        // 
        this.openTextToolStripMenuItem.Name = "openTextToolStripMenuItem";
        this.openTextToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.openTextToolStripMenuItem.Text = "テキストを開く";
        this.openTextToolStripMenuItem.Click += new System.EventHandler(this.openTextToolStripMenuItem_Click);
        // 
        // toolStripSeparator3
        // 
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new System.Drawing.Size(239, 6);
        // 
        // checkUpdateToolStripMenuItem
        // 
        this.checkUpdateToolStripMenuItem.Name = "checkUpdateToolStripMenuItem";
        this.checkUpdateToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.checkUpdateToolStripMenuItem.Text = "更新を確認する";
        this.checkUpdateToolStripMenuItem.Click += new System.EventHandler(this.checkUpdateToolStripMenuItem_Click);
        // 
        // checkUpdatesToolStripMenuItem
        // 
        this.checkUpdatesToolStripMenuItem.Name = "checkUpdatesToolStripMenuItem";
        this.checkUpdatesToolStripMenuItem.Size = new System.Drawing.Size(255, 22);
        this.checkUpdatesToolStripMenuItem.Text = "すべてのファイルの更新を確認する";
        this.checkUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkUpdatesToolStripMenuItem_Click);
        // 
        // backupToolStripMenuItem
        // 
        this.backupToolStripMenuItem.Name = "backupToolStripMenuItem";
        this.backupToolStripMenuItem.Size = new System.Drawing.Size(255, 22);
        this.backupToolStripMenuItem.Text = "復元";
        this.backupToolStripMenuItem.Click += new System.EventHandler(this.backupToolStripMenuItem_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(239, 6);
        // 
        // refreshToolStripMenuItem
        // 
        this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
        this.refreshToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.refreshToolStripMenuItem.Text = "更新内容一覧";
        this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
        // 
        // redownloadToolStripMenuItem
        // 
        this.redownloadToolStripMenuItem.Name = "redownloadToolStripMenuItem";
        this.redownloadToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.redownloadToolStripMenuItem.Text = "更新を中止して新しいファイルを反映";
        this.redownloadToolStripMenuItem.Click += new System.EventHandler(this.redownloadToolStripMenuItem_Click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new System.Drawing.Size(239, 6);
        // 
        // deleteFileToolStripMenuItem
        // 
        this.deleteFileToolStripMenuItem.Name = "deleteFileToolStripMenuItem";
        this.deleteFileToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.deleteFileToolStripMenuItem.Text = "ファイルを削除";
        this.deleteFileToolStripMenuItem.Click += new System.EventHandler(this.deleteFileToolStripMenuItem_Click);
        // 
        // replaceTextToolStripMenuItem
        // 
        this.replaceTextToolStripMenuItem.Name = "replaceTextToolStripMenuItem";
        this.replaceTextToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.replaceTextToolStripMenuItem.Text = "テキストファイルを置き換え";
        this.replaceTextToolStripMenuItem.Click += new System.EventHandler(this.replaceTextToolStripMenuItem_Click);
        // 
        // toolStripSeparator4
        // 
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new System.Drawing.Size(239, 6);
        // 
        // openProjectToolStripMenuItem
        // 
        this.openProjectToolStripMenuItem.Name = "openProjectToolStripMenuItem";
        this.openProjectToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
        this.openProjectToolStripMenuItem.Text = "プロジェクトフォルダーを開く";
        this.openProjectToolStripMenuItem.Click += new System.EventHandler(this.openProjectToolStripMenuItem_Click);
        // 
        // filesDataGridView
        // 
        this.filesDataGridView.AllowUserToAddRows = false;
        this.filesDataGridView.AllowUserToDeleteRows = false;
        this.filesDataGridView.AllowUserToOrderColumns = true;
        this.filesDataGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
        this.filesDataGridView.ColumnHeadersHeight = 50;
        this.filesDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.displayNameColumn,
        this.versionIDColumn,
        this.versionColumn,
        this.totalScoreColumn,
        this.playLengthColumn,
        this.aveMakerScoreColumn,
        this.totalCommentScoreColumn,
        this.aveCommentScoreColumn,
        this.fileNameColumn,
        this.avtMakerVerColumn,
        this.descriptionColumn,
        this.updateDateColumn,
        this.aVTTextColumn,
        this.createDateColumn,
        this.descriptionLengthColumn,
        this.myFileColumn,
        this.authFileColumn,
        this.textColumn});
        this.filesDataGridView.ContextMenuStrip = this.filesContextMenuStrip;
        this.filesDataGridView.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.filesDataGridView.Location = new System.Drawing.Point(0, 28);
        this.filesDataGridView.MultiSelect = false;
        this.filesDataGridView.Name = "filesDataGridView";
        this.filesDataGridView.ReadOnly = true;
        this.filesDataGridView.RowTemplate.Height = 23;
        this.filesDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.filesDataGridView.Size = new System.Drawing.Size(1009, 476);
        this.filesDataGridView.TabIndex = 1;
        this.filesDataGridView.DoubleClick += new System.EventHandler(this.filesDataGridView_DoubleClick);
        // 
        // displayNameColumn
        // 
        this.displayNameColumn.HeaderText = "JP 名前";
        this.displayNameColumn.Name = "displayNameColumn";
        this.displayNameColumn.ReadOnly = true;
        this.displayNameColumn.Width = 150;
        // 
        // versionIDColumn
        // 
        this.versionIDColumn.FillWeight = 150F;
        this.versionIDColumn.HeaderText = "Author ID";
        this.versionIDColumn.Name = "versionIDColumn";
        this.versionIDColumn.ReadOnly = true;
        // 
        // versionColumn
        // 
        this.versionColumn.FillWeight = 50F;
        this.versionColumn.HeaderText = "Ver";
        this.versionColumn.Name = "versionColumn";
        this.versionColumn.ReadOnly = true;
        this.versionColumn.Width = 40;
        // 
        // totalScoreColumn
        // 
        this.totalScoreColumn.FillWeight = 200F;
        this.totalScoreColumn.HeaderText = "F 指定評価";
        this.totalScoreColumn.Name = "totalScoreColumn";
        this.totalScoreColumn.ReadOnly = true;
        this.totalScoreColumn.Width = 200;
        // 
        // playLengthColumn
        // 
        this.playLengthColumn.FillWeight = 50F;
        this.playLengthColumn.HeaderText = "再生数";
        this.playLengthColumn.Name = "playLengthColumn";
        this.playLengthColumn.ReadOnly = true;
        this.playLengthColumn.Width = 30;
        // 
        // aveMakerScoreColumn
        // 
        this.aveMakerScoreColumn.FillWeight = 50F;
        this.aveMakerScoreColumn.HeaderText = "ダウンロード";
        this.aveMakerScoreColumn.Name = "aveMakerScoreColumn";
        this.aveMakerScoreColumn.ReadOnly = true;
        this.aveMakerScoreColumn.Width = 30;
        // 
        // totalCommentScoreColumn
        // 
        this.totalCommentScoreColumn.FillWeight = 50F;
        this.totalCommentScoreColumn.HeaderText = "コメント数";
        this.totalCommentScoreColumn.Name = "totalCommentScoreColumn";
        this.totalCommentScoreColumn.ReadOnly = true;
        this.totalCommentScoreColumn.Width = 30;
        // 
        // aveCommentScoreColumn
        // 
        this.aveCommentScoreColumn.HeaderText = "JP 原作者";
        this.aveCommentScoreColumn.Name = "aveCommentScoreColumn";
        this.aveCommentScoreColumn.ReadOnly = true;
        this.aveCommentScoreColumn.Width = 80;
        // 
        // fileNameColumn
        // 
        this.fileNameColumn.HeaderText = "JP ファイル名";
        this.fileNameColumn.Name = "fileNameColumn";
        this.fileNameColumn.ReadOnly = true;
        this.fileNameColumn.Width = 60;
        // 
        // avtMakerVerColumn
        // 
        this.avtMakerVerColumn.HeaderText = "Version";
        this.avtMakerVerColumn.Name = "avtMakerVerColumn";
        this.avtMakerVerColumn.ReadOnly = true;
        // 
        // descriptionColumn
        // 
        this.descriptionColumn.HeaderText = "F 原作者";
        this.descriptionColumn.Name = "descriptionColumn";
        this.descriptionColumn.ReadOnly = true;
        // 
        // updateDateColumn
        // 
        this.updateDateColumn.HeaderText = "JP テキスト名";
        this.updateDateColumn.Name = "updateDateColumn";
        this.updateDateColumn.ReadOnly = true;
        this.updateDateColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        // 
        // aVTTextColumn
        // 
        this.aVTTextColumn.HeaderText = "JP へ最終更新";
        this.aVTTextColumn.Name = "aVTTextColumn";
        this.aVTTextColumn.ReadOnly = true;
        // 
        // createDateColumn
        // 
        this.createDateColumn.HeaderText = "F ラベル";
        this.createDateColumn.Name = "createDateColumn";
        this.createDateColumn.ReadOnly = true;
        this.createDateColumn.Visible = false;
        // 
        // descriptionLengthColumn
        // 
        this.descriptionLengthColumn.HeaderText = "F 総プレイ時間";
        this.descriptionLengthColumn.Name = "descriptionLengthColumn";
        this.descriptionLengthColumn.ReadOnly = true;
        this.descriptionLengthColumn.Visible = false;
        this.descriptionLengthColumn.Width = 166;
        // 
        // myFileColumn
        // 
        this.myFileColumn.HeaderText = "F 自分の";
        this.myFileColumn.Name = "myFileColumn";
        this.myFileColumn.ReadOnly = true;
        this.myFileColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.myFileColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.myFileColumn.Visible = false;
        this.myFileColumn.Width = 50;
        // 
        // authFileColumn
        // 
        this.authFileColumn.HeaderText = "F 追カ済み";
        this.authFileColumn.Name = "authFileColumn";
        this.authFileColumn.ReadOnly = true;
        this.authFileColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.authFileColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.authFileColumn.Width = 50;
        // 
        // textColumn
        // 
        this.textColumn.HeaderText = "受領";
        this.textColumn.Name = "textColumn";
        this.textColumn.ReadOnly = true;
        this.textColumn.Width = 50;
        // 
        // messageLabel1
        // 
        this.messageLabel1.AutoSize = true;
        this.messageLabel1.Location = new System.Drawing.Point(1, 9);
        this.messageLabel1.Name = "messageLabel1";
        this.messageLabel1.Size = new System.Drawing.Size(306, 13);
        this.messageLabel1.TabIndex = 2;
        this.messageLabel1.Text = "下線は置き換える必要のあるファイルです。Green (自分のファイル)";
        // 
        // messageLabel2
        // 
        this.messageLabel2.AutoSize = true;
        this.messageLabel2.Location = new System.Drawing.Point(339, 9);
        this.messageLabel2.Name = "messageLabel2";
        this.messageLabel2.Size = new System.Drawing.Size(359, 13);
        this.messageLabel2.TabIndex = 2;
        this.messageLabel2.Text = "ダブルクリックするか、右クリックしてファイルを開いてください。Yellow (レッスン済み)";
        // 
        // FilesControl
        // 
        this.Controls.Add(this.messageLabel1);
        this.Controls.Add(this.filesDataGridView);
        this.Controls.Add(this.messageLabel2);
        this.Name = "FilesControl";
        this.Size = new System.Drawing.Size(1009, 504);
        this.Load += new System.EventHandler(this.OnLoad);
        this.Resize += new System.EventHandler(this.updateFilesControl);
        this.filesContextMenuStrip.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.filesDataGridView)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
