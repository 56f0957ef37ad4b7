/// <summary>
/// The kinds of entry in the activity log (UsageLog).
/// </summary>
internal sealed partial class ActivityKind
{
    internal static string PT = "PT";
    internal static string PT_RECORD = "PT_RECORD";
    internal static string PT_EXTRA = "PT_EXTRA";
    internal static string XF = "XF";
    internal static string XF_RECORD = "XF_RECORD";
    internal static string YMB = "YMB";
    internal static string DailyCount = "DailyCount";
    internal static string SerialSync = "SerialSync";
    internal static string Install = "Install";
    internal static string LockFile = "LockFile";
    internal static string SaveVersion = "SaveVersion";
    internal static string CreateFile = "CreateFile";
    internal static string NewPost = "NewPost";
}
