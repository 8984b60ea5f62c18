/*
 * Number detection with fixed US number formatting, and case-insensitive comparison under the
 * invariant culture.
 */
using System;
using System.Globalization;

namespace CalneVio.Common.Extensions
{
    public static class StringExtensions
    {
        public static bool IsANumber(this string s)
        {
            double number;

            // NumberStyles.Any also accepts currency symbols, thousands separators and
            // parentheses.
            return Double.TryParse(
                s,
                NumberStyles.Any,
                CultureInfo.GetCultureInfo("en-US"),
                out number);
        }

        public static bool EqualIgnoreCaseAndCulture
            (this string firstString, string secondString)
        {
            return string.Compare(firstString, secondString, true, CultureInfo.InvariantCulture) == 0;
        }
    }
}
