/*
 * Compares doubles with a tolerance that grows with their magnitude; the OrClose variants add that
 * tolerance to the strict comparisons.
 */
using System;

namespace CalneVio.Common
{
    /// <summary>
    /// Comparisons of layout sizes that treat values within rounding error as equal.
    /// </summary>
    public static class DoubleUtilities
    {
        private const double Epsilon = 2.2204460492503131e-016;

        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            // The +10 keeps a floor near zero. Example: 100 against 100.00000000000001 gives
            // tolerance 210×Epsilon ≈ 4.7e-14 and delta ≈ -1.4e-14, so the two count as close.
            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        public static bool LessThanOrClose(double value1, double value2)
        {
            return value1 < value2 || AreClose(value1, value2);
        }

        public static bool GreaterThanOrClose(double value1, double value2)
        {
            return value1 > value2 || AreClose(value1, value2);
        }
    }
}
