/*
 * Resolves integer ids to text stored in an embedded resource stream, caching each result under a
 * lock. The first lookup opens the stream, reads a header that holds either a shared key table or
 * a rule for per-record key tables, and takes the assembly's public key token. Each lookup then
 * seeks to a record derived from the id, reads its flagged length word, decrypts the bytes with
 * Decryptor.Decrypt and a token-based XOR, optionally expands them with DecompressBuffer, and
 * decodes them as one-byte or UTF-16 text. _InitKeyD is built up during setup, and its final value
 * selects branches later in each lookup.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class StringResources
{
    private static BinaryReader _StreamReader;
    private static byte[] _CachedStringTable;
    private static short _CachedStringTableOffset;
    private static int _InitKeyD;
    private static byte[] _WellKnownTokenKey;
    /// <summary>
    /// The capacity also serves as a limit: when Count reaches it, the reader and key material are
    /// released.
    /// </summary>
    private static readonly Dictionary<int, string> _Strings = new Dictionary<int, string>(3387);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string LookupString(int id)
    {
        string retVal;
        // The lock covers the cache and the lazy setup, and it also covers the shared reader
        // position, which every lookup moves.
        Monitor.Enter(_Strings);
        try
        {
            int position;
            byte[] stringTable;
            int length;
            // The loop repeats only when a record's length word decodes to -2. In that case the
            // next four bytes give a new id to resolve, and the result is cached under that new
            // id.
            while (true)
            {
                if (_Strings.TryGetValue(id, out retVal))
                    return retVal;

                if (_StreamReader == null)
                {
                    // Set up access to our string data this is only needed once
                    Assembly thisAssembly = Assembly.GetExecutingAssembly();

                    _InitKeyD = 1610370;
                    Stream resStream = thisAssembly.GetManifestResourceStream("\u2001\u200B\u2006\u2000\u2008\u200A\u200B\u2002\u2003\u2004\u2000\u2000\u200A");
                    // Without the embedded table every text is the placeholder "_<id>"; nothing is cached.
                    if (resStream == null)
                        return "_" + id;

                    // Adjusts _InitKeyD through a fixed series of XORs that depend on the calling
                    // frame and its declaring type.
                    int n = 1;
                    var stackTrace = new StackTrace(n, false);
                    _InitKeyD ^= 6470 | n;
                    --n;
                    var stackFrame = stackTrace.GetFrame(n);
                    var sfm = stackFrame == null ? null : stackFrame.GetMethod();
                    _InitKeyD ^= n + 128;
                    var declaringType = sfm == null ? null : sfm.DeclaringType;
                    if (stackFrame == null)
                        _InitKeyD ^= 219315;
                    bool ownType = declaringType == typeof(System.RuntimeMethodHandle);
                    _InitKeyD ^= 160;

                    if (!ownType)
                    {
                        ownType = declaringType == null;
                        if (ownType)
                            _InitKeyD ^= 219283;
                    }
                    if (ownType == (stackTrace != null))
                        _InitKeyD ^= 0x20;

                    _InitKeyD ^= 6502 | n + 1;

                    _StreamReader = new BinaryReader(resStream);

                    // A non-zero header count is the size of a key table shared by all records.
                    // Zero means the next short stored in _CachedStringTableOffset decides how
                    // each record's key table is found.
                    short count = (short)(_StreamReader.ReadInt16() ^ unchecked((short)(-~-~-~~-~752607755 ^ 752594071)));
                    if (count == 0)
                        _CachedStringTableOffset = (short)(_StreamReader.ReadInt16() ^ unchecked((short)~-(-~~-(-~-~~-25528))));
                    else
                        _CachedStringTable = _StreamReader.ReadBytes(count);

                    Assembly writingAssembly = thisAssembly;
                    AssemblyName currentName;
                    try
                    {
                        // If GetName throws, the name is parsed from FullName instead.
                        currentName = writingAssembly.GetName();
                    }
                    catch
                    {
                        currentName = new AssemblyName(writingAssembly.FullName);
                    }

                    _WellKnownTokenKey = currentName.GetPublicKeyToken();

                    // An empty token is treated as no token, so the XOR test below sees null.
                    if (_WellKnownTokenKey != null && _WellKnownTokenKey.Length == 0)
                        _WellKnownTokenKey = null;

                    _InitKeyD = (_InitKeyD & 268435314) ^ 6788;
                }
                // Record positions are absolute offsets in the stream, obtained by XOR-ing the id
                // with a constant.
                position = id ^ 1782701497;
                _StreamReader.BaseStream.Position = position;
                if (_CachedStringTable != null)
                    stringTable = _CachedStringTable;
                else
                {
                    short cachedStringTableOffset;
                    // A value of -1 means each record stores its own key-table length first,
                    // XOR-ed with the record position. Zero gives a null table for Decrypt.
                    if (_CachedStringTableOffset == -1)
                        cachedStringTableOffset = unchecked((short)(_StreamReader.ReadInt16() ^ -2184 ^ position));
                    else
                        cachedStringTableOffset = _CachedStringTableOffset;
                    if (cachedStringTableOffset == 0)
                        stringTable = null;
                    else
                        stringTable = _StreamReader.ReadBytes(cachedStringTableOffset);
                }

                // After decoding, the top bit marks one-byte characters and the next bit marks
                // compressed data. The low 30 bits are the byte count, and -2 marks a redirect.
                length = (_StreamReader.ReadInt32() ^ position ^ ~unchecked(-~-(-~-~~-~-1109586130)));
                if (length != -2)
                    break;

                var garbage = _StreamReader.ReadBytes(4);
                id = unchecked(1109586128);
                id = (garbage[2] | (garbage[3] << 16) | garbage[0] << 8 | garbage[1] << 24) ^ (-id);
            }

            bool utf8 = (length & int.MinValue) != 0;
            bool compressed = (length & 0x40000000) != 0;

            length &= 0x3fffffff;

            byte[] rawData = Decryptor.Decrypt(stringTable, _StreamReader.ReadBytes(length));

            // Runs when exactly one of two conditions holds: a token is present, or _InitKeyD
            // differs from the constant. Each byte is XOR-ed with a token byte (index mod 8,
            // matching the 8-byte public key token) rotated left by 3 bits; for example, 0x21
            // becomes 0x09.
            if ((_WellKnownTokenKey != null) ^ (_InitKeyD != 1607814))
            {
                for (int encodingPtr = 0; encodingPtr < length; encodingPtr++)
                {
                    byte encodingMask = _WellKnownTokenKey[encodingPtr % 8];

                    encodingMask = unchecked((byte)((encodingMask << 3) | (encodingMask >> 5)));

                    rawData[encodingPtr] ^= (byte)encodingMask;
                }
            }

            int initKeys = _InitKeyD - 12;

            byte[] tempBytes;
            int resultSize;
            if (!compressed)
            {
                tempBytes = rawData;
                resultSize = length;
            }
            else
            {
                // The first four payload bytes give the output size, most significant first in the
                // order 1, 0, 3, 2. For example, bytes 00 00 10 00 give 16.
                resultSize = rawData[2] | rawData[0] << 16 | rawData[3] << 8 | rawData[1] << 24;
                tempBytes = new byte[resultSize];
                DecompressBuffer(rawData, 4, tempBytes);
            }

            // The one-byte path widens each byte to a char. Otherwise the bytes are read as UTF-16
            // little-endian.
            if (utf8 && initKeys == 1607802)
            {
                char[] outputData = new char[resultSize];
                for (long i = 0; i < resultSize; i++)
                    outputData[i] = (char)tempBytes[i];

                retVal = new string(outputData);
            }
            else
                retVal = Encoding.Unicode.GetString(tempBytes, 0, tempBytes.Length);

            // Shift binds looser than addition, so this adds (127 + (initKeys & 3)) << 5. A result
            // that differs from the constant replaces the text with a hex number.
            initKeys += 127 + (initKeys & 3) << 5;
            if (initKeys != 1611930)
                retVal = unchecked(id + length ^ 936568 ^ (initKeys & 1293)).ToString("X");

            // Interning makes equal strings share one instance.
            retVal = string.Intern(retVal);

            _Strings.Add(id, retVal);
            // After this the reader is null, so a later cache miss runs the setup branch again.
            if (_Strings.Count == 3387)
            {
                _StreamReader.Close();
                _StreamReader = null;

                _WellKnownTokenKey = null;
                _CachedStringTable = null;
            }
        }
        finally
        {
            Monitor.Exit(_Strings);
        }

        return retVal;
    }

    /// <summary>
    /// Expands a back-reference format in which each flag byte supplies 8 bits, lowest first. A
    /// clear bit copies one literal byte. A set bit reads two bytes: the count is the top 6 bits
    /// plus 3 and the distance is the low 10 bits, so bytes 0x08, 0x05 copy 5 bytes from 5 back.
    /// Returns -1, leaving the output partly filled, when a reference points before the start.
    /// </summary>
    private static int DecompressBuffer(byte[] baInput, int biPos, byte[] baOutput)
    {
        int iDestLen = 0;
        int contains = 0;
        // Starting at 0x80 makes the first shift reach 0x100, which forces a flag byte to be read
        // before the first item.
        int bits = 0x80;

        int iLenOriginal = baOutput.Length;

        while (iDestLen < iLenOriginal)
        {
            if ((bits = bits << 1) == 0x100)
            {
                bits = 1;
                contains = baInput[biPos++];
            }

            if ((contains & bits) != 0)
            {
                int count = (baInput[biPos] >> 2) + 3;
                int index = (baInput[biPos] << 8 | baInput[biPos + 1]) & 0x3ff;

                biPos += 2;
                int srcpos = iDestLen - index;
                if (srcpos < 0)
                    return -1;

                // Copies one byte at a time, so an overlapping reference repeats recent output.
                // The copy stops at the output length, even in the middle of a reference.
                while (--count >= 0 && iDestLen < iLenOriginal)
                    baOutput[iDestLen++] = baOutput[srcpos++];
            }
            else
                baOutput[iDestLen++] = baInput[biPos++];
        }
        return 0;
    }
}
