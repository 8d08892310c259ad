// Stand-in for the product's API server (a plain stand-in, not the real service).
using System.Security.Cryptography;
using System.Text;

namespace ApiServer;

/// <summary>
/// The client's DataProtection (src/Utils/DataProtection.cs), copied: AES-256-CBC with PKCS7, the
/// key is SHA-256 of the UTF-8 key text, a random 16-byte IV goes in front of the cipher text, and
/// the whole is Base64.
/// </summary>
public static class Crypto
{
    public static string EncryptAes(string text, string key)
    {
        using var aes = CreateAes(key);
        aes.GenerateIV();
        using var output = new MemoryStream();
        output.Write(aes.IV, 0, aes.IV.Length);
        using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            crypto.Write(bytes, 0, bytes.Length);
        }
        return Convert.ToBase64String(output.ToArray());
    }

    public static string DecryptAes(string text, string key)
    {
        var data = Convert.FromBase64String(text);
        using var aes = CreateAes(key);
        var iv = new byte[aes.BlockSize / 8];
        Array.Copy(data, iv, iv.Length);
        aes.IV = iv;
        using var input = new MemoryStream(data, iv.Length, data.Length - iv.Length);
        using var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
        using var reader = new StreamReader(crypto, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static Aes CreateAes(string key)
    {
        var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return aes;
    }
}
