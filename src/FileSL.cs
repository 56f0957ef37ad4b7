using System.Web.Services;
using System.Web.Services.Protocols;

namespace AudioText.FileSL
{
    /// <summary>
    /// Client of the service that gives the latest desktop version and records play history.
    /// </summary>
    [WebServiceBinding(Name = "FileSLSoap", Namespace = "http://tempuri.org/")]
    public class FileSL : ServiceProxy
    {
        [SoapDocumentMethod]
        public string GetLatestDesktopVersion()
        {
            return (string)Invoke("GetLatestDesktopVersion", new object[0])[0];
        }

        [SoapDocumentMethod]
        public void LogPlayHistory(int fileId, int line, string action, string detail)
        {
            Invoke("LogPlayHistory", new object[] { fileId, line, action, detail });
        }

        public void LogPlayHistoryAsync(int fileId, int line, string action, string detail)
        {
            InvokeAsync("LogPlayHistory", new object[] { fileId, line, action, detail }, delegate { }, null);
        }
    }
}
