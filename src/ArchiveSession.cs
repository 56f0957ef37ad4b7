using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// The recognition pass over a WAV file for the import wizard: it marks where each stretch of
/// speech starts (kind 1) and ends (kind 6), with its text (kind 5), as ParsedRecord.BuildSegments
/// reads them. No speech engine is at hand, so the stretches are found by the audio's energy,
/// with the settings' silence length and threshold, and the lines of the text that the editor
/// gave the loaded audio (its label) go to them in order, the last stretch taking any rest.
/// </summary>
internal sealed class ArchiveSession : BackgroundJob
{
    internal delegate void ProgressCallback();

    private readonly string wavPath;
    private readonly uint dataLength;
    private readonly uint byteRate;
    private ProgressCallback callback;
    // The callback runs on the thread that made the session (the editor's), not on the worker.
    private readonly SynchronizationContext context = SynchronizationContext.Current;
    private ParsedRecord[] result = new ParsedRecord[0];

    internal ArchiveSession(string wavPath, uint dataLength, uint byteRate)
    {
        this.wavPath = wavPath;
        this.dataLength = dataLength;
        this.byteRate = byteRate;
    }

    internal void SetCallback(ProgressCallback callback)
    {
        this.callback = callback;
    }

    internal ParsedRecord[] GetResult()
    {
        return result;
    }

    internal override void Run()
    {
        state = TaskState.Running;
        try
        {
            AudioConverter audio = new AudioConverter(wavPath);
            SubtitleLine[] stretches = AudioConverter.FindSilentGaps(AppState.settings.MinSilenceLength, AppState.settings.threshold, 0, (double)dataLength / byteRate, audio);
            List<SubtitleLine> spoken = new List<SubtitleLine>();
            for (int i = 0; stretches != null && i < stretches.Length; i++)
            {
                if (stretches[i].Duration() > 0)
                    spoken.Add(stretches[i]);
            }
            string[] lines = (((AudioConverter)AppState.cachedValue).GetLabel() ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<ParsedRecord> marks = new List<ParsedRecord>();
            for (int i = 0; i < spoken.Count; i++)
            {
                string text = string.Empty;
                if (i < lines.Length)
                    text = i < spoken.Count - 1 ? lines[i] : string.Join(" ", lines, i, lines.Length - i);
                marks.Add(new ParsedRecord(i, 1, spoken[i].StartTime()));
                marks.Add(new ParsedRecord(i, 5, spoken[i].StartTime(), text));
                marks.Add(new ParsedRecord(i, 6, spoken[i].StartTime() + spoken[i].Duration()));
            }
            result = marks.ToArray();
            state = TaskState.Done;
            if (callback != null && context != null)
                context.Post(delegate { callback(); }, null);
            else if (callback != null)
                callback();
        }
        catch (Exception e)
        {
            Logger.LogError(wavPath, e);
            state = TaskState.Error;
        }
    }
}
