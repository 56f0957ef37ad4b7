using System;

/// <summary>
/// The datafile argument type.
/// </summary>
sealed internal class ProgressEventArgs : EventArgs {
    private String fileName;
    private long processedBytes;
    private long totalBytes;
    /// <summary>
    /// Starts true; a handler sets it to false to ask the sender to stop.
    /// </summary>
    private bool shouldContinue = true;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="fileName">the filename</param>
    /// <param name="loadedBytes">The number of bytes loaded so far.</param>
    /// <param name="totalBytes">The total number of bytes for this task.</param>
    internal ProgressEventArgs(String fileName, long loadedBytes, long totalBytes) {
        this.fileName = fileName;
        processedBytes = loadedBytes;
        this.totalBytes = totalBytes;
    }

    /// <summary>
    /// Returns the file that the event applies to.
    /// </summary>
    internal String GetFileName() {
        return fileName;
    }

    /// <summary>
    /// Used for cancellation purposes.
    /// </summary>
    internal bool ShouldContinue() {
        return shouldContinue;
    }

    /// <summary>
    /// Set to false to cause a cancel.
    /// </summary>
    internal void SetShouldContinue(bool value) {
        shouldContinue = value;
    }

    /// <summary>
    /// Returns a percentage of progress.
    /// </summary>
    internal float GetPercentComplete() {
        // A total of zero or less gives 0 instead of dividing by zero.
        if(totalBytes<=0) {
            return 0;
        }
        // For example, 512 of 2048 bytes gives 25. Nothing caps the result, so processed bytes
        // beyond the total give more than 100.
        return ((float)processedBytes/(float)totalBytes)*100;
    }

    /// <summary>
    /// Total bytes loaded so far.
    /// </summary>
    internal long GetBytesProcessed() {
        return processedBytes;
    }

    /// <summary>
    /// Returns total process size (generally file size).
    /// </summary>
    internal long GetTotalBytes() {
        return totalBytes;
    }
}
