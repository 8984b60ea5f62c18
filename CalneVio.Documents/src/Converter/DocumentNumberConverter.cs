/*
 * Turns a bound path value into its display name for one-way bindings; typed file and folder paths
 * give their own name, and anything else is treated as path text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using Torrora.Common.Filesystem;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Shows a document (a path) by its name: the file or folder name, without its folders.
    /// </summary>
    public class DocumentNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var filePath = value as IFilePath;
            if (filePath != null)
            {
                return filePath.FileName;
            }
            var folderPath = value as IFolderPath;
            if (folderPath != null)
            {
                return folderPath.FolderName;
            }
            // Any other value is read as path text: "docs\a.txt" gives "a.txt", and text ending in
            // a separator gives an empty string.
            return value == null ? null : Path.GetFileName(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
