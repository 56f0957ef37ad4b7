using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Xml;
using System.IO;

///属性控制类
internal sealed class AppSettings
{
    internal uint interval;
    internal bool useSecure;
    internal string storageFolder = StringResources.LookupString(1782675065);
    internal string[] servers = new string[] { StringResources.LookupString(1782675060) };
    internal double ratio = 0.15;
    internal int threshold = 800;
    internal uint retries = 15;
    internal bool isEnabled = true;
    internal uint port = 6881;
    internal bool verboseLogging = true;
    internal bool ShowNoticeAtStartup = true;
    internal bool RememberLogin;
    internal double MinSilenceLength = 0.5;
    internal bool UseFixedPort;
    internal string tempDir = Path.GetTempPath();

    /// <summary>
    /// The unused argument is accepted but never stored, and ratio and threshold keep their field
    /// defaults.
    /// </summary>
    internal AppSettings(string folder, string[] serverList, uint intervalValue, uint retryCount, bool enabled, uint portValue, bool secure, int unused, bool verbose)
    {
        storageFolder = folder;
        servers = serverList;
        retries = retryCount;
        interval = intervalValue;
        port = portValue;
        isEnabled = enabled;
        useSecure = secure;
        verboseLogging = verbose;
    }

    internal AppSettings()
    {

    }

    internal static string settingsFilePath = Path.Combine(Application.LocalUserAppDataPath, StringResources.LookupString(1782673787));

    /// <summary>
    /// Reads from the file and never falls back: a missing file, missing node or invalid boolean
    /// throws. SelectSingleNode returning null throws before the null checks on InnerText are
    /// reached.
    /// </summary>
    internal static AppSettings Load()
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        doc.Load(settingsFilePath);

        List<string> serverList = new List<string>();
        // The fallback reads AppState.settings, so that instance must already exist before Load is
        // called.
        string[] tempServers = AppState.settings.servers;

        string tempText = doc.SelectSingleNode(StringResources.LookupString(1782673850)).InnerText;
        if (tempText != null)
        {
            serverList.AddRange(tempText.Split(StringResources.LookupString(1782702016).ToCharArray()));
            tempServers = serverList.ToArray();

        }

        string folder = StringResources.LookupString(1782675065);

        string temp = doc.SelectSingleNode(StringResources.LookupString(1782673839)).InnerText;
        if (temp != null)
        {
            folder = temp;
        }


        // Interval, retries, enabled and port are fixed values here and are never read from the
        // file.
        uint intervalValue = 120;
        uint retryCount = 15;

        bool enabled = true;
        uint portValue = 6881;

        bool verbose = true;

        bool secure = false;

        string secureStr = doc.SelectSingleNode(StringResources.LookupString(1782673820)).InnerText;
        if (secureStr != null)
        {
            secure = bool.Parse(secureStr);
        }

        int unused = -1;
        string verboseStr = doc.SelectSingleNode(StringResources.LookupString(1782673795)).InnerText;
        if (verboseStr != null)
        {
            verbose = bool.Parse(verboseStr);
            LogWriter.WriteLog(StringResources.LookupString(1782673911) + verbose);
        }



        AppSettings loaded = new AppSettings(folder, tempServers, intervalValue, retryCount, enabled, portValue, secure, unused, verbose);
        string value;
        if ((value = ReadElement(doc, "ShowNoticeAtStartup")) != null)
            loaded.ShowNoticeAtStartup = bool.Parse(value);
        if ((value = ReadElement(doc, "RememberLogin")) != null)
            loaded.RememberLogin = bool.Parse(value);
        if ((value = ReadElement(doc, "MinSilenceLength")) != null)
            loaded.MinSilenceLength = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        if ((value = ReadElement(doc, "UseFixedPort")) != null)
            loaded.UseFixedPort = bool.Parse(value);
        if ((value = ReadElement(doc, "TempDir")) != null)
            loaded.tempDir = value;
        return loaded;
    }

    private static string ReadElement(XmlDocument doc, string name)
    {
        XmlNode node = doc.SelectSingleNode("//" + name);
        return node == null ? null : node.InnerText;
    }

    private static void AppendElement(XmlElement root, string name, string value)
    {
        XmlElement element = root.OwnerDocument.CreateElement(name);
        element.InnerText = value;
        root.AppendChild(element);

    }

    internal void EnsureFolder()
    {
        // A value with no directory separator is treated as a folder name under the app-data
        // parent directory; otherwise it is used as a full path.
        if (storageFolder.IndexOf(Path.DirectorySeparatorChar) < 0)
        {
            string path = Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782700581) + storageFolder;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        else if (!Directory.Exists(storageFolder))
        {
            Directory.CreateDirectory(storageFolder);
        }
    }

    /// <summary>
    /// 属性值写入xml
    /// </summary>
    internal void Save()
    {
        XmlDocument doc = new XmlDocument();

        XmlElement root = doc.CreateElement(StringResources.LookupString(1782673869));
        doc.AppendChild(root);

        XmlElement ele = doc.CreateElement(StringResources.LookupString(1782673862));
        ele.InnerText = string.Join(StringResources.LookupString(1782702016), servers);
        root.AppendChild(ele);

        XmlElement e3 = doc.CreateElement(StringResources.LookupString(1782673705));
        e3.InnerText = useSecure.ToString();
        root.AppendChild(e3);

        XmlElement e4 = doc.CreateElement(StringResources.LookupString(1782673690));
        e4.InnerText = verboseLogging.ToString();
        root.AppendChild(e4);

        XmlElement els = doc.CreateElement(StringResources.LookupString(1782673676));
        els.InnerText = storageFolder.ToString();
        root.AppendChild(els);

        AppendElement(root, "ShowNoticeAtStartup", ShowNoticeAtStartup.ToString());
        AppendElement(root, "RememberLogin", RememberLogin.ToString());
        AppendElement(root, "MinSilenceLength", MinSilenceLength.ToString(System.Globalization.CultureInfo.InvariantCulture));
        AppendElement(root, "UseFixedPort", UseFixedPort.ToString());
        AppendElement(root, "TempDir", tempDir);

        File.WriteAllText(settingsFilePath, doc.OuterXml);

    }
}
