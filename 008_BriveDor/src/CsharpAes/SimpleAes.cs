using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CsharpAes
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding over a given key and IV (16 bytes each for AES-128).
    /// Text is taken as UTF-8.
    /// </summary>
    public class SimpleAes
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public SimpleAes(byte[] key, byte[] iv)
        {
            this.key = key;
            this.iv = iv;
        }

        public byte[] Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
