/*
 * Reads and writes the program's ODBC database, whose file lives in the per-user local application
 * data folder. Each operation opens its own connection through OpenConnection, runs its commands,
 * and closes the reader, then the command, then the connection in a finally block.
 * LoadSettingLists fills four shared AppState lists and reorders the first. ExecuteCommand and
 * SaveRecord return affected-row counts. Caught errors are logged and shown in a message box
 * instead of rethrown, and the two reading methods that fill AppState or ref arguments also
 * request Application.Exit on failure.
 */
using System;
using System.Data.SqlClient;

sealed class DatabaseAccess {
    /// <summary>
    /// Builds the connection string from two resource fragments placed around the full database
    /// path in LocalUserAppDataPath, then returns an opened connection that the caller owns and
    /// must close. Failures in the copy or in Open propagate to the caller's catch.
    /// </summary>
    internal static System.Data.Odbc.OdbcConnection OpenConnection() {
        String db = StringResources.LookupString(1782612929) + System.IO.Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, StringResources.LookupString(1782612757)) + StringResources.LookupString(1782612741);
        String databaseName = StringResources.LookupString(1782612757);
        //如果程序安装目录下有数据库文件
        //则复制该文件到应用程序文件夹下
        String otherDb;
        // databaseName is a relative path, so the check looks in the process's current directory.
        // The copy runs only when the user folder has no file yet, so an existing user database is
        // never overwritten.
        if (System.IO.File.Exists(databaseName)) {
            otherDb = System.IO.Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, databaseName);
            if (!System.IO.File.Exists(otherDb)) {
                System.IO.File.Copy(databaseName, otherDb);
                LogWriter.WriteLog(StringResources.LookupString(1782664882));
            }
        }
        System.Data.Odbc.OdbcConnection dbCon = new System.Data.Odbc.OdbcConnection(db);
        dbCon.Open();
        return dbCon;
    }
    /// <summary>
    /// 获取当前数据表中记录的个数
    /// </summary>
    internal static Int32 QueryCount() {
        // Returns the first column of the first row as Int32. It returns 0 both when the query
        // yields no row and after any exception, which is logged and shown first.
        System.Data.Odbc.OdbcConnection dbConn = null;
        System.Data.Odbc.OdbcDataReader dataReader = null;
        System.Data.Odbc.OdbcCommand odbcCommand = null;
        try {
            dbConn = OpenConnection();
            String cmdText = StringResources.LookupString(1782612835);
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, dbConn);
            dataReader = odbcCommand.ExecuteReader();
            if (dataReader.Read()) {
                return dataReader.GetInt32(0);
            }
            return 0;
        }
        catch (System.Exception ex) {
            Logger.LogError(StringResources.LookupString(1782701141), ex);//发生错误。
            System.Windows.Forms.MessageBox.Show(ex.Message);
            return 0;
        }
        finally {
            // Each close sits in its own empty catch, so a failure there cannot replace the return
            // value or skip the later closes.
            if (dataReader != null) {
                try {
                    dataReader.Close();
                    dataReader = null;
                }
                catch (System.Exception) {
                }
            }
            if (odbcCommand != null) {
                try {
                    odbcCommand.Dispose();
                    odbcCommand = null;
                }
                catch (System.Exception) {
                }
            }
            if (dbConn != null) {
                try {
                    dbConn.Close();
                    dbConn = null;
                }
                catch (System.Exception) {
                }
            }
        }
    }
    /// <summary>
    /// 获取数据库中的所有语言记录
    /// </summary>
    internal static void LoadSettingLists() {
        // Runs four queries in turn on one connection, each filling one AppState list. The first
        // ComboItem argument comes from a column that differs per query, and the second always
        // comes from the same resource-named column.
        System.Data.Odbc.OdbcConnection conn = null;
        // Existing lists are cleared rather than replaced, so code holding these instances sees
        // the reload.
        if (AppState.pendingItems == null) {
            AppState.pendingItems = new System.Collections.Generic.List<ComboItem>(10);
        }
        else {
            AppState.pendingItems.Clear();
        }

        if (AppState.completedItems == null) {
            AppState.completedItems = new System.Collections.Generic.List<ComboItem>(10);
        }
        else {
            AppState.completedItems.Clear();
        }


        if (AppState.failedItems == null) {
            AppState.failedItems = new System.Collections.Generic.List<ComboItem>(10);
        }
        else {
            AppState.failedItems.Clear();
        }


        if (AppState.skippedItems == null) {
            AppState.skippedItems = new System.Collections.Generic.List<ComboItem>(10);
        }
        else {
            AppState.skippedItems.Clear();
        }


        System.Data.Odbc.OdbcDataReader dataReader = null;
        System.Data.Odbc.OdbcCommand odbcCommand = null;
        try {
            conn = OpenConnection();
            String cmdText = StringResources.LookupString(1782612806);
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            dataReader = odbcCommand.ExecuteReader();
            while (dataReader.Read()) {
                // The first column is cast straight to String, so a DBNull there throws and ends
                // the whole load through the catch. The second goes through ToString, which turns
                // DBNull into an empty string.
                ComboItem lang = new ComboItem((System.String)dataReader[StringResources.LookupString(1782612627)], dataReader[StringResources.LookupString(1782612611)].ToString());
                AppState.pendingItems.Add(lang);
            }
            // Closing and nulling the reader frees the connection for the next command and keeps
            // the finally block from closing it twice.
            dataReader.Close();
            dataReader = null;

            //Rearrange在程序中进行
            MoveRegionsToFront();
            // MoveRegionsToFront has now assigned a new list to AppState.pendingItems. The old
            // instance was left holding only the items that were not moved.
            cmdText = StringResources.LookupString(1782612730);
            odbcCommand.Dispose();
            odbcCommand = null;
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            dataReader = odbcCommand.ExecuteReader();
            while (dataReader.Read()) {
                ComboItem lang = new ComboItem((System.String)dataReader[StringResources.LookupString(1782612694)], dataReader[StringResources.LookupString(1782612611)].ToString());
                AppState.completedItems.Add(lang);
            }
            dataReader.Close();
            dataReader = null;

            cmdText = StringResources.LookupString(1782612537);
            odbcCommand.Dispose();
            odbcCommand = null;
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            dataReader = odbcCommand.ExecuteReader();
            while (dataReader.Read()) {
                ComboItem lang = new ComboItem((System.String)dataReader[StringResources.LookupString(1782612498)], dataReader[StringResources.LookupString(1782612611)].ToString());
                AppState.failedItems.Add(lang);
            }
            dataReader.Close();
            dataReader = null;

            cmdText = StringResources.LookupString(1782612482);
            odbcCommand.Dispose();
            odbcCommand = null;
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            dataReader = odbcCommand.ExecuteReader();
            
            while (dataReader.Read()) {
                ComboItem lang = new ComboItem((System.String)dataReader[StringResources.LookupString(1782612562)], dataReader[StringResources.LookupString(1782612611)].ToString());
                AppState.skippedItems.Add(lang);
            }
        }
        catch (System.Exception ex) {
            //紧急错误
            Logger.LogError(StringResources.LookupString(1782701141), ex);
            // Lists filled before the failure stay partly loaded. Application.Exit only requests
            // shutdown, so execution continues into the finally block.
            System.Windows.Forms.MessageBox.Show(ex.Message);
            System.Windows.Forms.Application.Exit();
        }
        finally {
            if (dataReader != null) {
                try {
                    dataReader.Close();
                    dataReader = null;
                }
                catch (System.Exception) {

                }
            }
            if (odbcCommand != null) {
                try {
                    odbcCommand.Dispose();
                    odbcCommand = null;
                }
                catch (System.Exception) {

                }
            }
            if (conn != null) {
                try {
                    conn.Close();
                    conn = null;
                }
                catch (System.Exception) {

                }
            }
        }
    }
    /// <summary>
    /// 把从数据库中获得的语言菜单进行调整
    /// </summary>
    private static void MoveRegionsToFront() {
        // Moves every pending item whose Value equals one of ten resource strings to the front and
        // keeps both groups in their original order. For example, [A, X, B, Y] with X and Y
        // matching becomes [X, Y, A, B]. pendingItems must already be loaded.
        System.Collections.Generic.List<ComboItem> values = new System.Collections.Generic.List<ComboItem>(AppState.pendingItems.Count);
        for (int i = 0; i < AppState.pendingItems.Count; i++) {
            if (AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782638359)) || AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782638441)) ||
                AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782638416)) || AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782612545)) ||
                AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782627769)) || AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782627760)) ||
                AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782627754)) || AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782627748)) ||
                AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782627742)) || AppState.pendingItems[i].Value.Equals(StringResources.LookupString(1782627720))) {
                values.Add(AppState.pendingItems[i]);
                // RemoveAt shifts the next item into index i, so i-- makes the loop test it.
                // Without this step, the second of two adjacent matches would stay behind.
                AppState.pendingItems.RemoveAt(i);
                i--;
            }
        }
        values.AddRange(AppState.pendingItems);
        AppState.pendingItems = values;
    }
    /// <summary>
    /// 执行不需要返回数据的数据库操作
    /// </summary>
    internal static Int32 ExecuteCommand(string cmdText) {
        // Runs cmdText as given and returns ExecuteNonQuery's row count, which ADO.NET reports as
        // -1 for statements other than INSERT, UPDATE and DELETE. An OdbcException also yields -1
        // after logging, while other exception types reach the caller.
        System.Data.Odbc.OdbcConnection conn = null;
        System.Data.Odbc.OdbcCommand odbcCommand = null;
        try {
            conn = OpenConnection();
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            int insertNumber = odbcCommand.ExecuteNonQuery();
            return insertNumber;
        }
        catch (System.Data.Odbc.OdbcException ex) {
            Logger.LogError(StringResources.LookupString(1782642351), ex); //发生错误。
            System.Windows.Forms.MessageBox.Show(ex.Message);
            return -1;
        }
        finally {
            if (odbcCommand != null) {
                try {
                    odbcCommand.Dispose();
                    odbcCommand = null;
                }
                catch (System.Exception) { }
            }
            if (conn != null) {
                try {
                    conn.Close();
                    conn = null;
                }
                catch (System.Exception) { }
            }
        }
    }
    /// <summary>
    /// 更新数据库
    /// </summary>
    internal static Int32 SaveRecord(int integer, string text, int m_currentSoundID, float m_volume, int speed, int firstSetting, int secondSetting, int pitchValue) {
        // Builds the command text from resource fragments and the numeric arguments, and passes
        // text as the only parameter. It returns the affected-row count, or -1 on OdbcException.
        System.Data.Odbc.OdbcConnection conn = null;
        System.Data.Odbc.OdbcCommand odbcCommand = null;
        try {
            conn = OpenConnection();
            // Integers use their default ToString. m_volume uses the invariant culture so its
            // decimal separator stays a dot, e.g. 0.75 rather than 0,75 under a comma locale.
            String cmdText = StringResources.LookupString(1782627714) + integer +
                StringResources.LookupString(1782640834) + firstSetting +
                StringResources.LookupString(1782640693) + secondSetting +
                StringResources.LookupString(1782627815) + m_volume.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                StringResources.LookupString(1782641561) + speed +
                StringResources.LookupString(1782641543) + pitchValue +
                StringResources.LookupString(1782642404) + m_currentSoundID;
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            // ODBC binds parameters by position to '?' markers, so this unnamed parameter fills
            // the first marker in the assembled text.
            System.Data.Odbc.OdbcParameter param = new System.Data.Odbc.OdbcParameter();
            param.OdbcType = System.Data.Odbc.OdbcType.NText;
            param.Size = 512;
            param.Value = text;
            odbcCommand.Parameters.Add(param);
            int insertNumber = odbcCommand.ExecuteNonQuery();
            return insertNumber;
        }
        catch (System.Data.Odbc.OdbcException ex) {
            Logger.LogError(StringResources.LookupString(1782642351), ex); //发生错误。
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782641443) + ex.Message); //发生错误。
            return -1;
        }
        finally {
            if (odbcCommand != null) {
                try {
                    odbcCommand.Dispose();
                    odbcCommand = null;
                }
                catch (System.Exception) { }
            }
            if (conn != null) {
                try {
                    conn.Close();
                    conn = null;
                }
                catch (System.Exception) { }
            }
        }
    }
    /// <summary>
    /// Encrypts text before any connection opens. Only OdbcException is caught, so an exception
    /// from Encrypt or any non-ODBC error reaches the caller.
    /// </summary>
    internal static void WriteLog(String key, System.String text) {
        System.Data.Odbc.OdbcConnection conn = null;
        System.Data.Odbc.OdbcCommand odbcCommand = null;
        try {
            String encryptString = new Cipher().Encrypt(text);
            conn = OpenConnection();
            // key and the cipher text are escaped because they are embedded in the statement. The
            // timestamp is concatenated in the current culture's DateTime format, so its form
            // follows the machine's regional settings.
            string cmdText = StringResources.LookupString(1782627783) + EscapeSqlText(key) +
                             StringResources.LookupString(1782627620) + EscapeSqlText(encryptString) +
                             StringResources.LookupString(1782627593) + DateTime.Now.ToLocalTime() +
                             StringResources.LookupString(1782694434);
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            odbcCommand.ExecuteNonQuery();
        }
        catch (System.Data.Odbc.OdbcException ex) {
            Logger.LogError(StringResources.LookupString(1782642351), ex); //发生错误。
            System.Windows.Forms.MessageBox.Show(StringResources.LookupString(1782641443) + ex.Message); //发生错误。
            return;
        }
        finally {
            if (odbcCommand != null) {
                try {
                    odbcCommand.Dispose();
                    odbcCommand = null;
                }
                catch (System.Exception) { }
            }
            if (conn != null) {
                try {
                    conn.Close();
                    conn = null;
                }
                catch (System.Exception) { }
            }
        }
    }
    /// <summary>
    /// Doubles each single quote so the value fits inside a quoted SQL literal, e.g. it's becomes
    /// it''s. A null value stays null, and string concatenation then treats it as empty.
    /// </summary>
    internal static string EscapeSqlText(string value) {
        return value == null ? null : value.Replace("'", "''");
    }
    /// <summary>
    /// 获取输入键盘编码
    /// </summary>
    internal static void ReadRecentEntry(ref String keyPad, ref String sensitiveWord) {
        // Reads only the first row: column 0 into keyPad, column 1 decrypted into sensitiveWord,
        // and column 2 as the saved time. With no row, both ref arguments keep the caller's
        // values.
        System.Data.Odbc.OdbcConnection conn = null;
        System.Data.Odbc.OdbcDataReader dataReader = null;
        System.Data.Odbc.OdbcCommand odbcCommand = null;
        try {
            conn = OpenConnection();
            DateTime d;
            String cmdText = StringResources.LookupString(1782627710);
            odbcCommand = new System.Data.Odbc.OdbcCommand(cmdText, conn);
            dataReader = odbcCommand.ExecuteReader();
            if (dataReader.Read()) {
                d = (DateTime)dataReader[2];
                TimeSpan ts = System.DateTime.Now.Subtract(d);
                // A row saved 10 days ago fills both outputs, while one 15.5 days old clears both.
                // TotalDays is fractional.
                if (ts.TotalDays <= 15) {
                    keyPad = (System.String)dataReader[0];
                    String encryptString = (System.String)dataReader[1];
                    if (encryptString.Length == 0) {
                        sensitiveWord = String.Empty;
                    }
                    else {
                        sensitiveWord = new Cipher().Decrypt(encryptString);
                    }
                }
                else {
                    keyPad = String.Empty;
                    sensitiveWord = String.Empty;
                }
            }
        }
        catch (System.Exception securEx) {
            //紧急错误
            Logger.LogError(StringResources.LookupString(1782701141), securEx);
            // keyPad may already be assigned when a later step throws, e.g. in Decrypt. A DBNull
            // in any of the three columns also lands here as a cast error.
            System.Windows.Forms.MessageBox.Show(securEx.Message);
            System.Windows.Forms.Application.Exit();
        }
        finally {
            if (dataReader != null) {
                try {
                    dataReader.Close();
                    dataReader = null;
                }
                catch (System.Exception) { }
            }
            if (odbcCommand != null) {
                try {
                    odbcCommand.Dispose();
                    odbcCommand = null;
                }
                catch (System.Exception) { }
            }
            if (conn != null) {
                try {
                    conn.Close();
                    conn = null;
                }
                catch (System.Exception) { }
            }
        }
    }
}
