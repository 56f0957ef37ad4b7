using System;

using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using AudioText;

/// <summary>
/// Every public method reloads the whole log, edits the in-memory document and rewrites the entire
/// file; only the final write is locked, so two concurrent writers can each load the same state and
/// the last write wins.
/// </summary>
sealed class UsageLog
{
    /// <summary>
    /// Serializes the file write only; the load-modify phase of each method runs outside this lock.
    /// </summary>
    static object _lockFw = new object();//写文件锁
    internal static string dataFilePath = Path.GetDirectoryName(Application.LocalUserAppDataPath) + StringResources.LookupString(1782620945);


    private static class XmlAttributeNames
    {
        internal static string KindAttribute = StringResources.LookupString(1782620273);
        internal static string TimestampAttribute = StringResources.LookupString(1782620265);
        internal static string KeyAttribute = StringResources.LookupString(1782620257);
        internal static string NumberAttribute = StringResources.LookupString(1782620248);
        internal static string CodeAttribute = StringResources.LookupString(1782620202);
        internal static string DaysAttribute = StringResources.LookupString(1782620243);
        internal static string CountAttribute = StringResources.LookupString(1782620234);
        internal static string ReservedAttribute = StringResources.LookupString(1782620229);
        internal static string SerialAttribute = StringResources.LookupString(1782621116);
    }

    /// <summary>
    /// Appends one entry carrying kind, local timestamp, key, number and code under the shared
    /// parent element. Failures are logged and shown in a message box, never rethrown.
    /// </summary>
    internal static void AppendLogEntry(String eve, int edition, int trail, String outSrc)
    {
        XmlTextWriter writer = null;
        MemoryStream mstream = new MemoryStream();

        try
        {

            XmlDocument doc = LoadDocument();
            XmlNodeList clist = doc.GetElementsByTagName(StringResources.LookupString(1782621111));

            XmlElement parent = null;
            // A missing parent element means a fresh or empty log: a comment is placed first and a
            // new parent element becomes the document root.
            if (clist.Count == 0)
            {
                XmlComment xmlComm = doc.CreateComment(StringResources.LookupString(1782621093));
                XmlElement xmlDocRoot = doc.DocumentElement;
                doc.InsertBefore(xmlComm, xmlDocRoot);

                parent = doc.CreateElement(StringResources.LookupString(1782621111));
                doc.AppendChild(parent);
            }
            else
            {
                parent = (XmlElement)clist[0];
            }

            XmlElement xmle = doc.CreateElement(StringResources.LookupString(1782616214));
            xmle.SetAttribute(XmlAttributeNames.KindAttribute, eve);
            // Timestamps are written with the current culture's default format and read back by
            // ParseTime, so a culture change between write and read can make parsing throw.
            xmle.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());
            xmle.SetAttribute(XmlAttributeNames.KeyAttribute, outSrc);
            xmle.SetAttribute(XmlAttributeNames.NumberAttribute, edition.ToString());
            xmle.SetAttribute(XmlAttributeNames.CodeAttribute, trail.ToString());
            parent.AppendChild(xmle);

            // UTF8Encoding(false) writes no byte-order mark, and LoadDocument decodes the same
            // bytes with Encoding.UTF8.
            writer = new XmlTextWriter(mstream, new System.Text.UTF8Encoding(false));
            writer.Formatting = Formatting.Indented;
            doc.Save(writer);

            lock (_lockFw)
            {
                FileCodec.WriteDecodedFile(mstream.ToArray(), dataFilePath);
            }
        }
        catch (Exception exp)
        {
            Logger.LogError(StringResources.LookupString(1782701141), exp);
            MessageBox.Show(StringResources.LookupString(1782668596) + exp.Message);
        }
    }

    /// <summary>
    /// Counts PT_RECORD entries whose number, code and key all match exactly as strings. An entry
    /// lacking any of these attributes throws a NullReferenceException here.
    /// </summary>
    internal static int CountMatchingEntries(int edition, String time, string outSrc)
    {

        XmlDocument doc = LoadDocument();
        XmlNodeList nlist1 = doc.GetElementsByTagName(StringResources.LookupString(1782616214));
        int count = 0;
        foreach (XmlElement xe in nlist1)
        {
            if (xe.Attributes[XmlAttributeNames.KindAttribute].Value.Equals(ActivityKind.PT_RECORD) &&
                xe.Attributes[XmlAttributeNames.NumberAttribute].Value.Equals(edition.ToString()) &&
                xe.Attributes[XmlAttributeNames.CodeAttribute].Value.Equals(time) &&
                xe.Attributes[XmlAttributeNames.KeyAttribute].Value.Equals(outSrc)
             )
            {
                count++;
            }
        }
        doc = null;
        return count;
    }
    /// <summary>
    /// Returns the earliest timestamp among PT or XF entries for the given number. If none match,
    /// the parsed starting value comes back unchanged, so callers must treat that value as "no
    /// entry".
    /// </summary>
    internal static DateTime GetEarliestDate(int edition)
    {
        XmlDocument doc = LoadDocument();
        XmlNodeList nlist1 = doc.GetElementsByTagName(StringResources.LookupString(1782616214));
        DateTime dt = DateTime.Parse(StringResources.LookupString(1782621122));
        foreach (XmlElement xe in nlist1)
        {
            string code = xe.Attributes[XmlAttributeNames.KindAttribute].Value;
            if (code.Equals(ActivityKind.PT) || code.Equals(ActivityKind.XF))
            {
                if (xe.Attributes[XmlAttributeNames.NumberAttribute].Value.Equals(edition.ToString()))
                {
                    DateTime tmpDt = ParseTime(xe.Attributes[XmlAttributeNames.TimestampAttribute].Value);
                    if (dt > tmpDt)
                    {
                        dt = tmpDt;
                    }
                }
            }
        }
        doc = null;
        return dt;
    }
    /// <summary>
    /// A missing file yields an empty document; an existing one is decoded by FileCodec and parsed
    /// with no resolver, so external entities are not fetched.
    /// </summary>
    private static XmlDocument LoadDocument()
    {
        XmlDocument doc = null;
        if (!File.Exists(dataFilePath))
        {
            doc = new XmlDocument();
        }
        else
        {
            byte[] b = FileCodec.ReadDecodedFile(dataFilePath);
            String s = Encoding.UTF8.GetString(b);
            XmlTextReader xmlreader = new XmlTextReader(new StringReader(s));//将密文字符串解密为明文字符串，再写入xml
            xmlreader.Normalization = false;
            xmlreader.XmlResolver = null;

            doc = PatchXmlCodec.ReadDocument(xmlreader);

        }
        return doc;
    }

    /// <summary>
    /// Same as AppendLogEntry, except the number goes into the days attribute and no code attribute
    /// is written.
    /// </summary>
    internal static void AppendRecord(String eve, int edition, String outSrc)
    {
        XmlTextWriter writer = null;
        MemoryStream mstream = new MemoryStream();

        try
        {
            XmlDocument doc = LoadDocument();
            XmlNodeList nlist = doc.GetElementsByTagName(StringResources.LookupString(1782621111));

            XmlElement parent = null;
            if (nlist.Count == 0)
            {
                XmlComment xmlComm = doc.CreateComment(StringResources.LookupString(1782621093));
                XmlElement xmlDocRoot = doc.DocumentElement;
                doc.InsertBefore(xmlComm, xmlDocRoot);

                parent = doc.CreateElement(StringResources.LookupString(1782621111));
                doc.AppendChild(parent);
            }
            else
            {
                parent = (XmlElement)nlist[0];
            }

            XmlElement xmle = doc.CreateElement(StringResources.LookupString(1782616214));
            xmle.SetAttribute(XmlAttributeNames.KindAttribute, eve);
            xmle.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());
            xmle.SetAttribute(XmlAttributeNames.KeyAttribute, outSrc);
            xmle.SetAttribute(XmlAttributeNames.DaysAttribute, edition.ToString());
            parent.AppendChild(xmle);

            writer = new XmlTextWriter(mstream, new System.Text.UTF8Encoding(false));
            writer.Formatting = Formatting.Indented;
            doc.Save(writer);

            lock (_lockFw)
            {
                FileCodec.WriteDecodedFile(mstream.ToArray(), dataFilePath);
            }
        }
        catch (Exception exp)
        {
            Logger.LogError(StringResources.LookupString(1782701141), exp);
            MessageBox.Show(StringResources.LookupString(1782668596) + exp.Message);
        }
    }

    /// <summary>
    /// Keeps a single DailyCount entry. On the same day of the year, count += edition; on any other
    /// day it resets to edition with a fresh timestamp and key. For example, 3 then 2 on one day
    /// gives 5, and 2 the next day gives 2.
    /// </summary>
    internal static void UpdateOrAddRecord(int edition, string outSrc)
    {
        // A null key becomes empty so that SetAttribute always stores a value.
        if (outSrc == null)
        {
            outSrc = string.Empty;
        }
        XmlDocument doc = LoadDocument();
        XmlNodeList nlist = doc.GetElementsByTagName(StringResources.LookupString(1782621111));
        XmlElement parent = null;
        if (nlist.Count == 0)
        {
            XmlComment xmlComm = doc.CreateComment(StringResources.LookupString(1782621093));
            XmlElement xmlDocRoot = doc.DocumentElement;
            doc.InsertBefore(xmlComm, xmlDocRoot);

            parent = doc.CreateElement(StringResources.LookupString(1782621111));
            doc.AppendChild(parent);
        }
        else
        {
            parent = (XmlElement)nlist[0];
        }
        MemoryStream mstream = new MemoryStream();

        bool exist = false;
        XmlNodeList nlist1 = doc.GetElementsByTagName(StringResources.LookupString(1782616214));
        foreach (XmlElement xe in nlist1)
        {
            if (xe.Attributes.Count != 0)
            {
                string loginKey = xe.Attributes[XmlAttributeNames.KindAttribute].Value;
                if (loginKey.Equals(ActivityKind.DailyCount))
                {
                    DateTime dt = ParseTime(xe.Attributes[XmlAttributeNames.TimestampAttribute].Value);

                    // Only DayOfYear is compared, so the same day in a different year counts as
                    // today.
                    if (dt.DayOfYear == DateTime.Now.DayOfYear)
                    {
                        // Parsed as long for the sum, while GetTodayCount reads it back with
                        // int.Parse, which throws once the value exceeds int.MaxValue.
                        long remainder = long.Parse(xe.Attributes[XmlAttributeNames.CountAttribute].Value);
                        remainder = remainder + edition;

                        xe.Attributes[XmlAttributeNames.CountAttribute].Value = remainder.ToString();

                    }
                    else
                    {
                        xe.Attributes[XmlAttributeNames.TimestampAttribute].Value = DateTime.Now.ToLocalTime().ToString();

                        xe.Attributes[XmlAttributeNames.CountAttribute].Value = edition.ToString();
                        xe.Attributes[XmlAttributeNames.KeyAttribute].Value = outSrc;
                    }

                    exist = true;
                    // Only the first DailyCount entry is updated; any later duplicates are left
                    // untouched.
                    break;
                }
            }
        }
        XmlTextWriter writer = null;
        if (!exist)
        {
            XmlElement xmlele = doc.CreateElement(StringResources.LookupString(1782616214));

            xmlele.SetAttribute(XmlAttributeNames.KindAttribute, ActivityKind.DailyCount);
            xmlele.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());

            xmlele.SetAttribute(XmlAttributeNames.KeyAttribute, outSrc);

            xmlele.SetAttribute(XmlAttributeNames.CountAttribute, edition.ToString());
            parent.AppendChild(xmlele);
        }

        writer = new XmlTextWriter(mstream, new System.Text.UTF8Encoding(false));
        writer.Formatting = Formatting.Indented;
        doc.Save(writer);

        lock (_lockFw)
        {
            FileCodec.WriteDecodedFile(mstream.ToArray(), dataFilePath);
        }

        doc = null;
    }

    /// <summary>
    /// True when an entry with a matching number and key has any of the registered kinds. Missing
    /// number or key attributes are tolerated, but a missing kind attribute throws.
    /// </summary>
    internal static bool IsRegistered(int edition, string outSrc)
    {
        XmlDocument doc = LoadDocument();

        XmlNodeList nlist1 = doc.GetElementsByTagName(StringResources.LookupString(1782616214));
        foreach (XmlElement xe in nlist1)
        {
            string loginKey = xe.Attributes[XmlAttributeNames.KindAttribute].Value;
            XmlAttribute xa1 = xe.Attributes[XmlAttributeNames.NumberAttribute];
            XmlAttribute xa2 = xe.Attributes[XmlAttributeNames.KeyAttribute];
            if (xa1 != null && xa1.Value.Equals(edition.ToString()) &&
                xa2 != null && xa2.Value.Equals(outSrc))
            {
                if (loginKey.Equals(ActivityKind.PT) ||
                    loginKey.Equals(ActivityKind.PT_EXTRA) ||
                    loginKey.Equals(ActivityKind.PT_RECORD) ||
                    loginKey.Equals(ActivityKind.XF_RECORD) ||
                    loginKey.Equals(ActivityKind.YMB))
                {
                    return true;
                }
            }
        }
        doc = null;
        return false;
    }
    /// <summary>
    /// 获取符合条件的次数配置数量
    /// </summary>
    /// <returns></returns>
    internal static int GetTodayCount()
    {
        XmlDocument doc = LoadDocument();

        XmlNodeList nlist = doc.GetElementsByTagName(StringResources.LookupString(1782616214));
        string code;

        foreach (XmlElement ele in nlist)
        {
            code = ele.Attributes[XmlAttributeNames.KindAttribute].Value;
            if (code.Equals(ActivityKind.DailyCount))
            {
                DateTime dt = ParseTime(ele.Attributes[XmlAttributeNames.TimestampAttribute].Value);
                if (dt.DayOfYear == DateTime.Now.DayOfYear)
                {
                    return int.Parse(ele.Attributes[XmlAttributeNames.CountAttribute].Value);
                }
                return 0;
            }
        }

        doc = null;
        return 0;
    }

    /// <summary>
    /// Sends the machine serial to the web service at most once per day of the year, or again when
    /// the serial changes. The serial and timestamp are only updated after a successful call.
    /// </summary>
    internal static void SyncRegistration()
    {
        XmlDocument doc = LoadDocument();
        XmlNodeList nlist = doc.GetElementsByTagName(StringResources.LookupString(1782621111));

        XmlElement parent = null;
        if (nlist.Count == 0)
        {
            XmlComment xmlComm = doc.CreateComment(StringResources.LookupString(1782621093));
            XmlElement xmlDocRoot = doc.DocumentElement;
            doc.InsertBefore(xmlComm, xmlDocRoot);

            parent = doc.CreateElement(StringResources.LookupString(1782621111));
            doc.AppendChild(parent);
        }
        else
        {
            parent = (XmlElement)nlist[0];
        }
        MemoryStream mstream = new MemoryStream();

        bool exist = false;
        XmlNodeList nlist1 = doc.GetElementsByTagName(StringResources.LookupString(1782616214));
        foreach (XmlElement xe in nlist1)
        {
            if (xe.Attributes.Count != 0)
            {
                string loginKey = xe.Attributes[XmlAttributeNames.KindAttribute].Value;
                if (loginKey.Equals(ActivityKind.SerialSync))
                {
                    exist = true;

                    String starttime = xe.Attributes[XmlAttributeNames.SerialAttribute].Value;
                    DateTime dt = ParseTime(xe.Attributes[XmlAttributeNames.TimestampAttribute].Value);
                    int day = dt.DayOfYear;
                    int now = DateTime.Now.DayOfYear;
                    // An empty stored serial means the previous registration failed, so
                    // registration is retried immediately regardless of the date.
                    if (starttime.Length > 0)
                    {
                        string dw = FileCopier.GetSerialNumber();
                        // When the serial lacks this marker, only the date is checked and the
                        // stored serial is never updated.
                        if (dw.IndexOf(StringResources.LookupString(1782624730)) < 0)
                        {//更新注册时间概要表
                            if (day != now)
                            {
                                try
                                {
                                    AudioText.OtherService.OtherWS sr = new AudioText.OtherService.OtherWS();
                                    sr.CookieContainer = AppState.cookieJar;
                                    sr.RegisterSN(dw);

                                    xe.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());
                                    break;

                                }
                                catch (System.Web.Services.Protocols.SoapException sex)
                                {
                                    LogWriter.WriteLog(StringResources.LookupString(1782620979) + sex.Message);
                                    break;
                                }

                            }
                            // Returning here skips the save, so the timestamp set inside the try
                            // above is only written when the loop exits via break.
                            return;
                        }
                        else
                        {
                            if (starttime.Equals(dw) && day == now)
                            {
                                return;
                            }
                            else
                            {
                                try
                                {
                                    AudioText.OtherService.OtherWS sr = new AudioText.OtherService.OtherWS();
                                    sr.CookieContainer = AppState.cookieJar;
                                    sr.RegisterSN(dw);

                                    xe.Attributes[XmlAttributeNames.SerialAttribute].Value = dw;
                                    xe.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());

                                }
                                catch (System.Web.Services.Protocols.SoapException sex)
                                {
                                    LogWriter.WriteLog(StringResources.LookupString(1782620979) + sex.Message);
                                }


                                break;

                            }

                        }

                    }
                    else
                    {
                        string sn = FileCopier.GetSerialNumber();
                        try
                        {
                            AudioText.OtherService.OtherWS sr = new AudioText.OtherService.OtherWS();
                            sr.CookieContainer = AppState.cookieJar;
                            sr.RegisterSN(sn);

                            xe.Attributes[XmlAttributeNames.SerialAttribute].Value = sn;
                            xe.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());
                        }
                        catch (System.Web.Services.Protocols.SoapException sex)
                        {
                            LogWriter.WriteLog(StringResources.LookupString(1782620979) + sex.Message);
                        }
                        break;
                    }


                }
            }
        }
        XmlTextWriter writer = null;
        // No SerialSync entry exists yet, so one is created and the file is written even if the
        // service call fails.
        if (!exist)
        {
            string ss = FileCopier.GetSerialNumber();

            XmlElement xmlele = doc.CreateElement(StringResources.LookupString(1782616214));

            xmlele.SetAttribute(XmlAttributeNames.KindAttribute, ActivityKind.SerialSync);
            xmlele.SetAttribute(XmlAttributeNames.TimestampAttribute, DateTime.Now.ToLocalTime().ToString());

            try
            {
                AudioText.OtherService.OtherWS sr = new AudioText.OtherService.OtherWS();
                sr.CookieContainer = AppState.cookieJar;
                sr.RegisterSN(ss);

                xmlele.SetAttribute(XmlAttributeNames.SerialAttribute, ss);
            }
            catch (System.Web.Services.Protocols.SoapException sex)
            {
                xmlele.SetAttribute(XmlAttributeNames.SerialAttribute, string.Empty);
                LogWriter.WriteLog(StringResources.LookupString(1782620979) + sex.Message);
            }

            // This overwrites the attribute set in both branches above, so the stored serial is
            // the current serial whether or not registration succeeded.
            xmlele.SetAttribute(XmlAttributeNames.SerialAttribute, FileCopier.GetSerialNumber());

            parent.AppendChild(xmlele);
        }

        writer = new XmlTextWriter(mstream, new System.Text.UTF8Encoding(false));
        writer.Formatting = Formatting.Indented;
        doc.Save(writer);

        lock (_lockFw)
        {
            FileCodec.WriteDecodedFile(mstream.ToArray(), dataFilePath);
        }

        doc = null;
    }

    /// <summary>
    /// Drops one trailing marker character before parsing; any unparsable text throws
    /// FormatException to the caller.
    /// </summary>
    private static DateTime ParseTime(String time)
    {
        string dtStr = time;
        if (dtStr.EndsWith(StringResources.LookupString(1782698367)))
        {
            dtStr = dtStr.Substring(0, dtStr.Length - 1);
        }
        return DateTime.Parse(dtStr);
    }
}
