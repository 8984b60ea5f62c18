/*
 * Static helpers for trimming strings, cutting them to a length and making text fit for use as a
 * file name. Each returns its result rather than changing the input.
 */
using System.IO;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Utility methods for string manipulation.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Trim the white space off the string specified.
        /// </summary>
        /// <param name="stringToTrim">the string to trim</param>
        /// <returns>trimmed string</returns>
        public static string TrimString(string stringToTrim)
        {
            // A null input passes through as null instead of throwing.
            if (stringToTrim == null)
                return null;
            return stringToTrim.Trim();
        }

        /// <summary>
        /// Removes all trailing occurrences of a null character (ASCII 0)
        /// </summary>
        public static string RemoveNullTerminator(this string stringToTrim)
        {
            if (stringToTrim == null)
                return null;
            // Only trailing '\0' characters go; leading or embedded ones stay, e.g. "ab\0\0"
            // becomes "ab".
            return stringToTrim.TrimEnd(new char[] { '\0' });
        }

        public static string RemoveInvalidChars(string safe)
        {
            // Each character the platform rejects in file names is deleted, not replaced. A null
            // argument throws at the first Replace.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                safe = safe.Replace(c.ToString(), "");
            }

            return safe;
        }

        public static string Truncate(string s, int size)
        {
            string result = s;
            // Strings no longer than size come back unchanged; "abcdef" with size 3 gives "abc". A
            // negative size throws from Substring.
            if (s.Length > size)
            {
                result = s.Substring(0, size);
            }
            return result;
        }

        public static string ReplaceTrailingDotWithUnderscore(string s)
        {
            // "name." becomes "name_". Only one trailing dot is replaced, so "a.." gives "a._",
            // and an empty string passes through.
            if (s.Length > 0 && s[s.Length-1] == '.')
            {
                s = s.Substring(0, s.Length-1) + "_";
            }
            return s;
        }
 
        public static string ReplaceLeadingDotWithUnderscore(string s)
        {
            if (s.Length > 0 && s[0] == '.')
            {
                // "." alone becomes "_", and ".git" becomes "_git".
                if (s.Length == 1)
                {
                    s = "_";
                }
                else
                {
                    s = "_" + s.Substring(1);
                }
            }
            return s;
        }
    }
}
