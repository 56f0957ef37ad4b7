using System;

/// <summary>
/// Compress the given input stream until it can't produce more output.
/// </summary>
sealed internal class CompressionLevelOption {
    /// <summary>
    /// The compression level.
    /// </summary>
    private int compressionLevel;
    /// <summary>
    /// The state of the compressor.
    /// </summary>
    private int state;
    /// <summary>
    /// Does not have header or checksum.
    /// </summary>
    private bool noHeader;
    /// <summary>
    /// The number of compressed bytes copied out.
    /// </summary>
    private long totalOut;
    /// <summary>
    /// The buffer holding the compressed output.
    /// </summary>
    private BitWriter pending;
    /// <summary>
    /// The compressor engine wrapper where the actual
    /// work is done.
    /// </summary>
    private DeflateEngine engine;

    /// <summary>
    /// Normal compress.
    /// </summary>
    internal CompressionLevelOption()
        : this(-1, false) {
    }

    /// <summary>
    /// Compress with the given level.
    /// </summary>
    /// <param name="level"></param>
    internal CompressionLevelOption(int level)
        : this(level, false) {
    }

    /// <summary>
    /// Compress with the given level, with or without header.
    /// </summary>
    /// <param name="level"></param>
    /// <param name="noWrap"></param>
    internal CompressionLevelOption(int level, bool noWrap) {
        // -1 means the default level 6. Any other value must be between 0 and 9.
        if(level==-1) {
            level = 6;
        }
        else if(level<0||level>9) {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782657254));
        }
        pending = new BitWriter();
        engine = new DeflateEngine(pending);
        noHeader = noWrap;
        SetStrategy(FlushMode.Default);
        SetLevel(level);
        Reset();
    }

    /// <summary>
    /// Reset the stream so that it doesn't have
    /// any one of the inputted bytes.
    /// </summary>
    internal void Reset() {
        // A raw stream starts with the header step already done, so DeflateInto writes no header.
        state = noHeader ? 16 : 0;
        totalOut = 0;
        pending.Reset();
        engine.Reset();
    }

    /// <summary>
    /// Returns the adler32 checksum of the input.
    /// </summary>
    internal int GetAdler() {
        return engine.GetAdler();
    }

    /// <summary>
    /// Returns the total bytes of output which is compressed.
    /// </summary>
    internal long TotalOutput() {
        return engine.GetTotalIn();
    }

    /// <summary>
    /// Get the amount of bytes that have been copied out of the stream.
    /// </summary>
    internal long TotalInput() {
        return totalOut;
    }

    /// <summary>
    /// Requests a flush of the pending input.
    /// </summary>
    internal void RequestFlush() {
        // Bit 4 asks DeflateInto to push out pending data.
        state |= 4;
    }

    /// <summary>
    /// Requests that the compressor finish the stream.
    /// </summary>
    internal void RequestFullFlush() {
        // Adding bit 8 also ends the stream, and later calls to SetInput throw.
        state |= (4|8);
    }

    /// <summary>
    /// Tests if the compressor has produced all result.
    /// </summary>
    internal bool IsFinished() {
        // State 30 is reached only after the end of the stream has been written.
        return ((state==30)&&pending.IsEmpty());
    }

    /// <summary>
    /// Test if the compressor has consumed all the input.
    /// </summary>
    internal bool NeedsInput() {
        return engine.NeedsInput();
    }

    /// <summary>
    /// Sets the bytes to be compressed in the input stream.
    /// </summary>
    /// <param name="input">The bytes to set.</param>
    internal void SetInput(byte[] input) {
        SetInput(input, 0, input.Length);
    }

    /// <summary>
    /// Sets the bytes to be compressed in the input stream.
    /// </summary>
    /// <param name="input">The bytes to set.</param>
    /// <param name="index">The index of the array to start reading bytes.</param>
    /// <param name="length">The number of bytes to read.</param>
    internal void SetInput(byte[] input, int index, int length) {
        // Once a finish has been requested, no more input is accepted.
        if((state&8)!=0) {
            throw new InvalidOperationException(StringResources.LookupString(1782643415));
        }
        engine.SetInput(input, index, length);
    }

    /// <summary>
    /// Sets the compression value of the stream.
    /// </summary>
    /// <param name="newLevel">The level.</param>
    internal void SetLevel(int newLevel) {
        if(newLevel==-1) {
            newLevel = 6;
        }
        else if(newLevel<0||newLevel>9) {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782657254));
        }
        // The engine is told only when the level actually changes.
        if(compressionLevel!=newLevel) {
            compressionLevel = newLevel;
            engine.SetLevel(newLevel);
        }
    }

    /// <summary>
    /// Returns the level.
    /// </summary>
    internal int GetLevel() {
        return compressionLevel;
    }

    /// <summary>
    /// Changes the stream's compression strategy.
    /// </summary>
    /// <param name="strategy">The new strategy to set.</param>
    internal void SetStrategy(FlushMode strategy) {
        engine.SetStrategy(strategy);
    }

    /// <summary>
    /// Copies all the compressed bytes in the output 
    /// buffer into the inputted array.
    /// </summary>
    /// <param name="output">The array to copy the bytes into.</param>
    /// <returns>The number of bytes in the outpu buffer.</returns>
    internal int Deflate(byte[] output) {
        return DeflateInto(output, 0, output.Length);
    }

    /// <summary>
    /// Copies an amount of bytes from the output buffer into a given array given the number of bytes to be copied
    /// and the starting index.
    /// </summary>
    /// <param name="output">The array to copy the bytes into.</param>
    /// <param name="index">The index of the array to start copying.</param>
    /// <param name="bufLen">The length of the number of bytes to copy.</param>
    /// <returns>The number of bytes in the outpu buffer.</returns>
    internal int DeflateInto(byte[] output, int index, int bufLen) {
        int resultLength = bufLen;
        if(state==127) {
            throw new InvalidOperationException(StringResources.LookupString(1782643253));
        }
        if(state<16) {
            // CMF 0x78 is method 8 with a window field of 7. The level maps to two bits: 1-2 gives
            // 0, 3-4 gives 1, 5-6 gives 2, 7-8 gives 3, and 0 or 9 are clamped to 3.
            int header = (8+(7<<4))<<8;
            int level = (compressionLevel-1)>>1;
            if(level<0||level>3)
                level = 3;
            header |= (level<<6);
            if((state&1)!=0) {
                // Bit 0x20 announces the dictionary ID that follows.
                header |= 32;
            }

            // This rounds the header up to a multiple of 31. For example, at level 6: 0x7880 =
            // 30848, remainder 3, so 28 is added to give 0x789C.
            header += 31-header%31;
            pending.WriteUInt16BigEndian(header);
            if((state&1)!=0) {
                int adler = engine.GetAdler();
                engine.ResetAdler();
                // The dictionary checksum follows, high half first.
                pending.WriteUInt16BigEndian(adler>>16);
                pending.WriteUInt16BigEndian(adler&0xffff);
            }
            // Any flush or finish request is kept, and bit 16 marks the header as written.
            state = 16|(state&12);
        }

        for(;;) {
            // Still some input available.
            int count = pending.ReadBytes(output, index, bufLen);
            index += count;
            totalOut += count;
            bufLen -= count;

            // Stop when the caller's buffer is full or the stream is completely written.
            if(bufLen==0||state==30)
                break;

            if(!engine.Deflate((state&4)!=0, (state&8)!=0)) {
                // With no flush or finish pending, the engine needs more input before it can
                // produce output.
                if(state==16) {
                    //
                    // All the input has been resulted and now the output is full,
                    // return.
                    //
                    return resultLength-bufLen;
                }

                //
                // Do other stuff after the input has been resulted.
                //
                if(state==20) {
                    if(compressionLevel!=0) {
                        //
                        // Compute the number of header bits
                        //
                        int tempBound = 8+((-pending.GetBitCount())&7);
                        //
                        // Empty Block
                        //
                        for(; tempBound>0; tempBound -= 10)
                            pending.WriteBits(2, 10);
                    }
                    // After a flush, the state returns to 16 so further input is accepted.
                    state = 16;
                }
                else if(state==28) {
                    // State 28 means a finish was requested. The checksum is appended only to
                    // wrapped streams.
                    pending.FlushBits();
                    //
                    // output the adler32 checksum data only when desired.
                    //
                    if(!noHeader) {
                        int adler = engine.GetAdler();
                        pending.WriteUInt16BigEndian(adler>>16);
                        pending.WriteUInt16BigEndian(adler&0xffff);
                    }
                    state = 30;
                }
            }
        }
        return resultLength-bufLen;
    }

    /// <summary>
    /// Sets the dictionary to the inputted byte array.
    /// Bytes in the dictionary are not included in the output but are allowed
    /// to referenced.
    /// </summary>
    /// <param name="input">The bytes in sequence to set as the dictionary.</param>
    internal void SetDictionary(byte[] input) {
        SetDictionary(input, 0, input.Length);
    }

    /// <summary>
    /// Sets the dictionary to the inputted byte array.
    /// Bytes in the dictionary are not included in the output but are allowed
    /// to referenced.
    /// </summary>
    /// <param name="input">The bytes in sequence to set as the dictionary.</param>
    /// <param name="bufIndex">The index of the input array to start copying.</param>
    /// <param name="bufLen">The number of bytes to copy.</param>
    internal void SetDictionary(byte[] input, int bufIndex, int bufLen) {
        // A dictionary is accepted only before the header is written, and only once. A raw stream
        // starts at 16 and always throws here.
        if(state!=0) { // not ready for dictionaries.
            throw new InvalidOperationException();
        }
        // Bit 1 makes the header carry the dictionary flag and checksum.
        state = 1;
        engine.SetDictionary(input, bufIndex, bufLen);
    }
}
