using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CalmeRel.Utils
{
    /// <summary>
    /// AES-256-CBC with a key derived by SHA-256 from the shared key text. The random IV is put in
    /// front of the cipher text and the whole is Base64 encoded, as the API expects.
    /// </summary>
    public static class DataProtection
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
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
