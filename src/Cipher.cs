using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The cipher of the program's protected files and strings: AES under a key made from the key
/// text. The default form is CBC with padding, and Decrypt gives null for data it cannot
/// decrypt; the CR16bit form is a counter-mode stream that keeps the data's length.
/// </summary>
internal sealed class Cipher
{
    internal enum KeySize
    {
        CR16bit
    }

    private readonly bool keepsLength;
    private byte[] key = Derive(string.Empty);

    internal Cipher()
    {
    }

    internal Cipher(KeySize size)
    {
        keepsLength = true;
    }

    internal void SetKey(string text)
    {
        key = Derive(text);
    }

    private static byte[] Derive(string text)
    {
        using (SHA256 sha = SHA256.Create())
            return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
    }

    private Aes CreateAes()
    {
        Aes aes = Aes.Create();
        aes.Key = key;
        byte[] iv = new byte[16];
        Array.Copy(key, 16, iv, 0, 16);
        aes.IV = iv;
        return aes;
    }

    internal byte[] Encrypt(byte[] data)
    {
        if (keepsLength)
            return ApplyKeyStream(data);
        using (Aes aes = CreateAes())
        using (ICryptoTransform transform = aes.CreateEncryptor())
            return transform.TransformFinalBlock(data, 0, data.Length);
    }

    internal byte[] Decrypt(byte[] data)
    {
        if (keepsLength)
            return ApplyKeyStream(data);
        if (data.Length % 16 != 0)
            return null;
        try
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateDecryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    internal string Encrypt(string text)
    {
        return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text)));
    }

    internal string Decrypt(string text)
    {
        byte[] data = Decrypt(Convert.FromBase64String(text));
        return data == null ? null : Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// XORs the data with AES-encrypted counter blocks, so one call both encrypts and decrypts.
    /// </summary>
    private byte[] ApplyKeyStream(byte[] data)
    {
        byte[] result = new byte[data.Length];
        using (Aes aes = CreateAes())
        {
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                byte[] counter = (byte[])aes.IV.Clone();
                byte[] block = new byte[16];
                for (int i = 0; i < data.Length; i++)
                {
                    if (i % 16 == 0)
                    {
                        transform.TransformBlock(counter, 0, 16, block, 0);
                        for (int j = 15; j >= 0 && ++counter[j] == 0; j--)
                        {
                        }
                    }
                    result[i] = (byte)(data[i] ^ block[i % 16]);
                }
            }
        }
        return result;
    }
}
