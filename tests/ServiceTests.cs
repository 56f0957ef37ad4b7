using System.Net;
using AudioText.OtherService;
using NUnit.Framework;

/// <summary>
/// A login on the stand-in server (stubs/service/run must be running), for the tests of the
/// program's web-service jobs.
/// </summary>
public static class ServiceTests
{
    internal static CookieContainer LogIn(string user)
    {
        OtherWS account = new OtherWS();
        account.CookieContainer = new CookieContainer();
        Assert.IsTrue(account.AuthenticateUser(user, user + "-pass"));
        return account.CookieContainer;
    }
}
