/*
 * Encrypts strings with AES under a per-instance key and returns Base64 text whose first 16 bytes
 * are the IV, and Decrypt reads that same layout back to a string. Each call creates its own Aes
 * object, so Encrypt uses a new random IV every time.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MyLibrary;

public class Cipher
{
    readonly byte[] aesKey;

    public Cipher(byte[] key)
    {
        if (!Aes.Create().ValidKeySize(key.Length)) ExceptionExtensions.CreateArgumentExceptionForDebug("キーの長さが不正です。");
        aesKey = key;
    }

    /// <summary>
    /// A string key becomes its UTF-8 bytes; for example, a 16-character ASCII string gives a
    /// 128-bit key.
    /// </summary>
    public Cipher(string key) : this(Encoding.UTF8.GetBytes(key))
    {
    }

    /// <summary>
    /// 文字列を暗号化する。
    /// </summary>
    /// <param name="plainText">平文</param>
    /// <returns>Base64文字列の暗号文</returns>
    public string Encrypt(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = aesKey;
        var ms = new MemoryStream();
        // IV(Initial Vector)を先頭に付与
        ms.Write(aes.IV, 0, aes.IV.Length);

        // Closing the writer and CryptoStream at the end of this block flushes the final padded
        // block into ms, which is why ToArray runs only after the block.
        using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
        {
            using var sw = new StreamWriter(cs);
            sw.Write(plainText);
        }
        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>
    /// 暗号文を平文文字列に戻す
    /// </summary>
    /// <param name="cryptoText">Base64文字列の暗号文</param>
    /// <returns>平文</returns>
    public string Decrypt(string cryptoText)
    {
        using var aes = Aes.Create();
        aes.Key = aesKey;
        var data = Convert.FromBase64String(cryptoText);
        var iv = new byte[16];
        // 先頭にIVを格納している場合、先頭16バイト分がIV。
        // これを取得する。
        Array.Copy(data, iv, iv.Length);
        aes.IV = iv;

        // The substream skips the 16 IV bytes, so only the ciphertext after them is decrypted.
        using var cs = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read);
        using var sr = new StreamReader(cs);
        return sr.ReadToEnd();
    }
}
