/*
 * Builds lists of DownloadItem objects from saved segment files and adds new or existing downloads
 * to a list, starting each item's worker as soon as it is added. Each entry passes from
 * SegmentFile to a DownloadSession and then to a DownloadItem. A segment file whose Load returns
 * null is deleted from disk. Duplicates are found by comparing file names, ignoring case, against
 * each listed session's hidden path. SettingsAttribute is a separate attribute type holding four
 * settings through getters and setters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml.Serialization;
using System.Management;
using Microsoft.Win32;

using System.Resources;

/// <summary>
/// 通用函数库。
/// </summary>
internal sealed class DownloadTasks
{
    internal static List<DownloadItem> LoadDirectory(string movieFolder, int tsThreadCountLimit)
    {
        // When the folder does not exist, the method returns null rather than an empty list.
        if (System.IO.Directory.Exists(movieFolder))
        {
            // The looked-up string is used as the search pattern, so only matching files in the
            // top folder are loaded.
            string[] fileNames = System.IO.Directory.GetFiles(movieFolder, StringResources.LookupString(1782699304));
            List<DownloadItem> dfs = new List<DownloadItem>();
            foreach (string fileName in fileNames)
            {
                SegmentFile cf = SegmentFile.Load(fileName);
                // A null result is treated as a malformed segment file, which is deleted and
                // skipped instead of stopping the scan.
                if (cf == null)
                {
                    // 格式错误，自动删除。
                    File.Delete(fileName);
                }
                else
                {
                    DownloadSession tf = new DownloadSession(cf.GetName(), movieFolder, cf.GetLabel());
                    // Each loaded item receives tsThreadCountLimit, whereas both Add methods pass
                    // 1.
                    DownloadItem df = new DownloadItem(tf, tsThreadCountLimit);
                    df.SetManifest(cf);
                    dfs.Add(df);
                    // The worker is started right after the item is added to the list.
                    df.EnsureWorkerStarted();
                }
            }
            return dfs;
        }
        else
        {
            return null;
        }
    }

    internal static void AddNewFile(List<DownloadItem> downloadFiles, string filePath, string referer, string movieFolder)
    {
        foreach (DownloadItem df in downloadFiles)
        {
            // Only the file-name part is compared, ignoring case, so the same name in another
            // folder still counts as a duplicate and nothing is added.
            if (Path.GetFileName(filePath).ToLower().Equals(Path.GetFileName(df.GetOwner().GetHiddenPath()).ToLower()))
            {
                LogWriter.WriteLog(Path.GetFileName(df.GetOwner().GetHiddenPath()) + "已经在列表中。");
                return;
            }
        }

        {
            DownloadSession tf = new DownloadSession(filePath, movieFolder, referer);
            {
                DownloadItem df = new DownloadItem(tf, 1);
                downloadFiles.Add(df);
                LogWriter.WriteLog("自动开始下载 " + Path.GetFileName(df.GetOwner().GetHiddenPath()));
                df.EnsureWorkerStarted();
            }
        }
    }

    internal static void AddExistingFile(List<DownloadItem> downloadFiles, string filePath)
    {
        // An existing file that fails to load is deleted and nothing is added to the list.
        SegmentFile cf = SegmentFile.Load(filePath);
        if (cf == null)
        {
            File.Delete(filePath);
            return;
        }
        foreach (DownloadItem df in downloadFiles)
        {
            // The duplicate check uses the path stored in the segment file, not the path that was
            // passed in.
            if (Path.GetFileName(cf.GetFilePath()).ToLower().Equals(Path.GetFileName(df.GetOwner().GetHiddenPath()).ToLower()))
            {
                LogWriter.WriteLog(Path.GetFileName(df.GetOwner().GetHiddenPath()) + "已经在列表中。");
                return;
            }
        }

        {
            // The session folder comes from the segment file's own directory instead of a shared
            // movie folder.
            DownloadSession tf = new DownloadSession(cf.GetName(), System.IO.Path.GetDirectoryName(cf.GetFilePath()), cf.GetLabel());
            {
                DownloadItem df = new DownloadItem(tf, 1);
                df.SetManifest(cf);
                downloadFiles.Add(df);
                df.EnsureWorkerStarted();
            }
        }
    }
}

/// <summary>
/// The attribute is allowed on almost every target and several times per target, and derived types
/// do not inherit it.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
[ComVisible(true)]
internal sealed class SettingsAttribute : System.Attribute
{
    /// <summary>
    /// The defaults switch both flags and stripAfterBuild on and set the feature name to movies\.
    /// </summary>
    public SettingsAttribute()
    {
        this.includeMembers = true;
        this.includeTypes = true;
        this.featureName = @"movies\";
        this.stripAfterBuild = true;
    }

    public bool GetIncludeMembers()
    {
        return this.includeMembers;
    }

    public void SetIncludeMembers(bool value)
    {
        this.includeMembers = value;
    }

    public bool GetIncludeTypes()
    {
        return this.includeTypes;
    }

    public void SetIncludeTypes(bool value)
    {
        this.includeTypes = value;
    }

    public string GetFeatureName()
    {
        return this.featureName;
    }

    public void SetFeatureName(string value)
    {
        this.featureName = value;
    }

    public bool GetStripAfterBuild()
    {
        return this.stripAfterBuild;
    }

    public void SetStripAfterBuild(bool value)
    {
        this.stripAfterBuild = value;
    }
    private bool includeMembers;
    private bool includeTypes;
    private string featureName;
    private bool stripAfterBuild;
}
