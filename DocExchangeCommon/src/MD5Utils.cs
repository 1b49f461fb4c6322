/*
 * Hashes a string with MD5 into 32 lowercase hex characters and checks a string against such a
 * hash, ignoring case.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DocExchange.Common
{
    public class MD5Utils
    {
        public static string GetHash(string input)
        {
            // Null yields an empty string, not a hash.
            if (input == null)
                return string.Empty;

            var md5 = MD5.Create();
            // Bytes come from Encoding.Default, so non-ASCII text hashes according to the
            // machine's default code page.
            var data = md5.ComputeHash(Encoding.Default.GetBytes(input));

            var sBuilder = new StringBuilder();
            for (var i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));

            return sBuilder.ToString();
        }

        public static bool VerifyHash(string input, string hash)
        {
            var hashOfInput = GetHash(input);

            var comparer = StringComparer.OrdinalIgnoreCase;

            if (0 == comparer.Compare(hashOfInput, hash))
                return true;

            return false;
        }
    }
}
