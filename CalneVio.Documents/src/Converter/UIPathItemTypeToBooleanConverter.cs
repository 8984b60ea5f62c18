using System;
using System.Windows.Data;
using CalneVio.Documents.Utility;
using System.Globalization;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Returns a boolean value indicating whether the type of the <see cref="UIPathItem"/> is <see cref="UIPathType.Folder"/>.
    /// </summary>
    public class UIPathItemTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a UIPathType yields false rather than throwing.
            return value is UIPathType && (UIPathType) value == UIPathType.Folder;
        }

        // Because the convert() method is not returning an array, this method cannot be called.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
