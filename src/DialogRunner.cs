using System;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Displays a wait form while a callback runs on a background thread
/// </summary>
internal sealed class DialogRunner
{
    /// <summary>
    /// Callback that receives the display time and the wait form
    /// </summary>
    internal delegate void DialogCallback(int time, WaitDialog dialog);
    /// <summary>
    /// Callback run on the background thread
    /// </summary>
    private DialogCallback callback;
    /// <summary>
    /// Display time
    /// </summary>
    private int displayTime;
    /// <summary>
    /// Display form
    /// </summary>
    private WaitDialog waitDialog;
    /// <summary>
    /// Constructor
    /// </summary>
    internal DialogRunner(int time)
    {
        displayTime = time;
    }
    /// <summary>
    /// Create and display form
    /// </summary>
    internal void ShowDialog(DialogCallback handler)
    {
        // Using += means a second call on the same runner invokes both handlers on the new thread.
        callback += new DialogCallback(handler.Invoke);
        waitDialog = new WaitDialog();
        // The thread starts before the modal call so the callback runs while the wait form is
        // shown; the callback must close the form, or this call never returns.
        Thread thread = new Thread(new ThreadStart(RunCallback));
        // Background thread so a running callback does not keep the process alive at exit.
        thread.IsBackground = true;
        thread.Name = StringResources.LookupString(1782602677);
        thread.Start();
        waitDialog.ShowDialog();
        return;
    }
    /// <summary>
    /// Display thread execution body
    /// </summary>
    private void RunCallback()
    {
        if (waitDialog == null)
        {
            throw new NullReferenceException(StringResources.LookupString(1782602654));
        }
        // Runs off the UI thread; the callback must marshal any access to the wait form.
        callback(displayTime, waitDialog);
    }
}
