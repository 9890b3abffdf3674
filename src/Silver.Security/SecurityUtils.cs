using System;
using System.Security.Cryptography;
using System.Text;

namespace Silver.Security
{
    public static class SecurityUtils
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text as 64 upper-case hex characters.
        /// </summary>
        public static string HashCode(string result)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(result ?? "")));
        }
    }
}
