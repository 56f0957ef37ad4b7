using System;
using System.Text;

/// <summary>
/// <para>A container for both the word and the phone information.</para>
/// </summary>
internal sealed class TextFragment {
    /// <summary>
    /// The begin time of the label measured in seconds.
    /// </summary>
    private double start = -1;
    /// <summary>
    /// The end time of the label measured in seconds.
    /// </summary>
    private double end = -1;
    /// <summary>
    /// The label.
    /// </summary>
    private String text;
    private TextFragment[] children;
    private String annotation;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="bTime"></param>
    internal TextFragment(double bTime) {
        // End stays at -1 until SetEnd is called.
        start = bTime;
    }

    /// <summary>
    /// Return the array of phone information.
    /// </summary>
    internal TextFragment[] GetChildren() {
        return children;
    }

    /// <summary>
    /// Set the array of phone information.
    /// </summary>
    /// <param name="value"></param>
    internal void SetChildren(TextFragment[] value) {
        children = value;
    }

    /// <summary>
    /// Get the begin time.
    /// </summary>
    /// <returns></returns>
    internal double GetStart() {
        return start;
    }

    /// <summary>
    /// Set the begin time.
    /// </summary>
    /// <param name="value"></param>
    internal void SetStart(double value) {
        start = value;
    }

    /// <summary>
    /// Get the end time.
    /// </summary>
    /// <returns></returns>
    internal double GetEnd() {
        return end;
    }

    /// <summary>
    /// Set the end time.
    /// </summary>
    /// <param name="value"></param>
    internal void SetEnd(double value) {
        end = value;
    }

    /// <summary>
    /// Get the label.
    /// </summary>
    /// <returns></returns>
    internal String GetText() {
        return text;
    }

    /// <summary>
    /// Set the label.
    /// </summary>
    /// <param name="value"></param>
    internal void SetText(String value) {
        text = value;
    }

    /// <summary>
    /// Get the annotation.
    /// </summary>
    /// <returns></returns>
    internal String GetAnnotation() {
        return annotation;
    }

    /// <summary>
    /// Set the annotation.
    /// </summary>
    /// <param name="value"></param>
    internal void SetAnnotation(String value) {
        annotation = value;
    }

    /// <summary>
    /// Describes the fragment and its children.
    /// </summary>
    /// <returns></returns>
    public override String ToString() {
        StringBuilder sb = new StringBuilder(100);
        sb.Append(StringResources.LookupString(1782642847)).Append(start);
        sb.Append(StringResources.LookupString(1782689992)).Append(end);
        if(text!=null)
            sb.Append(StringResources.LookupString(1782642942)).Append(text);
        if(children!=null) {
            sb.Append(StringResources.LookupString(1782642924));
            for(int i = 0; i < children.Length; i++) {
                sb.Append(children[i].ToString()).Append('\n');
            }
            sb.Append(StringResources.LookupString(1782642911));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Return the begin and end time by comparing the signal
    /// waveform and the labels.
    /// </summary>
    internal void TrimToThreshold(int sampleRate, short[] sampleBuff, int threshold) {
        // If no sample exceeds the threshold, both stay 0, and the fragment collapses to start 0
        // and end 0.
        int referenceBegin = 0;
        int referenceEnd = 0;
        //
        // Sometime the signals are off a little bit past the ending
        // boundary.  At a 16k sample rate with a duration of 0.3 s
        // there are 4800 total number of points.  In about 0.3335 s,
        // there are 5200 total number of points.
        //
        int tempBound = (int)(GetEnd()*sampleRate);
        // The end index is the end time times the rate, e.g. 0.3 s at 16000 gives 4800. It is
        // clamped to the last sample in the buffer.
        if(tempBound>=sampleBuff.Length)
            tempBound = sampleBuff.Length-1;
        // A start past the end index runs no iterations. The start time must not be negative, or
        // indexing throws.
        for(int i = (int)(GetStart()*sampleRate); i <= tempBound; i++) {
            // Comparisons are strict, so a sample exactly at the threshold counts as silence.
            if(sampleBuff[i]>threshold||sampleBuff[i]<-threshold) {
                referenceBegin = i;
                break;
            }
        }
        for(int i = tempBound; i >= (int)(GetStart()*sampleRate); i--) {
            if(sampleBuff[i]>threshold||sampleBuff[i]<-threshold) {
                referenceEnd = i;
                break;
            }
        }

        // Sample indexes are converted back to seconds, e.g. index 4800 at 16000 gives 0.3 s. The
        // result never extends past the original bounds.
        SetStart((double)referenceBegin/sampleRate);
        SetEnd((double)referenceEnd/sampleRate);
    }
}
