using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Returns the width for the MediaSharingMusicFolder name column.
    /// Binds to the actual width of the gridview, the total width of the left gridview columns.
    /// Note: uses IMultiValueConverter to keep it reusable.
    /// </summary>
    public class MediaSharingFolderNameColumnWidthConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 3)
                return null;

            // All three values must be doubles or the casts throw.
            var gridActualWidth = (double)values[0];
            var allOtherColumnsWidths = (double)values[1];
            var maxSelectionWidth = (double)values[2];

            // The column width or maxSelectionWidth, depending on which is smaller. The selection width column allows us to control the column width, by setting different values.
            // This data wouldn't be available, by just having a column width binding.
            return Math.Min(gridActualWidth - allOtherColumnsWidths, maxSelectionWidth);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
