using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Seconds remaining (an int; negative when not known) as "hours, minutes, seconds" or "minutes, seconds" text
    /// (the media feature module's transcoding progress, CalneVio.Media).
    /// </summary>
    public class TimeRemainingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int seconds = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (seconds < 0)
            {
                return string.Empty;
            }
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return time.TotalHours >= 1
                ? string.Format(Language.___TimeInHoursMinsSecs, (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format(Language.___TimeInMinsSecs, time.Minutes, time.Seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
