using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The program's error log: every entry goes to the log file through LogWriter.WriteLog.
/// </summary>
internal static class Logger
{
    internal const string CATASTROPHIC = "CATASTROPHIC";

    internal static void LogError(string message, object detail)
    {
        LogWriter.WriteLog("ERROR " + message + " " + detail);
    }

    internal static void LogException(string message, Exception exception)
    {
        LogError(message, exception);
    }

    internal static void Error(string message, object detail)
    {
        LogError(message, detail);
    }

    internal static void exception(string message, Exception exception)
    {
        LogError(message, exception);
    }

    internal static void StackTrace(string message, Exception exception)
    {
        LogError(message, exception == null ? null : exception.StackTrace);
    }

    internal static void Warn(string message, object detail)
    {
        LogWriter.WriteLog("WARN " + message + " " + detail);
    }

    internal static void Debug(string message, object detail)
    {
        LogWriter.WriteLog("DEBUG " + message + " " + detail);
    }

    internal static void Log(string category, object detail)
    {
        LogWriter.WriteLog(category + " " + detail);
    }

    internal static void logMessage(string message, object detail)
    {
        LogWriter.WriteLog(message + " " + detail);
    }

    /// <summary>
    /// Logs a message and shows it to the user.
    /// </summary>
    internal static void ShowMessage(string message, string caption)
    {
        LogWriter.WriteLog(caption + " " + message);
        MessageBox.Show(message, caption);
    }

    /// <summary>
    /// Files a report: its text goes to the log, and each attachment is saved beside the log file
    /// under its name.
    /// </summary>
    internal static void SendReport(string subject, string body, List<byte[]> data, List<string> names)
    {
        LogWriter.WriteLog("REPORT " + subject + " " + body);
        for (int i = 0; i < data.Count; i++)
        {
            string path = Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(names[i]));
            File.WriteAllBytes(path, data[i]);
            LogWriter.WriteLog("REPORT " + subject + " " + path);
        }
    }
}
