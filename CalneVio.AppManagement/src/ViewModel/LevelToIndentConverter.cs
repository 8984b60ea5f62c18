/*
 * Converts a tree item's nesting level into a left margin of 19 units per level. For example,
 * level 2 gives Thickness(38, 0, 0, 0).
 */
using System;

using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.AppManagement.ViewModel
{
    public class LevelToIndentConverter : IValueConverter
    {
        private const double c_IndentSize = 19.0;
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed int, such as TreeListViewItem.Level. Any other type,
            // or null, throws.
            return new Thickness((int)o * c_IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
