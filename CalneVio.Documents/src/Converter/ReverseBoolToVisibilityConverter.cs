using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Shows an element while the bound flag is false and collapses it while the flag is true.
    /// </summary>
    public class ReverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
