using System;
using System.Security.Cryptography;
using System.Text;

namespace lorvaNia
{
    public static class HashHelper
    {
        /// <summary>
        /// The SHA-256 of the text's UTF-8 bytes as 64 lower-case hex characters.
        /// </summary>
        public static string SHA256Hash(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
