/*
 * Converts between DateTime and Unix seconds, and rounds times to the nearest whole second in UTC
 * or local time.
 */
using System;

namespace CalneVio.Common.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime FromUnixTime(this long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The result has Utc kind; e.g. 86400 is exactly one day after the epoch.
            return epoch.AddSeconds(unixTime);
        }

        public static long ToUnixTime(this DateTime date)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Unspecified-kind values are treated as local by ToUniversalTime; Convert.ToInt64
            // rounds fractional seconds to the nearest whole, with halves going to even.
            return Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds);
        }

        public static DateTime UtcRoundedToNearestSecond(this DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();

            return GetRoundedDate(dateTime);
        }

        public static DateTime LocalTimeRoundedToNearestSecond(this DateTime dateTime)
        {
            dateTime = dateTime.ToLocalTime();

            return GetRoundedDate(dateTime);
        }

        private static DateTime GetRoundedDate(DateTime dateTime)
        {
            var roundedDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day,
                                           dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);

            // Half a second or more rounds up, e.g. 10:00:00.500 becomes 10:00:01; sub-millisecond
            // ticks are lost in the rebuild.
            if (dateTime.Millisecond >= 500)
            {
                roundedDate = roundedDate.AddSeconds(1);
            }

            return roundedDate;
        }

        public static bool IsEqualToRoundedToNearestSecond(this DateTime dateTime, DateTime otherDateTime)
        {
            var roundedDate = dateTime.UtcRoundedToNearestSecond();

            // Both sides are converted to UTC first, so a local and a UTC value for the same
            // instant compare equal.
            return roundedDate.Ticks == otherDateTime.UtcRoundedToNearestSecond().Ticks;
        }
    }
}
