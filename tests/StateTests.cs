using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;

[TestFixture]
public class StateTests : TempFolderFixture
{
    private static readonly string Files = Path.Combine(TestContext.CurrentContext.TestDirectory, "../../../../stubs/service/files");
    /// <summary>
    /// Puts a file on the stand-in server and gives its URL and hash.
    /// </summary>
    private static string Publish(byte[] data, out string hash)
    {
        string name = "test-" + Guid.NewGuid().ToString("N") + ".bin";
        Directory.CreateDirectory(Files);
        File.WriteAllBytes(Path.Combine(Files, name), data);
        hash = HashHelper.ComputeHash(data);
        return "http://127.0.0.1:8090/files/" + name;
    }

    private static byte[] RandomData(int length)
    {
        byte[] data = new byte[length];
        new Random(length).NextBytes(data);
        return data;
    }

    [Test]
    public void SaveWritesTheSettingsAndARelativeWorkingFolderIsCreated()
    {
        AppSettings settings = new AppSettings();
        settings.MinSilenceLength = 0.75;
        settings.RememberLogin = true;
        settings.storageFolder = "work-" + Guid.NewGuid().ToString("N");
        settings.Save();
        XmlDocument saved = new XmlDocument();
        saved.Load(AppSettings.settingsFilePath);
        Assert.AreEqual("0.75", saved.SelectSingleNode("//MinSilenceLength").InnerText);
        Assert.AreEqual("True", saved.SelectSingleNode("//RememberLogin").InnerText);

        settings.EnsureFolder();
        string appData = Path.GetDirectoryName(Path.GetDirectoryName(Application.LocalUserAppDataPath));
        Assert.AreEqual(1, Directory.GetDirectories(appData, "*" + settings.storageFolder, SearchOption.AllDirectories).Length);
    }

    [Test]
    public void ADownloadComesInRangesAndAfterAStopAndResumeEqualsItsSource()
    {
        // Without a hash to check, as a download added by its address, so that a byte lost
        // between the ranges shows.
        byte[] data = RandomData(1500000);
        string md5;
        string url = Publish(data, out md5);
        DownloadItem item = new DownloadItem(new DownloadSession(url, folder, string.Empty), 3);
        string downloaded = null;
        ManualResetEvent done = new ManualResetEvent(false);
        item.AddCompletedHandler(delegate(object sender, FileEntry e) { downloaded = e.GetText(); done.Set(); });

        item.EnsureWorkerStarted();
        for (int wait = 0; wait < 50 && item.GetCompletedBytes() == 0; wait++)
            Thread.Sleep(100);
        item.Cancel();
        Thread.Sleep(1500);
        item.Resume();
        Assert.IsTrue(done.WaitOne(30000));
        Assert.IsTrue(item.IsFinished());
        Assert.AreEqual(data, File.ReadAllBytes(downloaded));

        // A file of one byte is one range whose start is its end.
        byte[] one = RandomData(1);
        DownloadItem single = new DownloadItem(new DownloadSession(Publish(one, out md5), folder, string.Empty), 3);
        done.Reset();
        single.AddCompletedHandler(delegate(object sender, FileEntry e) { downloaded = e.GetText(); done.Set(); });
        single.EnsureWorkerStarted();
        Assert.IsTrue(done.WaitOne(10000));
        Assert.AreEqual(one, File.ReadAllBytes(downloaded));

        // A server that ignores ranges (Python's) answers the probe with the whole file, so the
        // file comes in one piece.
        string served = Path.Combine(folder, "served");
        Directory.CreateDirectory(served);
        File.WriteAllBytes(Path.Combine(served, "whole.bin"), data);
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using (Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + served) { UseShellExecute = false }))
        {
            string wholeUrl = "http://127.0.0.1:" + port + "/whole.bin";
            for (int wait = 0; wait < 50; wait++)
            {
                try
                {
                    new WebClient().DownloadData(wholeUrl);
                    break;
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }
            DownloadItem whole = new DownloadItem(new DownloadSession(wholeUrl, folder, string.Empty), 3);
            done.Reset();
            whole.AddCompletedHandler(delegate(object sender, FileEntry e) { downloaded = e.GetText(); done.Set(); });
            whole.EnsureWorkerStarted();
            bool finished = done.WaitOne(30000);
            server.Kill();
            Assert.IsTrue(finished);
        }
        Assert.AreEqual(data, File.ReadAllBytes(downloaded));
    }

    [Test]
    public void TheActivityLogKeepsEntriesAndCountsTodaysDownloadBytes()
    {
        int before = UsageLog.GetTodayCount();
        UsageLog.UpdateOrAddRecord(5000, "alice");
        UsageLog.UpdateOrAddRecord(7000, "alice");
        Assert.AreEqual(before + 12000, UsageLog.GetTodayCount());

        int file = new Random().Next(1000000);
        Assert.IsFalse(UsageLog.IsRegistered(file, "alice"));
        UsageLog.AppendLogEntry(ActivityKind.PT, file, 1, "alice");
        UsageLog.AppendRecord(ActivityKind.NewPost, file, "alice");
        Assert.IsTrue(UsageLog.IsRegistered(file, "alice"));
        Assert.IsFalse(UsageLog.IsRegistered(file, "bob"));
        Assert.AreNotEqual(new byte[0], File.ReadAllBytes(UsageLog.dataFilePath));
    }

    [Test]
    public void BackgroundTaskFormClosesWithOkWhenItsJobIsDone()
    {
        string md5;
        string url = Publish(System.Text.Encoding.UTF8.GetBytes("a text"), out md5);
        TextDownloader job = new TextDownloader(url);
        using (BackgroundTaskForm form = new BackgroundTaskForm(job, "title", "message"))
            Assert.AreEqual(DialogResult.OK, form.ShowDialog());
        Assert.AreEqual(TaskState.Done, job.GetState());
        Assert.AreEqual("a text", job.GetDownloadedText());
    }
}
