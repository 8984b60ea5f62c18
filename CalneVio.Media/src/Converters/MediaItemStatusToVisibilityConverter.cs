/*
 * Maps a media item's sync status to a visibility. Every status except SyncUntested and
 * SyncSupported shows the indicator, and those two collapse it; converting back always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Torrora.Media;

namespace CalneVio.Media.Converters
{
    public class MediaItemStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is MediaItemStatus)
            {
                var status = (MediaItemStatus)value;

                switch (status)
                {
                    // Status values that indicate there is probably no problem synchronizing the item due to DRM restrictions.
                    case MediaItemStatus.SyncUntested:
                    case MediaItemStatus.SyncSupported:
                        return Visibility.Collapsed;

                    default:
                        return Visibility.Visible;
                }
            }

            // Null or any value that is not a MediaItemStatus falls through to null rather than a
            // Visibility.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
