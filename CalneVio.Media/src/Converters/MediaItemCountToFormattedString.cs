using System.Globalization;
using System;
using System.Windows.Data;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.Pictures;
using CalneVio.Media.Controllers.FileSystem;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Formats a file system directory's file and directory item count. The count varies depending on show hidden/use filter.
    /// </summary>
    public class MediaItemCountToFormattedString : IMultiValueConverter
    {
        /// <summary>
        /// Expects four bindings in order: total count, filtered count, string provider and format
        /// style; any unset entry falls back to 0, picture strings or the default style.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            int totalCount = value[0] != System.Windows.DependencyProperty.UnsetValue ? (int)value[0] : 0;
            int filteredCount = value[1] != System.Windows.DependencyProperty.UnsetValue ? (int)value[1] : 0;
            var stringProvider = value[2] != System.Windows.DependencyProperty.UnsetValue ? (IFsdsStrings)value[2] : new PictureStrings();
            // An unset style becomes 0, which is taken as the default style.
            var formattedString = value[3] != System.Windows.DependencyProperty.UnsetValue ? (MediaItemCountFormatStyle)(int)(MediaItemCountFormatStyle)value[3] : 0;

            if (formattedString == MediaItemCountFormatStyle.Default)
            {
                if (totalCount == filteredCount)
                {
                    if (filteredCount == 1)
                    {
                        return stringProvider.FileItemCountSingle; // 1 item. We know hidden is on or off and filter is off by the fact filtered items equals the total
                    }
                    else
                    {
                        return String.Format(stringProvider.FileItemCount, filteredCount); // Show the total number of item. We know hidden is on or off and filter is off by the fact filtered items equals the total
                    }
                }
                else
                {
                    // A total of 0 with a filtered count of 1 is the single case that gets its own
                    // "filtered" text; every other mismatch shows both numbers.
                    if (totalCount == 0 && filteredCount == 1)
                    {
                        return stringProvider.FileItemCountSingleFiltered; // Applicable when 1 item is filtered out
                    }
                    else
                    {
                        return String.Format(stringProvider.FileItemCountFormat2, totalCount, filteredCount); // Display the total items and the filtered items. hidden or filter has filtered items out.
                    }
                }
            }
            else if (formattedString == MediaItemCountFormatStyle.Device)
            {
                // The device style shows only the total, without brackets, and ignores the
                // filtered count.
                if (totalCount == 1)
                {
                    return stringProvider.FileItemCountNoBracketsSingle; // 1 item. We know hidden is on or off and filter is off by the fact filtered items equals the total
                }
                else
                {
                    return String.Format(stringProvider.FileItemCountNoBracketsFormat1, totalCount); // Show the total number of item. We know hidden is on or off and filter is off by the fact filtered items equals the total
                }
            }

            // Any other style value yields null.
            return null;

        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
