/*
 * Handles the user-facing steps around fetching a resource file: logging in, choosing a download
 * address and deciding whether a download is needed at all. Login results go into shared
 * application state and the main form title; a needed download is queued on the main form and its
 * download tab is shown.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

internal sealed class ResourceInstaller
{
  /// <summary>
  /// Succeeds only when the dialog is confirmed and reports authentication; only then are user
  /// name, login flag and window title set.
  /// </summary>
  internal static bool ShowSettingsDialog(MainForm form)
  {
    LoginDialog dialog = new LoginDialog(form);
    if (dialog.ShowDialog() == DialogResult.OK && dialog.IsAuthenticated())
    {
      AppState.userAgent = dialog.GetUserName();
      AppState.isLoggedIn = true;
      form.Text = AppState.userAgent + StringResources.LookupString(1782618190);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returns the first entered address whose path extension matches fileName's, ignoring case, and
  /// which opens without error. An empty entry returns the empty string, as does a scheme outside
  /// the two accepted ones.
  /// </summary>
  internal static string PromptDownloadUrl(string fileName, string url)
  {
    string extension = Path.GetExtension(fileName).ToLower();
    if (url == null || url.Length == 0)
    {
      url = StringResources.LookupString(1782699508);
    }
    Stream stream = null;
    while (true)
    {
      url = TextInputDialog.ShowInputDialog(StringResources.LookupString(1782619049), StringResources.LookupString(1782699371), url);
      if (url.Length == 0)
      {
        break;
      }
      WebClient client = new WebClient();
      try
      {
        try
        {
          Uri uri = new Uri(url);
          if (!Path.GetExtension(uri.LocalPath).ToLower().Equals(extension))
          {
            MessageBox.Show(StringResources.LookupString(1782619100));
            // continue still runs the finally block, so the client is disposed on every pass.
            continue;
          }
          if (!uri.Scheme.Equals(StringResources.LookupString(1782658043)) && !uri.Scheme.Equals(StringResources.LookupString(1782657934)))
          {
            MessageBox.Show(StringResources.LookupString(1782618898));
            return string.Empty;
          }
          // The stream is opened only to show the address can be reached; the finally block closes
          // it.
          stream = client.OpenRead(uri);
        }
        catch (Exception ex)
        {
          MessageBox.Show(StringResources.LookupString(1782618999) + ex.Message);
          continue;
        }
      }
      finally
      {
        try
        {
          if (stream != null)
          {
            stream.Close();
          }
        }
        catch (Exception) { }
        try
        {
          client.Dispose();
        }
        catch (Exception) { }
      }
      break;
    }
    return url;
  }

  /// <summary>
  /// Stops early when the score panel refuses the replacement or TryAddLogEntry returns true.
  /// </summary>
  internal static void InstallFile(string fileName, string fileHash, MainForm form, int minimum, int itemIndex, double score, string label)
  {
    bool needsDownload = true;
    if (!form.GetScorePanel().CanReplace(minimum, itemIndex, score))
    {
      MessageBox.Show(StringResources.LookupString(1782618776));
      return;
    }
    if (form.TryAddLogEntry(label, itemIndex))
    {
      MessageBox.Show(StringResources.LookupString(1782618673));
      return;
    }
    string localPath = AppState.appDataDirectory + StringResources.LookupString(1782701590) + Path.GetFileName(fileName);
    // A cached copy whose hash differs from fileHash is deleted and fetched again; a matching one
    // needs no download.
    if (File.Exists(localPath))
    {
      string localHash = HashHelper.ComputeFileHash(localPath);
      if (!fileHash.Equals(localHash))
      {
        File.Delete(localPath);
        needsDownload = true;
      }
      else
      {
        needsDownload = false;
      }
    }
    else
    {
      needsDownload = true;
    }
    string installedPath = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + Path.GetFileNameWithoutExtension(fileName) + StringResources.LookupString(1782700739);
    // An existing installed file skips the download whatever the cache check found.
    if (File.Exists(installedPath))
    {
      needsDownload = false;
    }
    if (needsDownload)
    {
      int todayCount = UsageLog.GetTodayCount();
      // Past this daily count from UsageLog the download is refused.
      if (todayCount > 12582912)
      {
        MessageBox.Show(StringResources.LookupString(1782618635));
        return;
      }
      // The download is not done here: the entry is queued on the form and the download tab is
      // shown.
      form.AddLogEntry(fileName, fileHash, label, itemIndex);
      form.SelectTab(ViewState.Download);
      return;
    }
    MessageBox.Show(StringResources.LookupString(1782617519));
  }
}
