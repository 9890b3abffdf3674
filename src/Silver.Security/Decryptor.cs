using System;
using System.Security.Cryptography;
using System.Text;

namespace Silver.Security
{
    /// <summary>
    /// Undoes Encryptor with the same key text.
    /// </summary>
    public class Decryptor : IDecryptor
    {
        private static readonly Encoding strictUtf8 = new UTF8Encoding(false, true);
        private readonly byte[] key;

        public Decryptor(string key)
        {
            this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
        }

        /// <summary>
        /// Text that is not Encryptor output under this key is returned unchanged: values saved
        /// while the key was still empty (a key the database assigns on insert) are stored plain.
        /// </summary>
        public object Decrypt(string valueToString)
        {
            if (string.IsNullOrEmpty(valueToString))
            {
                return "";
            }
            byte[] input = new byte[valueToString.Length];
            using (Aes aes = Aes.Create())
            {
                int ivLength = aes.BlockSize / 8;
                if (!Convert.TryFromBase64String(valueToString, input, out int length) || length <= ivLength)
                {
                    return valueToString;
                }
                aes.Key = key;
                try
                {
                    byte[] plain = aes.DecryptCbc(input.AsSpan(ivLength, length - ivLength), input.AsSpan(0, ivLength));
                    return strictUtf8.GetString(plain);
                }
                catch (Exception e) when (e is CryptographicException || e is ArgumentException)
                {
                    return valueToString;
                }
            }
        }
    }
}
