using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace ApiCommon
{
    /// <summary>
    /// Hash and AES-CBC/PKCS7 encryption shared by the client and the server.
    /// </summary>
    public static class Encryptor
    {
        // Default key and IV that client and server share (outer layer of a response).
        private const string DefaultKey = "ApiProtocolDefaultKey_0123456789";
        private const string DefaultIV = "ApiProtocolIV_01";

        /// <summary>
        /// MD5 of the UTF-8 text as lower-case hex.
        /// </summary>
        public static string GetMD5HashString(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));

                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));

                return hex.ToString();
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 text and returns base64.
        /// </summary>
        public static string AesEncryptBase64(string text, string key, string iv)
        {
            return Convert.ToBase64String(AesEncrypt(Encoding.UTF8.GetBytes(text), key, iv));
        }

        /// <summary>
        /// Decrypts base64 and returns the UTF-8 text.
        /// </summary>
        public static string AesDecryptBase64(string base64, string key, string iv)
        {
            return Encoding.UTF8.GetString(AesDecrypt(Convert.FromBase64String(base64), key, iv));
        }

        public static byte[] AesEncryptDefault(byte[] data)
        {
            return AesEncrypt(data, DefaultKey, DefaultIV);
        }

        public static byte[] AesDecryptDefault(byte[] data)
        {
            return AesDecrypt(data, DefaultKey, DefaultIV);
        }

        private static byte[] AesEncrypt(byte[] data, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static byte[] AesDecrypt(byte[] data, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        // The key text is hashed to a 256-bit key; the IV text is its 16 UTF-8 bytes.
        private static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            aes.IV = Encoding.UTF8.GetBytes(iv);

            return aes;
        }
    }

    /// <summary>
    /// Deflate compression.
    /// </summary>
    public static class Compressor
    {
        public static byte[] DeflateCompress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
                {
                    deflate.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] DeflateDecompress(byte[] data)
        {
            using (MemoryStream input = new MemoryStream(data))
            using (DeflateStream deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
