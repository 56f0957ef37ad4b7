using System;
using System.Text;
using System.Collections;
using System.Xml;

/// <summary>
/// One timed line of a transcript: its timing, texts, attached elements
/// and the position of its words within the transcript lines.
/// </summary>
internal sealed class SubtitleLine
{
	#region Private instance variables
	
	private double startTime;
	private double duration;
	private double trailingGap; // tail
	private int index = -1;
	private string rawText;
	private string referenceText;
	private char delimiter;
	private string[] words;
	private int parentIndex = -1;
	private int blockIndex = -1;
	private bool isIgnorable;
	private string searchKey;
	private int charStart = -1; // first character of the phrase in the aligned text
	private int charEnd = -1; // last character of the phrase in the aligned text
	private int firstLine = -1; // first transcript line that includes phrase
	private int firstWord = -1; // offset into first line
	private int lastLine = -1; // last transcript line that includes phrase
	private int lastWord = -1; // offset into last line
	private TextFragment[] fragments;
	private double confidence = -1;
	private AudioConverter audio;
	private string annotation; // transcription from production line
	private System.Collections.ArrayList elements; // recognition results
	#endregion
	
	#region Constructors
	
	/// <summary>
	/// Construct a <see cref="SubtitleLine"/> object with
	/// no text and a tail length.
	/// </summary>
	/// <param name="head">Time in seconds of head of part relative file/stream</param>
	/// <param name="len">Time in seconds of length relative head</param>
	/// <param name="tail">Time in seconds of tail of part</param>
	/// <param name="p">audio that is 'container' for this part</param>
	internal SubtitleLine(double head, double len, double tail,
	                   AudioConverter p)
	{		
		
		if (head < 0 || len < 0 || tail < 0)
		{
			throw new System.ArgumentException(StringResources.LookupString(1782689923));
		}
		
		this.startTime = head;
		this.duration = len;
		this.trailingGap = tail;
		this.audio = p;
	}
	
	/// <summary>
	/// Construct a <see cref="SubtitleLine"/> object with
	/// no text, length or tail
	/// </summary>
	/// <param name="head">Time in seconds of head relative playout (file/stream)</param>
	/// <param name="p">audio that is 'container' for this part</param>
	internal SubtitleLine(double head, AudioConverter p)
	{
		
		if (head < 0)
		{
			throw new System.ArgumentException(StringResources.LookupString(1782689923));
		}
		
		this.startTime = head;
		this.audio = p;
	}
	
	
	/// <summary>
	/// Construct a <see cref="SubtitleLine"/> 
	/// from a <see cref="TextFragment"/> object.
	/// </summary>
	/// <param name="seg">A <see cref="TextFragment"/> used to initialize this object
	/// to have start time, end time and text, if set.</param>
	/// <param name="p">audio that is 'container' for this part</param>
	internal SubtitleLine(TextFragment seg, AudioConverter p)
	{
		startTime = seg.GetStart();
		duration = seg.GetEnd()-seg.GetStart();
		trailingGap = 0;
		if(seg.GetText() != null)
		{
			rawText = TextHelper.NormalizeWords(seg.GetText()).Trim();
			fragments = seg.GetChildren();
		}
		audio = p;
	}
	#endregion
	
	#region Internal Properties
	/// <summary>
	/// Set the list of elements (notes and questions) of this line.
	/// </summary>
	/// <param name="val">list of elements</param>
	internal void Elements(System.Collections.ArrayList val)
	{
		elements = val;
	}
	
	/// <summary>
	/// Get the list of elements (notes and questions) of this line.
	/// </summary>
	internal System.Collections.ArrayList Elements()
	{
		return elements;
	}
	
	/// <summary>
	/// Gets the first line in the transcript where the phrase occurs.
	/// </summary>
	internal int FirstLine()
	{
		return this.firstLine;
	}
	
	/// <summary>
	/// Sets the first line in the transcript where the phrase occurs.
	/// </summary>
	internal void FirstLine(int val)
	{
		firstLine = val;
	}
	
	/// <summary>
	/// Gets the offset into the first line
	/// where the phrase occurs.
	/// </summary>
	internal int FirstWord()
	{
		return this.firstWord;
	}
	
	/// <summary>
	/// Sets the offset into the first line
	/// where the phrase occurs.
	/// </summary>
	internal void FirstWord(int val)
	{
		firstWord = val;
	}
	
	/// <summary>
	/// Determine the last line in the transcript 
	/// where the phrase ends.
	/// </summary>
	internal int LastLine()
	{
		return this.lastLine;
	}
	
	/// <summary>
	/// Set the last line in the transcript 
	/// where the phrase ends.
	/// </summary>
	internal void LastLine(int val)
	{
		this.lastLine = val;
	}
	
	/// <summary>
	/// Determine the offset into the last line
	/// where the phrase ends.
	/// </summary>
	internal int LastWord()
	{
		return this.lastWord;
	}
	
	/// <summary>
	/// Set the offset into the last line
	/// where the phrase ends.
	/// </summary>
	internal void LastWord(int val)
	{
		this.lastWord = val;
	}


	/// <summary>
	/// Get confidence of this line
	/// </summary>
	internal double Confidence()
	{
		return confidence;
	}

	/// <summary>
	/// Gets index of the first character of the phrase in the aligned text
	/// </summary>
	internal int CharStart()
	{
		return charStart;
	}
	
	/// <summary>
	/// Sets index of the first character of the phrase in the aligned text
	/// </summary>
	internal void CharStart(int val)
	{
		charStart = val;
	}
	
	
	/// <summary>
	/// cooked transcription from transcriber
	/// </summary>
	internal string Annotation()
	{
		return this.annotation;
	}
	
	/// <summary>
	/// cooked transcription from transcriber
	/// </summary>
	internal void Annotation(string val)
	{
		annotation = val;
	}
	
	/// <summary>
	/// Gets index of the last character of the phrase in the aligned text
	/// </summary>
	internal int CharEnd()
	{
		return charEnd;
	}
	
	/// <summary>
	/// Sets index of the last character of the phrase in the aligned text
	/// </summary>
	internal void CharEnd(int val)
	{
		charEnd = val;
	}
	
	/// <summary>
	/// Gets the raw text reduced to letters, dashes and underscores
	/// (blanks replaced by underscores).
	/// May return null.
	/// </summary>
	internal string SearchKey()
	{
		if (searchKey == null && rawText != null)
		{
			// The key is computed once and cached, so setting the raw text later does not update
			// it unless a merge recomputes it.
			searchKey = TextHelper.KeepLettersDashUnderscore(rawText.Replace(' ', '_'));
		}
		return searchKey;
	}
	
	internal int ParentIndex()
	{
		return parentIndex;
	}
	
	internal void ParentIndex(int val)
	{
		parentIndex = val;
	}
	
	internal int BlockIndex()
	{
		return blockIndex;
	}
	
	internal void BlockIndex(int val)
	{
		blockIndex = val;
	}
	/// <summary>
	/// Returns True when the phrase is Less Than 20% Confidence
	/// </summary>
	internal bool IsIgnorable()
	{
		return this.isIgnorable;
	}
	
	/// <summary>
	/// Sets or Clears the Less Than 20% Confidence Flag on a Phrase
	/// </summary>
	internal void IsIgnorable(bool val)
	{
		this.isIgnorable = val;
	}

	/// <summary>
	/// Sets value of Tail
	/// </summary>
	/// <value>Time of Tail</value>
	internal void TrailingGap(double val)
	{
		if (val < 0)
		{
			throw new System.ArgumentException(StringResources.LookupString(1782689923));
		}
		trailingGap = val;
	}
	
	/// <summary>
	/// Gets value of Tail
	/// </summary>
	/// <value>Time of Tail</value>
	internal double TrailingGap()
	{
		return trailingGap;
	}
	
	internal int Index()
	{
		return index;
	}
	
	internal void Index(int val)
	{
		index = val;
	}
	
	/// <summary>
	/// Gets the time of the end of this part (Head + Len + Tail)
	/// </summary>
	internal double EndTime()
	{
		return startTime + duration + trailingGap;
	}
	
	/// <summary>
	/// Sets the length value of this part
	/// </summary>
	internal void Duration(double val)
	{
		if (val < 0)
		{
			throw new System.ArgumentException(StringResources.LookupString(1782689923));
		}
		duration = val;
	}
	
	/// <summary>
	/// Gets the length value of this part
	/// </summary>
	/// <returns>Length value of this part</returns>
	internal double Duration()
	{
		return duration;
	}

	/// <summary>
	/// Gets the head value of this part
	/// </summary>
	/// <returns>Head value of this part</returns>
	internal double StartTime()
	{
		return startTime;
	}
	
	/// <summary>
	/// Sets the head value of this part
	/// </summary>
	/// <param name="val">double value of head</param>
	internal void StartTime(double val)
	{
		startTime = val;
	}
	
	internal TextFragment[] Fragments()
	{
		return fragments;
	}

	/// <summary>
	/// Gets transcribed text of part if set.
	/// May return null.
	/// </summary>
	internal string RawText()
	{
		return rawText;
	}

	internal void RawText(string val)
	{
		rawText = val;
	}

	/// <summary>
	/// Gets the text found for this part in the transcript lines.
	/// </summary>
	internal string ReferenceText()
	{
		return referenceText;
	}

	internal void ReferenceText(string val)
	{
		referenceText = val.Trim();
	}

	internal char Delimiter()
	{
		return delimiter;
	}

	internal void Delimiter(char val)
	{
		delimiter = val;
	}

	/// <summary>
	/// Gets the words of the transcribed text, or null when there is no text.
	/// </summary>
	internal string[] Words()
	{
		if (rawText == null)
		{
			return null;
		}
		if (words == null)
		{
			// Words are split once and cached; MergeWithLine and AppendLine refresh the cache, but
			// RawText(string) does not.
			words = rawText.Split(StringResources.LookupString(1782698645).ToCharArray());
		}
		return words;
	}

	internal void Words(string[] val)
	{
		words = val;
	}

	internal AudioConverter Audio()
	{
		return audio;
	}

	internal void Audio(AudioConverter val)
	{
		audio = val;
	}
	#endregion
	
	/// <summary>
	/// Dump object contents as string
	/// </summary>
	public override string ToString()
	{
		StringBuilder b = new StringBuilder(100);
		b.Append(StringResources.LookupString(1782690028)).Append(startTime);
		b.Append(StringResources.LookupString(1782689992)).Append((startTime + duration));
		b.Append(StringResources.LookupString(1782689851)).Append((startTime + duration + this.TrailingGap()));
		b.Append(StringResources.LookupString(1782689839)).Append(isIgnorable).Append(StringResources.LookupString(1782689822)).Append(confidence).Append(StringResources.LookupString(1782701049));
		if (referenceText != null)
		{
			b.Append(StringResources.LookupString(1782689804)).Append(referenceText);
		}
		if (rawText != null)
		{
			b.Append(StringResources.LookupString(1782689906)).Append(rawText);
		}
		return b.ToString();
	}
	
	#region methods more suited as verbs in verb phrases
	/// <summary>
	/// Returns the next key/id in the series for this part's sequence of elements.
	/// </summary>
	internal int NextIndex()
	{
		if (Elements() == null)
		{
			this.Elements(new System.Collections.ArrayList(3));
		}
		
		if (Elements().Count == 0)
		{
			return 0;
		}
		
		// assumes the sequence is in increasing order
		SerializedItem m = (SerializedItem) Elements()[Elements().Count - 1];
		// Relies on the elements being in increasing key order, so that the last one holds the
		// largest key. Every element must be a SerializedItem or the cast throws.
		return m.GetIndex() + 1;
	}
	
	/// <summary>
	/// Attempts to change the head and/or the tail so that there is silence before and after the speech.
	/// </summary>
	/// <returns>True is returned if the head was moved</returns>
	internal bool FitToSignal()
	{
		int start, terminus;
		double origStart;
		double origTail;
		bool retVal = false; // if head is changed, return true
		
		origStart = StartTime();
		origTail = EndTime();
		
		// Times are converted to sample ids by truncation, e.g. 1.25 s at 8000 Hz gives sample
		// 10000. The start id is not clamped, so a start beyond the samples would fail in the loop
		// below.
		start = (int) (( StartTime() * audio.RateHz())); // sample id
		terminus = (int) (( EndTime() * audio.RateHz()));
		int origEnd = terminus;
		// The end is clamped to the last sample so the scans never index past the signal. origEnd
		// keeps the unclamped id in case no sound is found.
		if (terminus >= audio.Samples().Length)
		{
			terminus = audio.Samples().Length - 1;
		}
		
		// find silence at the beginning
		for (int i = start; i <= terminus; i++)
		{
			if (audio.Samples()[i] > AppState.settings.threshold || audio.Samples()[i] < - AppState.settings.threshold)
			{
				start = i;
				break;
			}
		}
		
		// find silence at the end working back toward the start id
		bool madeEndChange = false;
		// Scans backwards, stopping at the new start, so the end found is never before the first
		// loud sample.
		for (int i = terminus; i >= start; i--)
		{
			if (audio.Samples()[i] > AppState.settings.threshold || audio.Samples()[i] < - AppState.settings.threshold)
			{
				origEnd = i;
				madeEndChange = true;
				break;
			}
		}
		
		// calculate the number of seconds (subtract the samples)
		double newStart = (double) start / (double) audio.RateHz();
		// The start only ever moves later; a rounding of the sample id down below the original
		// time is ignored.
		if ( newStart > origStart)
		{
			this.StartTime(newStart);
			retVal = true; // head changed, return true
		}
		
		// adjust the tail only if something other than silence was found
		if (! madeEndChange)
		{
			// when nothing else is there, then set the length to zero
			duration = 0;
		}
		else
		{
			// translate the samples to seconds
			duration = (double) origEnd / (double) audio.RateHz() - StartTime();
		}
		
		// set the tail to the distance between the new head and length
		// and the original end time
		trailingGap = (origTail - StartTime() - duration);
		
		return retVal;
	}
	#endregion
	
	#region Transcript Management
	
	/// <summary>
	/// Searches for the first question with a score and moves it to the
	/// position of the first question if it is not already there.
	/// </summary>
	/// <returns>true if changes made, false otherwise</returns>
	internal bool PromoteSpanToFront()
	{
		int start = -1;
		int terminus = -1;
		
		if (elements != null)
		{
			for (int i=0; i < elements.Count; i++)
			{
				object tmp = elements[i];
				if (tmp is OptionsQuestion)
				{
					OptionsQuestion tmpT = (OptionsQuestion) tmp;
					if (start < 0)
					{
						start = i;
					}
					// Only the first question with a score is taken; start records the first
					// question of any kind, which may be this same one.
					if (terminus < 0 && tmpT.HasScore == true)
					{
						terminus = i;
						break;
					}
				}
			}
			
			// if found and not at front
			if (terminus >= 0 && terminus > start)
			{
				object para = elements[terminus];
				elements.RemoveAt(terminus);
				elements.Insert(start, para);
				return true;
			}
		}
		
		return false;
	}
	
	#endregion
	
	#region Copy, Input and Output
	internal XmlElement ToXmlElement(XmlDocument doc)
	{
		XmlElement partNode = doc.CreateElement(StringResources.LookupString(1782689882));
		
		partNode.SetAttribute(StringResources.LookupString(1782689877), StartTime().ToString(StringResources.LookupString(1782700551)));
		partNode.SetAttribute(StringResources.LookupString(1782689861), duration.ToString(StringResources.LookupString(1782700551)));
		partNode.SetAttribute(StringResources.LookupString(1782700138), trailingGap.ToString(StringResources.LookupString(1782700551)));
		
		
		if(annotation != null && annotation.Trim().Length > 0)
		{
			XmlNode transcrip = doc.CreateElement(StringResources.LookupString(1782690738));
			transcrip.InnerText = annotation;
			partNode.AppendChild(transcrip);
		}
		if (elements != null && elements.Count > 0)
		{
			// Called before writing so the scored question is written first; this reorders the
			// live list, not just the output.
			this.PromoteSpanToFront();
			XmlElement subList = doc.CreateElement(StringResources.LookupString(1782690735));
			// now the others in the collection:
			foreach (SerializedItem m in elements) 
			{
				subList.AppendChild((System.Xml.XmlNode)m.ToXml(doc));
			}
			
			partNode.AppendChild(subList);
		}
		
		return partNode;
	}
	
	/// <summary>
	/// Catenate the values of the leaf elements of this part.
	/// </summary>
	/// <returns></returns>
	internal string JoinedSpanText()
	{
		// iterate through the collection
		if (elements == null)
		{
			return string.Empty;
		}
		System.Text.StringBuilder buf = new System.Text.StringBuilder(30);
		
		foreach(SerializedItem m in elements)
		{
			if (m.IsLeaf())
			{
				// when available, append the note's value (contains things like (BN) backround noise)
				buf.Append(m.GetOwner()).Append(StringResources.LookupString(1782690713));
			}
		}
		return buf.ToString();
	}
	
	internal void WriteXml(System.Xml.XmlTextWriter writer)
	{
		writer.WriteStartElement(StringResources.LookupString(1782689882));

		writer.WriteAttributeString(StringResources.LookupString(1782689877), StartTime().ToString(StringResources.LookupString(1782700551)));
		writer.WriteAttributeString(StringResources.LookupString(1782689861), duration.ToString(StringResources.LookupString(1782700551)));
		writer.WriteAttributeString(StringResources.LookupString(1782700138), trailingGap.ToString(StringResources.LookupString(1782700551)));

		writer.WriteStartElement(StringResources.LookupString(1782690738));
		// The annotation is written as CDATA even when it is null or blank, unlike ToXmlElement,
		// which leaves the element out when the annotation is blank.
		writer.WriteCData(annotation);
		writer.WriteEndElement(); // transcrip

		/* there may be multiple elements now...both the ranked result and the Question(s)*/
		
		if (elements != null && elements.Count > 0)
		{					
			// make sure the scored question comes first
			this.PromoteSpanToFront();
			
			writer.WriteStartElement(StringResources.LookupString(1782690735));
			// how many items in here?
			writer.WriteAttributeString(StringResources.LookupString(1782690808), elements.Count.ToString());

			foreach(object o in elements) 
			{
				// An Annotation is written as a type plus text. Every other element is cast to
				// OptionsQuestion, so any other element type throws InvalidCastException here.
				if (o is Annotation)
				{
					// RESULT - this section must remain backward compatible with previous
					// formats (1.10)!!!!!
					Annotation result = (Annotation) o;

					writer.WriteStartElement(StringResources.LookupString(1782700059));// result
					writer.WriteAttributeString(StringResources.LookupString(1782700050), result.GetOwner().ToString());// content attribute string version
					writer.WriteString(result.GetText());
					writer.WriteEndElement();
				}
				else // treat as Question
				{
					// QUESTION - this section must remain backward compatible with previous
					// formats (1.10)!!!!!  This is
					// why the element is called question even though
					// the underlying type is multiple answer from which
					// one is selected.

					OptionsQuestion q  = (OptionsQuestion) o;

					writer.WriteStartElement(StringResources.LookupString(1782700059));
					// the "result" is type zero in the 'upon read'
					writer.WriteAttributeString(StringResources.LookupString(1782700050), ((int) 0).ToString());
					// reload the question's state variables
					writer.WriteAttributeString(StringResources.LookupString(1782700155), q.HasScore.ToString());
					// The score is written under the same attribute name used for the tail of the
					// part, but on the result element rather than the part element.
					writer.WriteAttributeString(StringResources.LookupString(1782700138), q.Score.ToString());
					writer.WriteAttributeString(StringResources.LookupString(1782700134), q.MaxSelections.ToString());
					
					// the question text -- if there is a question text
					if (q.Prompt != null && q.Prompt.Length > 0)
					{
						writer.WriteStartElement(StringResources.LookupString(1782691235));// quest
						writer.WriteAttributeString(StringResources.LookupString(1782691216), q.ShowText.ToString());
						writer.WriteString(q.Prompt);
						writer.WriteEndElement(); // question text
					}
					
					// the list of answers --
					foreach (string answer in q.Options) 
					{	
						writer.WriteStartElement(StringResources.LookupString(1782700969));// answer
						writer.WriteString(answer);
						writer.WriteEndElement(); // answer
					}
					
					// the list of ids of selected answers --
					foreach(int id in q.SelectedAnswers) 
					{
						writer.WriteStartElement(StringResources.LookupString(1782700964));// selection
						writer.WriteString(id.ToString());
						writer.WriteEndElement(); // selection
					}
					
					writer.WriteEndElement();// result
				} // else
			} // foreach element
			writer.WriteEndElement();// element list
		}
		
		writer.WriteEndElement();// part
	}
	
	/// <summary>
	/// Read a part as written by <see cref="WriteXml"/> from an xml node.
	/// </summary>
	internal static SubtitleLine FromXml(System.Xml.XmlNode node)
	{
		// attributes are in seconds
		double Head = double.Parse(node.Attributes[StringResources.LookupString(1782689877)].Value);
		double Len = double.Parse(node.Attributes[StringResources.LookupString(1782689861)].Value);
		double T = double.Parse(node.Attributes[StringResources.LookupString(1782700138)].Value);
		string trans = string.Empty;
		
		System.Collections.ArrayList temp = new System.Collections.ArrayList();
		foreach(System.Xml.XmlNode branch in node.ChildNodes)
		{
			//name member of all nodes are exact case sensitive because use this check
			if(branch.Name.Equals(StringResources.LookupString(1782690738)))
			{
				trans = branch.InnerText;
			}
			else if(branch.Name.Equals(StringResources.LookupString(1782690735)))// the element list
			{
				// put the results on the list -- add them in order
				for (int x = 0; x < branch.ChildNodes.Count; x++)
				{
					// Each item is read with its position and the list built so far, so items can
					// refer back to earlier ones; order must match the order written.
					temp.Add(SerializedItem.FromXml(branch.ChildNodes[x], x, temp));
				}
			}
		}

		// now create the part with the sub-collection from the child nodes
		SubtitleLine part = new SubtitleLine(Head, Len, T, (AudioConverter) null);
		part.annotation = trans;
		part.elements = temp;

		return part;
					
	}
	#endregion
	
	#region General Methods

	/// <summary>
	/// Compares this object to another object. 
	/// </summary>
	/// <returns>time relative overlap between headtimes and tails of the parts</returns>
	internal double OverlapWith(SubtitleLine p)
	{
		// The overlap is computed over head through tail (EndTime includes the tail). Example:
		// this 2..5 and p 1..4 overlap by 4 - 2 = 2 s; disjoint parts give 0.
		if (startTime >= p.startTime)
		{
			if (this.EndTime() >= p.EndTime())
			{
				if (startTime >= p.EndTime())
				{
					return 0;
				}
				return p.EndTime() - startTime;
			}
			else
			{
				return this.EndTime() - startTime;
			}
		}
		else
		{
			// Here this part starts first and ends at or after p, so all of p lies inside it and
			// p's whole span is the overlap.
			if (this.EndTime() >= p.EndTime())
			{
				return p.EndTime() - p.startTime;
			}
			else
			{
				if(this.EndTime() <= p.startTime)
				{
					return 0;
				}
				else
				{
					return this.EndTime() - p.startTime;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Determines if two parts are equal based on start time, end time,
	/// and having the same set of markers.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is SubtitleLine)
		{
			SubtitleLine p = (SubtitleLine) obj;
			// Times are compared exactly as doubles, so values that differ only by rounding make
			// the parts unequal. GetHashCode uses the same fields, keeping the two consistent.
			if (p.StartTime() != StartTime())
				return false;
			if (p.EndTime() != this.EndTime())
				return false;
			if (p.duration != duration)
				return false;
			if (annotation == null)
			{
				if (p.annotation != null)
					return false;
			}
			else
			{
				if (p.annotation == null)
					return false;
				if (!annotation.Equals(p.annotation))
					return false;
			}
			if (elements == null)
			{
				if (p.elements != null)
					return false;
			}
			else
			{
				if (p.elements == null)
					return false;
				if (p.elements.Count != elements.Count)
					return false;
				for (int i=0; i < elements.Count; i++)
				{
					// Elements are compared in order, so the same elements in a different order
					// are not equal. A null element in this list would throw here.
					if (!elements[i].Equals(p.elements[i]))
						return false;
				}
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Describes how two parts differ based on start time, end time,
	/// and having the same set of markers.
	/// </summary>
	/// <returns>empty string when the parts are equal</returns>
	internal string DifferenceFrom(object obj)
	{
		if (obj is SubtitleLine)
		{
			SubtitleLine p = (SubtitleLine) obj;
			if (p.StartTime() != StartTime())
				return StringResources.LookupString(1782690805);
			if (p.EndTime() != this.EndTime())
				return StringResources.LookupString(1782690790);
			if (p.duration != duration)
				return StringResources.LookupString(1782690763);
			if (annotation == null)
			{
				if (p.annotation != null)
					return StringResources.LookupString(1782690620);
			}
			else
			{
				if (p.annotation == null)
					return StringResources.LookupString(1782690620);
				if (!annotation.Equals(p.annotation))
					return StringResources.LookupString(1782690620);
			}
			if (elements == null)
			{
				if (p.elements != null)
					return StringResources.LookupString(1782690605);
			}
			else
			{
				if (p.elements == null)
					return StringResources.LookupString(1782690605);
				if (p.elements.Count != elements.Count)
					return StringResources.LookupString(1782690605);
				
				// report the first element that differs
				for (int i=0; i < elements.Count; i++)
				{
					SerializedItem m = (SerializedItem) elements[i];
					// Reports only the first differing element, as its type name followed by the
					// difference text; an empty result means that element matched.
					string mresult = m.FormatValue(p.elements[i]);
					if (mresult.Length > 0)
					{
						return m.TypeName() + StringResources.LookupString(1782698367) + mresult;
					}
				}
			}
			return string.Empty;
		}
		// Returned for any non-SubtitleLine, including null.
		return StringResources.LookupString(1782701024);
	}
	
	/// <summary>
	/// Finds the line and word where the phrase starts by accumulating
	/// the words of the lines until the aligned text is matched.
	/// </summary>
	internal void LocateFirstWordInLines(LyricWordGroup[] lines, AlignedStrings mu, int lastLine, int firstToken)
	{
		// search lines for tokens, accumulate tokens until total char is counted, compare ignoring space and punc.
		
		// get the character count
		int actualEnd = TextHelper.FindNextLetter(mu.GetFirstText(), charStart);
		// The target runs from the given offset to the next letter at or after charStart, letters
		// only. An offset greater than that letter position throws ArgumentOutOfRangeException.
		string target = TextHelper.KeepLetters(mu.GetFirstText().Substring(lastLine, actualEnd+1-lastLine));
		
		// accumulate the lines until length equal
		System.Text.StringBuilder buf = new System.Text.StringBuilder(100);
		for (int i=firstToken; i < lines.Length; i++)
		{
			for (int j=0;j < lines[i].Words().Length; j++)
			{
				// accumulate
				buf.Append(lines[i].Words()[j]).Append(StringResources.LookupString(1782698645));
				// Letters are compared only once the raw buffer is at least as long as the target;
				// the buffer includes separators, so this is a cheap lower bound, not an exact
				// length test.
				if(buf.Length >= target.Length)
				{
					string nameBuf = TextHelper.KeepLetters(buf.ToString());
					
					// The match must begin at the start of the accumulated words, so words before
					// the phrase must already be excluded by firstToken.
					if (nameBuf.Length >= target.Length && nameBuf.IndexOf(target) == 0)
					{
						// set values
						firstLine = i;
						firstWord = j;
						return;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Finds the line and word where the phrase ends by accumulating
	/// the words of the lines until the aligned text is matched.
	/// </summary>
	internal void LocateLastWordInLines(LyricWordGroup[] lines, AlignedStrings mu, int lastLine, int firstToken)
	{
		// search lines for tokens, accumulate tokens until total char is counted, compare ignoring space and punc.
		
		// get the character count
		string target = TextHelper.KeepLetters(mu.GetFirstText().Substring(lastLine, charEnd + 1 - lastLine));
		
		// accumulate the lines until length equal
		System.Text.StringBuilder buf = new System.Text.StringBuilder(100);
		for (int i = firstToken; i < lines.Length; i++)
		{
			for (int j = 0; j < lines[i].Words().Length; j++)
			{
				// accumulate
				buf.Append(lines[i].Words()[j]).Append(StringResources.LookupString(1782698645));
				if(buf.Length >= target.Length)
				{
					string nameBuf = TextHelper.KeepLetters(buf.ToString());
					
					if (nameBuf.Length >= target.Length && nameBuf.IndexOf(target) == 0)
					{
						// set values
						this.lastLine = i;
						lastWord = j;
						return;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Starts the part at segs[id] right after the end of the previous part.
	/// </summary>
	internal void SyncStartWithPrevious(SubtitleLine[] segs, int id, LyricWordGroup[] lines)
	{
		if (id > 0 && segs[id].FirstLine() < 0 && segs[id - 1].LastLine() >= 0)
		{
			// When the previous part ended on the last word of its line, this part starts at word
			// zero of the next line rather than one past the end of the line.
			if (segs[id - 1].LastWord() == lines[segs[id - 1].LastLine()].Words().Length - 1)
			{
				segs[id].FirstLine(segs[id - 1].LastLine() + 1);
				segs[id].FirstWord(0);
				return;
			}
			segs[id].FirstLine(segs[id - 1].LastLine());
			segs[id].FirstWord(segs[id - 1].LastWord() + 1);
		}
	}
	
	/// <summary>
	/// Ends the part at segs[id] right before the start of the next part.
	/// </summary>
	internal void SyncEndWithNext(SubtitleLine[] segs, int id, LyricWordGroup[] lines)
	{
		if (id + 1 < segs.Length && segs[id + 1].FirstLine() >= 0 && segs[id].LastLine() < 0)
		{
			// A next part starting at word zero means this part ends on the last word of the line
			// before. With FirstLine zero this would index line -1.
			if (segs[id + 1].firstWord == 0)
			{
				segs[id].LastLine(segs[id + 1].FirstLine() - 1);
				segs[id].LastWord(lines[segs[id].LastLine()].Words().Length - 1);
				return;
			}
			segs[id].LastLine(segs[id + 1].FirstLine());
			segs[id].LastWord(segs[id + 1].firstWord - 1);
		}
	}

	/// <summary>
	/// Locates the start and end of the phrase in the transcript lines
	/// and builds the reference text from the words found.
	/// </summary>
	/// <param name="lines">word groups of the transcript</param>
	/// <param name="mu">aligned text including the searched-for transcription</param>
	/// <param name="segs">all parts of the stream</param>
	/// <param name="id">id of this part within segs</param>
	internal void ResolveStartPosition(LyricWordGroup[] lines, AlignedStrings mu, SubtitleLine[] segs, int id)
	{
		// Positions are only searched for when the start is unknown; an already set start skips
		// straight to the end search.
		if (firstLine < 0 || FirstWord() < 0)
		{
			// A part with no reference text is treated as an insertion and only takes the position
			// of its neighbour; referenceText must be set beforehand or this throws.
			if (referenceText.Length > 0)
			{
				if (id > 0 && segs[id - 1].lastLine >= 0 && segs[id - 1].lastWord >= 0)
				{
					// take the start from the end of the previous part
					this.SyncStartWithPrevious(segs, id, lines);
				}
				else
				{
					int actualStart = TextHelper.FindNextLetter(mu.GetFirstText(), charStart);
					// The term is every character of the aligned text up to the first letter of
					// the phrase, with two marker strings removed, and is looked for anywhere in
					// the growing word buffer.
					string term = mu.GetFirstText().Substring(0, actualStart + 1).Replace(StringResources.LookupString(1782700482), string.Empty).Replace(StringResources.LookupString(1782709640), string.Empty);

					// search the lines for this term, quit as the first instance is flagged
					bool found = false;
					System.Text.StringBuilder buf = new System.Text.StringBuilder(20);
					for (int i=0;i < lines.Length; i++)
					{
						for (int j=0; j < lines[i].Words().Length; j++)
						{
							buf.Append(lines[i].Words()[j]).Append(StringResources.LookupString(1782698645));
							string searAct = TextHelper.KeepLettersDashUnderscore(buf.ToString());
							if (searAct.Length >= term.Length && searAct.IndexOf(term) >= 0)
							{
								this.FirstLine(i);
								this.FirstWord(j);
								found = true;
								break;
							}
						}
						if (found)
						{
							break;
						}
					}

					// On failure the raw text is cleared too, so later passes skip this part
					// because RawText() is null.
					if (!found)
					{
						// admit failure
						this.ResetPositions();
						return;
					}
				}
			}
			else
			{
				// an insertion takes its position from the previous part
				if (id > 0)
				{
					if (segs[id - 1].ReferenceText().Length == 0)
					{
						// An insertion following another insertion shares its start, so a run of
						// insertions all point to the same place.
						firstLine = segs[id - 1].firstLine;
						firstWord = segs[id - 1].firstWord;
					}
					else if (segs[id - 1].lastLine >= 0 && segs[id - 1].lastWord >= 0)
					{
						firstLine = segs[id - 1].lastLine;
						firstWord = segs[id - 1].lastWord;
					}
				}
				else
				{
					firstLine = 0;
					firstWord = 0;
				}
				// An insertion has no end of its own; the end stays unset and no reference text is
				// built.
				this.lastLine = -1;
				this.LastWord(-1);
				return;
			}
		}
		if (this.lastLine < 0 || LastWord() < 0)
		{
			if (id + 1 < segs.Length && segs[id+1].firstLine >= 0 && segs[id+1].FirstWord() >= 0)
			{
				this.SyncEndWithNext(segs, id, lines);
			}
			else
			{
				// iterate on for the end terms in the transcript.
				bool found = false;
				System.Text.StringBuilder buf = new System.Text.StringBuilder(20);
				string peek = TextHelper.KeepLettersDashUnderscore(referenceText);

				for (int i=FirstLine();i < lines.Length; i++)
				{
					int first = 0;
					if (i == this.firstLine)
					{
						first = this.FirstWord();
					}
					for (int j=first;j < lines[i].Words().Length; j++)
					{
						buf.Append(lines[i].Words()[j]).Append(StringResources.LookupString(1782698645));
						string search = TextHelper.KeepLettersDashUnderscore(buf.ToString());

						if (search.Length >= peek.Length && search.IndexOf(peek) >= 0)
						{
							this.lastLine = i;
							this.lastWord = j;
							found = true;
							break;
						}
					}
					if (found)
					{
						break;
					}
					// The line separator is appended after each whole line so the accumulated text
					// matches how lines join in the reference text.
					buf.Append(lines[i].Separator());
				}
				if (!found)
				{
					this.ResetPositions();
					return;
				}
			}
		}

		// string building - to get the actual recognised result
		System.Text.StringBuilder clickTrack = new System.Text.StringBuilder(100);
		// The reference text is rebuilt from the located words; a line separator and a blank are
		// added only when the phrase covers the end of that line.
		for (int i=FirstLine(); i <= this.lastLine; i++)
		{
			int first = 0;
			if (i == this.firstLine)
			{
				first = this.FirstWord();
			}
			int last = lines[i].Words().Length - 1;
			if (i == this.lastLine)
			{
				last = this.lastWord;
			}
			clickTrack.Append(TextHelper.NormalizeWords(string.Join(StringResources.LookupString(1782698645),lines[i].Words(), first, last - first + 1)));
			if (last == lines[i].Words().Length - 1)
			{
				clickTrack.Append(lines[i].Separator()).Append(StringResources.LookupString(1782698645));
			}
		}
		
		this.ReferenceText(clickTrack.ToString());
	}

	/// <summary>
	/// Locates the end of the phrase, starting from the first line and word
	/// already set, and builds the reference text from the words passed.
	/// </summary>
	internal void ResolveEndPosition(LyricWordGroup[] lines, AlignedStrings mu, SubtitleLine[] segs, int id)
	{
		// The target is the phrase's letters only, from charStart to charEnd inclusive; e.g.
		// charStart 4, charEnd 9 takes 6 characters.
		string target = TextHelper.KeepLetters(mu.GetFirstText().Substring(charStart, charEnd - charStart + 1));
		if (target.Length == 0)
		{
			this.ResetPositions();
			return;
		}
		int endLine = -1;
		int endWord = -1;
		System.Text.StringBuilder buf = new System.Text.StringBuilder(20);

		// a single word that does not start the transcript word is not a match
		if (Words().Length == 1)
		{
			int at = lines[FirstLine()].Words()[firstWord].IndexOf(target);
			if (at > 0)
			{
				this.ResetPositions();
				return;
			}
		}

		for (int j = firstWord; j < lines[FirstLine()].Words().Length; j++)
		{
			buf.Append(lines[FirstLine()].Words()[j]).Append(StringResources.LookupString(1782698645));
			string worked = TextHelper.KeepLetters(buf.ToString());
			// Inside the first line a prefix match is enough, while the following lines below need
			// an exact match of the letters.
			if (worked.IndexOf(target) == 0)
			{
				endLine = FirstLine();
				endWord = j;
				break;
			}
		}
		// When the phrase ends on the last word of its first line, the trailing blank is swapped
		// for the line separator and a blank.
		if (endWord == lines[FirstLine()].Words().Length - 1)
		{
			buf.Remove(buf.Length - 1, 1);
			buf.Append(lines[FirstLine()].Separator()).Append(' ');
		}

		// not in the first line - continue with the following lines
		if (endLine < 0 && endWord < 0)
		{
			for (int i = FirstLine() + 1; i < lines.Length; i++)
			{
				// Before each new line the trailing blank is replaced by the previous line's
				// separator, keeping the buffer in the same form as the reference text.
				buf.Remove(buf.Length - 1, 1);
				buf.Append(lines[i - 1].Separator()).Append(' ');
				for (int j = 0; j < lines[i].Words().Length; j++)
				{
					buf.Append(lines[i].Words()[j]).Append(StringResources.LookupString(1782698645));
					string worked = TextHelper.KeepLetters(buf.ToString());
					if (worked.Equals(target))
					{
						endLine = i;
						endWord = j;
						break;
					}
				}
				if (endLine >= 0 || endWord >= 0)
				{
					break;
				}
			}
		}

		// If no end is found, both stay -1 and the reference text still holds all words scanned,
		// so callers must check LastLine().
		this.lastLine = endLine;
		this.LastWord(endWord);
		this.ReferenceText(buf.ToString());
	}

	/// <summary>
	/// Clears the text and the positions so that a failed search can be handled by the caller.
	/// </summary>
	protected internal void ResetPositions()
	{
		// Clearing the raw text makes Words() return null and marks the part as done for
		// ResolvePositions.
		this.RawText((string)null);
		this.firstLine = -1;
		this.firstWord = -1;
		this.lastLine = -1;
		this.lastWord = -1;
	}
	
	/// <summary>
	/// Works all of the parts in a stream that have transcribed text
	/// </summary>
	/// <param name="parts">Array of parts from a production line.</param>
	/// <param name="mu">aligned text of the stream</param>
	internal static void CheckReferenceTexts(SubtitleLine[] parts, AlignedStrings mu)
	{
		for(int i = 0;i < parts.Length; i++)
		{
			if(parts[i] != null && parts[i].RawText() != null)
			{
				// The value read here is discarded; the loop has no effect beyond evaluating the
				// getter.
				parts[i].ReferenceText();
			}
		}
	}
	
	/// <summary>
	/// Appends the following part to this one, extending its length and
	/// joining texts, elements and fragments.
	/// </summary>
	internal void MergeWithLine(SubtitleLine next)
	{
		// Parts may only be merged forward in time. The new length runs from this start to the end
		// of next's length, and next's tail becomes the tail.
		if (next.StartTime() < startTime)
		{
			throw new ArgumentException(StringResources.LookupString(1782690568));
		}
		
		trailingGap = next.trailingGap;
		duration = next.StartTime() + next.duration - this.StartTime();
		
		// we only need one here.
		this.CharEnd(next.charEnd);
		blockIndex = next.blockIndex;
		if (next.rawText != null)
		{
			// Texts are joined with no separator here, unlike AppendLine, which puts a blank
			// between them. Search key and words are rebuilt at once because both are cached.
			rawText += next.rawText;
			searchKey = TextHelper.KeepLettersDashUnderscore(rawText.Replace(' ', '_'));
			words = rawText.Split(StringResources.LookupString(1782698645).ToCharArray());
		}
		if (next.annotation != null)
		{
			annotation += next.annotation;
		}
		
		// The flag is refreshed after the annotations are joined and the length has grown, since
		// both feed its ratio.
		this.UpdateIgnorableFlag();
		
		if (this.elements != null)
		{
			if (next.elements != null)
			{
				this.elements.AddRange(next.elements);
				
				this.PromoteSpanToFront(); // have to do it here because the wrapper
				// does not know its next.
			}
		}
		else
		{
			if (next.elements != null)
			{
				// The list of the next part is taken over without copying, so both parts share it
				// afterwards.
				this.elements = next.elements;
			}
		}
		
		if (fragments == null)
		{
			fragments = next.fragments;
		}
		else
		{
			if (next.fragments == null)
			{
				// Returning here is the last step, so nothing after the fragment merge is skipped.
				return;
			}
			TextFragment[] mergedSequence = new TextFragment[fragments.Length + next.fragments.Length];
			System.Array.Copy(fragments, 0, mergedSequence, 0, fragments.Length);
			System.Array.Copy(next.fragments, 0, mergedSequence, fragments.Length, next.fragments.Length);
			fragments = mergedSequence;
		}
	}
	
	/// <summary>
	/// Flags the part as ignorable when there is no transcription or
	/// it has less than 0.2 letters per second
	/// </summary>
	internal void UpdateIgnorableFlag()
	{
		if (annotation == null)
		{
			this.isIgnorable = true;
			return;
		}
		// The ratio is letters per second; e.g. 1 letter over 10 s gives 0.1, which is ignorable.
		// A zero length is never flagged by this test.
		if (duration != 0 && TextHelper.KeepLetters(annotation).Length / duration < .2)
		{
			this.isIgnorable = true;
			return;
		}
		this.isIgnorable = false;
	}
	#endregion

	#region Word alignment
	
	/// <summary>
	/// Appends the following part to this one, separating the texts by a blank
	/// </summary>
	protected internal void AppendLine(SubtitleLine p)
	{
		if (p.StartTime() < startTime)
		{
			throw new ArgumentException(StringResources.LookupString(1782690568));
		}
		
		trailingGap = p.trailingGap;
		duration = p.StartTime() + p.duration - this.StartTime();
		
		if (p.rawText != null)
		{
			// A null raw text in this part becomes an empty string, so the result then begins with
			// the blank separator.
			rawText = rawText + StringResources.LookupString(1782698645) + p.rawText;
			searchKey = TextHelper.KeepLettersDashUnderscore(rawText.Replace(' ', '_'));
			words = rawText.Split(StringResources.LookupString(1782698645).ToCharArray());
		}
		if (p.annotation != null)
		{
			annotation += p.annotation;
		}
		if (fragments == null)
		{
			fragments = p.fragments;
		}
		else
		{
			if (p.fragments == null)
			{
				return;
			}
			TextFragment[] mergedSequence = new TextFragment[fragments.Length + p.fragments.Length];
			System.Array.Copy(fragments, 0, mergedSequence, 0, fragments.Length);
			System.Array.Copy(p.fragments, 0, mergedSequence, fragments.Length, p.fragments.Length);
			fragments = mergedSequence;
		}
	}

	/// <summary>
	/// Resolves the transcript positions of all parts that have text
	/// but no reference text yet.
	/// </summary>
	internal static void ResolvePositions(SubtitleLine[] p, AlignedStrings m, LyricWordGroup[] lines)
	{
		// first pass: parts whose start or neighbours are known
		for (int i = 0; i < p.Length; i++)
		{
			// p[i] maybe null when discard feature is available
			if (p[i] == null || p[i].RawText() == null || p[i].ReferenceText() != null)
			{
				continue;
			}
			// Parts whose phrase holds no letters are skipped in both passes and keep no position.
			string target = TextHelper.KeepLetters(m.GetFirstText().Substring(p[i].charStart,
				p[i].charEnd - p[i].charStart + 1));
			if (target.Length == 0)
			{
				// nothing to look for so do nothing...
				continue;
			}

			// The first pass handles parts whose position is already known or can be taken from
			// one neighbour; the second pass fills parts lying between two located neighbours.
			if (p[i].firstLine >= 0 && p[i].lastLine >= 0)
			{
				p[i].ResolveEndPosition(lines, m, p, i);
			}
			else if (i > 0 && p[i-1] != null && p[i-1].LastLine() >= 0 && p[i].LastLine() >= 0)
			{
				p[i].SyncStartWithPrevious(p, i, lines);
				p[i].ResolveEndPosition(lines, m, p, i);
			}
			else if (i < p.Length - 1 && p[i].FirstLine() >= 0 && p[i+1] != null && p[i+1].FirstLine() >= 0)
			{
				p[i].SyncEndWithNext(p, i, lines);
				p[i].ResolveEndPosition(lines, m, p, i);
			}
		}

		// second pass: fill the gaps between resolved neighbours
		for (int i = 0; i < p.Length; i++)
		{
			// p[i] maybe null when discard feature is available
			if (p[i] == null || p[i].RawText() == null || p[i].ReferenceText() != null)
			{
				continue;
			}
			if (p[i].firstLine < 0 || p[i].ReferenceText() == null)
			{
				string target = TextHelper.KeepLetters(m.GetFirstText().Substring(p[i].charStart,
					p[i].charEnd - p[i].charStart + 1));
				if (target.Length == 0)
				{
					continue;
				}

				if (p[i].firstLine >= 0 && p[i].lastLine >= 0)
				{
					p[i].ResolveEndPosition(lines, m, p, i);
				}
				else if (i > 0 && i < p.Length - 1 && p[i-1] != null && p[i-1].LastLine() >= 0 && p[i+1] != null && p[i+1].FirstLine() >= 0)
				{
					// start right after the previous part
					if (p[i-1].LastWord() == lines[p[i-1].LastLine()].Words().Length - 1)
					{
						p[i].FirstLine(p[i-1].LastLine() + 1);
						p[i].FirstWord(0);
					}
					else
					{
						p[i].FirstLine(p[i-1].LastLine());
						p[i].FirstWord(p[i-1].LastWord() + 1);
					}
					// end right before the next part
					if (p[i+1].firstWord == 0)
					{
						p[i].LastLine(p[i+1].FirstLine() - 1);
						p[i].LastWord(lines[p[i].LastLine()].Words().Length - 1);
					}
					else
					{
						p[i].LastLine(p[i+1].FirstLine());
						p[i].LastWord(p[i+1].FirstWord() - 1);
					}
					p[i].ResolveEndPosition(lines, m, p, i);
				}
			}
		}
	}
	
	/// <summary>
	/// Aligns the words of the reference text with the words of the transcribed text
	/// </summary>
	internal void AlignReferenceWords()
	{
		String[] base_text = referenceText.Split(StringResources.LookupString(1782698645).ToCharArray());
		Words();
		SequenceAligner compare = null;
		// The longer word list is always passed first. The aligner result is not kept in either
		// branch, so only side effects of Align() matter.
		if (base_text.Length > words.Length)
		{
			compare = new SequenceAligner(base_text, words);
			compare.Align();
			return;
		}
		else
		{
			compare = new SequenceAligner(words, base_text);
		}
		compare.Align();
	}
	
	/// <summary>
	/// Returns true if the last character of the phrase lies inside a word
	/// that continues after it
	/// </summary>
	/// <param name="m">aligned text holding the phrase</param>
	internal bool EndsWithinWord(AlignedStrings m)
	{
		// The end-of-text check comes first so the forward scans below never start past the last
		// character; an empty aligned text would still fail the index here.
		if (charEnd == m.GetFirstText().Length - 1)
		{
			return false;
		}
		if (m.GetFirstText()[charEnd] == '_')
		{
			return false;
		}
		if (Char.IsLetter(m.GetFirstText()[charEnd]))
		{
			// find next underscore
			for (int i = charEnd + 1; true; i++)
			{
				if (Char.IsLetter(m.GetFirstText()[i]))
				{
					return true;
				}
				if (m.GetFirstText()[i] == '_')
				{
					return false;
				}
				if (i == m.GetFirstText().Length - 1)
				{
					return false;
				}
			}
		}
		else
		{
			// Walks back over non-letters until a letter is met; an underscore first means the
			// phrase ended on the gap between words. Index zero is never tested.
			for (int i = charEnd-1; i > 0; i--)
			{
				if (Char.IsLetter(m.GetFirstText()[i]))
				{
					break;
				}
				if (m.GetFirstText()[i] == '_')
				{
					return false;
				}
			}
			for (int i = charEnd+1; i<= m.GetFirstText().Length - 1 ; i++)
			{
				if (Char.IsLetter(m.GetFirstText()[i]))
				{
					return true;
				}
				if (m.GetFirstText()[i] == '_')
				{
					return false;
				}
				if (i == m.GetFirstText().Length - 1)
				{
					return false;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns true if the first character of the phrase lies inside a word
	/// that begins before it
	/// </summary>
	internal bool StartsWithinWord(AlignedStrings m)
	{
		// A phrase at position zero cannot continue a word that began before it; the loop below
		// also returns false when it reaches index zero without deciding.
		if (charStart == 0)
		{
			return false;
		}
		if (m.GetFirstText()[charStart] == '_')
		{
			return false;
		}
		if (Char.IsLetter(m.GetFirstText()[charStart]))
		{
			for (int i = charStart-1; i >= 0 ; i--)
			{
				if (i == 0)
				{
					return false;
				}
				if (Char.IsLetter(m.GetFirstText()[i]))
				{
					return true;
				}
				if (m.GetFirstText()[i] == '_')
				{
					return false;
				}
			}
		}
		for (int i = charStart-1; i >= 0; i--)
		{
			if (i == 0)
			{
				return false;
			}
			if (Char.IsLetter(m.GetFirstText()[i]))
			{
				break;
			}
			if (m.GetFirstText()[i] == '_')
			{
				return false;
			}
		}
		// find next underscore
		for (int i = charStart+1; true; i++)
		{
			if (Char.IsLetter(m.GetFirstText()[i]))
			{
				return true;
			}
			if (m.GetFirstText()[i] == '_')
			{
				return false;
			}
			if (i == m.GetFirstText().Length - 1)
			{
				return false;
			}
		}
	}
	#endregion
	
	public override int GetHashCode() 
	{
		double start = StartTime();
		// Uses the same fields as Equals, so equal parts hash equally. Elements are combined by
		// XOR, so swapping two elements gives the same hash even though Equals then differs.
		int result = start.GetHashCode()^ EndTime().GetHashCode()^duration.GetHashCode()^(annotation == null ? 0 : annotation.GetHashCode());
		
		if (elements != null)
		{
			for (int i=0; i < elements.Count; i++)
			{
				if (elements[i] != null)
				{
					result ^= elements[i].GetHashCode();
				}
			}
		}
		
		return result;
	}
}
