// Stand-in for the product's server (not the real one): the version-check and play-history web
// service.
using System;
using System.Web.Services;

namespace AudioText.FileSL
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class FileSL : WebService
    {
        public const string LatestDesktopVersion = "1.0.0.0";

        [WebMethod]
        public string GetLatestDesktopVersion()
        {
            return LatestDesktopVersion;
        }

        [WebMethod]
        public void LogPlayHistory(int fileId, int line, string action, string detail)
        {
            lock (Store.Sync)
            {
                FileRecord file;
                if (Store.Files.TryGetValue(fileId, out file))
                    file.Plays++;
                Store.PlayHistory.Add(DateTime.Now + " " + fileId + " " + line + " " + action + " " + detail);
            }
        }
    }
}
