using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// A file's path (first value) shown relative to a folder (second value) when the file lies below it, else in full
    /// (the media feature module's lists of files not transferred, CalneVio.Media).
    /// </summary>
    public class FilePathToRelativePathConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || values[0] == null)
            {
                return null;
            }
            string path = values[0].ToString();
            string folder = values[1] == null ? null : values[1].ToString().TrimEnd('\\', '/');
            if (!string.IsNullOrEmpty(folder) && path.Length > folder.Length + 1 &&
                path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) && (path[folder.Length] == '\\' || path[folder.Length] == '/'))
            {
                return path.Substring(folder.Length + 1);
            }
            return path;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
