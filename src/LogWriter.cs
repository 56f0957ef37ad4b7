using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;

/// <summary>
/// Static class for accessing the log file.
/// </summary>
internal sealed class LogWriter
{
	//a static counter for purging the log file.
	static int writeCount = 0;
	
	//log lock.
	static object logLock = new object();

    public static void WriteLog(string message)
    {
        StringBuilder logEntry;
        //get the current time
        DateTime now = DateTime.Now;

        logEntry = new StringBuilder(now.ToString());

        //add in the thread name of the thread that logged the error
		logEntry.Append(" ").Append(System.Threading.Thread.CurrentThread.Name).Append(" ");

        //add the error message.
        logEntry.Append(message);
        logEntry.Append(Environment.NewLine);

        //default path to the log file
        string path = System.IO.Path.Combine(Application.LocalUserAppDataPath, "avtMaker.log");

        //lock the log file so it gets written to only one at at time
        lock (logLock)
        {
			writeCount++;
			//periodically check the log file and delete it if it is greater than about 2M
			if((writeCount % 5) == 1 && File.Exists(path))
			{
			    FileInfo info = new FileInfo(path);
				// The limit is in bytes. The whole log is deleted rather than trimmed.
				if(info.Length > 2048288L)
				{
				    File.Delete(path);
				}
			}
            // The append stays inside the lock so the delete and the write cannot interleave
            // between threads.
            File.AppendAllText(path, logEntry.ToString());
        }
        //now release the lock
    } //end WriteLog

	
}
