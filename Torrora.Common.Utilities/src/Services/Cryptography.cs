using System;
using System.Security.Cryptography;
using System.Text;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Reads the strings that downloaded data files carry encrypted: AES (CBC, PKCS7 padding) with
    /// the SHA-256 of the key text as key. The base64 text holds the 16-byte IV followed by the
    /// cipher text of the UTF-8 string.
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// Throws FormatException or CryptographicException when text is not a string encrypted
        /// with this key.
        /// </summary>
        public static string GetDecryptedString(string key, string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                byte[] iv = new byte[16];
                Array.Copy(data, iv, Math.Min(16, data.Length));
                aes.IV = iv;
                if (data.Length <= 16)
                {
                    throw new CryptographicException("No encrypted data.");
                }
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }
}
