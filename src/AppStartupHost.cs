using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static partial class AppStartup
{
    private sealed partial class ThreadHost
    {
        /// <summary>
        /// The start-up task: asks the server for the latest desktop version and logs it beside
        /// this one. IsRunning is true while it runs.
        /// </summary>
        internal void Run()
        {
            running = true;
            try
            {
                using (AudioText.FileSL.FileSL service = new AudioText.FileSL.FileSL())
                    LogWriter.WriteLog("Latest desktop version " + service.GetLatestDesktopVersion() + ", running " + Application.ProductVersion);
            }
            catch (Exception e)
            {
                Logger.LogError("Version check", e);
            }
            finally
            {
                running = false;
            }
        }
    }
}

/// <summary>
/// Counts the program's launches for the user; the count lives, protected, in the user's
/// application data and only grows.
/// </summary>
internal static class UsageCounter
{
    private static readonly string CountFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "avtMaker", "launches.dat");

    /// <summary>
    /// Counts this launch and gives the number of launches so far, this one included.
    /// </summary>
    internal static int GetCount()
    {
        int count = 0;
        if (File.Exists(CountFile))
            int.TryParse(System.Text.Encoding.ASCII.GetString(FileIo.ReadProtectedFile(CountFile)), out count);
        count++;
        Directory.CreateDirectory(Path.GetDirectoryName(CountFile));
        FileIo.WriteProtectedFile(System.Text.Encoding.ASCII.GetBytes(count.ToString()), CountFile);
        return count;
    }
}

internal enum WindowMessage
{
    ShowNormal = 1
}

/// <summary>
/// The window functions of user32.dll the start uses to bring a running instance forward.
/// </summary>
internal static class NativeMethods
{
    [DllImport("user32.dll", EntryPoint = "FindWindow")]
    private static extern IntPtr FindWindow(string className, string windowName);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr window, int command);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(IntPtr window);

    /// <summary>
    /// The window with the given title, or zero.
    /// </summary>
    internal static IntPtr FindWindow(string windowName)
    {
        return FindWindow(null, windowName);
    }

    internal static bool ShowWindow(int window, WindowMessage command)
    {
        return ShowWindow(new IntPtr(window), (int)command);
    }

    internal static bool SetForegroundWindow(int window)
    {
        return SetForegroundWindow(new IntPtr(window));
    }
}
