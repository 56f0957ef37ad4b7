/*
 * Downloads one byte range of a DownloadSession's source and writes it into the session's file at
 * matching offsets. Download reads the response in 4 KB chunks, clips the last write so nothing
 * past End is stored, and advances tempPos as the write cursor. Cancel sets a flag that the read
 * loop checks before and after each read, so stopping takes effect between reads. GetPosition,
 * GetProgressPercent and GetCompletedRange all report from tempPos.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;

/// <summary>
/// 用于写数据的工作线程。
/// </summary>
internal sealed class RangeDownloader : ByteRange
{
    private DownloadSession taskFile;
    /// <summary>
    /// Next file offset to write; it starts at Start and is held at End once the range is complete.
    /// </summary>
    private int tempPos;
    private bool finished;
    /// <summary>
    /// Set by Cancel from another caller and polled by the read loop in Download.
    /// </summary>
    private bool shouldStop;
    private bool hasWorks;

    internal RangeDownloader(DownloadSession fd, ByteRange e) : base(e)
    {
        this.taskFile = fd;
        this.tempPos = Start;
    }

    internal void Cancel()
    {
        shouldStop = true;
    }

    internal bool HasReceivedData()
    {
        return hasWorks;
    }

    internal void Download()
    {
        Stream stream = null;
        HttpWebRequest httpRequest = null;
        FtpWebRequest ftpRequest = null;
        // 一个完整的请求应该包含起始点信息。
        try
        {
            // A range already past End makes no request at all, so finished stays false.
            if (tempPos <= End)
            {
                if (this.taskFile.GetSourcePath().ToLower().StartsWith(@"http"))
                {
                    int slash = this.taskFile.GetSourcePath().LastIndexOf('/');
                    string url = this.taskFile.GetSourcePath().Substring(0, slash + 1) + this.taskFile.GetSourcePath().Substring(slash + 1);
                    httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    // Asks for the inclusive bytes Start to End through an HTTP Range header.
                    httpRequest.AddRange(Start, End);
                    stream = httpRequest.GetResponse().GetResponseStream();
                }
                else if (this.taskFile.GetSourcePath().ToLower().StartsWith(@"ftp://"))
                {
                    // ftp 协议的支持。
                    ftpRequest = (FtpWebRequest)WebRequest.Create(this.taskFile.GetSourcePath());
                    ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                    ftpRequest.UseBinary = true;
                    stream = ftpRequest.GetResponse().GetResponseStream();
                }
                byte[] buffer = new byte[1024 * 4];
                int offset = 0;
                int written = 0;
                int toWrite = 0;
                while (true)
                {
                    if (shouldStop)
                    {
                        break;
                    }
                    offset = stream.Read(buffer, 0, buffer.Length);
                    // A read of zero bytes means the response has ended, so the loop stops even if
                    // End was not reached.
                    if (offset <= 0 || shouldStop)
                    {
                        break;
                    }
                    // 只复制下载段的数据到下载文件中。
                    toWrite = offset;
                    // With tempPos 1000, End 2047 and a full 4096-byte read, toWrite becomes 2047
                    // - 1000 + 1 = 1048, so only bytes up to End are written.
                    if (tempPos + offset > End)
                    {
                        toWrite = End - tempPos + 1;
                    }
                    taskFile.WriteAt(tempPos, buffer, 0, toWrite);
                    this.hasWorks = true;
                    tempPos += toWrite;
                    written += toWrite;
                    // Once the byte at End is written, tempPos would be End + 1. It is held at End
                    // and the loop ends.
                    if (tempPos > End)
                    {
                        // 可能出现死循环！tempPos超过包长的情形。
                        tempPos = End;
                        finished = true;
                        break;
                    }
                }
            }
        }
        catch (ThreadAbortException)
        {
            // Raised when the thread running Download is aborted; it is only logged, and finished
            // keeps its previous value.
            LogWriter.WriteLog("收到独占线程##" + Index + "##的退出请求。");
        }
        catch (Exception e)
        {
            // Any other failure during the request or copy ends the download and sets finished.
            Logger.Debug("由于网页正在发生变化，无法继续下载文件。" + Path.GetFileName(taskFile.GetHiddenPath()), e);
            finished = true;
        }
        finally
        {
            // Each cleanup step swallows its own exception so the remaining stream and requests
            // are still closed.
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch (Exception)
                {
                }
            }
            if (httpRequest != null)
            {
                try
                {
                    httpRequest.Abort();
                }
                catch (Exception)
                {
                }
            }
            if (ftpRequest != null)
            {
                try
                {
                    ftpRequest.Abort();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    internal bool IsFailed()
    {
        return finished;
    }

    internal int GetPosition()
    {
        return tempPos;
    }

    internal int GetProgressPercent()
    {
        // Counts both ends, matching ByteRange.GetLength, and guards against a zero length before
        // dividing.
        int fullsize = End - Start + 1;
        if (fullsize == 0) return 0;

        // The product is computed in long so multiplying by 100 cannot overflow int; with Start 0,
        // End 999 and tempPos 500 the result is 50.
        return (int)(((long)tempPos - (long)Start) * 100 / fullsize);
    }

    internal int GetBytesDone()
    {
        return tempPos - Start + 1;
    }

    /// <summary>
    /// 返回已完成的数据段。
    /// </summary>
    internal ByteRange GetCompletedRange()
    {
        // The returned range runs from Start to the current write position and keeps the same
        // block number.
        return new ByteRange(this.Start, this.tempPos, this.Index);
    }
}
