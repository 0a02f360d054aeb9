/*
 * Thin wrappers over string, Uri and Guid helpers.
 */
using System;
using System.Text;

namespace Infragistics
{
    public static class NativeStringUtility
    {
        public static string GetStringFromBuilder(StringBuilder builder)
        {
            return builder.ToString();
        }

        public static bool Contains(string s, string part)
        {
            // Null input gives false instead of throwing.
            return s != null && s.Contains(part);
        }

        public static string[] Split(string s, string separator)
        {
            return s.Split(separator);
        }

        public static bool EndsWith(string s, string suffix)
        {
            // Ordinal comparison, so culture never affects the match.
            return s != null && s.EndsWith(suffix, StringComparison.Ordinal);
        }

        public static string EncodeURIQueryParam(string s)
        {
            // Percent-encodes reserved characters, so a space becomes %20 and '&' becomes %26.
            return Uri.EscapeDataString(s);
        }

        public static char CharAt(string s, int index)
        {
            return s[index];
        }

        public static string GenerateUID()
        {
            // Returns a new random GUID in its hyphenated 36-character form.
            return Guid.NewGuid().ToString();
        }
    }
}
