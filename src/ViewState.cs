/// <summary>
/// The main window's tabs by their index (MainForm.InitializeComponent adds Help, Search, File
/// list, Player, Editor, Compare, Downloads, Posts, Options). Callers name them two ways; the
/// names of one tab share its index.
/// </summary>
internal enum ViewState
{
    pageVersionHistory = 1,
    pageRandomStories = 2,
    pageClipboard = 3,
    Document = pageClipboard,
    Preview = pageClipboard,
    pagePlayback = 4,
    Editor = pagePlayback,
    pageSearchStories = 5,
    pageDownloads = 6,
    Download = pageDownloads,
    Log = pageDownloads,
    pageLearnToTypeFast = 7,
    Training = pageLearnToTypeFast
}
