using System;
using System.Windows;
using System.Windows.Data;
using Torrora.Media;
using Torrora.Media.Source;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Shows the album-art option only for the iTunes source. A non-MediaSource value returns null,
    /// leaving the binding's fallback in effect.
    /// </summary>
    public class AlbumArtForItunesVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert the media source into a visibility.
        /// </summary>
        /// <param name="value">MediaSource object.</param>
        /// <param name="targetType">The target type is Visibility.</param>
        /// <param name="parameter">The conversion parameter for this converter.</param>
        /// <param name="culture">The current application culture.</param>
        /// <returns>Returns a visible visibility object if the MediaSource is iTunes and hidden otherwise.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is MediaSource))
            {
                return null;
            }
            MediaSource source = (MediaSource)value;
            switch (source)
            {
                case MediaSource.iTunes:
                    return Visibility.Visible;

                default:
                    // Hidden, not Collapsed, so the hidden element still takes up layout space.
                    return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
