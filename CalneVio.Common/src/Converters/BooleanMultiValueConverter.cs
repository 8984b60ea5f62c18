/*
 * Combines a MultiBinding's boolean values with logical AND, returning false when there are no
 * values; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.Common.Converters
{
    public class BooleanMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return false;
            // Starts from the first value and ANDs in the rest, so one false gives false.
            var result = (bool)values[0];
            for (int i = 1; i < values.Length; ++i)
                result &= (bool)values[i];
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
