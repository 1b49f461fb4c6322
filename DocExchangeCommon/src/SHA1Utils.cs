/*
 * Hashes a string with SHA-1 into 40 lowercase hex characters, the form CryptoUtils.GenerateAuth
 * chains twice, and checks a string against such a hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DocExchange.Common
{
    public class SHA1Utils
    {
        public static string GetHash(string input)
        {
            // Null yields an empty string, so it never matches a real 40-character hash.
            if (null == input)
                return string.Empty;

            var sha1 = SHA1.Create();
            var data = sha1.ComputeHash(Encoding.Default.GetBytes(input));

            var sBuilder = new StringBuilder();
            for (var i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));

            return sBuilder.ToString();
        }

        public static bool VerifyHash(string input, string hash)
        {
            var hashOfInput = GetHash(input);

            var comparer = StringComparer.OrdinalIgnoreCase;

            // Ignoring case lets an uppercase hex hash match.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }

            return false;
        }
    }
}
