/*
 * Keeps integers inside an inclusive range and steps them by one without crossing either end; text
 * that is not a valid Int32 becomes 0.
 */
using System;

namespace CalneVio.DataSync.Organizer.Controls
{
    public static class MathUtil
    {
        public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
        {
            int parsedInt = ValidateNumber(num, minValue, maxVal);
            if (increment)
            {
                parsedInt = Math.Min(parsedInt + 1, maxVal);
            }
            else
            {
                parsedInt = Math.Max(parsedInt - 1, minValue);
            }
            return parsedInt;
        }

        public static int ValidateNumber(string newNum, int minValue, int maxValue)
        {
            int parsedInt;
            if (!Int32.TryParse(newNum, out parsedInt))
            {
                // This 0 is not clamped, so "ab" with range 1..12 gives 0, and
                // IncrementDecrementNumber then steps from 0 (an increment gives 1).
                return 0;
            }
            return ValidateNumber(parsedInt, minValue, maxValue);
        }

        public static int ValidateNumber(int newNum, int minValue, int maxValue)
        {
            newNum = Math.Max(newNum, minValue);
            newNum = Math.Min(newNum, maxValue);
            return newNum;
        }
    }
}
