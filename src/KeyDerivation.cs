using System.Security.Cryptography;

/// <summary>
/// The base of the zip format's traditional (96-bit key) cipher, and its key made from a
/// password.
/// </summary>
internal abstract class KeyDerivation : SymmetricAlgorithm
{
    /// <summary>
    /// Runs the password through the three key registers from their fixed start values and gives
    /// the 12 key bytes, each register low byte first.
    /// </summary>
    internal static byte[] DeriveKey(byte[] password)
    {
        uint key0 = 0x12345678;
        uint key1 = 0x23456789;
        uint key2 = 0x34567890;
        foreach (byte b in password)
        {
            key0 = Crc32Calculator.Update(key0, b);
            key1 = (key1 + (byte)key0) * 0x08088405 + 1;
            key2 = Crc32Calculator.Update(key2, (byte)(key1 >> 24));
        }
        byte[] key = new byte[12];
        for (int i = 0; i < 4; i++)
        {
            key[i] = (byte)(key0 >> (8 * i));
            key[4 + i] = (byte)(key1 >> (8 * i));
            key[8 + i] = (byte)(key2 >> (8 * i));
        }
        return key;
    }
}

/// <summary>
/// Encrypts with the traditional zip cipher: each byte is XORed with the key stream, and the
/// plain byte then moves the keys on.
/// </summary>
internal class EncryptTransform : KeyStreamGenerator, ICryptoTransform
{
    private readonly bool decrypting;

    internal EncryptTransform(byte[] key)
        : this(key, false)
    {
    }

    protected EncryptTransform(byte[] key, bool decrypting)
    {
        Seed(key);
        this.decrypting = decrypting;
    }

    public int InputBlockSize
    {
        get { return 1; }
    }

    public int OutputBlockSize
    {
        get { return 1; }
    }

    public bool CanTransformMultipleBlocks
    {
        get { return true; }
    }

    public bool CanReuseTransform
    {
        get { return true; }
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        for (int i = 0; i < inputCount; i++)
        {
            byte input = inputBuffer[inputOffset + i];
            byte output = (byte)(input ^ NextByte());
            outputBuffer[outputOffset + i] = output;
            Mix(decrypting ? output : input);
        }
        return inputCount;
    }

    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        byte[] result = new byte[inputCount];
        TransformBlock(inputBuffer, inputOffset, inputCount, result, 0);
        return result;
    }

    public void Dispose()
    {
        Reset();
    }
}

/// <summary>
/// Decrypts what EncryptTransform encrypts with the same key.
/// </summary>
internal sealed class DecryptTransform : EncryptTransform
{
    internal DecryptTransform(byte[] key)
        : base(key, true)
    {
    }
}
