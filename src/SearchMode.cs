/// <summary>
/// The searches of the Search tab. Its three users name them differently (the view, the table
/// host and the task); the names of one search share its value, and each count is the search's
/// *_COUNT (WithId) form.
/// </summary>
internal enum SearchMode
{
    SIMPLE,
    Keyword = SIMPLE,
    AllBook = SIMPLE,
    SIMPLE_COUNT,
    AllBookWithId = SIMPLE_COUNT,
    ADVANCED,
    Filter = ADVANCED,
    WordCards = ADVANCED,
    ADVANCED_COUNT,
    WordCardsWithId = ADVANCED_COUNT,
    BY_FILEID,
    ById = BY_FILEID,
    Paragraph = BY_FILEID,
    FILEID_COUNT,
    ParagraphWithID = FILEID_COUNT,
    NEW_RECORD,
    FirstList = NEW_RECORD,
    RandPara = NEW_RECORD,
    NEW_HELP,
    SecondList = NEW_HELP,
    RandPhrase = NEW_HELP
}

/// <summary>
/// The parameters of a search. The view sets the text and id, the table host the row window,
/// and the task reads them under its own names.
/// </summary>
internal struct QueryState
{
    internal string searchValues;
    internal int fileId;
    internal int rangeStart;
    internal int rangeEnd;

    internal string SearchText
    {
        get { return searchValues; }
        set { searchValues = value; }
    }

    internal int RecordId
    {
        get { return fileId; }
        set { fileId = value; }
    }

    internal int startRow
    {
        get { return rangeStart; }
        set { rangeStart = value; }
    }

    /// <summary>
    /// The window's length: it ends rowCount rows after startRow.
    /// </summary>
    internal int rowCount
    {
        get { return rangeEnd - rangeStart; }
        set { rangeEnd = rangeStart + value; }
    }
}

/// <summary>
/// Gives PagedTableCache the rows of a result, a window at a time.
/// </summary>
internal interface ITableSource
{
    System.Data.DataTable LoadTable(int start, int count);
}
