using System;
using System.Text;
using System.Collections;

/// <summary>
/// A marked position in the waveform which helps to find the
/// begin and end times of the phones.
/// </summary>
sealed internal class ParsedRecord : IComparable {
    /// <summary>
    /// The index of the record.
    /// </summary>
    private int recordId;
    /// <summary>
    /// The kind of the mark.
    /// 1 = start, 3 = boundary, 5 = text, 6 = end.
    /// </summary>
    private int recordKind;
    /// <summary>
    /// This is set only by the four-argument constructor and stays null otherwise. ToString leaves
    /// it out when it is null.
    /// </summary>
    private String recordText;
    /// <summary>
    /// The time in seconds.
    /// </summary>
    private double recordTime;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="svIndex">The index of the record.</param>
    /// <param name="streamType">The kind of the mark.</param>
    /// <param name="time">Tim in number of seconds.</param>
    internal ParsedRecord(int svIndex, int streamType, double time) {
        recordId = svIndex;
        recordKind = streamType;
        recordTime = time;
    }

    /// <summary>
    /// Constructor which takes the additional parameter of text.
    /// </summary>
    /// <param name="svIndex">The index of the record.</param>
    /// <param name="streamType">The kind of the mark.</param>
    /// <param name="time">Tim in number of seconds.</param>
    /// <param name="text"></param>
    internal ParsedRecord(int svIndex, int streamType, double time, String text) {
        recordId = svIndex;
        recordText = text;
        recordTime = time;
        recordKind = streamType;
    }

    /// <summary>
    /// Return the index of the record.
    /// </summary>
    internal int GetId() {
        return recordId;
    }

    /// <summary>
    /// Return the kind of the mark.
    /// </summary>
    internal int GetKind() {
        return recordKind;
    }

    /// <summary>
    /// Describes the record.
    /// </summary>
    /// <returns></returns>
    public override String ToString() {
        StringBuilder sb = new StringBuilder();
        sb.Append(StringResources.LookupString(1782643112)).Append(recordId).Append(StringResources.LookupString(1782643109)).Append(KindName(GetKind()));
        sb.Append(StringResources.LookupString(1782643091)).Append(recordTime);
        if(recordText!=null)
            sb.Append(StringResources.LookupString(1782701049)).Append(recordText);
        return sb.ToString();
    }

    /// <summary>
    /// Get the name of the kind corresponding to the
    /// passed in integer.
    /// </summary>
    ///<param name="index">The index.</param>
    ///<returns>The name, or an empty string for an unknown kind.</returns>
    internal String KindName(int index) {
        // Kinds 1 to 7 have names; any other value gives an empty string.
        switch(index) {
        case 1:
            return StringResources.LookupString(1782643086);
        case 2:
            return StringResources.LookupString(1782643185);
        case 3:
            return StringResources.LookupString(1782643171);
        case 4:
            return StringResources.LookupString(1782643154);
        case 5:
            return StringResources.LookupString(1782643003);
        case 6:
            return StringResources.LookupString(1782642989);
        case 7:
            return StringResources.LookupString(1782642970);
        default:
            return String.Empty;
        }
    }

    /// <summary>
    /// Groups the marks into timed fragments, one for each start and end
    /// pair, and trims every word boundary against the signal.
    /// </summary>
    internal static TextFragment[] BuildSegments(ParsedRecord[] input, int winThreshold, short[] winArray, int silThreshold) {
        // Marks must arrive in order, and every kind 5, 6 or 3 mark must follow a kind 1 mark,
        // since that mark creates the fragment, child list and buffer the others use. Marks of any
        // other kind are ignored.
        ArrayList phoneRecordList = new ArrayList(10);
        TextFragment phoneRecord = null;
        ArrayList tempList = null;
        double currentTime = 0.0;
        StringBuilder sequenceBuffer = null;

        for(int i = 0; i < input.Length; i++) {
            if(input[i].GetKind()==1) {
                phoneRecord = new TextFragment(input[i].recordTime);
                tempList = new ArrayList(20);
                currentTime = phoneRecord.GetStart();
                sequenceBuffer = new StringBuilder(50);
            }
            else if(input[i].GetKind()==6) {
                phoneRecord.SetEnd(input[i].recordTime);
                //
                // Do not add the phone record back to the list if
                // its end time is invalid.
                //
                if(phoneRecord.GetEnd()>=0&&phoneRecord.GetEnd()<=phoneRecord.GetStart()) {
                    throw new ArgumentException(StringResources.LookupString(1782642954));
                }
                if(phoneRecord.GetEnd()>0) {
                    // The children are the word fragments collected since the last start mark.
                    phoneRecord.SetChildren((TextFragment[])tempList.ToArray(typeof(TextFragment)));
                    phoneRecordList.Add(phoneRecord);
                }// if
            }
            else if(input[i].GetKind()==5) {
                phoneRecord.SetText(TextHelper.NormalizeWords(input[i].recordText).ToLower());
            }
            else if(input[i].recordKind==3) {
                // A boundary within 0.01 s of the current time is ignored. For example, with the
                // current time at 1.500, a boundary at 1.505 adds nothing.
                if(!(Math.Abs(input[i].recordTime-currentTime)<0.01)) {
                    //
                    // Concatenate or not depending on
                    // the following criteria.
                    //
                    if(input[i-1].recordKind!=input[i].recordKind||!input[i-1].recordText.Equals(input[i].recordText)) {
                        TextFragment fragment = new TextFragment(currentTime);
                        fragment.SetEnd(input[i].recordTime);
                        fragment.SetText(TextHelper.NormalizeWords(input[i].recordText).ToLower());
                        //
                        // Handle the null phones.
                        //
                        if(fragment.GetText().Trim().Length!=0) {
                            // winThreshold is passed in the sample-rate position of
                            // TrimToThreshold.
                            fragment.TrimToThreshold(winThreshold, winArray, silThreshold);
                            // A fragment shorter than 0.01 s after trimming is dropped, and
                            // currentTime is not advanced.
                            if(!(Math.Abs(fragment.GetEnd()-fragment.GetStart())<0.01)) {
                                AppendFragment(tempList, sequenceBuffer, fragment);
                                // This moves to the untrimmed boundary time, not the trimmed end,
                                // so the next word starts where this boundary was marked.
                                currentTime = input[i].recordTime;
                            }
                        }
                    }
                }
            }
        }// for

        TextFragment[] result = (TextFragment[])phoneRecordList.ToArray(typeof(TextFragment));
        return result;
    }

    /// <summary>
    ///  We have already lost the information on how the sequence
    /// was generated.  Try to generate it once more whenever possible.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="buffer"></param>
    /// <param name="next"></param>
    private static void AppendFragment(ArrayList list, StringBuilder buffer, TextFragment next) {
        // Each incoming text can repeat all the words seen so far, and the buffer holds the kept
        // texts joined by spaces. Only the new tail is kept. For example, with buffer "the cat"
        // and next "the cat sat", "sat" is added and the buffer becomes "the cat sat".
        if(next.GetText().Length==0) {
            return;
        }
        else if(list.Count==0) {
            next.SetText(TextHelper.NormalizeWords(next.GetText()));
            list.Add(next);
            buffer.Append(next.GetText());
        }
        else {
            String nextText = TextHelper.NormalizeWords(next.GetText());
            // Identical text adds no new words.
            if(nextText.Equals(buffer.ToString())) { // Already in the list.
                return;
            }
            else if(nextText.StartsWith(buffer.ToString())&&buffer.Length<nextText.Length
                &&(nextText[buffer.Length]==' '||nextText[buffer.Length-1]==' ')) {
                next.SetText(TextHelper.RemovePrefix(nextText, buffer.ToString()).Trim());
                if(next.GetText().Length==0)
                    return;
                list.Add(next);
                buffer.Append(' ').Append(next.GetText());
            }// if
            else {
                // Otherwise, walk back from the newest fragment and drop fragments until what
                // remains of the buffer is a prefix of the new text. The matching fragment is
                // replaced by one that runs from its own start to the new end.
                for(int i = list.Count-1; i >= 0; i--) {
                    TextFragment prev = (TextFragment)list[i];
                    String temp = TextHelper.RemoveSuffix(buffer.ToString(), prev.GetText());
                    //
                    // Can't just remove the last element as there might
                    // be other elements added to the end.
                    //
                    if(nextText.StartsWith(temp)) {
                        //
                        // Replace the prev with a new fragment.
                        //
                        TextFragment replacement = new TextFragment(prev.GetStart());
                        replacement.SetEnd(next.GetEnd());
                        replacement.SetText(TextHelper.NormalizeWords(TextHelper.RemovePrefix(next.GetText(), temp)));
                        list.RemoveAt(i);
                        buffer.Remove(buffer.Length-prev.GetText().Length, prev.GetText().Length);
                        list.Add(replacement);
                        buffer.Append(replacement.GetText());
                        break;
                    }
                    else {
                        list.RemoveAt(i);
                        buffer.Remove(buffer.Length-prev.GetText().Length, prev.GetText().Length);
                        // This removes the separator space that came before the dropped text.
                        if(buffer[buffer.Length-1]==' ') {
                            buffer.Remove(buffer.Length-1, 1);
                        }
                    }// if
                }// for
            }// if
        }// if
    }

    /// <summary>
    /// Comparator for sorting.
    /// </summary>
    public int CompareTo(Object anotherObject) {
        // Records are ordered by index only; time and kind are not considered.
        if(anotherObject is ParsedRecord) {
            ParsedRecord br = (ParsedRecord)anotherObject;
            return this.recordId.CompareTo(br.recordId);
        }
        else {
            throw new ArgumentException(StringResources.LookupString(1782642872));
        }
    }
}
