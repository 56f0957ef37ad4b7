using System.Runtime.InteropServices;

/// <summary>
/// The functions of the native torrent engine the transfer list drives (TransferListControl,
/// ConnectionMonitorForm). The engine is not part of the sources and nothing calls it at start.
/// </summary>
internal static class KernelApi
{
    private const string Engine = "kernelapi";

    internal enum DownloaderState
    {
        None,
        Allocating,
        Checking,
        Running,
        Paused,
        Downloading,
        Seeding,
        Finished,
        Failed,
        Released
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct AnnounceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        internal string Url;
        internal int Progress;
        internal int SeedCount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        internal string Message;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct PeerInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        internal byte[] PeerId;
        internal uint Address;
        internal ushort Port;
        internal int Flags;
        internal ulong DownloadedBytes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        internal string ClientName;
        internal double DownloadRate;
        internal double UploadRate;
        internal ulong UploadedBytes;
        internal ulong WastedBytes;
        internal double Ratio;
        internal int Progress;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class TorrentErrorBuffer
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        internal string ErrorMessage;
    }

    [DllImport(Engine)] internal static extern uint FtkConfigOpen();
    [DllImport(Engine)] internal static extern void FtkConfigClose(uint config);
    [DllImport(Engine)] internal static extern void FtkConfigSetInt(uint config, string name, ulong value);
    [DllImport(Engine)] internal static extern void FtkConfigSetStr(uint config, string name, string value);
    [DllImport(Engine)] internal static extern string FtkContextGetBindIp();
    [DllImport(Engine)] internal static extern ushort FtkContextGetListenPort();
    [DllImport(Engine)] internal static extern bool FtkContextInit2(uint config, bool start);
    [DllImport(Engine)] internal static extern bool FtkContextIsInit();
    [DllImport(Engine)] internal static extern void FtkContextRelease();
    [DllImport(Engine)] internal static extern void FtkContextRun();
    [DllImport(Engine)] internal static extern void FtkContextTorrentFile(bool first, bool second);
    [DllImport(Engine)] internal static extern void FtkDownloaderAddExtAnnounce(uint downloader, string url);
    [DllImport(Engine)] internal static extern void FtkDownloaderAddSource(uint downloader, string ip, ushort port, byte[] peerId);
    [DllImport(Engine)] internal static extern void FtkDownloaderClose(uint downloader);
    [DllImport(Engine)] internal static extern bool FtkDownloaderExecute(uint downloader);
    [DllImport(Engine)] internal static extern DownloaderState FtkDownloaderGetState(uint downloader);
    [DllImport(Engine)] internal static extern bool FtkDownloaderInit2(uint downloader, string torrentFile, byte[] priorities, int fileCount, bool onlyCheck, string savePath, uint config, string firstLog, string secondLog, bool useCipher, string password, uint codePage);
    [DllImport(Engine)] internal static extern bool FtkDownloaderInit4(uint downloader, byte[] torrent, int length, byte[] priorities, int fileCount, bool onlyCheck, string savePath, uint config, string firstLog, string secondLog, bool useCipher, string password, uint codePage);
    [DllImport(Engine)] internal static extern uint FtkDownloaderOpen();
    [DllImport(Engine)] internal static extern void FtkDownloaderReannounceAll(uint downloader);
    [DllImport(Engine)] internal static extern void FtkDownloaderRelease(uint downloader);
    [DllImport(Engine)] internal static extern void FtkDownloaderResume(uint downloader);
    [DllImport(Engine)] internal static extern void FtkDownloaderSetFixMaxDownloadRate(uint downloader, double rate);
    [DllImport(Engine)] internal static extern void FtkDownloaderSetFixMaxUploadRate(uint downloader, double rate);
    [DllImport(Engine)] internal static extern void FtkGlobalVarAddTorrentSha1(string infoHash, uint downloader);
    [DllImport(Engine)] internal static extern void FtkGlobalVarRemoveTorrentSha1(string infoHash);
    [DllImport(Engine)] internal static extern void FtkLicenseSet(string license);
    [DllImport(Engine)] internal static extern void FtkStatGetAnnounceData(uint downloader, [In, Out] AnnounceInfo[] announces, ref int count, int capacity);
    [DllImport(Engine)] internal static extern double FtkStatGetDownloadRate(uint downloader);
    [DllImport(Engine)] internal static extern float FtkStatGetHealthRate(uint downloader);
    [DllImport(Engine)] internal static extern uint FtkStatGetLeftTime(uint downloader);
    [DllImport(Engine)] internal static extern void FtkStatGetPeerData(uint downloader, [In, Out] PeerInfo[] peers, ref int count, int capacity);
    [DllImport(Engine)] internal static extern ulong FtkStatGetTotalFileHaveSize(uint downloader);
    [DllImport(Engine)] internal static extern int FtkStatGetTotalPeerCount(uint downloader);
    [DllImport(Engine)] internal static extern double FtkStatGetUploadRate(uint downloader);
    [DllImport(Engine)] internal static extern ulong FtkStatGetUploaded(uint downloader);
    [DllImport(Engine)] internal static extern void FtkTorrentClose(uint torrent);
    [DllImport(Engine)] internal static extern ulong FtkTorrentGetFileSize(uint torrent);
    [DllImport(Engine)] internal static extern int FtkTorrentGetFilesCount(uint torrent);
    [DllImport(Engine)] internal static extern string FtkTorrentGetHexInfoHash(uint torrent);
    [DllImport(Engine)] internal static extern string FtkTorrentGetTorrentName(uint torrent);
    [DllImport(Engine)] internal static extern uint FtkTorrentOpenObj(byte[] content, int length, uint codePage, string password, bool check, bool strict, ref TorrentErrorBuffer error);
    [DllImport(Engine)] internal static extern uint FtkTorrentSafeOpen(string torrentFile, uint codePage, string password, bool check, bool strict, ref TorrentErrorBuffer error);
    [DllImport(Engine)] internal static extern bool FtkWinAddUpnpPortMapping(ushort port, byte protocol, string name);
    [DllImport(Engine)] internal static extern string FtkWinGetLocalIp(ref bool found);
    [DllImport(Engine)] internal static extern void FtkWinOpenWinXpIcsf(ushort port, ref bool firewallOpened, ref bool sharingOpened, byte protocol, string name, string description);
}
