/*
 * Runs one remote search or count through AudioText.FileService.FileService and keeps the outcome
 * for later reading. The constructor checks the QueryState fields that the chosen SearchMode needs
 * and throws ArgumentException when they are invalid. Run then calls the matching service method,
 * stores a DataTable for list modes or an int for count modes, and sets the inherited state to
 * Running, then Completed or Error.
 */
using System;
using System.Data;

internal sealed class SearchTask : BackgroundJob
{
	SearchMode _searchLayer;
	QueryState _searchParameters;
	DataTable _dsLocalCache;
	int _localTotalMatches;


	internal SearchTask(SearchMode searchLayer, QueryState searchParameters)
	{
		this._searchLayer = searchLayer;
		this._searchParameters = searchParameters;

		// SIMPLE and SIMPLE_COUNT have no case here, so their searchValues are not checked.
		switch (this._searchLayer)
		{
			case SearchMode.BY_FILEID:
			case SearchMode.FILEID_COUNT:
				if (this._searchParameters.fileId < 1)
					throw new ArgumentException(StringResources.LookupString(1782625029));
				break;
			case SearchMode.NEW_RECORD:
			case SearchMode.NEW_HELP:
				if (this._searchParameters.rangeEnd < 1)
					throw new ArgumentException(StringResources.LookupString(1782625134));
				break;
			case SearchMode.ADVANCED:
			case SearchMode.ADVANCED_COUNT:
				if (this._searchParameters.searchValues == null || this._searchParameters.searchValues.Length < 5)
					throw new ArgumentException(StringResources.LookupString(1782625101));
				break;
		}
	}

	/// <summary>
	/// Null until Run completes a list mode, and it stays null for count modes; GetResultCount
	/// likewise stays 0 for list modes.
	/// </summary>
	public DataTable GetResults()
	{
		return _dsLocalCache;
	}
	public int GetResultCount()
	{
		return _localTotalMatches;
	}

	internal override void Run()
	{
		state = TaskState.Running;
		try
		{
			AudioText.FileService.FileService fileService = new AudioText.FileService.FileService();
			// Uses the shared cookie jar in AppState, so the request carries the cookies held
			// there.
			fileService.CookieContainer = AppState.cookieJar;

			switch (this._searchLayer)
			{
				case SearchMode.BY_FILEID:
					_dsLocalCache = fileService.SearchByFileId(_searchParameters.fileId);
					break;
				case SearchMode.NEW_HELP:
					_dsLocalCache = fileService.GetTopNewHelpWanted(_searchParameters.rangeStart, _searchParameters.rangeEnd);
					break;
				case SearchMode.SIMPLE:
					_dsLocalCache = fileService.SearchBySimpleKeyword(_searchParameters.searchValues, _searchParameters.rangeStart, _searchParameters.rangeEnd);
					break;
				case SearchMode.SIMPLE_COUNT:
					_localTotalMatches = fileService.SearchBySimpleKeywordCount(_searchParameters.searchValues);
					break;
				case SearchMode.NEW_RECORD:
					_dsLocalCache = fileService.GetLatestNewRecords(_searchParameters.rangeStart, _searchParameters.rangeEnd);
					break;
				case SearchMode.FILEID_COUNT:
					_localTotalMatches = fileService.SearchByFileIdCount(_searchParameters.fileId);
					break;
				case SearchMode.ADVANCED:
					_dsLocalCache = fileService.AdvancedSearch(_searchParameters.searchValues, _searchParameters.rangeStart, _searchParameters.rangeEnd);
					break;
				case SearchMode.ADVANCED_COUNT:
					_localTotalMatches = fileService.AdvancedSearchCount(_searchParameters.searchValues);
					break;
			}
			state = TaskState.Completed;
		}
		catch(Exception e)
		{
			// The exception is not rethrown: state becomes Error and a message box shows its text,
			// so callers learn of failure from state.
			state = TaskState.Error;
			System.Windows.Forms.MessageBox.Show("SEARCH-TYPE-EXCEPTION : " + e.Message + StringResources.LookupString(1782624928));
		}
	}
}
