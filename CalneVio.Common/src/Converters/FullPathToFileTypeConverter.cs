using System;
using System.Globalization;
using System.Windows.Data;
using Torrora.Common.Filesystem;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Converts a file path into the shell's description of its file type (e.g. "Text Document");
    /// anything that is not a file path gives null.
    /// </summary>
    public class FullPathToFileTypeConverter : IValueConverter
    {
        private readonly ShellIconAndFileTypeExtractor _extractor = new ShellIconAndFileTypeExtractor();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filePath = value as IFilePath;
            return filePath == null ? null : _extractor.ExtractFileTypeDescription(filePath);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
