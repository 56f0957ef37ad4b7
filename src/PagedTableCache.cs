/*
 * Keeps rows from an ITableSource in fixed-size pages and answers cell reads as strings. The pages
 * sit in a list indexed by page number. The constructor preloads page 0 and, if that page came
 * back full, page 1. GetValue first tries the cached page and otherwise loads it through
 * fillAndGetContent. Skipped page slots are padded with null so the list index still equals the
 * page number.
 */
using System;
using System.Collections.Generic;
using System.Data;

sealed class PagedTableCache {
	/// <summary>
	/// Page size of this cache instance.
	/// </summary>
	int countPerPage;
	List<DataTable> cachedDatas;
	ITableSource source;
	internal PagedTableCache(ITableSource source, int count) {
		this.source = source;
		countPerPage = count;
		cachedDatas = new List<DataTable>(3);
		CheckAndAddData();
	}

	/// <summary>
	/// Row 25 with countPerPage 10 maps to page 2, index 5. A false result sends GetValue on to
	/// load or reload the page.
	/// </summary>
	private bool addContent(int startRow, int field, ref string ret) {
		int pageno = startRow / countPerPage;
		if (pageno < cachedDatas.Count) {
			if (cachedDatas[pageno] == null || cachedDatas[pageno].Rows.Count == 0) {
				return false;
			}
			int valueIndex = startRow % countPerPage;
			if (valueIndex < cachedDatas[pageno].Rows.Count) {
				ret = cachedDatas[pageno].Rows[valueIndex][field].ToString();
				return true;
			}
			return false;
		}
		return false;
	}
	internal string GetValue(int startRow, int field) {
		string retval = null;
		if (addContent(startRow, field, ref retval)) {
			return retval;
		}
		return fillAndGetContent(startRow, field);
	}
	private void CheckAndAddData() {
		// If LoadTable returned null, nothing is cached and no further page is loaded.
		DataTable resultDts = source.LoadTable(0, countPerPage);
		if (resultDts != null && resultDts.Rows.Count > 0) cachedDatas.Add(resultDts);
		// A short first page means the source has no more rows, so page 1 is only requested when
		// page 0 is full.
		if (resultDts != null && resultDts.Rows.Count == countPerPage) {
			resultDts = source.LoadTable(countPerPage, countPerPage);
			if (resultDts != null && resultDts.Rows.Count > 0)
				cachedDatas.Add(resultDts);
		}
	}
	private string fillAndGetContent(int startRow, int field) {
		int pageno = startRow / countPerPage;
		int valueIndex = startRow % countPerPage;
		DataTable moreDt = null;
		if (pageno >= cachedDatas.Count) {
			moreDt = source.LoadTable(pageno * countPerPage, countPerPage);
			if (moreDt == null || moreDt.Rows.Count == 0) return null;
			// Pages between the current end and the requested one stay null placeholders, to be
			// filled later by the null branch below.
			for (int i = cachedDatas.Count; i < pageno; i++) {
				cachedDatas.Add(null);
			}
			cachedDatas.Add(moreDt);
		} else if (cachedDatas[pageno] == null) {
			moreDt = source.LoadTable(pageno * countPerPage, countPerPage);
			if (moreDt == null || moreDt.Rows.Count == 0) return null;
			cachedDatas[pageno] = moreDt;
		} else {
			moreDt = cachedDatas[pageno];
		}
		// A partly filled last page can hold fewer rows than valueIndex, which yields null.
		if (valueIndex >= moreDt.Rows.Count) {
			return null;
		}
		return moreDt.Rows[valueIndex][field].ToString();
	}
}
