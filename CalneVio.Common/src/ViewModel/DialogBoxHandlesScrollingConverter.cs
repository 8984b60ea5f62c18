/*
 * One-way WPF converter from a bool to a ScrollBarVisibility. True disables the scroll bar, while
 * false, null or any non-bool value gives Auto. Converting back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using CalneVio.Services.Device;

namespace CalneVio.Common.ViewModel
{
    public class DialogBoxHandlesScrollingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or wrongly typed binding value falls back to Auto instead of throwing.
            if ((null == value) || (!(value is bool)))
            {
                return ScrollBarVisibility.Auto;
            }

            bool dialogHandlesScrolling = (bool)value;

            if (dialogHandlesScrolling)
            {
                return ScrollBarVisibility.Disabled;
            }
            else
            {
                return ScrollBarVisibility.Auto;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
