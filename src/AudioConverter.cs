using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

internal sealed partial class AudioConverter
{
	private ExtraChunk fillerChunk;
	private string filename;
	private double time;
	private LyricsDocument lyrics;
	private string label;
	private RiffHeader header = new RiffHeader();
	private FormatChunk fmt = new FormatChunk();
	private DataChunk data = new DataChunk();

	internal AudioConverter()
	{
		
	}
	
	internal AudioConverter(AudioConverter origChunks, double begin, double end)
	{	
		// The end is clamped to the last sample. At 8000 Hz, begin 1.5 s and end 2.0 s copy 4000
		// samples starting at index 12000.
		if ((end*origChunks.RateHz()) >= origChunks.Samples().Length)
		{
			MessageBox.Show("end time is beyond the end of file. Setting end to the end of file");
			end = ((double)(origChunks.Samples().Length-1)) / ((double)origChunks.RateHz());
		}
		short[] outSampleBuffer = new short[(int)((end-begin)*origChunks.RateHz())];
		Array.Copy(origChunks.Samples(), (int)(begin*origChunks.RateHz()), outSampleBuffer, 0, outSampleBuffer.Length);
		
		fmt = (FormatChunk)origChunks.fmt.Clone();
		
		data = new DataChunk(origChunks, outSampleBuffer);

		header = new RiffHeader(origChunks, outSampleBuffer);
	}

	internal AudioConverter(AudioConverter origChunks, short[] data)
	{	
		fmt = (FormatChunk)origChunks.fmt.Clone();
		this.data = new DataChunk(origChunks, data);
		header = new RiffHeader(origChunks, data);
	}

	internal AudioConverter(AudioConverter origChunks, short[] data, double time)
	: this(origChunks, data)
	{
		this.time = time;
	}

	internal AudioConverter(AudioConverter origChunks, short[] data, int sampleRate, double time)
	{	
		header = new RiffHeader(origChunks, data);
		fmt = (FormatChunk)origChunks.fmt.Clone();
		fmt.SampleRate = (uint) sampleRate;
		// This byte rate is for one channel of 16-bit samples: 16000 Hz gives 32000.
		fmt.ByteRate   = fmt.SampleRate * 2;
		

		this.time = time;
		this.data = new DataChunk(origChunks,data);
	}

	internal AudioConverter(string sndFile)
	{
		filename = sndFile;
		time = 0;
		using (BinaryReader b = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
		{
			/* header chunk for WAVE files */
			//chunkname:"RIFF"
			header.ReadBinaryData(b);

			/* fmt Chunk */
			// ChunkName:"fmt "
			// ChunkSize(byte) normally 16 PCM else variable.
			fmt.ReadBinaryData(b);

			/* check for fillerChunk "JUNK" */
			data.DataId = b.ReadBytes(4);
			Encoding enc  = System.Text.Encoding.ASCII;
			string ChunkName = new string(enc.GetChars(data.DataId));
			if (ChunkName.Equals("JUNK"))
				{
					fillerChunk = new ExtraChunk();
					fillerChunk.ReadBinaryData(b);
					data.ReadBinaryDataAfterFiller(b);
				}
			else
			{
				data.ReadBinaryData(b);
			}

			// Checked before allocating, so a file shorter than its declared count fails here
			// instead of partway through reading.
			long remainingSamples = (b.BaseStream.Length - b.BaseStream.Position) / 2;
			if (data.SampleCount > remainingSamples)
			{
				throw new EndOfStreamException("sample count exceeds the data in the file");
			}
			data.Values = new short[data.SampleCount];
			// Samples are always read as 16-bit values, whatever BitsPerSample says.
			for (int i = 0; i < data.SampleCount ; i++)
			{
				data.Values[i] = b.ReadInt16();
			}
		}
	}
	/// <summary>
	/// Splits the audio between begin and end into segments separated by silence
	/// </summary>
	/// <param name="minLengthSilence" type="double">
	///     <para>
	///   Minimum length of the silence in seconds
	///   </para>
	/// </param>
	/// <param name="energyThreshold" type="int">
	///     <para>
	///   The threshold for energy of the audio, considered as silence
	///   </para>
	/// </param>
	/// <param name="begin" type="double">
	///     <para>
	///   The beggining of the utterance. in seconds
	///   </para>
	/// </param>
	/// <param name="end" type="double">
	///     <para>
	///   The end of the utterance. in seconds
	///   </para>
	/// </param>
	/// <param name="chunks" type="AudioConverter">
	///     <para>
	///   The selected audio
	///   </para>
	/// </param>
	/// <returns>
	///     <para>
	/// The segments found, each with its duration and the length of the silence that follows it.
	///   </para>
	/// </returns>
	internal static SubtitleLine[] FindSilentGaps(double minLengthSilence, int energyThreshold, double begin, double end, AudioConverter chunks)
	{
		
		int minSilenceDurationInSamples = (int)(minLengthSilence*chunks.RateHz());
		
		if (energyThreshold <= 0)
			{
				throw new ArgumentException("minLengthSilence <= 0");
			}
		
		if (minLengthSilence <= 0)
			{
				throw new ArgumentException("minLenghtSilence <= 0");
			}

		if (begin >= end)
		{
			throw new ArgumentException("begin >= end");
		}

		
		ArrayList speech = new ArrayList(2000);
		ArrayList ret = new ArrayList(10);
		int beginSlice = (int) (begin*chunks.RateHz());
		int endSlice = (int) (end*chunks.RateHz());
		
		//if cut is bigger then the array length, give the max length
		if(endSlice >= chunks.Samples().Length)
			 endSlice = chunks.Samples().Length-1;

		//if the endSlice is < 2 then return
		if(endSlice < 2)
			{
				return null;
			}
		
		short[] tempSamples = new short[endSlice - beginSlice];
		
		System.Array.Copy(chunks.Samples(), beginSlice, tempSamples, 0, tempSamples.Length);
		
		bool wasSound=true;
		bool sound = wasSound;

		int t = 0;

		//first segment
		SubtitleLine feedback = new SubtitleLine(begin, chunks);

		//iterate over all the current chunk samples
		for (int i = 0; i < tempSamples.Length; i++)
		{
			//if the sample amplitude is above the threshold
			if (tempSamples[i] > energyThreshold || tempSamples[i] < -energyThreshold)
			{
				//check if there was sound in the last iteration
				if (wasSound != sound && speech.Count >= minSilenceDurationInSamples)
				{
					//add the length of the silence found
					feedback.TrailingGap((double)speech.Count / (double)chunks.RateHz());
					
					//remove time of previous speech cut from silence cut
					feedback.Duration((double)(i-speech.Count-t) /(double)chunks.RateHz());

					//add the silence in the arraylist
					ret.Add(feedback);
					
					//new segment at the position of the silence that was just found
					feedback = new SubtitleLine((double)(i/((double)chunks.RateHz()))+begin, chunks);
					t = i;
				}
				
				// A quiet run shorter than the minimum is dropped here, so it counts as part of
				// the surrounding line.
				speech.Clear();
				wasSound = sound;
			}
			else
			{
				speech.Add(i);
				sound = !wasSound;
			}
		}

		// A quiet run at the end of the slice becomes the trailing gap even when it is shorter
		// than the minimum.
		if (speech.Count > 0)
		{
			feedback.TrailingGap((double)speech.Count / (double)chunks.RateHz());
			feedback.Duration((double)(tempSamples.Length - speech.Count - t ) / (double)chunks.RateHz());
			ret.Add(feedback);
		}
		else //if there is no silence
		{
			// An empty slice (begin and end falling on the same sample) skips this and yields an
			// empty array.
			if (t <= (tempSamples.Length - 1))
			{
				//check if there is still sound to check
				int spch = 0;
				for (int i = t; i < tempSamples.Length; i++)
				{
					if (tempSamples[i] > energyThreshold || tempSamples[i] < -energyThreshold)
					{
						spch++;	
					}
				}
				if (spch > 0)
				{
					feedback.Duration((double) (tempSamples.Length - t )/ (double)chunks.RateHz());
					feedback.TrailingGap(0);
				}
				else
				{
					
					feedback.Duration(0);
					feedback.TrailingGap((double)(tempSamples.Length - t) / (double)chunks.RateHz());
				}					
				ret.Add(feedback);
			}
		}

		SubtitleLine[] feedbackArray = new SubtitleLine[ret.Count];
		
		int counter = 0; foreach(SubtitleLine line in ret)
		{
			feedbackArray[counter] = line;
			counter++;
			
		}
				
		return feedbackArray;
	}

	/// <summary>
	/// Cuts the samples of the given line out of this audio
	/// </summary>
	internal AudioConverter Extract(SubtitleLine line)
	{
		int beginSample = (int)(line.StartTime() * RateHz());
		int endSample = (int)(line.EndTime() * RateHz());
		// The end sample is included: at 8000 Hz, 1.0 s to 1.5 s copies samples 8000 to 12000,
		// 4001 in all.
		if (endSample >= Samples().Length)
		{
			endSample = Samples().Length - 1;
		}
		int length = endSample - beginSample + 1;
		short[] partSamples = new short[length];
		Array.Copy(Samples(), beginSample, partSamples, 0, length);
		AudioConverter part = new AudioConverter(this, partSamples, beginSample / RateHz());
		return part;
	}

	/// <summary>
	/// Describes the audio file and its chunks
	/// </summary>
	internal string Describe()
	{
		StringBuilder sb = new StringBuilder(40);
		sb.Append(StringResources.LookupString(1782698662)).Append(filename).Append(StringResources.LookupString(1782698645)).Append(fmt.BitsPerSample);
		sb.Append(StringResources.LookupString(1782698637)).Append(fmt.Channels).Append(StringResources.LookupString(1782698744)).Append(fmt.SampleRate);
		sb.Append(StringResources.LookupString(1782698731)).Append(data.SampleCount).Append(StringResources.LookupString(1782698724));
		sb.Append(StringResources.LookupString(1782698708)).Append(time).Append(StringResources.LookupString(1782698552));
		sb.Append(StringResources.LookupString(1782698547));
		sb.Append(header.ToString()).Append("\n\n").Append(fmt.ToString()).Append("\n\n");
		if (fillerChunk != null)
		{
			sb.Append(fillerChunk.ToString()).Append("\n\n");
		}
		sb.Append(data.ToString()).Append("\n\n");
		return sb.ToString();
	}

	/// <summary>
	/// Keeps only the first channel of the audio
	/// </summary>
	internal AudioConverter ExtractChannel()
	{
		// Mono audio is returned as it is, not copied.
		if (fmt.Channels == 1)
			return this;

		// Keeps the first value of each interleaved frame: 10 stereo values give 5.
		short[] tempData = new short[data.Values.Length / fmt.Channels];

		for (int i = 0; i < tempData.Length; i++)
		{
			tempData[i] = data.Values[i * fmt.Channels];
		}
		FormatChunk tempFmt = (FormatChunk)fmt.Clone();
		tempFmt.Channels = 1;
		tempFmt.ByteRate = fmt.ByteRate / fmt.Channels;
		tempFmt.BlockAlign = (ushort)(fmt.BlockAlign / fmt.Channels);
		
		DataChunk da = new DataChunk();
		da.DataId=	(byte[])data.DataId.Clone();
		da.Values = tempData;
		da.DataSize = (uint) tempData.Length * 2;
		da.SampleCount =  tempData.Length;

		RiffHeader datachunk = new RiffHeader(this, tempData);
		
		AudioConverter converted = new AudioConverter();
		converted.header = datachunk;
		converted.fmt	   = tempFmt;
		converted.data   = da;



		// Drops as many trailing characters as ".MixedDown.wav" has without checking the name ends
		// with it; a shorter name throws ArgumentOutOfRangeException.
		string tempName = filename.Substring (0, filename.Length - ".MixedDown.wav".Length);
		converted.filename = tempName + ".tel.wav";

		return converted;
	}

	/// <summary>
	/// Writes the audio to its file
	/// </summary>
	internal void Save()
	{
		// filename should not be null
		if (filename == null)
		{
			throw new System.NullReferenceException( "Exception Filename is null " );
		}

		// filename should not be empty
		if (filename.Length == 0)
		{
			// throw an error
			throw new System.ApplicationException( "filename is empty" );
		}

		/* 
		 * delete the file (if it already exists)
		 * and create it again
		 */
		if (File.Exists(filename)) 
		{
			File.Delete(filename);
		}
		using (File.Create(filename)) {}

		using (FileStream fs = File.OpenWrite(filename))
		{
			BinaryWriter b = new BinaryWriter(fs);

			/* HEADER AUDIO CHUNK */
			header.WriteBinaryData (b);

			/* FORMAT CHUNK */
			fmt.WriteBinaryData (b);

			/* DATA CHUNK */
			data.WriteBinaryData (b);

		}
	}

	/// <summary>
	/// Builds the timed lines of the audio from the parsed records
	/// </summary>
	/// <param name="thrshold" type="int">
	///     <para>
	///   Threshold from which takes the signal as speech
	///   </para>
	/// </param>
	/// <param name="records" type="ParsedRecord[]">
	///     <para>
	///   The records to build the lines from
	///   </para>
	/// </param>
	internal LyricsDocument BuildSegments(int thrshold, ParsedRecord[] records)
	{
		List<ParsedRecord> flist = new List<ParsedRecord>((IEnumerable<ParsedRecord>)records);
		// Walks backwards so RemoveAt never shifts records not yet visited. Only neighbouring
		// records with the same id and kind collapse, keeping the first of each run; equal records
		// further apart stay.
		for (int i = flist.Count-1; i > 0; i--)
		{
			if (flist[i].GetId() == flist[i-1].GetId() &&
			flist[i].GetKind() == flist[i-1].GetKind())
			{
				flist.RemoveAt(i);
			}
		}


		TextFragment[] segments = ParsedRecord.BuildSegments(flist.ToArray()
		, (int) RateHz()
		, Samples()
		, thrshold  );


		System.Collections.ArrayList tempChunkList = new System.Collections.ArrayList(50);
	
		for (int i = 0; i < segments.Length; i++)
		{

			//has silence
			if (segments[i].GetChildren() != null)
			{
				if (segments[i].GetChildren().Length > 0)
				{
					for (int j = 0; j < segments[i].GetChildren().Length; j++)
					{
						if ( segments[i].GetChildren()[j].GetText().Trim().Length > 0)
						{
							SubtitleLine t = new SubtitleLine(segments[i].GetChildren()[j], this);
							tempChunkList.Add(t);
						}
					}
				}

				//do not add silence-only chunks to list
				else if (!(Math.Abs(segments[i].GetEnd()-segments[i].GetStart()) < 0.01) && segments[i].GetText().Trim().Length > 0)
				{
					SubtitleLine t = new SubtitleLine(segments[i], this);
					tempChunkList.Add(t);
				}
			}
		}
		
		if (tempChunkList.Count == 0)
		{
			throw new ApplicationException("no regions with speech found - please choose another region");
		}
		
		SubtitleLine lastLine = (SubtitleLine) tempChunkList[tempChunkList.Count - 1];
		AudioConverter chunkOrig = (AudioConverter) AppState.cachedValue;
		// The last line is checked against the duration of the audio held in AppState.cachedValue,
		// not this one.
		if (lastLine.EndTime() > chunkOrig.Duration())
		{

			LogWriter.WriteLog("chunk created with endtime at, ");

			//set end time to end wav if larger
			if (lastLine.StartTime() > chunkOrig.Duration())
			{
				throw new ApplicationException("Inserted end time larger than wav length.");
			}
			// When the line itself runs past the end it is cut to end there: for 60 s of audio, a
			// line at 58 s lasting 3 s gets 2 s and no gap. Otherwise its gap is stretched to
			// reach the end: start 50 s, 5 s long, gives a 5 s gap.
			if (lastLine.StartTime() + lastLine.Duration() > chunkOrig.Duration())
			{
				lastLine.Duration(chunkOrig.Duration() - lastLine.StartTime());
				lastLine.TrailingGap(0);
			}
			else
			{
				lastLine.TrailingGap(chunkOrig.Duration() - lastLine.StartTime() - lastLine.Duration());
			}
		}

		lyrics = new LyricsDocument((SubtitleLine[]) tempChunkList.ToArray(typeof(SubtitleLine)), label);
		// Realign must run before InsertSilentGaps, which reads the start and end times;
		// validation and merging then see the inserted gap lines too.
		lyrics.Realign();
		InsertSilentGaps(AppState.settings.MinSilenceLength, AppState.settings.threshold, 0, (double)Samples().Length / (double)RateHz());
		ValidateSegments();
		MergeCloseLines();
		return lyrics;
	}

	/// <summary>
	/// Merges lines that follow each other closely into one line
	/// </summary>
	private void MergeCloseLines()
	{
		// Walks backwards so line i-1 can absorb line i after i has already absorbed i+1; merged
		// lines become null and are dropped below.
		for (int i = lyrics.GetLines().Length - 1; i > 0; i--)
		{
			if (lyrics.GetLines()[i - 1].TrailingGap() < 0.05)
			{
				double totalLength = lyrics.GetLines()[i].Duration() + lyrics.GetLines()[i].TrailingGap()
					+ lyrics.GetLines()[i - 1].Duration() + lyrics.GetLines()[i - 1].TrailingGap();
				int totalText = 0;
				// If either annotation is null, totalText stays 0 and the text limit always
				// passes.
				if (lyrics.GetLines()[i].Annotation() != null && lyrics.GetLines()[i - 1].Annotation() != null)
				{
					totalText = lyrics.GetLines()[i].Annotation().Length + lyrics.GetLines()[i - 1].Annotation().Length;
				}
				if (totalLength < 30 && totalText < 50)
				{
					lyrics.GetLines()[i - 1].MergeWithLine(lyrics.GetLines()[i]);
					lyrics.GetLines()[i] = null;
				}
			}
		}
		ArrayList kept = new ArrayList(lyrics.GetLines().Length);
		foreach (SubtitleLine line in lyrics.GetLines())
		{
			if (line != null)
			{
				kept.Add(line);
			}
		}
		lyrics.SetLines((SubtitleLine[]) kept.ToArray(typeof(SubtitleLine)));
	}

	/// <summary>
	/// Adds the silent segments found before, between and after the lines
	/// </summary>
	private void InsertSilentGaps(double minLengthSilence, int energyThreshold, double begin, double end)
	{
		ArrayList lines = new ArrayList(20);
		for (int i = 0; i < lyrics.GetLines().Length; i++)
		{
			// Every gap found is flagged ignorable and placed in time order: before the first
			// line, between two lines, or after the last line.
			if (i == 0)
			{
				if (lyrics.GetLines()[0].StartTime() > 0)
				{
					SubtitleLine[] gaps = FindSilentGaps(minLengthSilence, energyThreshold, 0, lyrics.GetLines()[i].StartTime(), this);
					if (gaps != null)
					{
						for (int j = 0; j < gaps.Length; j++)
						{
							gaps[j].IsIgnorable(true);
						}
						lines.AddRange(gaps);
					}
				}
			}
			if (i == lyrics.GetLines().Length - 1)
			{
				lines.Add(lyrics.GetLines()[i]);
				if (Samples().Length - 1 - lyrics.GetLines()[lyrics.GetLines().Length - 1].EndTime() * RateHz() > 1)
				{
					SubtitleLine[] gaps = FindSilentGaps(minLengthSilence, energyThreshold, lyrics.GetLines()[i].EndTime(), (double)(Samples().Length - 1) / (double)RateHz(), this);
					if (gaps != null)
					{
						for (int j = 0; j < gaps.Length; j++)
						{
							gaps[j].IsIgnorable(true);
						}
						lines.AddRange(gaps);
					}
				}
			}
			else
			{
				lines.Add(lyrics.GetLines()[i]);
				// A gap is searched only when more than one sample lies between the lines.
				if ((lyrics.GetLines()[i + 1].StartTime() - lyrics.GetLines()[i].EndTime()) * RateHz() > 1)
				{
					SubtitleLine[] gaps = FindSilentGaps(minLengthSilence, energyThreshold, lyrics.GetLines()[i].EndTime(), lyrics.GetLines()[i + 1].StartTime(), this);
					if (gaps != null)
					{
						for (int j = 0; j < gaps.Length; j++)
						{
							gaps[j].IsIgnorable(true);
						}
						lines.AddRange(gaps);
					}
				}
			}
		}
		lyrics.SetLines((SubtitleLine[]) lines.ToArray(typeof(SubtitleLine)));
	}

	/// <summary>
	/// Checks that the lines do not overlap and moves a start time that overlaps slightly
	/// </summary>
	internal void ValidateSegments()
	{
		for (int i = 0; i < lyrics.GetLines().Length; i++)
		{
			if (i == lyrics.GetLines().Length - 1)
			{
				return;
			}
			// An overlap over 0.05 s is an error; a smaller one moves the next start to the
			// previous end, so 10.03 s against 10.00 s makes the start 10.03 s.
			if (lyrics.GetLines()[i].EndTime() > lyrics.GetLines()[i + 1].StartTime() + 0.05)
			{
				throw new ApplicationException(StringResources.LookupString(1782697431));
			}
			if (lyrics.GetLines()[i].EndTime() > lyrics.GetLines()[i + 1].StartTime())
			{
				lyrics.GetLines()[i + 1].StartTime(lyrics.GetLines()[i].EndTime());
			}
		}
	}

	/// <summary>
	/// Converts the file and loads it as mono audio
	/// </summary>
	internal static AudioConverter Load(string sndFile, int limit)
	{
		string convertedFile = MediaConverter.ConvertAudioWithLimit(sndFile, limit);
		AudioConverter audio = new AudioConverter(convertedFile);
		if (audio.Channels() > 1)
		{
			AudioConverter mono = audio.ExtractChannel();
			// The mono copy is written to its own ".tel.wav" name before it is returned.
			mono.Save();
			return mono;
		}
		return audio;
	}

	/// <summary>
	/// Appends the given audio to this one and saves the result to the given file
	/// </summary>
	internal AudioConverter Concatenate(AudioConverter other, string targetFile)
	{
		// Depth, channel count and rate must all match, or the joined samples would be misread.
		if (Depth() != other.Depth())
		{
			throw new FormatException(StringResources.LookupString(1782697258));
		}
		if (Channels() != other.Channels())
		{
			throw new FormatException(StringResources.LookupString(1782697233));
		}
		if (Rate() != other.Rate())
		{
			throw new FormatException(StringResources.LookupString(1782697218));
		}
		short[] joinedSamples = new short[Samples().Length + other.Samples().Length];
		Array.Copy(Samples(), 0, joinedSamples, 0, Samples().Length);
		Array.Copy(other.Samples(), 0, joinedSamples, Samples().Length, other.Samples().Length);
		AudioConverter joined = new AudioConverter(this, joinedSamples);
		joined.filename = targetFile;
		joined.Save();
		return joined;
	}

	internal string GetPath()
	{
		return filename;
	}

	internal void SetPath(string path)
	{
		filename = path;
	}

	internal double StartTime()
	{
		return time;
	}

	internal double Duration()
	{
		// 88200 samples at 44100 Hz give 2 s.
		return (double)data.SampleCount / (double)fmt.SampleRate;
	}

	internal int Channels()
	{
		return fmt.Channels;
	}

	internal uint Rate()
	{
		return fmt.SampleRate;
	}

	internal int Depth()
	{
		return fmt.BitsPerSample;
	}

	internal short[] Samples()
	{
		return data.Values;
	}

	internal double RateHz()
	{
		return fmt.SampleRate;
	}

	internal string GetLabel()
	{
		return label;
	}

	internal void SetLabel(string value)
	{
		label = value;
	}

	/// <summary>
	/// Reads the bits per sample and the sample rate of a wave file
	/// </summary>
	internal static void ReadInfo(string sndFile, out uint bitsPerSample, out uint sampleRate)
	{
		// Reads only the header and format chunks, never the samples.
		using (BinaryReader b = new BinaryReader(new FileStream(sndFile, FileMode.Open, FileAccess.Read)))
		{
			RiffHeader riffHeader = new RiffHeader();
			FormatChunk formatChunk = new FormatChunk();
			riffHeader.ReadBinaryData(b);
			formatChunk.ReadBinaryData(b);
			bitsPerSample = formatChunk.BitsPerSample;
			sampleRate = formatChunk.SampleRate;
		}
	}

	private sealed partial class RiffHeader : System.ICloneable
	{
		// chunksize
		internal uint ChunkSize;

		// ChunkName:"RIFF"
		internal byte[] RiffId =  new byte[4];

		// format:"WAVE"
		internal byte[] WaveId =  new byte[4];

		internal RiffHeader()
		{
			
		}

		internal RiffHeader (AudioConverter origChunks, short[] data)
		{
			
			RiffId = (byte[]) origChunks.header.RiffId.Clone();
			WaveId = (byte[]) origChunks.header.WaveId.Clone();

			// A 16-byte format chunk with 1000 samples gives 20 + 16 + 8 + 2000 - 8 = 2036, 36
			// bytes plus the data bytes; a filler chunk adds 8.
			ChunkSize  =  20 + origChunks.fmt.FormatSize + 8 + (uint) (data.Length * 2);
			
			if (origChunks.fillerChunk != null)
			{
				ChunkSize += 8;
			}
			ChunkSize -= 8;
		}

		public object Clone()
		{
			// The id arrays are cloned so the copy does not share them with this header.
			RiffHeader datachunk = (RiffHeader) MemberwiseClone();
			datachunk.WaveId = (byte[]) WaveId.Clone();
			datachunk.RiffId = (byte[]) RiffId.Clone();
			return datachunk;
		}
	
		public override string ToString()
		{
			
			Encoding myEnc  = System.Text.Encoding.ASCII;
			
			StringBuilder sb = new StringBuilder(20);
			sb.Append ("headerChunk\n"						    )
			.Append ("\tWChunkName =  "  ).Append(myEnc.GetString (RiffId))
			.Append ("\n\tChunkSize =   "	).Append(ChunkSize)
			.Append ("\n\tWAVE ="       ).Append(myEnc.GetString (WaveId))
			.Append ("\n\n")
			;
			
			return sb.ToString();
		}			
	
				}//end of class
	
	private sealed partial class FormatChunk : System.ICloneable
	{
		// ChunkSize(byte) normally 16 PCM else variable.
		internal uint FormatSize;

		// AudioFormat (2:bytes)PCM linear quatization=1 
		internal ushort AudioFormat;

		// NumChannels (2:bytes) mono=1 stereo=2
		internal ushort Channels;
	
		// SampleRate  (4:bytes) eg 8000, 44100
		internal uint SampleRate;

		// ByteRate    (4:bytes) == SampleRate * NumChannels * 2
		internal uint ByteRate;

		// BlockAlign  (2:bytes) == NumChannels * 2
		internal ushort BlockAlign;

		// bitsPerSample(2:bytes): 8 or 16
		internal ushort BitsPerSample;

		// extraparameters (16bit 2bytes), size  typically not used.
		internal ushort ExtraFlags;

		/* FORMAT CHUNK */
		// ChunkName:"fmt "
		internal byte[] FmtId	=	new byte[4];

		public FormatChunk()
		{
		}
		
	public object Clone()
	{
		FormatChunk fmtchunk = (FormatChunk) MemberwiseClone();
		fmtchunk.FmtId = (byte[]) FmtId.Clone();
		return fmtchunk;
	}
	
	public override string ToString()
	{
		
		Encoding myEnc  = System.Text.Encoding.ASCII;

		StringBuilder sb = new StringBuilder(20);
		sb.Append ("fmtChunk"						   )
			.Append ("\n\tWChunkName ="		).Append(myEnc.GetString (FmtId))
			.Append ("\n\tChunkSize ="		).Append(FormatSize)
			.Append ("\n\tAudioFormat ="		).Append(AudioFormat	)
			.Append ("\n\tNumChannels ="		).Append(Channels	)
			.Append ("\n\tSampleRate ="		).Append(SampleRate	)
			.Append ("\n\tByteRate ="		).Append(ByteRate	)
			.Append ("\n\tBlockAlign ="		).Append(BlockAlign	)
			.Append ("\n\tbitsPerSample ="		).Append(BitsPerSample	)
			.Append ("\n\textraByteSize ="		).Append(ExtraFlags	)
			.Append ("\n\n")
			;

		return sb.ToString();
	}
	}//end of class

	private sealed partial class DataChunk
	{
		// the number of data bytes.
		internal uint DataSize;

		// the positive number of samples represented (non relative)
		internal int SampleCount;

		// an array of 8 or 16 bit data, depending on the wBitsPerSample
		internal short[] Values; 

		// Chunk data
		internal byte[] DataId = new byte[4];

		internal DataChunk (AudioConverter origChunks, short[] data)
		{

			DataId= (byte[]) origChunks.data.DataId.Clone();

			// The samples are cloned, so later changes to the caller's array do not reach this
			// chunk.
			Values	  = (short[]) data.Clone();
			DataSize = (uint) (Values.Length * 2);
			SampleCount =  Values.Length;
		}

		internal DataChunk ()
		{
		}

		public override string ToString()
		{
			Encoding myEnc  = System.Text.Encoding.ASCII;
			
			StringBuilder sb = new StringBuilder(20);
			sb.Append ("dataChunk"						    )
				.Append ("\n\tWChunkName =  ").Append(myEnc.GetString (DataId))
				.Append ("\n\tChunkSize =   ").Append(DataSize)
				.Append ("\n\tSampleCount =  ").Append(SampleCount)
				.Append ("\n\n")
				;
			return sb.ToString();
		}
	}//end of class

	private sealed partial class ExtraChunk : System.ICloneable
	{
		// ChunkName:"JUNK"
		internal uint Tag;

		// chunksize
		internal uint Flags;
		
		public ExtraChunk()
		{
			
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(20);
			sb.Append ("headerChunk\n"						    )
				.Append ("\tWChunkName =  "  ).Append(Tag)
				.Append ("\n\tChunkSize =   ").Append(Flags)
				.Append ("\n\n")
				;
			
			return sb.ToString();
		}

		public object  Clone()
		{
			return MemberwiseClone ();
		}
	}//end of class
}
