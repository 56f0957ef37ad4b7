/// <summary>
/// Decompresses bzip2 data from an underlying stream and serves it one byte at a time through a
/// read-only Stream. The constructor checks the stream header and decodes the first block.
/// ReadCodingTables and DecodeBlock turn Huffman-coded run-length and move-to-front symbols into
/// blockData. SetupBlock then builds the inverse Burrows–Wheeler links, and the Next, Check and
/// Emit methods walk those links while undoing the final run-length stage. ReadByte returns the
/// byte prepared by the previous step and then advances a small state machine, so output stays one
/// byte ahead of the caller. At each block end the block CRC is checked and folded into the
/// combined CRC, which is compared with the stored value at stream end.
/// </summary>
internal sealed class DecodingStream : System.IO.Stream {
    /// <summary>
    /// Index of the last byte written to blockData for the current block. It starts at -1, so the
    /// block holds lastIndex + 1 bytes, and the walk ends once outputCount passes this index.
    /// </summary>
    private int lastIndex;
    /// <summary>
    /// Row of the original data among the sorted rows, read as 24 bits and checked against the
    /// block capacity. SetupBlock starts the walk at transformVector of this index.
    /// </summary>
    private int originPointer;
    private int blockSize100k;
    private bool blockRandomised;
    /// <summary>
    /// Holds pending input bits in its low bitCount bits. Bits above that are left over from
    /// earlier bytes; ReadBits masks them off and nothing clears them.
    /// </summary>
    private int bitBuffer;
    private int bitCount;
    private int usedSymbolCount;
    /// <summary>
    /// Links filled by SetupBlock: each entry holds the blockData index to visit after the current
    /// one.
    /// </summary>
    private int[] transformVector;
    private byte[] blockData;
    /// <summary>
    /// Which of the 256 byte values occur in the block, read from the two-level bitmap in
    /// ReadCodingTables.
    /// </summary>
    private bool[] symbolInUse = new bool[256];
    private byte[] symbolToByte = new byte[256];
    private byte[] byteToSymbol = new byte[256];
    /// <summary>
    /// 18002 is the bound checked against the 15-bit selector count. Each entry picks the Huffman
    /// group for the next 50 decoded symbols.
    /// </summary>
    private byte[] selectors = new byte[18002];
    private byte[] selectorsMtf = new byte[18002];
    /// <summary>
    /// Occurrences of each byte value in the decoded block. DecodeBlock fills it and SetupBlock
    /// turns it into start offsets.
    /// </summary>
    private int[] byteCounts = new int[256];
    /// <summary>
    /// limits, bases, permutes and minLengths together form one canonical Huffman decoding table
    /// per coding group, up to six, built by BuildHuffmanTables.
    /// </summary>
    private int[][] limits = new int[6][];
    private int[][] bases = new int[6][];
    private int[][] permutes = new int[6][];
    private int[] minLengths = new int[6];
    private System.IO.Stream baseStream;
    private Checksum crc = new Crc32Checksum();
    /// <summary>
    /// Byte that the next ReadByte call returns; -1 until the first block is set up.
    /// </summary>
    private int nextOutput = -1;
    /// <summary>
    /// Step that ReadByte runs after returning nextOutput. 3 and 4 check and emit runs in
    /// randomised blocks, and 6 and 7 do the same in normal blocks. 1, 2 and 5 mark in-between
    /// points and fall through ReadByte's switch with no work.
    /// </summary>
    private int state = 1;
    private bool streamEnd;
    /// <summary>
    /// The stored values come from the stream; the computed ones come from crc over the bytes
    /// actually emitted. EndBlock and EndStream compare the pairs.
    /// </summary>
    private int storedBlockCrc;
    private int storedCombinedCrc;
    private int computedBlockCrc;
    /// <summary>
    /// Kept as uint so that the rotate in EndBlock uses a logical right shift.
    /// </summary>
    private uint computedCombinedCrc;
    /// <summary>
    /// Count of equal consecutive output bytes. Reaching 4 makes the next blockData entry a repeat
    /// count.
    /// </summary>
    private int runLength;
    private int previousSymbol;
    /// <summary>
    /// Stored as int so that the start value 256 set in SetupBlock never equals a byte, which makes
    /// each block's first byte begin a new run.
    /// </summary>
    private int currentSymbol;
    private int nextPointer;
    /// <summary>
    /// randomCountdown and randomIndex step through RandomTables.Values for randomised blocks; the
    /// index wraps after 512 entries.
    /// </summary>
    private int randomCountdown;
    private int randomIndex;
    /// <summary>
    /// blockData entries consumed in this block. This includes repeat-count bytes, which the Emit
    /// methods add when their run ends.
    /// </summary>
    private int outputCount;
    /// <summary>
    /// Extra copies already emitted toward repeatCount, the count byte read after four equal bytes.
    /// </summary>
    private int repeatIndex;
    private byte repeatCount;
    /// <summary>
    /// Defaults to true. Close closes baseStream only while this is true.
    /// </summary>
    private bool ownsBaseStream = true;

    /// <summary>
    /// Allocates the six group tables before any decoding. It then reads the header, decodes the
    /// first block and primes nextOutput, so construction already consumes input and can throw on
    /// bad or short data.
    /// </summary>
    internal DecodingStream(System.IO.Stream stream) {
        for (int t = 0; t < 6; t++) {
            limits[t] = new int[258];
            bases[t] = new int[258];
            permutes[t] = new int[258];
        }

        SetBaseStream(stream);
        ReadStreamHeader();
        BeginBlock();
        SetupBlock();
    }

    /// <summary>
    /// Reports ownsBaseStream, the flag Close tests before closing baseStream.
    /// </summary>
    internal bool IsLeaveOpen() {
        return ownsBaseStream;
    }

    internal void SetLeaveOpen(bool value) {
        ownsBaseStream = value;
    }

    public override bool CanRead {
        get {
            return baseStream.CanRead;
        }
    }

    public override bool CanSeek {
        get {
            return baseStream.CanSeek;
        }
    }

    public override bool CanWrite {
        get {
            return false;
        }
    }

    public override long Length {
        get {
            return baseStream.Length;
        }
    }

    /// <summary>
    /// Reports the position in the compressed base stream. Whole blocks are read ahead of output,
    /// so this does not count decoded bytes.
    /// </summary>
    public override long Position {
        get {
            return baseStream.Position;
        }
        set {
            throw new System.NotSupportedException("garvidexUnBZip2Stream.Position.set");
        }
    }

    public override void Flush() {
        if (baseStream != null) {
            baseStream.Flush();
        }
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin) {
        throw new System.NotSupportedException("garvidexUnBZip2Stream.Seek");
    }

    public override void SetLength(long value) {
        throw new System.NotSupportedException("garvidexUnBZip2Stream.SetLength");
    }

    public override void Write(byte[] buffer, int offset, int count) {
        throw new System.NotSupportedException("garvidexUnBZip2Stream.Write");
    }

    public override void WriteByte(byte value) {
        throw new System.NotSupportedException("garvidexUnBZip2Stream.WriteByte");
    }

    /// <summary>
    /// Copies bytes one at a time through ReadByte into buffer, starting at offset. A return
    /// smaller than count means the data ended, and 0 means nothing was left.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
        if (buffer == null) {
            throw new System.ArgumentNullException("garvidexUnBZip2Stream.Read");
        }

        for (int i = 0; i < count; i++) {
            int value = ReadByte();
            if (value == -1) {
                return i;
            }

            buffer[offset + i] = (byte)value;
        }

        return count;
    }

    /// <summary>
    /// Closes baseStream only when the IsLeaveOpen flag is true; otherwise the caller keeps it
    /// open.
    /// </summary>
    public override void Close() {
        if (IsLeaveOpen() && baseStream != null) {
            baseStream.Close();
        }
    }

    /// <summary>
    /// Returns -1 once streamEnd is set. Otherwise it hands back the byte prepared earlier and runs
    /// one state step to prepare the next one. That step may finish a block, check its CRC and
    /// decode the following block, all inside this call.
    /// </summary>
    public override int ReadByte() {
        if (streamEnd) {
            return -1;
        }

        // Captured before the switch because the step overwrites nextOutput with the following
        // byte.
        int result = nextOutput;
        switch (state) {
        case 3:
            CheckRandomizedRun();
            break;
        case 4:
            EmitRandomizedRun();
            break;
        case 6:
            CheckNormalRun();
            break;
        case 7:
            EmitNormalRun();
            break;
        case 1:
            break;
        case 2:
            break;
        }

        return result;
    }

    /// <summary>
    /// Packs the used byte values into consecutive symbol numbers in ascending order. For example,
    /// if only bytes 97 and 99 occur, symbolToByte[0] = 97, symbolToByte[1] = 99, byteToSymbol[99]
    /// = 1 and usedSymbolCount = 2.
    /// </summary>
    private void BuildSymbolMap() {
        usedSymbolCount = 0;
        for (int i = 0; i < 256; i++) {
            if (symbolInUse[i]) {
                symbolToByte[usedSymbolCount] = (byte)i;
                byteToSymbol[i] = (byte)usedSymbolCount;
                usedSymbolCount++;
            }
        }
    }

    /// <summary>
    /// Expects the letters B, Z and h followed by a digit from 1 to 9. Any mismatch marks the
    /// stream as ended instead of throwing.
    /// </summary>
    private void ReadStreamHeader() {
        char first = ReadChar();
        char second = ReadChar();
        char third = ReadChar();
        char level = ReadChar();
        if (first != 'B' || second != 'Z' || third != 'h' || level < '1' || level > '9') {
            streamEnd = true;
            return;
        }

        // Subtracting 48 turns the ASCII digit into its value, so '9' gives block size 9, that is
        // 900000 bytes.
        SetBlockSize(level - 48);
        computedCombinedCrc = 0u;
    }

    /// <summary>
    /// Reads a six-byte marker that decides between the end-of-stream trailer and a new block. For
    /// a block, it reads the stored CRC and the randomised flag, decodes all symbols, and resets
    /// crc so the block's check starts fresh.
    /// </summary>
    private void BeginBlock() {
        char m1 = ReadChar();
        char m2 = ReadChar();
        char m3 = ReadChar();
        char m4 = ReadChar();
        char m5 = ReadChar();
        char m6 = ReadChar();
        // This marker ends the data; EndStream then reads and checks the combined CRC.
        if (m1 == 23 && m2 == 'r' && m3 == 'E' && m4 == '8' && m5 == 'P' && m6 == 144) {
            EndStream();
            return;
        }

        // Anything other than the block marker is rejected as non-bzip data.
        if (m1 != '1' || m2 != 'A' || m3 != 'Y' || m4 != '&' || m5 != 'S' || m6 != 'Y') {
            ThrowBadHeader();
            streamEnd = true;
            return;
        }

        storedBlockCrc = ReadInt32();
        blockRandomised = ReadBits(1) == 1;
        DecodeBlock();
        crc.Reset();
        state = 1;
    }

    /// <summary>
    /// Compares the stored block CRC with the CRC of every byte emitted for the block, then folds
    /// the block CRC into the running combined CRC.
    /// </summary>
    private void EndBlock() {
        computedBlockCrc = (int)crc.Value;
        if (storedBlockCrc != computedBlockCrc) {
            ThrowCrcError();
        }

        // Rotates left by one bit; for example, 0x80000001 becomes 0x00000003 before the block CRC
        // is XORed in.
        computedCombinedCrc = computedCombinedCrc << 1 & uint.MaxValue | computedCombinedCrc >> 31;
        computedCombinedCrc ^= (uint)computedBlockCrc;
    }

    /// <summary>
    /// Reads the 32-bit trailer and compares it with the combined CRC built by EndBlock, so every
    /// earlier block must have been fully read.
    /// </summary>
    private void EndStream() {
        storedCombinedCrc = ReadInt32();
        if (storedCombinedCrc != (int)computedCombinedCrc) {
            ThrowCrcError();
        }

        streamEnd = true;
    }

    private void SetBaseStream(System.IO.Stream stream) {
        baseStream = stream;
        bitCount = 0;
        bitBuffer = 0;
    }

    /// <summary>
    /// Appends one input byte to the low end of bitBuffer. An exception or -1 from baseStream
    /// becomes an EndOfStreamException, so truncated input never yields partial bits.
    /// </summary>
    private void FillBuffer() {
        int value = 0;

        try {
            value = baseStream.ReadByte();
        } catch (System.Exception) {
            ThrowUnexpectedEof();
        }

        if (value == -1) {
            ThrowUnexpectedEof();
        }

        bitBuffer = bitBuffer << 8 | value & 255;
        bitCount += 8;
    }

    /// <summary>
    /// Returns the next count bits, most significant first. Callers pass at most 24, which keeps
    /// bitCount at 31 or below so no pending bit is shifted out of the 32-bit buffer.
    /// </summary>
    private int ReadBits(int count) {
        while (bitCount < count) {
            FillBuffer();
        }

        // For example, with bitBuffer ending in 10110110, bitCount 8 and count 3, shifting by 5
        // and masking with 7 gives 101, that is 5, and leaves bitCount at 5.
        int value = bitBuffer >> bitCount - count & (1 << count) - 1;
        bitCount -= count;
        return value;
    }

    private char ReadChar() {
        return (char)ReadBits(8);
    }

    private int ReadBitCount(int count) {
        return ReadBits(count);
    }

    /// <summary>
    /// Builds a big-endian 32-bit value from four 8-bit reads, which stays within the 24-bit limit
    /// of ReadBits.
    /// </summary>
    private int ReadInt32() {
        int value = ReadBits(8);
        value = value << 8 | ReadBits(8);
        value = value << 8 | ReadBits(8);
        value = value << 8 | ReadBits(8);
        return value;
    }

    /// <summary>
    /// Reads the block's coding data in stream order: the used-byte bitmap, the group and selector
    /// counts, the move-to-front coded selectors, and the delta-coded lengths for each group. It
    /// then builds each group's decoding table.
    /// </summary>
    private void ReadCodingTables() {
        char[][] codeLengths = new char[6][];
        int t;
        for (t = 0; t < 6; t++) {
            codeLengths[t] = new char[258];
        }

        // Sixteen flags each cover a range of 16 byte values, and only flagged ranges carry 16
        // more bits. So range 6 with its second bit set marks byte 97.
        bool[] rangeInUse = new bool[16];
        int i;
        for (i = 0; i < 16; i++) {
            rangeInUse[i] = ReadBits(1) == 1;
        }

        int range;
        int j;
        int k;
        for (range = 0; range < 16; range++) {
            if (rangeInUse[range]) {
                for (j = 0; j < 16; j++) {
                    symbolInUse[range * 16 + j] = ReadBits(1) == 1;
                }
            } else {
                for (k = 0; k < 16; k++) {
                    symbolInUse[range * 16 + k] = false;
                }
            }
        }

        BuildSymbolMap();
        // Symbols 0 and 1 code run lengths, symbol usedSymbolCount + 1 ends the block, and the
        // rest are move-to-front positions plus one. That makes usedSymbolCount + 2 symbols.
        int alphaSize = usedSymbolCount + 2;
        // A 3-bit count of 0 to 7, limited to the six allocated tables.
        int groupCount = ReadBits(3);
        if (groupCount > limits.Length) {
            throw new DecompressionException("Bzip data error");
        }

        int selectorCount = ReadBits(15);
        if (selectorCount > selectors.Length) {
            throw new DecompressionException("Bzip data error");
        }

        int s;
        int mtfIndex;
        // Each selector is a unary count of 1 bits ended by a 0 and must name an existing group;
        // for example, bits 110 give move-to-front index 2.
        for (s = 0; s < selectorCount; s++) {
            mtfIndex = 0;
            while (ReadBits(1) == 1) {
                mtfIndex++;
                if (mtfIndex >= groupCount) {
                    throw new DecompressionException("Bzip data error");
                }
            }

            selectorsMtf[s] = (byte)mtfIndex;
        }

        // Undoes the move-to-front coding of selectors. For example, with order 0,1,2 the indices
        // 2 then 0 both yield group 2, because the first step moves 2 to the front.
        byte[] order = new byte[6];
        for (int g = 0; g < groupCount; g++) {
            order[g] = (byte)g;
        }

        for (int sel = 0; sel < selectorCount; sel++) {
            int position = selectorsMtf[sel];
            byte picked = order[position];
            for (; position > 0; position--) {
                order[position] = order[position - 1];
            }

            order[0] = picked;
            selectors[sel] = picked;
        }

        // Each group starts from a 5-bit length. For every symbol, the pairs 10 and 11 add or
        // subtract one until a 0 bit ends the symbol; for example, start 5 and bits 10 10 0 give
        // length 7.
        for (int g = 0; g < groupCount; g++) {
            int currentLength = ReadBits(5);
            for (int n = 0; n < alphaSize; n++) {
                while (ReadBits(1) == 1) {
                    if (ReadBits(1) == 0) {
                        currentLength++;
                    } else {
                        currentLength--;
                    }
                }

                codeLengths[g][n] = (char)currentLength;
            }
        }

        // The minimum and maximum lengths bound the canonical table and set where decoding starts.
        // minLength starts at 32 so any real length replaces it.
        for (int g = 0; g < groupCount; g++) {
            int minLength = 32;
            int maxLength = 0;
            for (int n = 0; n < alphaSize; n++) {
                maxLength = System.Math.Max(maxLength, (int)codeLengths[g][n]);
                minLength = System.Math.Min(minLength, (int)codeLengths[g][n]);
            }

            BuildHuffmanTables(limits[g], bases[g], permutes[g], codeLengths[g], minLength, maxLength, alphaSize);
            minLengths[g] = minLength;
        }
    }

    /// <summary>
    /// Decodes all Huffman symbols of one block, switching to the selector's group table every 50
    /// symbols. It expands runs and move-to-front positions into bytes in blockData and counts each
    /// byte value. It returns at the end-of-block symbol, with lastIndex marking the last byte
    /// written.
    /// </summary>
    private void DecodeBlock() {
        byte[] mtfOrder = new byte[256];
        int symbol;
        // Block capacity from the header level, for example 900000 for level 9; no block may write
        // past it.
        int limit = 100000 * blockSize100k;
        originPointer = ReadBitCount(24);
        if (originPointer < 0 || originPointer >= limit) {
            throw new DecompressionException("Bzip data error");
        }

        ReadCodingTables();
        int endOfBlock = usedSymbolCount + 1;
        int groupIndex = -1;
        int groupRemaining = 0;
        int i;
        for (i = 0; i <= 255; i++) {
            byteCounts[i] = 0;
        }

        int j;
        // mtfOrder holds symbol numbers, not bytes, and symbolToByte maps them back. It restarts
        // as the identity order for every block.
        for (j = 0; j <= 255; j++) {
            mtfOrder[j] = (byte)j;
        }

        // groupRemaining is 0 here, so the first symbol always opens the group named by selector
        // 0.
        lastIndex = -1;
        if (groupRemaining == 0) {
            groupIndex++;
            groupRemaining = 50;
        }

        groupRemaining--;
        int table = selectors[groupIndex];
        int length = minLengths[table];
        // Starts with the shortest code length and appends one bit at a time until the code is at
        // or under that length's limit. Code minus the length's base then indexes permutes.
        int code = ReadBits(length);
        int bit;
        while (code > limits[table][length]) {
            if (length > 20) {
                throw new DecompressionException("Bzip data error");
            }

            length++;
            while (bitCount < 1) {
                FillBuffer();
            }

            bit = bitBuffer >> bitCount - 1 & 1;
            bitCount--;
            code = code << 1 | bit;
        }

        // Rejects a code whose index falls outside the 258-entry permutes table.
        if (code - bases[table][length] < 0 || code - bases[table][length] >= 258) {
            throw new DecompressionException("Bzip data error");
        }

        symbol = permutes[table][code - bases[table][length]];
        while (true) {
            if (symbol == endOfBlock) {
                return;
            }

            // Symbols 0 and 1 are digits of a run length in bijective base 2, worth 1 and 2 times
            // the current weight. For example, 1 then 0 gives -1 + 2 + 2 = 3, and the increment
            // after the loop makes a run of 4.
            if (symbol == 0 || symbol == 1) {
                int run = -1;
                int weight = 1;
                do {
                    if (symbol == 0) {
                        run += weight;
                    } else if (symbol == 1) {
                        run += 2 * weight;
                    }

                    weight <<= 1;
                    if (groupRemaining == 0) {
                        groupIndex++;
                        groupRemaining = 50;
                    }

                    groupRemaining--;
                    table = selectors[groupIndex];
                    length = minLengths[table];
                    code = ReadBits(length);
                    while (code > limits[table][length]) {
                        length++;
                        while (bitCount < 1) {
                            FillBuffer();
                        }

                        bit = bitBuffer >> bitCount - 1 & 1;
                        bitCount--;
                        code = code << 1 | bit;
                    }

                    symbol = permutes[table][code - bases[table][length]];
                } while (symbol == 0 || symbol == 1);

                run++;
                // A run repeats the byte at the front of mtfOrder without changing the order.
                byte value = symbolToByte[(int)mtfOrder[0]];
                byteCounts[(int)value] += run;
                for (; run > 0; run--) {
                    lastIndex++;
                    if (lastIndex >= limit) {
                        ThrowBlockOverrun();
                    }

                    blockData[lastIndex] = value;
                }

                if (lastIndex >= limit) {
                    ThrowBlockOverrun();
                }
            } else {
                lastIndex++;
                if (lastIndex >= limit) {
                    ThrowBlockOverrun();
                }

                // Symbol minus one is a move-to-front position. For example, with mtfOrder 5,2,7
                // symbol 3 picks 7, and the order becomes 7,5,2.
                byte moved = mtfOrder[symbol - 1];
                byteCounts[(int)symbolToByte[(int)moved]]++;
                blockData[lastIndex] = symbolToByte[(int)moved];
                for (int k = symbol - 1; k > 0; k--) {
                    mtfOrder[k] = mtfOrder[k - 1];
                }

                mtfOrder[0] = moved;
                // Same 50-symbol group switch as before every decode, so the next code is read
                // with the right table.
                if (groupRemaining == 0) {
                    groupIndex++;
                    groupRemaining = 50;
                }

                groupRemaining--;
                table = selectors[groupIndex];
                length = minLengths[table];
                code = ReadBits(length);
                while (code > limits[table][length]) {
                    length++;
                    while (bitCount < 1) {
                        FillBuffer();
                    }

                    bit = bitBuffer >> bitCount - 1 & 1;
                    bitCount--;
                    code = code << 1 | bit;
                }

                symbol = permutes[table][code - bases[table][length]];
            }
        }
    }

    /// <summary>
    /// Inverts the block transform. Cumulative counts give where each byte value's sorted entries
    /// start, and transformVector links each sorted position to the next blockData index. It then
    /// resets the run and output counters and prepares the first byte with the walk that the
    /// randomised flag selects.
    /// </summary>
    private void SetupBlock() {
        int[] cumulative = new int[257];
        cumulative[0] = 0;
        // After this shift and the prefix sum, cumulative[b] is the number of bytes smaller than
        // b; for example, bytes a, b, a give cumulative['a'] = 0 and cumulative['b'] = 2.
        System.Array.Copy((System.Array)byteCounts, 0, (System.Array)cumulative, 1, 256);
        for (int i = 1; i <= 256; i++) {
            cumulative[i] += cumulative[i - 1];
        }

        // Stable: equal bytes get consecutive slots in their original order, which the inverse
        // walk depends on.
        for (int k = 0; k <= lastIndex; k++) {
            byte value = blockData[k];
            transformVector[cumulative[(int)value]] = k;
            cumulative[(int)value]++;
        }

        cumulative = null;
        nextPointer = transformVector[originPointer];
        runLength = 0;
        outputCount = 0;
        // A value no byte can take, so a block's first byte never continues a run from the
        // previous block.
        currentSymbol = 256;
        if (blockRandomised) {
            randomCountdown = 0;
            randomIndex = 0;
            NextRandomizedSymbol();
        } else {
            NextNormalSymbol();
        }
    }

    /// <summary>
    /// Works like NextNormalSymbol, except that each byte is XORed with 1 when the countdown from
    /// RandomTables.Values reaches 1. When the block is spent, it closes the block, opens the next
    /// one and rebuilds the walk, which primes the next byte itself.
    /// </summary>
    private void NextRandomizedSymbol() {
        if (outputCount <= lastIndex) {
            previousSymbol = currentSymbol;
            currentSymbol = blockData[nextPointer];
            nextPointer = transformVector[nextPointer];
            // A fresh countdown is loaded only after the previous one has run down to 0.
            if (randomCountdown == 0) {
                randomCountdown = RandomTables.Values[randomIndex];
                randomIndex++;
                if (randomIndex == 512) {
                    randomIndex = 0;
                }
            }

            randomCountdown--;
            currentSymbol ^= randomCountdown == 1 ? 1 : 0;
            outputCount++;
            nextOutput = currentSymbol;
            state = 3;
            crc.Update(currentSymbol);
        } else {
            EndBlock();
            BeginBlock();
            SetupBlock();
        }
    }

    /// <summary>
    /// Takes the next byte along the transformVector chain, feeds it to crc and marks it for output
    /// with state 6. Once lastIndex + 1 entries are used, it checks the block CRC, reads the next
    /// block and sets up its walk, which primes the next byte.
    /// </summary>
    private void NextNormalSymbol() {
        if (outputCount <= lastIndex) {
            previousSymbol = currentSymbol;
            currentSymbol = blockData[nextPointer];
            nextPointer = transformVector[nextPointer];
            outputCount++;
            nextOutput = currentSymbol;
            state = 6;
            crc.Update(currentSymbol);
        } else {
            EndBlock();
            BeginBlock();
            SetupBlock();
        }
    }

    /// <summary>
    /// Final run-length stage for randomised blocks. Four equal bytes in a row are followed by a
    /// count byte, also de-randomised, that adds that many more copies.
    /// </summary>
    private void CheckRandomizedRun() {
        if (currentSymbol != previousSymbol) {
            state = 2;
            runLength = 1;
            NextRandomizedSymbol();
        } else {
            runLength++;
            if (runLength >= 4) {
                repeatCount = blockData[nextPointer];
                nextPointer = transformVector[nextPointer];
                if (randomCountdown == 0) {
                    randomCountdown = RandomTables.Values[randomIndex];
                    randomIndex++;
                    if (randomIndex == 512) {
                        randomIndex = 0;
                    }
                }

                randomCountdown--;
                repeatCount ^= (byte)(randomCountdown == 1 ? 1 : 0);
                repeatIndex = 0;
                state = 4;
                EmitRandomizedRun();
            } else {
                state = 2;
                NextRandomizedSymbol();
            }
        }
    }

    private void EmitRandomizedRun() {
        if (repeatIndex < repeatCount) {
            nextOutput = currentSymbol;
            crc.Update(currentSymbol);
            repeatIndex++;
        } else {
            state = 2;
            outputCount++;
            runLength = 0;
            NextRandomizedSymbol();
        }
    }

    /// <summary>
    /// Counts equal consecutive bytes. After the fourth, the next blockData entry is not output but
    /// read as a count of extra copies; for example, x x x x 3 decodes to seven x bytes, and a
    /// count of 0 leaves just four.
    /// </summary>
    private void CheckNormalRun() {
        if (currentSymbol != previousSymbol) {
            state = 5;
            runLength = 1;
            NextNormalSymbol();
        } else {
            runLength++;
            if (runLength >= 4) {
                // The count byte is taken from the walk without crc.Update, because only emitted
                // bytes count toward the block CRC.
                repeatCount = blockData[nextPointer];
                nextPointer = transformVector[nextPointer];
                state = 7;
                repeatIndex = 0;
                EmitNormalRun();
            } else {
                state = 5;
                NextNormalSymbol();
            }
        }
    }

    /// <summary>
    /// Emits currentSymbol once per call until repeatCount copies are out. It then counts the
    /// consumed count byte in outputCount, resets runLength so that a following equal byte starts a
    /// new count, and moves on to the next byte.
    /// </summary>
    private void EmitNormalRun() {
        if (repeatIndex < repeatCount) {
            nextOutput = currentSymbol;
            crc.Update(currentSymbol);
            repeatIndex++;
        } else {
            state = 5;
            outputCount++;
            runLength = 0;
            NextNormalSymbol();
        }
    }

    /// <summary>
    /// Rejects sizes outside 0 to 9, checking the current blockSize100k as well. It allocates
    /// blockData and transformVector with 100000 entries per unit; size 0 stores the size but
    /// allocates nothing.
    /// </summary>
    private void SetBlockSize(int size) {
        if (0 > size || size > 9 || 0 > blockSize100k || blockSize100k > 9) {
            throw new DecompressionException("Bzip data error");
        }

        blockSize100k = size;
        if (size == 0) {
            return;
        }

        int capacity = 100000 * size;
        blockData = new byte[capacity];
        transformVector = new int[capacity];
    }

    private static void ThrowUnexpectedEof() {
        throw new System.IO.EndOfStreamException("Unexpected EOF");
    }

    private static void ThrowBlockOverrun() {
        throw new DecompressionException("Block overrun in RLE");
    }

    private static void ThrowBadHeader() {
        throw new DecompressionException("Not BZip data");
    }

    private static void ThrowCrcError() {
        throw new DecompressionException("Bad computed CRC");
    }

    /// <summary>
    /// Builds a canonical Huffman table. permute lists symbols by code length and then by symbol
    /// number, and limit[m] is the largest code of length m. baseValues[m] becomes the first code
    /// of length m minus the count of shorter codes, so code minus baseValues[length] indexes
    /// permute. Lengths must be at most 21 so that length + 1 fits the 23 counted slots.
    /// </summary>
    private static void BuildHuffmanTables(int[] limit, int[] baseValues, int[] permute, char[] lengths, int minLength, int maxLength, int alphaSize) {
        int position = 0;
        int len;
        int n;
        // Symbols of equal length keep ascending order, matching canonical code assignment.
        for (len = minLength; len <= maxLength; len++) {
            for (n = 0; n < alphaSize; n++) {
                if (lengths[n] == len) {
                    permute[position] = n;
                    position++;
                }
            }
        }

        int i;
        for (i = 0; i < 23; i++) {
            baseValues[i] = 0;
        }

        int s;
        // Counts each length one slot up, so after the prefix sum baseValues[m] is the number of
        // codes shorter than m.
        for (s = 0; s < alphaSize; s++) {
            baseValues[lengths[s] + 1]++;
        }

        int b;
        for (b = 1; b < 23; b++) {
            baseValues[b] += baseValues[b - 1];
        }

        int l;
        for (l = 0; l < 23; l++) {
            limit[l] = 0;
        }

        // Example with lengths 1, 2 and 2 for symbols A, B and C: limit[1] = 0 and limit[2] = 3,
        // so codes 0, 10 and 11 decode.
        int codeValue = 0;
        for (int m = minLength; m <= maxLength; m++) {
            codeValue += baseValues[m + 1] - baseValues[m];
            limit[m] = codeValue - 1;
            codeValue <<= 1;
        }

        // Continuing the example, baseValues[2] becomes (0 + 1) * 2 - 1 = 1, so code 10 (2) maps
        // to permute[1] = B and code 11 (3) maps to C. baseValues[minLength] stays 0 because no
        // code is shorter.
        for (int m = minLength + 1; m <= maxLength; m++) {
            baseValues[m] = (limit[m - 1] + 1 << 1) - baseValues[m];
        }
    }
}

/// <summary>
/// Holds the result of parsing a request XML document: an enabled flag, a description when
/// disabled, and the AbsPath text and Request element when enabled.
/// </summary>
internal sealed class XmlEntry {
    private string primaryValue;
    private string secondaryValue;
    private System.Xml.XmlNode sourceNode;
    private bool isEnabled;

    internal XmlEntry(bool enabled, string primary) {
        isEnabled = enabled;
        primaryValue = primary;
    }

    internal XmlEntry(bool enabled, string primary, string secondary, System.Xml.XmlNode node) {
        isEnabled = enabled;
        primaryValue = primary;
        secondaryValue = secondary;
        sourceNode = node;
    }

    /// <summary>
    /// Builds an enabled entry with empty strings and a new Request element, created by a fresh
    /// document but not attached to it.
    /// </summary>
    internal static XmlEntry CreateEmpty() {
        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
        System.Xml.XmlElement element = document.CreateElement("Request");
        XmlEntry entry = new XmlEntry(true, string.Empty, string.Empty, (System.Xml.XmlNode)element);
        return entry;
    }

    /// <summary>
    /// Requires at least one Request element and an integer StatusCode, or it throws; StatusCode 1
    /// means enabled, and any other integer means disabled. A disabled entry also needs a
    /// Description element.
    /// </summary>
    internal static XmlEntry FromDocument(System.Xml.XmlDocument document) {
        if (document.GetElementsByTagName("Request").Count == 0) {
            throw new System.ArgumentException("Invalid garvidex request XML document.");
        }

        bool enabled = int.Parse(document.GetElementsByTagName("StatusCode")[0].InnerText) == 1;
        string description = null;
        string path = null;
        System.Xml.XmlNode node = null;
        // A disabled entry keeps only the Description text. An enabled entry keeps only AbsPath
        // and the first Request element, so the other getters return null.
        if (!enabled) {
            description = document.GetElementsByTagName("Description")[0].InnerText;
        } else {
            System.Xml.XmlNodeList nodes = document.GetElementsByTagName("AbsPath");
            if (nodes.Count > 0) {
                path = nodes[0].InnerText;
            }

            nodes = document.GetElementsByTagName("Request");
            if (nodes.Count > 0) {
                node = nodes[0];
            }
        }

        return new XmlEntry(enabled, description, path, node);
    }

    internal static XmlEntry FromXmlText(string text) {
        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
        // With no resolver set, loading does not fetch external entities or DTDs.
        document.XmlResolver = null;
        document.LoadXml(text);
        return FromDocument(document);
    }

    internal string GetPrimaryValue() {
        return primaryValue;
    }

    internal string GetSecondaryValue() {
        return secondaryValue;
    }

    internal bool GetIsEnabled() {
        return isEnabled;
    }

    /// <summary>
    /// Casts the stored node. It returns null for disabled entries and for entries built with the
    /// two-argument constructor.
    /// </summary>
    internal System.Xml.XmlElement GetSourceElement() {
        return (System.Xml.XmlElement)sourceNode;
    }
}

/// <summary>
/// Builds a nested dictionary describing a file or directory tree and writes its encoded bytes to
/// disk, optionally transformed. The dictionary holds announce names, an optional comment, creator
/// and date, per-file lengths and MD5 sums, and SHA-1 hashes of fixed-size pieces.
/// </summary>
internal sealed class Converter {
    private System.Collections.Generic.List<string> entryNames;
    /// <summary>
    /// While true, AddChecksum and ComputePieceHashes put placeholders instead of reading file
    /// contents, so that sizing does not hash anything.
    /// </summary>
    private bool estimating;
    private string sourcePath;
    /// <summary>
    /// Piece size in bytes, 512 KiB unless changed.
    /// </summary>
    private int chunkSize = 524288;
    private string comment = string.Empty;
    private string description = string.Empty;
    private bool timestampEnabled;
    private bool fileMetadataEnabled;
    private bool utf8CopyEnabled;
    /// <summary>
    /// When true, files and directories whose names start with '.' are left out, together with
    /// everything under such a directory.
    /// </summary>
    private bool skipHidden = true;
    private System.Collections.Generic.KeyValuePair<SortKey, DataValue> extraEntry;
    private bool hasExtraEntry;

    internal Converter() {
        entryNames = new System.Collections.Generic.List<string>();
    }

    internal string GetSourcePath() {
        return sourcePath;
    }

    internal void SetSourcePath(string value) {
        sourcePath = value;
    }

    internal int GetChunkSize() {
        return chunkSize;
    }

    internal void SetChunkSize(int value) {
        chunkSize = value;
    }

    internal string GetComment() {
        return comment;
    }

    internal void SetComment(string value) {
        comment = value;
    }

    internal string GetDescription() {
        return description;
    }

    internal void SetDescription(string value) {
        description = value;
    }

    internal bool IsTimestampEnabled() {
        return timestampEnabled;
    }

    internal void SetTimestampEnabled(bool value) {
        timestampEnabled = value;
    }

    internal bool IsFileMetadataEnabled() {
        return fileMetadataEnabled;
    }

    internal void SetFileMetadataEnabled(bool value) {
        fileMetadataEnabled = value;
    }

    internal bool IsUtf8CopyEnabled() {
        return utf8CopyEnabled;
    }

    internal void SetUtf8CopyEnabled(bool value) {
        utf8CopyEnabled = value;
    }

    internal bool IsSkipHidden() {
        return skipHidden;
    }

    internal void SetSkipHidden(bool value) {
        skipHidden = value;
    }

    /// <summary>
    /// Encodes the whole structure with placeholders for hashes. The piece array still gets its
    /// real length, because CountPieces reads only file sizes.
    /// </summary>
    internal int ComputeArchiveSize() {
        estimating = true;
        int size = BuildRoot().Encode().Length;
        estimating = false;
        return size;
    }

    internal void AddFileName(string name) {
        entryNames.Add(name);
    }

    internal void RemoveFileName(string name) {
        entryNames.Remove(name);
    }

    internal void SetExtraEntry(System.Collections.Generic.KeyValuePair<SortKey, DataValue> entry) {
        extraEntry = entry;
        hasExtraEntry = true;
    }

    internal void ClearExtraEntry() {
        hasExtraEntry = false;
    }

    /// <summary>
    /// Builds the structure before opening the target, so a missing source fails first. With
    /// protect set, an .xml target is refused and the encoded bytes pass through
    /// FileIo.TransformBytes. FileMode.Create replaces an existing file. Errors are logged and
    /// rethrown, and the finally block closes the file while ignoring errors from Close.
    /// </summary>
    internal void WriteArchive(string path, bool protect) {
        estimating = false;
        SerializableDictionary root = BuildRoot();
        System.IO.FileStream stream = null;
        try {
            try {
                if (protect && System.IO.Path.GetExtension(path).ToLower().Equals(".xml")) {
                    throw new System.ApplicationException("Secure clickhandover files cannot have .xml extensions.");
                }

                stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
                byte[] data = root.Encode();
                if (protect) {
                    byte[] transformed = FileIo.TransformBytes(data);
                    stream.Write(transformed, 0, transformed.Length);
                } else {
                    stream.Write(data, 0, data.Length);
                }

                stream.Flush();
                LogWriter.WriteLog("createClickHandoverFile completed successfully: " + path);
            } catch (System.Exception ex) {
                Logger.LogError(ex.Message, ex.StackTrace);
                throw ex;
            }
        } finally {
            if (stream != null) {
                try {
                    stream.Close();
                    stream = null;
                } catch (System.Exception) {
                }
            }
        }
    }

    /// <summary>
    /// The directory check comes first; a path that is neither a directory nor a file throws
    /// ArgumentException.
    /// </summary>
    private SerializableDictionary BuildRoot() {
        if (System.IO.Directory.Exists(GetSourcePath())) {
            return BuildDirectoryEntry();
        }

        if (System.IO.File.Exists(GetSourcePath())) {
            return BuildFileEntry();
        }

        throw new System.ArgumentException("The specified path is not a file or directory.", "info");
    }

    /// <summary>
    /// Collects file records and file paths in one pass, so the order of content matches the order
    /// in which ComputePieceHashes reads the files.
    /// </summary>
    protected SerializableDictionary BuildDirectoryEntry() {
        SerializableDictionary root = new SerializableDictionary();
        AddHeader(root);
        SerializableDictionary info = new SerializableDictionary();
        System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
        NodeList content = new NodeList();
        CollectEntries(GetSourcePath(), content, files);
        info.Add((SortKey)"content", (DataValue)content);
        string name = GetLastSegment(GetSourcePath());
        AddText(info, "name", name);
        info.Add((SortKey)"piecelength", (DataValue)new LongValue((long)GetChunkSize()));
        // All piece digests go into one byte string, 20 bytes per piece.
        info.Add((SortKey)"pieces", (DataValue)new SortKey(ComputePieceHashes(files)));
        root.Add((SortKey)"info", (DataValue)info);
        return root;
    }

    /// <summary>
    /// Single-file form: length, optional MD5, name, and piece hashes over that one file.
    /// </summary>
    protected SerializableDictionary BuildFileEntry() {
        SerializableDictionary root = new SerializableDictionary();
        AddHeader(root);
        SerializableDictionary info = new SerializableDictionary();
        info.Add((SortKey)"length", (DataValue)new LongValue(new System.IO.FileInfo(GetSourcePath()).Length));
        if (IsFileMetadataEnabled()) {
            AddChecksum(info, GetSourcePath());
        }

        AddText(info, "name", System.IO.Path.GetFileName(GetSourcePath()));
        System.Console.WriteLine("Filename: " + System.IO.Path.GetFileName(GetSourcePath()));
        info.Add((SortKey)"piecelength", (DataValue)new LongValue((long)GetChunkSize()));
        System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
        files.Add(GetSourcePath());
        info.Add((SortKey)"pieces", (DataValue)new SortKey(ComputePieceHashes(files)));
        root.Add((SortKey)"info", (DataValue)info);
        return root;
    }

    /// <summary>
    /// Recurses depth-first, so a subdirectory's files take the directory's place among its
    /// siblings. Directories add no record of their own, so empty ones leave no trace.
    /// </summary>
    private void CollectEntries(string directory, NodeList content, System.Collections.Generic.List<string> files) {
        string[] entries = System.IO.Directory.GetFileSystemEntries(directory);
        // Sorted, so that the entries come in one order on every file system.
        System.Array.Sort(entries, System.StringComparer.Ordinal);
        foreach (string entry in entries) {
            if (System.IO.Directory.Exists(entry)) {
                if (!skipHidden || System.IO.Path.GetFileName(entry)[0] != '.') {
                    CollectEntries(entry, content, files);
                }
            } else if (!skipHidden || System.IO.Path.GetFileName(entry)[0] != '.') {
                content.Add(BuildFileRecord(entry, directory));
                files.Add(entry);
            }
        }
    }

    /// <summary>
    /// Records the length, the optional MD5 and the path relative to the source as a list of
    /// segments. For example, source /data/set and file /data/set/sub/a.txt give "/sub/a.txt",
    /// which splits into "sub" and "a.txt" once empty parts are dropped.
    /// </summary>
    private SerializableDictionary BuildFileRecord(string path, string directory) {
        SerializableDictionary record = new SerializableDictionary();
        record.Add((SortKey)"length", (DataValue)new LongValue(new System.IO.FileInfo(path).Length));
        if (IsFileMetadataEnabled()) {
            AddChecksum(record, path);
        }

        path = path.Remove(0, GetSourcePath().Length);
        NodeList segments = new NodeList();
        string relative = path;
        string[] parts;
        char[] separators = new char[1];
        separators[0] = System.IO.Path.DirectorySeparatorChar;
        parts = relative.Split(separators);
        foreach (string part in parts) {
            if (part.Length > 0) {
                segments.Add(new SortKey(part));
            }
        }

        record.Add((SortKey)"path", (DataValue)segments);
        return record;
    }

    /// <summary>
    /// Needs at least one announce name, and the first becomes announce. With two or more names,
    /// every name, the first included, becomes its own one-item list in announce-list.
    /// </summary>
    private void AddHeader(SerializableDictionary root) {
        root.Add((SortKey)"announce", (DataValue)new SortKey(entryNames[0]));
        if (entryNames.Count > 1) {
            NodeList groups = new NodeList();
            NodeList group;
            foreach (string name in entryNames) {
                group = new NodeList();
                group.Add(new SortKey(name));
                groups.Add(group);
            }

            root.Add((SortKey)"announce-list", (DataValue)groups);
        }

        if (GetComment().Length > 0) {
            AddText(root, "comment", GetComment());
        }

        if (GetDescription().Length > 0) {
            AddText(root, "created by", GetDescription());
        }

        // Seconds since 1970-01-01, measured with DateTime.Now.
        if (IsTimestampEnabled()) {
            System.DateTime epoch = new System.DateTime(1970, 1, 1);
            System.TimeSpan elapsed = System.DateTime.Now - epoch;
            root.Add((SortKey)"creation date", (DataValue)new LongValue((long)elapsed.TotalSeconds));
        }

        root.Add((SortKey)"encoding", (DataValue)(SortKey)"UTF-8");
        // The extra entry goes in last, and only if SetExtraEntry was called after the last
        // ClearExtraEntry.
        if (hasExtraEntry) {
            root.Add(extraEntry);
        }
    }

    /// <summary>
    /// Lowercase hex MD5 of the whole file, two digits per byte; the padding turns byte 0x0A from
    /// "a" into "0a". While estimating, a fixed placeholder string is stored instead.
    /// </summary>
    private void AddChecksum(SerializableDictionary target, string path) {
        System.Security.Cryptography.MD5 hasher = System.Security.Cryptography.MD5.Create();
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        if (estimating) {
            target.Add((SortKey)"md5sum", (DataValue)new SortKey("computing..."));
            return;
        }

        using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
            byte[] hash = hasher.ComputeHash((System.IO.Stream)stream);
            string hex;
            foreach (byte value in hash) {
                hex = value.ToString("x");
                hex = hex.Length > 1 ? hex : "0" + hex;
                builder.Append(hex);
            }

            System.Console.WriteLine("md5sum of " + path + ": " + builder.ToString());
        }

        target.Add((SortKey)"md5sum", (DataValue)new SortKey(builder.ToString()));
    }

    /// <summary>
    /// Produces one 20-byte SHA-1 digest per Read from a ChainedFileReader over files. The array is
    /// sized by CountPieces, so each Read must return a full chunk except the last, or the copies
    /// run past its end. While estimating, the zero-filled array is returned without reading.
    /// </summary>
    private byte[] ComputePieceHashes(System.Collections.Generic.List<string> files) {
        System.Security.Cryptography.SHA1 hasher = System.Security.Cryptography.SHA1.Create();
        byte[] buffer = new byte[GetChunkSize()];
        int read = 0;
        byte[] hashes = new byte[CountPieces(files) * 20];
        int offset = 0;
        if (estimating) {
            return hashes;
        }

        using (ChainedFileReader reader = new ChainedFileReader(files)) {
            read = reader.Read(buffer, 0, buffer.Length);
            while (read != 0) {
                byte[] hash = hasher.ComputeHash(buffer, 0, read);
                System.Array.Copy((System.Array)hash, 0, (System.Array)hashes, offset, hash.Length);
                offset += hash.Length;
                read = reader.Read(buffer, 0, buffer.Length);
            }
        }

        return hashes;
    }

    /// <summary>
    /// For example, 600000 bytes with 262144-byte pieces give ceiling(2.29) = 3 pieces, that is 60
    /// hash bytes; no files or zero total length give 0.
    /// </summary>
    private int CountPieces(System.Collections.Generic.List<string> files) {
        long total = 0L;
        foreach (string file in files) {
            total += new System.IO.FileInfo(file).Length;
        }

        System.Console.WriteLine("Pieces value: " + System.Math.Ceiling((double)total / (double)GetChunkSize()));
        return (int)System.Math.Ceiling((double)total / (double)GetChunkSize());
    }

    /// <summary>
    /// With the UTF-8 copy enabled, a second key with ".utf-8" appended holds the value's UTF-8
    /// bytes.
    /// </summary>
    private void AddText(SerializableDictionary target, string key, string value) {
        target.Add((SortKey)key, (DataValue)new SortKey(value));
        if (IsUtf8CopyEnabled()) {
            target.Add((SortKey)(key + ".utf-8"), (DataValue)new SortKey(System.Text.Encoding.UTF8.GetBytes(value)));
        }
    }

    /// <summary>
    /// The split drops empty segments, so "/data/set/" gives "set". The path needs at least one
    /// non-empty segment.
    /// </summary>
    private string GetLastSegment(string path) {
        string text = path;
        string[] parts;
        int index;
        char[] separators = new char[1];
        separators[0] = System.IO.Path.DirectorySeparatorChar;
        parts = text.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
        index = parts.Length - 1;
        for (; string.IsNullOrEmpty(parts[index]); index--) {
        }

        return parts[index];
    }

    /// <summary>
    /// Registers the names as announce entries, sets the creator text and a 256 KiB piece size,
    /// turns on the timestamp and writes straight to targetPath.
    /// </summary>
    internal static void CreateArchive(string sourcePath, string targetPath, string[] names, bool protect) {
        Converter converter = new Converter();
        foreach (string name in names) {
            converter.AddFileName(name);
        }

        converter.SetDescription("altaVex");
        converter.SetChunkSize(262144);
        converter.SetSourcePath(sourcePath);
        converter.SetTimestampEnabled(true);
        converter.WriteArchive(targetPath, protect);
    }
}

internal sealed partial class ActivityKind {
    public ActivityKind() {
    }

    /// <summary>
    /// LookupKeyA holds an absolute address ending in a folder, and LookupKeyB through LookupKeyI
    /// hold relative script paths. All of them are static fields that can be reassigned at run
    /// time.
    /// </summary>
    internal static string LookupKeyA = "http://www.leaderboard-host.example/apts/leaderboard/";
    internal static string LookupKeyB = "apts/addObject.php";
    internal static string LookupKeyC = "apts/delObject.php";
    internal static string LookupKeyD = "apts/replaceObject.php";
    internal static string LookupKeyE = "apts/listObjectsInLocation.php";
    internal static string LookupKeyF = "apts/map.php";
    internal static string LookupKeyG = "apts/listObjects.php";
    internal static string LookupKeyH = "apts/serverRegister.php";
    internal static string LookupKeyI = "apts/serverCheck.php";
}

/// <summary>
/// Exposes a fixed block size of 8 and a 96-bit key, 12 bytes, through overrides of its base. Key
/// handling lives here, while EncryptTransform and DecryptTransform do the actual work.
/// </summary>
internal sealed class SymmetricCipher96 : KeyDerivation {
    private byte[] key;

    public SymmetricCipher96() {
    }

    /// <summary>
    /// Only 8 is accepted. Setting 8 changes nothing, and any other value throws.
    /// </summary>
    public override int BlockSize {
        get {
            return 8;
        }
        set {
            if (value != 8) {
                throw new System.Security.Cryptography.CryptographicException("TripleDES block size is restricted to 64.");
            }
        }
    }

    /// <summary>
    /// One legal size of 96 bits with no step, matching the 12-byte check in the Key setter.
    /// </summary>
    public override System.Security.Cryptography.KeySizes[] LegalKeySizes {
        get {
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(96, 96, 0);
            return sizes;
        }
    }

    public override void GenerateIV() {
    }

    public override System.Security.Cryptography.KeySizes[] LegalBlockSizes {
        get {
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(8, 8, 0);
            return sizes;
        }
    }

    /// <summary>
    /// Creates a random key on first read and returns a copy, so callers cannot change the stored
    /// key.
    /// </summary>
    public override byte[] Key {
        get {
            if (key == null) {
                GenerateKey();
            }

            return (byte[])key.Clone();
        }
        // Null or any length other than 12 bytes throws. A copy is stored, so later changes to the
        // caller's array have no effect.
        set {
            if (value == null) {
                throw new System.ArgumentNullException("Key cannot be null");
            }

            if (value.Length != 12) {
                throw new System.Security.Cryptography.CryptographicException("TripleDES key is restricted to 96 bits.");
            }

            key = (byte[])value.Clone();
        }
    }

    /// <summary>
    /// Fills 12 bytes from the cryptographic random generator, replacing any current key.
    /// </summary>
    public override void GenerateKey() {
        key = new byte[12];
        using (System.Security.Cryptography.RNGCryptoServiceProvider generator = new System.Security.Cryptography.RNGCryptoServiceProvider()) {
            generator.GetBytes(key);
        }
    }

    /// <summary>
    /// Stores rgbKey as given, then hands EncryptTransform a copy read through the Key getter. A
    /// null rgbKey therefore yields a newly generated random key. rgbIV is not used.
    /// </summary>
    public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
        key = rgbKey;
        return new EncryptTransform(Key);
    }

    /// <summary>
    /// Same key handling as CreateEncryptor, for a DecryptTransform.
    /// </summary>
    public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
        key = rgbKey;
        return new DecryptTransform(Key);
    }
}
