// Stand-in for the product's server (not the real one): the account web service.
using System;
using System.Web;
using System.Web.Services;

namespace AudioText.OtherService
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class OtherWS : WebService
    {
        /// <summary>
        /// Checks the name and password against App_Data/users.txt; on success sets the session
        /// cookie that the calls needing a login ask for.
        /// </summary>
        [WebMethod]
        public bool AuthenticateUser(string userName, string password)
        {
            if (!Store.CheckPassword(userName, password))
                return false;
            string token = Guid.NewGuid().ToString("N");
            lock (Store.Sync)
                Store.Sessions[token] = userName;
            HttpContext.Current.Response.Cookies.Add(new HttpCookie("session", token));
            return true;
        }

        /// <summary>
        /// The logged-in user's new password, which the next login takes.
        /// </summary>
        [WebMethod]
        public void ChangePassword(string password)
        {
            lock (Store.Sync)
                Store.Passwords[Store.RequireUser()] = password;
        }

        [WebMethod]
        public void LogOut()
        {
            lock (Store.Sync)
            {
                Store.RequireUser();
                Store.Sessions.Remove(Store.SessionToken());
            }
            HttpCookie cookie = new HttpCookie("session", string.Empty);
            cookie.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        [WebMethod]
        public void RegisterSN(string serial)
        {
            lock (Store.Sync)
            {
                if (!Store.Serials.Contains(serial))
                    Store.Serials.Add(serial);
            }
        }
    }
}
