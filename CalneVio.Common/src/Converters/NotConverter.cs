/*
 * Negates a boolean for bindings; null counts as false and becomes true.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Common.Converters
{
    public class NotConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return true;

            // Unboxing throws InvalidCastException for any non-bool value.
            var val = (bool)value;
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so converting back reuses Convert.
            return Convert(value, targetType, parameter, culture);
        }

        #endregion
    }
}
