using System.Web.Services;
using System.Web.Services.Protocols;

namespace AudioText.OtherService
{
    /// <summary>
    /// Client of the account web service: log in (the session cookie lands in the proxy's
    /// CookieContainer), change the logged-in user's password, log out, register a serial number.
    /// </summary>
    [WebServiceBinding(Name = "OtherWSSoap", Namespace = "http://tempuri.org/")]
    public class OtherWS : ServiceProxy
    {
        [SoapDocumentMethod]
        public bool AuthenticateUser(string userName, string password)
        {
            return (bool)Invoke("AuthenticateUser", new object[] { userName, password })[0];
        }

        [SoapDocumentMethod]
        public void ChangePassword(string password)
        {
            Invoke("ChangePassword", new object[] { password });
        }

        [SoapDocumentMethod]
        public void LogOut()
        {
            Invoke("LogOut", new object[0]);
        }

        [SoapDocumentMethod]
        public void RegisterSN(string serial)
        {
            Invoke("RegisterSN", new object[] { serial });
        }
    }
}
