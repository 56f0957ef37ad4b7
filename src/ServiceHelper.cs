/*
 * Wraps calls to a remote file web service and to a plain HTTP endpoint, sharing the session
 * through AppState: the cookie container, the login flag, the selected index and the base address.
 * CancelServiceLock checks login and selection before releasing a lock. FindMissingFileNodes
 * downloads a table list and keeps the entries that have no matching local file.
 * UploadFileToService packs the chosen file into an archive, renames it to its computed hash,
 * checks its size, sends it by one of two service calls and deletes it. The remaining helpers copy
 * a service record into AppState, log cookies and start a browser process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using AudioText;

/// <summary>
/// 网络交互
/// </summary>
internal sealed class ServiceHelper
{
    /// <summary>
    /// 初始化
    /// </summary>
    public ServiceHelper() { }

    /// <summary>
    /// 取消锁定异题号
    /// </summary>
    /// <param name="number">异题号.</param>
    /// <param name="isShow">是否显示对话框</param>
    internal static void CancelServiceLock(int number, bool isShow)
    {
        // Login is checked before the selection. Each failing check shows a dialog only when
        // isShow is set but always throws ServiceException, so callers must catch it even when no
        // dialog is wanted.
        if (!AppState.isLoggedIn)
        {
            if (isShow)
            {
                MessageBox.Show(StringResources.LookupString(1782692291));
            }
            throw new ServiceException(StringResources.LookupString(1782692139));
        }

        if (AppState.selectedIndex < 0)
        {
            if (isShow)
            {
                MessageBox.Show(StringResources.LookupString(1782692124));
            }
            throw new ServiceException(StringResources.LookupString(1782692101));
        }

        // A new proxy is built for each call and given AppState.cookieJar, so the request carries
        // the cookies held there.
        AudioText.FileService.FileService fileService = new AudioText.FileService.FileService();
        fileService.CookieContainer = AppState.cookieJar;
        fileService.CancelLock(number);
    }
    /// <summary>
    /// 获取本地还没有的数据库集合
    /// </summary>
    /// <returns>可用数据库集合</returns>
    internal static List<XmlNode> FindMissingFileNodes()
    {
        // The base address comes from AppState.logFileName and has the service path appended.
        string url = AppState.logFileName + "/service/MaterialResource.asmx/GetDatabaseSource";
        HttpWebResponse response = null;
        Stream stream = null;
        try
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            response = (HttpWebResponse)request.GetResponse();
            stream = response.GetResponseStream();
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            // Every "Table" element must carry an agmhid attribute; if it is absent, reading Value
            // throws and the exception leaves the method.
            XmlNodeList list = doc.GetElementsByTagName("Table");
            List<XmlNode> result = new List<XmlNode>(3);
            foreach (XmlNode element in list)
            {
                // The local name is the parent directory of LocalUserAppDataPath joined with the
                // attribute value, and an existing file means the entry is already present.
                string fileName = System.IO.Path.GetDirectoryName(Application.LocalUserAppDataPath)
                    + @"\" + element.Attributes["agmhid"].Value;

                if (!System.IO.File.Exists(fileName))
                {
                    result.Add(element);
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // Closing is done in finally with close errors swallowed, so a failed close cannot
            // replace the result or the exception already in flight.
            if (stream != null)
            {
                try { stream.Close(); }
                catch (Exception) { }
            }

            if(response != null)
            {
                try { response.Close(); }
                catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// 打开指定的IE窗口根据窗口参数.
    /// </summary>
    /// <param name="window">参数</param>
    internal static void LaunchExternalProcess(string window)
    {
        try
        {
            Process proc = new Process();
            // The executable name is resolved when the process starts, and the window text is
            // passed unchanged as its command line. Any failure is logged and reported in a dialog
            // rather than thrown.
            proc.StartInfo.FileName = "IExplore";
            proc.StartInfo.Arguments = window;
            proc.Start();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog(ex.Message + "\r\n堆栈: " + ex.StackTrace);
            MessageBox.Show("打开"  + window + "窗口错误, 请复制该窗口的网址手动地址栏地址提交.");
        }
    }

    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="filepath">文件路径</param>
    /// <param name="start">开始</param>
    /// <param name="end">结束</param>
    /// <param name="need">需求</param>
    /// <param name="level">等级</param>
    /// <param name="normal">标准</param>
    /// <param name="introduction">简介</param>
    /// <param name="isUploadMP3">是否上传mp3</param>
    /// <param name="accent">口音</param>
    /// <param name="major">专业</param>
    /// <param name="grade">学历</param>
    /// <param name="needHelp">点读样题</param>
    /// <param name="isSilent">是否倾听模式</param>
    /// <returns>上传成功返回true</returns>
    internal static bool UploadFileToService(string filepath, int start, int end, int need, int level,
        float normal, string introduction, bool isUploadMP3, int accent, int major, int grade,
        int needHelp, bool isSilent)
    {
        string renameFile = string.Empty;

        // Both checks run before any file work, report through ShowMessage (which honours
        // isSilent) and return false; a file name of 121 characters or more is rejected.
        if (end < 0)
        {
            ExportTask.ShowMessage("请设置要索引的单词名称,起始位置.", isSilent);
            return false;
        }

        if (Path.GetFileName(filepath).Length > 120)
        {
            ExportTask.ShowMessage("所选文件名太长(" + Path.GetFileName(filepath) + "字符.)为了数据库保护,文件名的长度不得大于120个字符!", isSilent);
            return false;
        }

        string ret = Path.GetFileNameWithoutExtension(filepath);
        // The archive is written in AppState.appDataDirectory under the source's base name with a
        // .wav extension.
        string wavfilepath = AppState.appDataDirectory + @"\" + ret + ".wav";

        try
        {
            string[] files;

            // With isUploadMP3, the file at AppState.sourceOrigin is packed alongside the selected
            // file.
            if (isUploadMP3)
            {
                files = new string[] { filepath, AppState.sourceOrigin };
            }
            else
            {
                files = new string[] { filepath };
            }
            ZipHelper.CreateZipArchiveToPath(wavfilepath, files);

            if (File.Exists(wavfilepath))
            {
                // The hash is computed before the size check. 6291456 bytes is 6 × 1024 × 1024, so
                // anything over 6 MiB is refused.
                renameFile = HashHelper.ComputeFileHash(wavfilepath);
                FileInfo fi = new System.IO.FileInfo(wavfilepath);
                if (fi.Length > 6291456L)
                {
                    ExportTask.ShowMessage("你选择的文件比较大需要较长时间上传,建议你分开上传为多个索引片断到数据库中.\r\n", isSilent);
                    return false;
                }
                fi = null;
                string tempName = AppState.appDataDirectory + @"\" + renameFile + ".wav";

                // After the move, wavfilepath names the hash-named file, which is what is sent and
                // later deleted. File.Move throws if that name already exists, and the catch below
                // turns that into a false return.
                File.Move(wavfilepath, tempName);
                wavfilepath = tempName;
            }
            else
            {
                ExportTask.ShowMessage("格式转换不成功! 执行音频格式转换请检查硬盘空间是否足够.", isSilent);
                return false;
            }
        }
        catch (Exception ex)
        {
            // Any failure while packing, hashing or moving is logged with its stack trace, shown
            // through ShowError and returned as false.
            Logger.LogError(@"发生异常的函数:ServiceHelper.UploadFileToService", ex.StackTrace);
            ExportTask.ShowError(ex, isSilent);
            return false;
        }

        if (isUploadMP3)
        {
            try
            {
                using (AudioText.FileService.FileService fileService = new AudioText.FileService.FileService())
                {
                    // 1800000 ms is 30 minutes for this path, against 60000 ms, one minute, for
                    // the other path.
                    fileService.Timeout = 1800000;
                    fileService.CookieContainer = AppState.cookieJar;
                    // Only SoapException is caught around these calls; any other exception, such
                    // as a failed file read, propagates to the caller.
                    fileService.InsertFile(File.ReadAllBytes(wavfilepath), Path.GetFileName(wavfilepath), end, need,
                        start, renameFile, introduction, major, grade, needHelp, ret);
                    string name = Path.GetFileName(filepath);
                    // The MP3 is uploaded under a name taken from PackageVersion.Parse of the
                    // original file name, not the hash name.
                    PackageVersion x = PackageVersion.Parse(name);
                    //上传Mp3文件
                    fileService.UploadMp3(File.ReadAllBytes(AppState.sourceOrigin), x.GetName(), end);
                }

                if (!isSilent)
                {
                    MessageBox.Show("资料添加成功.");
                }
            }
            catch (SoapException ex)
            {
                ExportTask.ShowMessage("发生异常的函数:ServiceHelper.UploadFileToService\r\n资料添加不成功." + ex.Message, isSilent);
                // On a SOAP failure the local archive is deleted before returning false.
                File.Delete(wavfilepath);
                return false;
            }
        }
        else
        {
            try
            {
                AudioText.FileService.FileService fileService = new AudioText.FileService.FileService();
                fileService.Timeout = 60000;
                fileService.CookieContainer = AppState.cookieJar;

                LogWriter.WriteLog("还没有将MP3上传");
                // This path sends level, normal and accent, where the MP3 path sends need,
                // introduction, major, grade and needHelp.
                fileService.updateFileWithVersion(File.ReadAllBytes(wavfilepath), Path.GetFileName(wavfilepath), end, start, renameFile,
                    level, normal, accent);
                // This success message shows only when not silent.
                if (!isSilent)
                {
                    MessageBox.Show("资料添加成功.");
                }
            }
            catch (SoapException ex)
            {
                ExportTask.ShowMessage("发生异常的函数:ServiceHelper.UploadFileToService\r\n资料添加不成功." + ex.Message, isSilent);
                File.Delete(wavfilepath);
                return false;
            }
        }
        // Both successful paths end here, deleting the archive and returning true.
        File.Delete(wavfilepath);
        return true;
    }

    /// <summary>
    /// 将网站的CookieContainer里的Cookie写入日志.
    /// </summary>
    /// <param name="cc">使用WebService.CookieContainer</param>
    internal static void LogCookies(CookieContainer cc)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("*************** CookiesState **************");
        // Only the cookies the container would send to the OtherWS address are listed; the proxy
        // is created just to read its Url.
        Uri temp = new Uri(new AudioText.OtherService.OtherWS().Url);
        foreach (Cookie item in cc.GetCookies(temp))
        {
            // Each cookie is written on its own line, with its name, domain, port, path,
            // timestamp, expired flag and expiry separated by the same looked-up separator text.
            sb.Append("\r\n\tName ").Append(item.Name).Append(StringResources.LookupString(1782702016)).Append(item.Domain).Append(StringResources.LookupString(1782702016)).Append(item.Port);
            sb.Append(StringResources.LookupString(1782702016)).Append(item.Path).Append(StringResources.LookupString(1782702016));
            sb.Append(item.TimeStamp).Append(StringResources.LookupString(1782702016)).Append(item.Expired).Append(StringResources.LookupString(1782702016)).Append(item.Expires);
            sb.Append(Environment.NewLine);
        }
        LogWriter.WriteLog(sb.ToString());
    }

    /// <summary>
    /// 获取锁定的Web Service的查询项目
    /// </summary>
    /// <param name="index">要查询的编号</param>
    internal static void LoadSearchableFields(int index)
    {
        try
        {
            AudioText.FileService.FileService fileService = new AudioText.FileService.FileService();
            fileService.CookieContainer = AppState.cookieJar;
            // The record fetched is the one at AppState.selectedIndex.
            AudioText.FileService.AGMHIntroduction info = fileService.GetSearchableFields(AppState.selectedIndex);
            // The service fields land in AppState fields with different names: AccentID in
            // pendingCount, MajorID in versionStep, GradeID in zeroIndex and NeedHelpID in
            // baseVersion.
            AppState.pendingCount = info.AccentID;
            AppState.versionStep = info.MajorID;
            AppState.zeroIndex = info.GradeID;
            AppState.baseVersion = info.NeedHelpID;
            AppState.selectedValue = info.Introduction;
        }
        catch (SoapException ex)
        {
            // Only SOAP failures are wrapped in an ApplicationException that carries the service
            // message; other exceptions pass through unchanged.
            throw new System.ApplicationException("获取AGMHIntroduction时出错为: " + ex.Message);
        }
    }
}
