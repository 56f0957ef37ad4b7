using System;
using System.Data;
using System.Net;
using System.Web.Services.Protocols;
using AudioText.FileService;
using AudioText.OtherService;
using AudioText.PostService;
using NUnit.Framework;

/// <summary>
/// The web-service proxies against the stand-in server (stubs/service/run must be running).
/// </summary>
[TestFixture]
public class ServiceTests
{
    internal static CookieContainer LogIn(string user)
    {
        OtherWS account = new OtherWS();
        account.CookieContainer = new CookieContainer();
        Assert.IsTrue(account.AuthenticateUser(user, user + "-pass"));
        return account.CookieContainer;
    }

    [Test]
    public void ACallThatNeedsALoginWorksAfterLoginAndIsRefusedWithout()
    {
        Assert.IsFalse(new OtherWS().AuthenticateUser("alice", "wrong"));
        FileService service = new FileService();
        service.CookieContainer = new CookieContainer();
        Assert.Throws<SoapException>(() => service.GetNewFileID());
        service.CookieContainer = LogIn("alice");
        Assert.Greater(service.GetNewFileID(), 0);
    }

    [Test]
    public void ALockRefusesAnotherUserUntilItIsCancelled()
    {
        FileService alice = new FileService();
        alice.CookieContainer = LogIn("alice");
        FileService bob = new FileService();
        bob.CookieContainer = LogIn("bob");
        int id = alice.GetNewFileID();

        VersionTimeUserid granted = alice.LockFile(id);
        Assert.AreEqual("alice", granted.Userid);
        Assert.Greater(granted.Time, 0);
        Assert.Throws<SoapException>(() => bob.LockFile(id));
        alice.CancelLock(id);
        Assert.AreEqual("bob", bob.LockFile(id).Userid);
    }

    [Test]
    public void AnInsertedPostIsAmongTheSubPosts()
    {
        PostService posts = new PostService();
        posts.CookieContainer = LogIn("bob");
        int thread = posts.InsertPost(424242, "a body", "a subject");
        int reply = posts.InsertPost(thread, "reply body", "re: a subject");

        PostValueObject[] threads = posts.GetSubPosts(424242);
        PostValueObject post = Array.Find(threads, p => p.Id == thread);
        Assert.AreEqual("a subject", post.Subject);
        Assert.AreEqual("bob", post.Author);
        Assert.AreEqual(1, post.ReplyCount);
        Assert.AreEqual(reply, posts.GetSubPosts(thread)[0].Id);
    }
}
