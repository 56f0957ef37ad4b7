/*
 * Serves as the ITableSource for paged query results, running each query as a SearchTask inside a
 * modal BackgroundTaskForm. ShowDialogForResult gets the total row count. LoadTable fetches one
 * slice and replaces column 0 of each row with PackageVersion.GetBaseName of its value.
 */
using System;
using System.Data;
using System.Windows.Forms;

sealed class TableDialogHost : ITableSource {
	QueryState mDbSqlQuerier;

	SearchMode queryTask;
	internal TableDialogHost(QueryState Querier, SearchMode task) {
		mDbSqlQuerier = Querier;
		queryTask = task;
	}
	internal SearchMode GetDisplayMode() { return queryTask; }
	internal void SetDisplayMode(SearchMode task) { queryTask = task; }
	internal QueryState GetQueryState() {
		return mDbSqlQuerier;
	}
	internal void SetQueryState(QueryState Querier) {
		mDbSqlQuerier = Querier;
	}

	/// <summary>
	/// Any value other than -1 is returned by ShowDialogForResult without running a query;
	/// ResetCachedResult puts it back to -1.
	/// </summary>
	int mCount = -1;
	internal void ResetCachedResult() { mCount = -1; }
	internal int ShowDialogForResult() {
		if (mCount != -1) return mCount;
		// The count query runs the WithId counterpart of AllBook, WordCards and Paragraph. The
		// random modes skip querying and report a fixed 50 rows.
		SearchMode qTask = queryTask;
		if (queryTask == SearchMode.AllBook) {
			qTask = SearchMode.AllBookWithId;
		}
		else if (queryTask == SearchMode.WordCards) {
			qTask = SearchMode.WordCardsWithId;
		}
		else if (queryTask == SearchMode.RandPhrase || queryTask == SearchMode.RandPara) {
			return 50;
		}
		else if (queryTask == SearchMode.Paragraph) {
			qTask = SearchMode.ParagraphWithID;
		}
		SearchTask task = new SearchTask(qTask, mDbSqlQuerier);
		BackgroundTaskForm dlg = new BackgroundTaskForm(task, StringResources.LookupString(1782630490), StringResources.LookupString(1782630469));
		dlg.Left = 400;
		dlg.Top = 400;
		// Cancelling the dialog reports 0 rows.
		if (dlg.ShowDialog() == DialogResult.Cancel) {
			return 0;
		}
		dlg.Dispose();
		dlg = null;
		return task.GetResultCount();
	}

	public DataTable LoadTable(int startRows, int count) {
		// Only these four modes are paged, by writing startRow and rowCount into the shared
		// QueryState. Other modes run with whatever range it already holds.
		switch (queryTask) {
			case SearchMode.AllBook:
			case SearchMode.WordCards:
			case SearchMode.RandPara:
			case SearchMode.RandPhrase:
				mDbSqlQuerier.startRow = startRows;
				mDbSqlQuerier.rowCount = count;
				break;
			default: break;
		}
		SearchTask task = new SearchTask(queryTask, mDbSqlQuerier);
		BackgroundTaskForm dlg = new BackgroundTaskForm(task, StringResources.LookupString(1782630490), StringResources.LookupString(1782630469));
		dlg.Left = 400;
		dlg.Top = 400;
		if (dlg.ShowDialog() == DialogResult.Cancel) {
			// A cancel or null result gives an empty table, which PagedTableCache treats as no
			// more rows.
			return new DataTable();
		}
		DataTable dt = task.GetResults();
		if (dt == null) {
			return new DataTable();
		}
		dlg.Dispose();
		dlg = null;
		foreach (DataRow dr in dt.Rows) {
			// A row whose conversion throws is logged and keeps its original value.
			try {
				string baseName = PackageVersion.GetBaseName((string)dr[0]);
				dr[0] = baseName;
			}
			catch (Exception me) {
				Logger.Error(StringResources.LookupString(1782631319) + dr[0].ToString(), me);
			}
		}
		return dt;
	}
}
