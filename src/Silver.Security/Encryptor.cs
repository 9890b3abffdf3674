using System;
using System.Security.Cryptography;
using System.Text;

namespace Silver.Security
{
    /// <summary>
    /// AES-256-CBC with the SHA-256 of the given key text as key; the output is Base64 of a random
    /// IV followed by the cipher text. Decryptor undoes it.
    /// </summary>
    public class Encryptor : IEncryptor
    {
        private readonly byte[] key;

        public Encryptor(string key)
        {
            this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
        }

        /// <summary>
        /// An empty value stays empty.
        /// </summary>
        public object Encrypt(string valueToString)
        {
            if (string.IsNullOrEmpty(valueToString))
            {
                return "";
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = RandomNumberGenerator.GetBytes(aes.BlockSize / 8);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(valueToString), iv);
                byte[] output = new byte[iv.Length + cipher.Length];
                iv.CopyTo(output, 0);
                cipher.CopyTo(output, iv.Length);
                return Convert.ToBase64String(output);
            }
        }
    }
}
