using System;
using System.Net;
using System.IO;
using System.Windows.Forms;

#pragma warning disable 1591

/// <summary>
/// Called when a download has completed, with the path of the downloaded file.
/// </summary>
internal delegate void CompletionCallback(object sender, FileEntry e);

//
// FileDownloader
//
internal sealed class DownloadItem 
{    
  /// <summary>
  /// Lists downloaders and downloaderThreads are parallel: entry i of one always belongs with entry
  /// i of the other, so both are added and removed at the same index.
  /// </summary>
  private DownloadSession session;
  private System.Collections.Generic.List<RangeDownloader> downloaders;
  private bool stopRequested;
  private long startTicks;
  private long finishTicks;
  /// <summary>
  /// Bytes already saved in the manifest when the current pass began; the speed calculation
  /// subtracts them so only this session's bytes count.
  /// </summary>
  private int initialBytes;
  private SegmentFile manifest;
  private bool finished;
  private System.Threading.Thread controllerThread;
  private CompletionCallback completed;
  private System.Collections.Generic.List<System.Threading.Thread> downloaderThreads;
  private int monitorCycles;
  private int connectionCount = 1;
  /// <summary>
  /// -1 means the size is not known yet; GetTotalSize fetches it on first use.
  /// </summary>
  private int fileSize = -1;
  private string stateFileSuffix = ".ffa";

  //
  // Constructors
  // 
  internal DownloadItem(DownloadSession owner, int connections, string suffix)
  {
    session = owner;
    connectionCount = connections;
    this.downloaders = new System.Collections.Generic.List<RangeDownloader>(connectionCount);
    this.downloaderThreads = new System.Collections.Generic.List<System.Threading.Thread>(connectionCount);
    this.stateFileSuffix = suffix;
  }

  /// <summary>
  /// Without a suffix argument the state file keeps the default ".ffa" suffix.
  /// </summary>
  internal DownloadItem(DownloadSession owner, int connections)
  {
    session = owner;
    connectionCount = connections;
    this.downloaders = new System.Collections.Generic.List<RangeDownloader>(connectionCount);
    this.downloaderThreads = new System.Collections.Generic.List<System.Threading.Thread>(connectionCount);
  }

  //
  // Properties
  //
  [System.Runtime.CompilerServices.MethodImpl(
    System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  internal void AddCompletedHandler(CompletionCallback value) 
  {
    completed += value;
  }

  /// <summary>
  /// Synchronized locks on this instance, so adding and removing handlers cannot interleave.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(
    System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  internal void RemoveCompletedHandler(CompletionCallback value) 
  {
    completed -= value;
  }

  //
  // Methods
  //
  private bool SupportsRangeRequests()
  {
    // Probes with a 10-byte range request (bytes 10 to 19). A reply of exactly 10 bytes means the
    // server honours ranges. Any exception gives false, and ftp URLs always give false.
    System.Net.WebResponse resp = null;
    if (session.GetSourcePath().ToLower().StartsWith("http")) 
    {
      //multiple downloaders use the same connection multiply times, therefore open and close connection quickly
      System.Net.HttpWebRequest request = null;
      try 
      {
        //attempt for multiple downloads per one connection
        int lastIndexOfSlash = session.GetSourcePath().LastIndexOf('/');
        string url4ConnTest = session.GetSourcePath().Substring(0, lastIndexOfSlash+1) + 
          session.GetSourcePath().Substring(lastIndexOfSlash+1);
        request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create (url4ConnTest);
            request.AddRange(10, 19);
            resp = request.GetResponse();
        if (resp.ContentLength == 10L) 
        {
          //everything worked as expected, multiple downloads supported therefore
          return true;
        }
        return false;
      } 
      catch (System.Exception e) 
      {
        Logger.LogError("FileDownloader.shouldLimitNumberOfConnections() exc", e);
        return false;
      } 
      finally 
      {
        // Cleanup errors are swallowed so they cannot replace the result already chosen above.
        if (request != null) 
        {
          try 
          {
            request.Abort();
          } 
          catch (System.Exception) 
          {
          }
        }
        if (resp != null) 
        {
          try 
          {
            resp.Close();
          } 
          catch (System.Exception) 
          {
          }
        }
      }
    } 
    else if (session.GetSourcePath().ToLower().StartsWith("ftp")) 
    {
      //theoretically if ftp is being used most likely multiple connections will be establishd successfully
      return false;
    }
    return true;
  }
  //
  // downloader controller thread. Controls and monitors downloaders threads.
  internal System.Threading.Thread EnsureWorkerStarted()
  {
    // A call starts a thread unless one is running, so a job that has ended runs again (a finished
    // one returns at once); otherwise it returns the running thread. It is a background thread, so
    // it does not keep the process alive.
    if (controllerThread == null || !controllerThread.IsAlive) 
    {
      controllerThread = new System.Threading.Thread(
        new System.Threading.ThreadStart (this.run));
      controllerThread.IsBackground = true;
      controllerThread.Name = "FileDownloader";
      controllerThread.Start();
      return controllerThread;
    } 
    else 
    {
      return controllerThread;
    }
  }
  //
  //Responsible for stopping downloader threads and removing resource file.
  private void run() 
  {
    if (finished) 
    { //already downloaded file
      return;
    }
    // Counts checksum mismatches. On the third one the run ends without raising the completed
    // handlers.
    int numberOfSlowRunsInRow = 0;
    System.Collections.Generic.List<ByteRange> pendingRanges = new System.Collections.Generic.List<ByteRange>(connectionCount);
    try 
    {
      // The size must be known first because a new manifest is created for exactly this size.
      this.fileSize = FetchFileSize();
      if (fileSize == -1) 
      {
        System.Console.Error.WriteLine("Unable to determine file length : ");
        throw new System.IO.IOException("Unable to determine file length");
      }
      // A manifest already given through SetManifest is kept. Otherwise saved state is loaded from
      // the target path plus the suffix, and null from Load starts a fresh manifest.
      if (manifest == null) 
      {
        string rsrcFilePath = session.GetHiddenPath() + stateFileSuffix;
        this.manifest = SegmentFile.Load(rsrcFilePath);
        if (manifest == null) 
        {
          //new download, so create new resource file
          manifest = new SegmentFile(fileSize, session.GetSourcePath(), rsrcFilePath, connectionCount, session.GetTag());
        }
      }
      SupportsRangeRequests();
      // Speed is measured from here, the start of this run.
      startTicks = DateTime.Now.Ticks;
      this.session.Open();
      while (true) 
      {
        if (stopRequested) 
        { //stop all downloaders
          LogWriter.WriteLog("Aborting 35");
          return;
        }
        LogWriter.WriteLog("Continuing save file; " + System.IO.Path.GetFileName(manifest.GetFilePath()));
        // Recomputed on every pass. For example, 4000 bytes saved and 6000 now counts 2000 bytes
        // for the speed.
        initialBytes = 0;
        for (int i = 0; i < manifest.GetRanges().Count; i++) 
        {
          initialBytes += manifest.GetRanges()[i].GetLength();
        }
        pendingRanges.Clear();
        // The ranges still missing; an empty list means the file is complete.
        pendingRanges = manifest.FillGaps();
        if (stopRequested) 
        { //stop all downloaders
          LogWriter.WriteLog("Aborting 35");
          return;
        }
        if (!SupportsRangeRequests() && pendingRanges.Count != 0) 
        { //if too many connections, assume that no connection is used
          //no more connections can be established, reset all parts and state reset all parts and continue
          //therefore remove all currently downloaded parts !!!!!!!!!!!!!!!!!
          pendingRanges.Clear();
          // The end is inclusive, so a 1000-byte file becomes the single range 0 to 999.
          pendingRanges.Add(new ByteRange(0, fileSize-1, 0));
        }
        if (stopRequested) 
        { //stop all downloaders
          LogWriter.WriteLog("Aborting 35");
          return;
        }
        if (pendingRanges.Count == 0) 
        { //downloaded all parts so rename file, stop downloader threads
          // The state file is removed before the checksum runs. On a mismatch the in-memory ranges
          // are cleared instead, so the retry starts from zero.
          System.IO.File.Delete(manifest.GetFilePath());
          this.session.CloseStream();
          this.session.MakeVisible();
          System.Threading.Thread.Sleep(100); //give ffa time to close the file
          if (session.GetTag() != null && session.GetTag().Length > 0) 
          { //check if md5ums are the same
            string md5sum = HashHelper.ComputeFileHash(session.GetHiddenPath());
            if (md5sum != session.GetTag()) 
            {
              LogWriter.WriteLog("Downloaded wrong file, got md5sum " + session.GetTag() + ", but should be " + md5sum);
              System.IO.File.Delete(session.GetHiddenPath());
              numberOfSlowRunsInRow++;
              if (numberOfSlowRunsInRow >= 3) 
              {
                LogWriter.WriteLog("Number of unsuccessful attempts is larger than 3, stopping");
                return;
              }
              else
              {
                LogWriter.WriteLog("Trying to re-download file: " + session.GetHiddenPath());
                // An empty range list drops all progress before the next pass. startTicks is reset
                // so the speed restarts too.
                manifest.SetRanges(new System.Collections.Generic.List<ByteRange>());
                session.Open();
                startTicks = DateTime.Now.Ticks;
                continue;
              }
            }
          }
          // Set before the handlers run, so IsFinished and GetPercentComplete already report
          // completion inside a handler.
          finished = true;
          if (completed != null) 
          {
            completed(this, new FileEntry(session.GetHiddenPath()));
          }
          finishTicks = DateTime.Now.Ticks;
          manifest.CheckRanges();
          return;
        } 
        else 
        {
          if (stopRequested) 
          { //stop all downloaders
            LogWriter.WriteLog("Aborting 35");
            return;
          }

          //assign downloaders
          for (int i = 0; i < pendingRanges.Count; i++) 
          {
            ByteRange part = pendingRanges[i];
            RangeDownloader downloader = new RangeDownloader(this.session, part);
            System.Threading.Thread newDownloaderThread = 
              new System.Threading.Thread(new System.Threading.ThreadStart(downloader.Download));
            newDownloaderThread.IsBackground = true;
            newDownloaderThread.Name = "Downloader " + downloader.GetIndex();
            downloaders.Add(downloader);
            downloaderThreads.Add(newDownloaderThread);
            newDownloaderThread.Start();
          }
          // Polls once a second. The loop ends only when IsFailed() is true for every downloader;
          // the code treats that as "no longer running".
          while (true) 
          {
            bool allDownloadersDone = true;
            monitorCycles++;
            if ((monitorCycles % 5) == 0) 
            { //write log message every 5 seconds
              LogWriter.WriteLog("Downloaded " + Path.GetFileName(session.GetHiddenPath()) + ": "+ GetPercentComplete().ToString ("0.##") + "%");
            }

            if (stopRequested) 
            { //requested to stop downloader
              // Walks backwards so RemoveAt does not shift entries not yet visited.
              for (int i = downloaders.Count - 1; i >= 0 ; i--) 
              {
                RangeDownloader stopping = downloaders[i];
                stopping.Cancel();
                if (stopping.HasReceivedData() == true) //unfinished part
                {
                  // The partial span from GetStart up to GetPosition, the next byte not yet written,
                  // goes into the manifest with its inclusive end, so a resume can skip it. The
                  // manifest is saved before returning.
                  ByteRange part = new ByteRange(stopping.GetStart(), stopping.GetPosition() - 1, stopping.GetIndex());
                  manifest.GetRanges().Add(part);
                }
                downloaders.RemoveAt(i);
                downloaderThreads.RemoveAt(i);
              }
              manifest.Save();
              LogWriter.WriteLog("Aborting 35");
              return;
            }

            for (int i = downloaders.Count - 1; i >= 0; i--) {
              RangeDownloader currentDownloader = downloaders[i];
              if (!currentDownloader.IsFailed()) 
              { //still downloading file
                allDownloadersDone = false;
              } 
              else
              {
                if (currentDownloader.HasReceivedData() == true) 
                { //unfinished part
                  // Bytes move from the downloader into the manifest before the downloader is
                  // removed, so GetCompletedBytes counts them exactly once.
                  manifest.GetRanges().Add(currentDownloader.GetCompletedRange());
                }
                downloaders.RemoveAt(i);
                downloaderThreads.RemoveAt (i);
                manifest.Save();
              }
            }
            if (allDownloadersDone) 
            {
              break;
            }
            // Saving every cycle means an interruption loses at most about one second of recorded
            // progress.
            manifest.Save();
            System.Threading.Thread.Sleep(1000);
          }
        }
      }
    } 
    catch (System.Threading.ThreadAbortException)
    {
      LogWriter.WriteLog("Aborting 35");
    } 
    catch (CodecException e) 
    {
      Logger.LogError("", "Unable to download ["+e.Message+"] at "+e.StackTrace);
      MessageBox.Show("Unable to download file!", "File Transfer Agent :: Error");
    } 
    catch (System.Exception e) 
    {
      Logger.LogError("FileDownloader.shouldLimitNumberOfConnections() exc", e + " - Downloading " +session.GetHiddenPath());
    } 
    finally 
    {
      // Each downloader thread is aborted and then joined, so it has ended before the file lock is
      // released below. On the stop path these lists are already empty.
      for (int j = 0; j < downloaderThreads.Count; j++) 
      { //stop all downloaders
        if (downloaderThreads[j] != null) 
        {
          downloaderThreads[j].Abort();
          downloaderThreads[j].Join();
        }
      }
      try 
      {
        System.Threading.Thread.Sleep(50); //ensure that downloaders are all dead. 5 was not enough.
      } 
      catch 
      {
      }
      try
      {
        this.session.CloseStream(); //release lock of file
      }
      catch (System.Exception) 
      {
      }
    }
    
    return;
  }
  //
  // get the file resource assigned to the downloader threads
  internal DownloadSession GetOwner()
  {
    return session;
  }
  //
  // Stop downloading
  internal void Cancel()
  {
    // Only sets the flag. The controller sees it at its next check, which in the monitor loop is
    // at most about a second away.
    stopRequested = true;
  }
  //
  // Continue downloading
  internal void Resume()
  {
    // Acts only after Cancel, once the stopped controller has ended, so that two never run at once.
    // run keeps the current manifest, because it reloads saved state only when the manifest is
    // null.
    if (stopRequested) 
    {
      if (controllerThread != null)
      {
        controllerThread.Join();
      }
      stopRequested = false;
      System.Threading.Thread worker = new System.Threading.Thread (
        new System.Threading.ThreadStart (this.run));
      worker.IsBackground = true;
      worker.Name = "FileDownloader";
      worker.Start();
      controllerThread = worker;
    }
  }
  //
  // Get the current state of the downloaded resource
  internal SegmentFile GetManifest ()
  {
    return manifest;
  }
  //
  // Set the current state of the downloaded resource (for resuming)   
  internal void SetManifest(SegmentFile state)
  {
    this.manifest = state;
  }

  //
  // Returns true if the file was fully downloaded, otherwise false.
  internal bool IsFinished()
  {
    return finished;
  }

  /// <summary>
  /// For http the ContentLength of a plain response is used; for ftp the GetFileSize method is
  /// used. Any failure, including a scheme that is neither and so leaves response null, is rethrown
  /// as CodecException.
  /// </summary>
  private int FetchFileSize()
  {
    this.fileSize = -1;
    System.Net.WebResponse response = null;
    System.Net.WebRequest request = null;
    System.Net.FtpWebRequest ftpsRequest = null;
    
    try 
    {
      if (session.GetSourcePath().ToLower().StartsWith("http")) 
      {
        int lastIndexOfSlash = session.GetSourcePath().LastIndexOf('/');
        string url4SizeTest = session.GetSourcePath().Substring(0, lastIndexOfSlash+1) + 
          session.GetSourcePath().Substring(lastIndexOfSlash+1);
        request = System.Net.WebRequest.Create(url4SizeTest);
        response = request.GetResponse();
      }
      else if (session.GetSourcePath().ToLower().StartsWith("ftp"))
      {
        ftpsRequest = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(session.GetSourcePath());
        ftpsRequest.Method = WebRequestMethods.Ftp.GetFileSize;
        response = ftpsRequest.GetResponse();
      }
      // A size beyond the int ranges of the download fails here rather than wrapping around.
      this.fileSize = checked((int)response.ContentLength);
    } 
    catch (System.Exception e) 
    {
      this.fileSize = -1;
      //find which site this file is from and create meaningful exception
      string site="unknown";
      // The first key whose mapped prefix starts the URL names the site; otherwise the site stays
      // "unknown".
      foreach (string key in AppState.replacementTable.Keys) 
      { //got file download site we know about
        if (session.GetSourcePath().StartsWith(AppState.replacementTable[key])) 
        {
          site = key;
          break;
        }
      }
      throw new CodecException("Failed to get correct download size for "+ 
        Path.GetFileNameWithoutExtension(session.GetHiddenPath())+
        ". Probably because I"+
        " couldn't open a connection to the server "+site+"."+
        " Here is the exact error: "+e.Message);
    } 
    finally
    {
      if (response != null) 
      {
        try 
        {
          response.Close();
        } 
        catch (System.Exception) 
        {
        }
      }
      if (request != null) 
      {
        try 
        {
          request.Abort();
        } 
        catch (System.Exception) 
        {
        }
      }
      if (ftpsRequest != null) 
      {
        try 
        {
          ftpsRequest.Abort();
        } 
        catch (System.Exception) 
        {
        }
      }
    }
    return fileSize;
  }
  //
  // Get progress downloading, %
  internal double GetPercentComplete()
  {
    if (finished) 
    {
      return 100.0;
    } 
    else
    {
      // Guards against division by zero. For example, 2500 of 10000 bytes gives 25.0.
      if (fileSize == 0) 
      {
        return 0;
      } 
      else
      {
        return (100.0*GetCompletedBytes()/fileSize);
      }
    }
  }
  //
  // Number of downloaded bytes (from all parts)
  internal int GetCompletedBytes()
  {
    // Saved ranges plus the progress of live downloaders. This relies on finished downloaders
    // having been moved into the manifest first.
    if (finished) 
    {
      return fileSize;
    }
    int downloaded = 0; 
    if (manifest != null) 
    {
      for (int i = 0; i < manifest.GetRanges().Count; i++) 
      {
        downloaded += manifest.GetRanges()[i].GetLength();
      }
    }
    if (this.downloaders != null) 
    {
      for (int i = 0; i < downloaders.Count; i++) 
      {
        RangeDownloader downloader = downloaders[i];
        if (downloader != null) 
        {
          downloaded += downloader.GetBytesDone();
        }
      }
    }
    return downloaded;
  }
  //
  // File size in bytes
  internal int GetTotalSize()
  {
    // The first call may go to the network and can throw CodecException.
    if (fileSize < 0) 
    {
      return FetchFileSize();
    } 
    else
    {
      return fileSize;
    }
  }
  //
  // Speed in bytes per second, extremely inaccurate, depends on time
  internal double GetBytesPerSecond()
  {
    // Ticks are 100 ns, so there are 1e7 per second. For example, 2,000,000 bytes over 20,000,000
    // ticks (2 s) is 1,000,000 B/s. The finished case counts the whole file, resumed bytes
    // included.
    double elapsedTime = 0;
    if (finished) 
    {
      return (fileSize*1e7/(finishTicks-startTicks));
    } 
    else
    {
      long currentTime  = DateTime.Now.Ticks;
      elapsedTime = (double)(currentTime - startTicks);
      return ((GetCompletedBytes()-initialBytes)*1e7/elapsedTime);
    }
  }
  internal string GetProgressBar()
  {
    // 100 cells of about 1% each: '_' is missing and 'O' is done. Starts are scaled by fileSize-1
    // so the last byte maps to cell 99. For example, with fileSize 1000, a part at 500 of length
    // 250 fills cells 50 to 74.
    System.Text.StringBuilder bufStateString = new System.Text.StringBuilder(new string('_', 100));

    if (finished) 
    {
      return new string('O', 100);
    } 
    else
    {
      if (manifest == null) 
      {
        return bufStateString.ToString();
      } 
      if (GetPercentComplete()==100.0) 
      {
        return new string('O', 100);
      }
      long start = 0;
      long length = 0;
      for (int i = 0; i < manifest.GetRanges().Count; i++) 
      {
        ByteRange part = manifest.GetRanges()[i];
        start = (part.GetStart () * 100L) / (fileSize-1);
        length = (part.GetLength () * 100L) / fileSize;
        // set green 'O' for completed parts
        for (int j = 0; j < length; j++) 
        {
          bufStateString[(int)start + j] = 'O';
        }
      }

      if (downloaders == null) 
      {
        return bufStateString.ToString();
      }
      for (int i = 0; i < downloaders.Count; i++) 
      {
        RangeDownloader down = downloaders[i];
        if (down != null) 
        {
          start = (down.GetStart()*100L) / (fileSize-1);
          length = (down.GetBytesDone()*100L) / fileSize;
          // green for available parts
          for (int j = 0; j < length; j++)
          {
            bufStateString[(int)(start + j)] = 'O';
          }
        }
      }
      return bufStateString.ToString();
    }
  }
  internal string GetStatus()
  {
    return finished ? "Finished" : stopRequested ? "Stopped" : "Downloading";
  }

  /// <summary>
  /// The file's name, the share done and the time left.
  /// </summary>
  internal string GetInfo()
  {
    return Path.GetFileName(session.GetHiddenPath()) + ": " + GetPercentComplete().ToString("0.#") + "%, " + GetEstimatedTimeRemaining();
  }

  internal string GetEstimatedTimeRemaining () 
  {
    double spd = GetBytesPerSecond();
    if(spd == 0) 
    {
      return "unknown";
    }
    else 
    {
      return ((fileSize - GetCompletedBytes())/spd).ToString ("0.##");
    }
  }

}
