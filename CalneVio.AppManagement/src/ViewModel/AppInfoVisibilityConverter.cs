/*
 * Binding converter that hides an element when a bound unsigned size is zero or missing. It uses
 * Hidden, so the element's layout space is kept.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.AppManagement.ViewModel
{
    public class AppInfoVisibilityConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;


            // A uint? that has a value is boxed as a plain uint, so this test matches such values
            // and the cast below succeeds. A null nullable arrives as null and falls through to
            // Hidden.
            if (o != null && o is uint?)
            {
                uint size = (uint)o;
                if (size == 0)
                    visibility = Visibility.Hidden;
            }
            else
            {
                visibility = Visibility.Hidden;
            }

            return visibility;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
