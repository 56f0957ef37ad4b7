using System;

/// <summary>
/// Use inflation algorithm to decompress the given input bytes into
/// the output buffer.  The number of bytes the decompressor
/// can handle is unbounded.
/// </summary>
sealed internal class BufferReader {
    /// <summary>
    ///  0: need zlib header
    ///  1: need dictionary checksum
    ///  2: need block header
    ///  3 to 5: stored block
    ///  6: dynamic huffman header
    ///  7 to 10: huffman codes
    /// 11: need trailing checksum
    /// 12: finished
    /// </summary>
    private int mode;
    /// <summary>
    /// The last 4 bytes of ADLER32 checksum stored in zlib header or dictionary.
    /// </summary>
    private int readAdler;
    /// <summary>
    /// This counts the bits still to read for the current field: 32 for a checksum, or the extra
    /// bits of a length or distance.
    /// </summary>
    private int neededBits;
    private int repLength;
    private int repDist;
    private int uncomprLen;
    private bool isLastBlock;
    private long totalOut;
    private long totalIn;
    private bool noHeader;
    private BitReader bitInput = new BitReader();
    private OutputWindow outputWindow = new OutputWindow();
    private DynamicBlock dynHeader;
    private HuffmanTable litlenTree, distTree;
    private Adler32Checksum adler = new Adler32Checksum();

    /// <summary>
    /// Without an argument, the stream must carry a zlib header and a trailing Adler-32 checksum.
    /// </summary>
    internal BufferReader()
        : this(false) {
    }

    /// <summary>
    /// </summary>
    /// <param name="nowrap">zlib header and checksum field</param>
    internal BufferReader(bool nowrap) {
        noHeader = nowrap;
        // A raw stream has no header, so decoding starts directly at a block header.
        mode = nowrap ? 2 : 0;
    }

    /// <summary>
    /// Length codes 257 to 285 index this table and the next one. For example, code 265 gives base
    /// 11 plus 1 extra bit, so 11 or 12; code 285 gives 258 with no extra bits.
    /// </summary>
    private static readonly int[] CopyLengths
        = {3,   4,  5,  6,  7,  8,  9,  10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258};
    private static readonly int[] CopyLengthExtraBits
        = { 0,  0,  0,  0,  0,  0,  0,  0,  1,  1,  1,  1,  2,  2,  2,  2,
                3,  3,  3,  3,  4,  4,  4,  4,  5,  5,  5,  5,  0};
    /// <summary>
    /// Distance codes 0 to 29 index this table and the next one. For example, code 4 gives base 5
    /// plus 1 extra bit, so 5 or 6.
    /// </summary>
    private static readonly int[] CopyDistances
        = { 1,  2,  3,   4,  5,  7,   9,   13,  17,  25,   33,   49,   65,
                97,129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097,
                6145, 8193, 12289, 16385, 24577};
    private static readonly int[] CopyDistanceExtraBits
        = { 0,  0,  0,  0,  1,  1,  2,  2,  3,  3,  4,  4,  5,  5,  6,  6,
                7,  7,  8,  8,  9,  9, 10, 10, 11, 11, 12, 12, 13, 13};

    internal void Reset() {
        // The raw or wrapped choice survives a reset.
        mode = noHeader ? 2 : 0;
        totalIn = totalOut = 0;
        bitInput.Reset();
        outputWindow.Reset();
        dynHeader = null;
        litlenTree = distTree = null;
        isLastBlock = false;
        adler.Reset();
    }

    /// <summary>
    /// Only called when state = 0.
    /// Tries to decode the first 2 bytes.
    /// </summary>
    /// <returns></returns>
    private bool DecodeHeader() {
        // A negative peek means the input is short. Nothing is consumed, and the header is retried
        // after more input arrives.
        int cmf_flg = bitInput.PeekBits(16);
        if(cmf_flg<0)
            return false;
        bitInput.ConsumeBits(16);
        // zlib stream has a header consisting of 2 bytes
        cmf_flg = ((cmf_flg<<8)|(cmf_flg >> 8))&0xFFFF;
        if((cmf_flg%31)!=0)
            throw new DecoderException(StringResources.LookupString(1782642719));
        // The low nibble of CMF must be 8, the deflate method.
        if((cmf_flg&0x0F00)!=(8<<8))
            throw new DecoderException(StringResources.LookupString(1782642813));
        // Bit 0x20 of the flag byte says a four-byte dictionary ID follows.
        if((cmf_flg&0x20)==0) { // Dictionary flag not set
            mode = 2; // go to next state
        }
        else { // decompress stream needs a preset dictionary
            mode = 1;
            neededBits = 32;
        }
        return true;
    }

    /// <summary>
    /// Only called when state = 1.
    /// tries to decode the 4 bytes of checksum.
    /// </summary>
    /// <returns></returns>
    private bool DecodeDictionaryId() {
        while(neededBits>0) {
            int v = bitInput.PeekBits(8);
            if(v<0)
                return false;
            bitInput.ConsumeBits(8);
            // The ID is read most significant byte first.
            readAdler = (readAdler<<8)|v;
            neededBits -= 8;
        }
        return false;
    }

    /// <summary>
    /// Only called when state = 7.
    /// revert the lz77 compression and feed the output buffer
    /// until it is full.
    /// </summary>
    /// <returns></returns>
    private bool DecodeHuffman() {
        // resultLength drops by one per literal and by the copy length per back-reference. The
        // loop keeps at least 258 in hand, the longest copy the length table allows.
        int resultLength = outputWindow.GetFreeSpace();
        while(resultLength>=258) {
            switch(mode) {
            case 7: {
                for(;;) {
                    int result;
                    // 
                    // Decode the literal, either from the sliding window
                    // or from the given input buffer.
                    // 
                    if(((result = litlenTree.Decode(bitInput))&(~0xff))==0) { // literal
                        outputWindow.Write(result);
                        if(--resultLength<258)
                            return true;
                    }
                    else if(result<257) { // end of block
                        if(result<0)
                            return false;
                        // The trees are dropped so the next block installs its own.
                        distTree = null;
                        litlenTree = null;
                        mode = 2;
                        return true;
                    }
                    else { // length code
                        try {
                            // Symbols 286 and 287 fall outside the table, and the index error
                            // becomes a DecoderException.
                            repLength = CopyLengths[result-257];
                            neededBits = CopyLengthExtraBits[result-257];
                        }
                        catch(Exception) {
                            throw new DecoderException(StringResources.LookupString(1782642780));
                        }
                        goto case 8;
                    }
                }
            }
            case 8: {
                //
                // Decode the extra length bits for the length code and
                // calculate the total length.
                //

                if(neededBits>0) {
                    // The mode is stored before peeking, so a short input resumes at the extra
                    // bits instead of decoding the length symbol again.
                    mode = 8;
                    int v = bitInput.PeekBits(neededBits);
                    if(v<0)
                        return false;
                    bitInput.ConsumeBits(neededBits);
                    repLength += v;
                }
                // The length is now complete, so a short read at the distance symbol resumes here.
                mode = 9;
                goto case 9;
            }
            case 9: {
                //
                // Decode a distance code from the compressed data
                // and get the actual distance value from the look up table.
                //
                int distCode = distTree.Decode(bitInput);
                if(distCode<0)
                    return false;
                try {
                    repDist = CopyDistances[distCode];
                    neededBits = CopyDistanceExtraBits[distCode];
                }
                catch(Exception) {
                    throw new DecoderException(StringResources.LookupString(1782643642));
                }
                goto case 10;
            }
            case 10: { // distanceSymbol
                //
                // Decode the extra distance bits.
                // 
                if(neededBits>0) {
                    // Stored for the same resume reason as the length's extra bits.
                    mode = 10;
                    int v = bitInput.PeekBits(neededBits);
                    if(v<0)
                        return false;
                    bitInput.ConsumeBits(neededBits);
                    repDist += v;
                }

                //
                // Repeat at least 3 length and at least 1 distance.
                //
                outputWindow.Repeat(repLength, repDist);
                resultLength -= repLength;
                mode = 7; // huffman code
                // This leaves the switch, so the room check runs again before the next symbol.
                break;
            }
            default: {
                throw new DecoderException(StringResources.LookupString(1782643622));
            }
            }// switch
        }
        return true;
    }

    /// <summary>
    /// called only when state = 11.
    /// decode the checksum bytes.
    /// </summary>
    /// <returns></returns>
    private bool DecodeChecksum() {
        // The trailing checksum is four bytes, most significant first. Shifting through 32 bits
        // leaves readAdler holding exactly those four bytes.
        while(neededBits>0) {
            int v = bitInput.PeekBits(8);
            if(v<0) {
                return false;
            }
            bitInput.ConsumeBits(8);
            readAdler = (readAdler<<8)|v;
            neededBits -= 8;
        }
        // This is compared with the checksum accumulated over every byte copied out in
        // InflateInto.
        if((int)adler.Value!=readAdler) {
            throw new DecoderException(StringResources.LookupString(1782643586)+(int)adler.Value+StringResources.LookupString(1782643687)+readAdler);
        }
        // The finished state; returning false ends the InflateInto loop.
        mode = 12;
        return false;
    }

    private bool Decode() {
        int bits;
        switch(mode) {
        case 0: { // need zlib header
            return DecodeHeader();
        }
        case 1: { // Present quasi-zlib header
            return DecodeDictionaryId();
        }
        case 11: { // Read the last 4 checksum bytes and verify.
            return DecodeChecksum();
        }
        case 2: {
            // After the last block, a raw stream finishes at once. A wrapped stream skips to a
            // byte boundary before its four checksum bytes.
            if(isLastBlock) {
                if(noHeader) {
                    mode = 12;
                    return false;
                }
                bitInput.AlignToByte();
                neededBits = 32;
                mode = 11;
                return true;
            }
            //
            // Read the block header.  The first 3 bits are BFINAL
            // and next 2 bits are BTYPE.
            //
            if((bits = bitInput.PeekBits(3))<0) {
                return false;
            }
            bitInput.ConsumeBits(3);
            // Bit 0 marks the last block, and the next two bits give the block type. Type 3
            // reaches the default branch and throws.
            if((bits&0x1)!=0) {
                isLastBlock = true;
            }

            switch(bits>>1) {
            case 0: { // Uncompressed block
                // A stored block's length fields start on a byte boundary.
                bitInput.AlignToByte(); // Skip rest bits in current byte.
                mode = 3;
                break;
            }
            case 1: { // Fixed Huffman block.
                litlenTree = HuffmanTable.FixedLiterals;
                distTree = HuffmanTable.FixedDistances;
                mode = 7;
                break;
            }
            case 2: {// Dynamic Huffman block
                dynHeader = new DynamicBlock();
                mode = 6;
                break;
            }
            default: {// shouldn't reach here.
                throw new DecoderException(StringResources.LookupString(1782643667)+bits);
            }
            }
            return true;

        }
        case 3: {
            // LEN is followed by NLEN, its ones' complement. For example, LEN 0x0005 pairs with
            // NLEN 0xFFFA.
            if((uncomprLen = bitInput.PeekBits(16))<0) {
                return false;
            }
            bitInput.ConsumeBits(16);
            // The mode is set before the jump, so a short read resumes at NLEN and not at LEN.
            mode = 4;
            goto case 4;
        }
        case 4: {
            //
            // Check the complement of the length.
            // 
            int ncopy;
            if((ncopy = bitInput.PeekBits(16))<0) {
                return false;
            }
            bitInput.ConsumeBits(16);

            if(ncopy!=(uncomprLen^0xffff)) {
                throw new DecoderException(StringResources.LookupString(1782643517));
            }
            mode = 5; // Get each byte from compressed source and store it in
            // output stream.
            goto case 5;
        }
        case 5: {
            int bufSize = outputWindow.CopyStored(bitInput, uncomprLen);
            // Whatever is not copied yet stays in uncomprLen across calls.
            uncomprLen -= bufSize;
            if(uncomprLen==0) {
                mode = 2; // Go to beginning states.
                return true;
            }
            return !bitInput.IsEndOfBuffer();
        }
        case 6: { // Dynamic Huffman block
            //
            // The dynamic block is responsible for reading the dynamic
            // huffman table from the compressed source.
            // If it read the table successfully, then build the decoder and.
            //
            if(!dynHeader.Decode(bitInput)) {
                return false;
            }
            litlenTree = dynHeader.BuildLiteralTable();
            distTree = dynHeader.BuildDistanceTable();
            mode = 7; // Decompress the blocks by using these 2 trees.
            goto case 7;
        }
        case 7:
        case 8:
        case 9:
        case 10: {
            return DecodeHuffman();
        }
        case 12: { // Is Finished or ... whatever.
            return false;
        }
        default: {
            throw new DecoderException(StringResources.LookupString(1782643485));
        }
        }// switch
    }

    /// <summary>
    /// Sets the preset dictionary the stream asks for.
    /// </summary>
    /// <param name="input">the dictionary bytes</param>
    internal void SetDictionary(byte[] input) {
        SetDictionary(input, 0, input.Length);
    }

    /// <summary>
    /// Sets the preset dictionary the stream asks for.
    /// </summary>
    /// <param name="input">the dictionary bytes</param>
    /// <param name="index">the index to start reading byte source</param>
    /// <param name="length">
    /// how many bytes after index in input buffer should be used.
    /// </param>
    internal void SetDictionary(byte[] input, int index, int length) {
        if(input==null) {
            throw new ArgumentNullException(StringResources.LookupString(1782675303));
        }
        if(index<0) {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782643582));
        }
        if(length<0) {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782701354));
        }

        // This is valid only after the stream's dictionary ID has been fully read.
        if(!NeedsDictionary()) {
            throw new InvalidOperationException(StringResources.LookupString(1782643562));
        }
        adler.Update(input, index, length); // Add current byte to checksum.
        // The given dictionary must produce the same checksum as the ID read from the stream.
        if((int)adler.Value!=readAdler) {
            throw new DecoderException(StringResources.LookupString(1782643531)+(int)adler.Value+StringResources.LookupString(1782643687)+readAdler);
        }
        //
        // This also makes sure current adler checksum object varaince is
        // the Adler32 rather than adler32 checksum result.
        //
        adler.Reset();
        outputWindow.CopyDictionary(input, index, length); // Feed the data into the sliding window.
        // Decoding resumes at the first block header.
        mode = 2; // Go back to decompress mode.
    }

    /// <summary>
    /// Feed the decompress engine with given byte array.
    /// Return when one of these situation is gotten:
    /// 1) output buffer is full;
    /// 2) runs out of input source.
    /// </summary>
    /// <param name="input">the input byte array</param>
    internal void SetInput(byte[] input) {
        SetInput(input, 0, input.Length);
    }

    /// <summary>
    /// Feed the decompress engine with given byte array.
    /// Return when one of these situation is gotten:
    /// 1) output buffer is full;
    /// 2) runs out of input source.
    /// </summary>
    /// <param name="input">the input byte array</param>
    /// <param name="index">the index to start reading byte source</param>
    /// <param name="length">
    /// how many bytes after index in input buffer should be used.
    /// </param>
    internal void SetInput(byte[] input, int index, int length) {
        bitInput.SetBuffer(input, index, length);
        // This counts every byte handed in. ConsumedInput subtracts what is still buffered.
        totalIn += length;
    }

    /// <summary>
    /// Copies the given byte array to output buffer.  If not all the available
    /// bytes are copied, then the given array is feed into the system.
    /// Note that the method copies the array references rather than the value
    /// of the elements inside the array, therefore no further changes are allowed
    /// in the input buffer until the decompress engine finishes.
    /// </summary>
    /// <param name="output">the output byte array</param>
    /// <returns></returns>
    internal int Inflate(byte[] output) {
        if(output==null) {
            throw new ArgumentNullException(StringResources.LookupString(1782675303));
        }

        return InflateInto(output, 0, output.Length);
    }

    /// <summary>
    /// Copies the given byte array to output buffer which starts from given
    /// index and copies specific number of bytes into it.  If the buffer doesn't
    /// has enough room to store all the inflated bytes, then other bytes are discarded.  
    /// If not all the available bytes are copied, then the given array is feed into 
    /// the system.
    /// Note that the method copies the array references rather than the value
    /// of the elements inside the array, therefore no further changes are allowed
    /// in the input buffer until the decompress engine finishes.
    /// </summary>
    /// <param name="output">the output byte array</param>
    /// <param name="index">the index which the byte starts to get decompressed</param>
    /// <param name="length">the number of bytes desired to decompress</param>
    /// <returns></returns>
    internal int InflateInto(byte[] output, int index, int length) {
        if(output==null) {
            throw new ArgumentNullException(StringResources.LookupString(1782675303));
        }
        if(length<0) {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782701354), StringResources.LookupString(1782643380));
        }
        if(index<0) {
            throw new ArgumentOutOfRangeException(StringResources.LookupString(1782670875), StringResources.LookupString(1782643349));
        }
        if(index+length>output.Length) {
            throw new ArgumentException(StringResources.LookupString(1782643445));
        }

        // A zero-length request still advances the decoder one step, e.g. through the header or
        // checksum, and returns 0.
        if(length==0) {
            if(!IsFinished()) {
                Decode(); // make sure the input buffer is finished before returning 0
            }
            return 0;
        }

        int copied = 0;
        do {
            // Nothing is copied out while the trailing checksum is being read.
            if(mode!=11) { // not checksum stage
                int more = outputWindow.CopyOutput(output, index, length);
                if(more>0) {
                    // The checksum covers exactly the bytes delivered to the caller, in order.
                    adler.Update(output, index, more);
                    index += more;
                    copied += more;
                    totalOut += more;
                    length -= more;
                    if(length==0) {
                        return copied;
                    }
                }
            }
        } while(Decode()||(outputWindow.GetAvailable()>0&&mode!=11));

        return copied;
    }

    /// <summary>
    /// With the return value equals to false, all the given bytes
    /// are feed into the engine.
    /// </summary>
    /// <returns></returns>
    internal bool NeedsInput() {
        return bitInput.IsEndOfBuffer();
    }

    /// <summary>
    /// True when the dictionary checksum has been read and a dictionary is needed.
    /// </summary>
    /// <returns></returns>
    internal bool NeedsDictionary() {
        return mode==1&&neededBits==0;
    }

    /// <summary>
    /// Returns true if the ouput buffer is empty, the input buffer is empty
    /// and the adler32 checksum check is positive.
    /// </summary>
    /// <returns></returns>
    internal bool IsFinished() {
        return mode==12&&outputWindow.GetAvailable()==0;
    }

    /// <summary>
    /// Returns the adler32 checksum value, or the dictionary checksum when a dictionary is required.
    /// </summary>
    internal int GetAdler() {
        if(!NeedsDictionary()) {
            return (int)adler.Value;
        }
        // While a dictionary is needed, this returns the ID from the stream so the caller can
        // choose the matching dictionary.
        return readAdler;
    }

    /// <summary>
    /// The total bytes of output result which have been decompressed.
    /// </summary>
    internal long TotalOutput() {
        return totalOut;
    }

    /// <summary>
    /// The total bytes of input which have been processed.
    /// </summary>
    /// <returns></returns>
    internal long ConsumedInput() {
        return totalIn-RemainingBytes();
    }

    /// <summary>
    /// The number of bytes remaining in the input buffer
    /// </summary>
    /// <returns></returns>
    internal int RemainingBytes() {
        return bitInput.GetRemainingBytes();
    }
}
