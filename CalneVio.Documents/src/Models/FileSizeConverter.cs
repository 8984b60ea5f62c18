using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Common.ViewModel.Helpers;

namespace CalneVio.Documents.Models
{
    /// <summary>
    /// Shows a size in bytes as text in the largest fitting unit (bytes, KB, MB or GB).
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SizeConverter.ToFileSize((ulong)System.Convert.ToInt64(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
