using System.IO;

/// <summary>
/// Reading and writing the chunks of a WAV file (RIFF header, fmt, an optional JUNK filler,
/// data), little-endian as the format has them.
/// </summary>
internal sealed partial class AudioConverter
{
    internal uint GetDataLength()
    {
        return data.DataSize;
    }

    internal uint GetByteRate()
    {
        return fmt.ByteRate;
    }

    /// <summary>
    /// Reads the data size in bytes and the byte rate of a WAV file, without its samples.
    /// </summary>
    internal static void ReadHeader(string sndFile, out uint dataLength, out uint byteRate)
    {
        AudioConverter audio = new AudioConverter();
        using (BinaryReader b = new BinaryReader(new FileStream(sndFile, FileMode.Open, FileAccess.Read)))
        {
            audio.header.ReadBinaryData(b);
            audio.fmt.ReadBinaryData(b);
            audio.data.DataId = b.ReadBytes(4);
            audio.data.ReadBinaryData(b);
        }
        dataLength = audio.data.DataSize;
        byteRate = audio.fmt.ByteRate;
    }

    private sealed partial class RiffHeader
    {
        internal void ReadBinaryData(BinaryReader b)
        {
            RiffId = b.ReadBytes(4);
            ChunkSize = b.ReadUInt32();
            WaveId = b.ReadBytes(4);
        }

        internal void WriteBinaryData(BinaryWriter b)
        {
            b.Write(RiffId);
            b.Write(ChunkSize);
            b.Write(WaveId);
        }
    }

    private sealed partial class FormatChunk
    {
        /// <summary>
        /// A format chunk longer than 16 bytes carries the extra-size field and then bytes that
        /// are skipped.
        /// </summary>
        internal void ReadBinaryData(BinaryReader b)
        {
            FmtId = b.ReadBytes(4);
            FormatSize = b.ReadUInt32();
            AudioFormat = b.ReadUInt16();
            Channels = b.ReadUInt16();
            SampleRate = b.ReadUInt32();
            ByteRate = b.ReadUInt32();
            BlockAlign = b.ReadUInt16();
            BitsPerSample = b.ReadUInt16();
            if (FormatSize > 16)
            {
                ExtraFlags = b.ReadUInt16();
                b.ReadBytes((int)FormatSize - 18);
            }
        }

        internal void WriteBinaryData(BinaryWriter b)
        {
            b.Write(FmtId);
            b.Write(FormatSize);
            b.Write(AudioFormat);
            b.Write(Channels);
            b.Write(SampleRate);
            b.Write(ByteRate);
            b.Write(BlockAlign);
            b.Write(BitsPerSample);
            if (FormatSize > 16)
            {
                b.Write(ExtraFlags);
                b.Write(new byte[FormatSize - 18]);
            }
        }
    }

    private sealed partial class ExtraChunk
    {
        /// <summary>
        /// Reads the filler's size (its name is read already) and skips its bytes.
        /// </summary>
        internal void ReadBinaryData(BinaryReader b)
        {
            Flags = b.ReadUInt32();
            b.ReadBytes((int)(Flags + (Flags & 1)));
        }
    }

    private sealed partial class DataChunk
    {
        /// <summary>
        /// Reads the data chunk's size; its name is read already.
        /// </summary>
        internal void ReadBinaryData(BinaryReader b)
        {
            DataSize = b.ReadUInt32();
            SampleCount = (int)(DataSize / 2);
        }

        /// <summary>
        /// Reads the name and size of the data chunk that follows a filler.
        /// </summary>
        internal void ReadBinaryDataAfterFiller(BinaryReader b)
        {
            DataId = b.ReadBytes(4);
            ReadBinaryData(b);
        }

        internal void WriteBinaryData(BinaryWriter b)
        {
            b.Write(DataId);
            b.Write(DataSize);
            foreach (short value in Values)
                b.Write(value);
        }
    }
}
