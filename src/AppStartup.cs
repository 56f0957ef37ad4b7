using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

internal static partial class AppStartup
{
  private static bool running;

  internal static bool IsRunning()
  {
    return running;
  }

  /// <summary>
  /// The main entry point for the application.
  /// </summary>
  [STAThread]
  internal static void Main(string[] args)
  {
    // The outer catch turns any startup failure, including one from the form's message loop, into
    // a log entry and a stop dialog instead of an unhandled crash.
    try
    {
      // We permit a single instance only.
      using (Mutex mut = new Mutex(false, StringResources.LookupString(1782666754)))
      {
        // A zero timeout means a second instance never waits; it brings the running window forward
        // and exits while the first instance still holds the mutex.
        if (!mut.WaitOne(0))
        {
          int hWnd;
          hWnd = (int)NativeMethods.FindWindow(StringResources.LookupString(1782617386));
          // FindWindow yields zero when no window matches, so the message and activation only
          // happen if the first instance already has a window.
          if (hWnd > 0)
          {
            MessageBox.Show(StringResources.LookupString(1782617371));
            NativeMethods.ShowWindow(hWnd, WindowMessage.ShowNormal);
            NativeMethods.SetForegroundWindow(hWnd);
          }
          return;
        }
        if (args.Length > 0)
        {
          LogWriter.WriteLog(StringResources.LookupString(1782617441) + args[0]);
        }
        LogWriter.WriteLog(StringResources.LookupString(1782617437) + Path.GetDirectoryName(Application.LocalUserAppDataPath));
        try
        {
          // We ignore all exceptions because we can anyway run without this component.
          AppState.settings = AppSettings.Load();
        }
        catch (Exception) { }

        int launchCount = UsageCounter.GetCount();
        // From the fourth counted launch on, the app shows a notice and an exit survey and never
        // builds the main form.
        if (launchCount >= 4)
        {
          string s = StringResources.LookupString(1782617422);
          s += StringResources.LookupString(1782617222);
          MessageBox.Show(s);
          ExitSurvey survey = new ExitSurvey();
          survey.SetReason(StringResources.LookupString(1782698470));
          survey.ShowDialog();
          return;
        }
        MainForm fm = new MainForm();
        if (args.Length > 0)
        {
          fm.SetStartupFile(args[0]);
        }
        // An Application.Exit made while the form was built (a failed database load) does nothing
        // before a message loop runs; handling the pending messages here keeps Mono, which posts
        // it as a quit message, from ending the next loop with it.
        Application.DoEvents();
        // Mono counts no user as interactive, so an exception in a window's message handling
        // would end the program; this shows the dialog that Windows shows for it instead.
        Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
        {
          if (new ThreadExceptionDialog(e.Exception).ShowDialog() == DialogResult.Abort)
          {
            Application.Exit();
          }
        };
        // The worker starts before Application.Run so it is already running when the message loop
        // begins.
        StartBackgroundThread();
        Application.Run(fm);
      }
    }
    catch (Exception e)
    {
      Logger.LogException(StringResources.LookupString(1782617136), e);
      MessageBox.Show(e.Message + StringResources.LookupString(1782617114) + e.StackTrace, StringResources.LookupString(1782617136), MessageBoxButtons.OK, MessageBoxIcon.Stop);
    }
  }

  internal static void StartBackgroundThread()
  {
    ThreadHost host = new ThreadHost();
    AppState.worker = new Thread(new ThreadStart(host.Run));
    // As a background thread it does not keep the process alive once the main form closes.
    AppState.worker.IsBackground = true;
    AppState.worker.Start();
  }

  private sealed partial class ThreadHost
  {
  }
}
