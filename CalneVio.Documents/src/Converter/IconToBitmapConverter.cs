using System;
using System.Globalization;
using System.Windows.Data;
using Torrora.Common.Filesystem;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Gives the shell icon of a file or folder path as a bitmap. Values: the path, then the size
    /// name ("SmallIcon" for the small icon, anything else for the large one).
    /// </summary>
    public class IconToBitmapConverter : IMultiValueConverter
    {
        private static readonly ShellIconManager __iconManager = new ShellIconManager();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            IconSize size = (values.Length > 1 && values[1] as string == "SmallIcon") ? IconSize.Small : IconSize.Large;
            var filePath = values[0] as IFilePath;
            if (filePath != null)
            {
                return __iconManager.GetBitmapSource(filePath, IconType.File, size, SelectedState.Unselected);
            }
            var folderPath = values[0] as IFolderPath;
            return folderPath == null ? null : __iconManager.GetBitmapSource(folderPath, IconType.Folder, size, SelectedState.Unselected);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
