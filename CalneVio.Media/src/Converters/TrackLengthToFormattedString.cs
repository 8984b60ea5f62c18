/*
 * Turns a track length in whole seconds into a localized time string, using the hours form only
 * when the length reaches one hour.
 */
using System.Globalization;
using System;
using System.Windows.Data;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Formats the producs track length from seconds to a string on the form HH:MM:SS.
    /// </summary>
    public class TrackLengthToFormattedString : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int seconds = (int)value;

            int hours, minutes, secs;
            // Example: 3725 seconds gives TotalHours 1.03, truncated to 1; minutes 62.08 - 60
            // truncates to 2; secs 3725 - 3720 = 5.
            hours = (int)(TimeSpan.FromSeconds(seconds).TotalHours);
            minutes = (int)(TimeSpan.FromSeconds(seconds).TotalMinutes - hours * 60);
            secs = (int)(TimeSpan.FromSeconds(seconds).TotalSeconds - ((hours * 3600) + (minutes * 60)));

            if (hours > 0)
            {
                return String.Format(Language.___TimeInHoursMinsSecs, hours, minutes, secs);
            }

            // Under an hour only minutes and seconds are passed. For example, 185 seconds gives 3
            // and 5.
            return String.Format(Language.___TimeInMinsSecs, minutes, secs);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
