/*
 * Reports whether the first two bound values are equal using the first value's Equals; a null
 * first value throws.
 */
using System;
using System.Windows.Data;

namespace CalneVio.Common.Converters
{
    public class ObjectEqualityToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values[0].Equals(values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
