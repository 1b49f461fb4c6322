/*
 * Adds a Trim extension that passes null and empty strings through unchanged.
 */
using System;

namespace DocExchange.Common
{
    public static class StringAddins
    {
        public static string TrimStatic(this string data)
        {
            return !String.IsNullOrEmpty(data) ? data.Trim() : data;
        }
    }
}
