using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Picks one of several bound values: the first value chooses, as an index into the values
    /// after it (a bool counts as true = the first of them, false = the second).
    /// </summary>
    public class MultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || values[0] == null)
            {
                return null;
            }
            int index = values[0] is bool ? ((bool)values[0] ? 0 : 1) : System.Convert.ToInt32(values[0], culture);
            return index >= 0 && index + 1 < values.Length ? values[index + 1] : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
