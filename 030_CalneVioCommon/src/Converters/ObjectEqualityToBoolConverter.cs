using System;
using System.Windows.Data;

namespace CalneVio.Common.Converters
{
    public class ObjectEqualityToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws when values[0] is null or fewer than two values are passed.
            var isEqual = values[0].Equals(values[1]);

            return isEqual;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
