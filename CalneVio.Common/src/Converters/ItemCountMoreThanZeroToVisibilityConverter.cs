using System;
using System.Windows;
using System.Windows.Data;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Converts an item count to <see cref="Visibility.Visible"/>, or <see cref="parameter"/> (default to <see cref="Visibility.Hidden"/>) 
    /// if item count is zero.
    /// </summary>
    public class ItemCountMoreThanZeroToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The parameter must be a Visibility value when given; anything else throws on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visWhenZero = Visibility.Hidden;
            if (parameter != null)
            {
                visWhenZero = (Visibility)parameter;
            }

            // Non-int values, including long counts, produce null rather than a Visibility.
            if (value != null && value is int)
            {
                return ((int) value) == 0 ? visWhenZero : Visibility.Visible;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
