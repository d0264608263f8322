using System.Security.Cryptography;
using System.Text;

namespace IDComponent.Utility
{
    /// <summary>AES-CBC (PKCS7) with a given key and IV; keys or IVs of another length are fitted by hashing.</summary>
    public class SimpleAes
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public SimpleAes(byte[] key, byte[] iv)
        {
            using (SHA256 sha = SHA256.Create())
                this.key = key.Length == 16 || key.Length == 24 || key.Length == 32 ? key : sha.ComputeHash(key);
            using (MD5 md5 = MD5.Create())
                this.iv = iv.Length == 16 ? iv : md5.ComputeHash(iv);
        }

        public byte[] Encrypt(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(key, iv))
                return enc.TransformFinalBlock(data, 0, data.Length);
        }
    }
}
