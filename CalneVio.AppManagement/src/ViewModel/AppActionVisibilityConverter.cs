/*
 * Binding converter that shows an element only for an enabled AppAction with a known, nonzero
 * Size. Everything else, including null or non-AppAction input, maps to Hidden, which keeps the
 * element's layout space.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.AppManagement.ViewModel
{
    public class AppActionVisibilityConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;


            if (o != null && o is AppAction)
            {
                AppAction appAction = o as AppAction;
                // Size is nullable. The null check comes first, so Size.Value is only read when a
                // value exists.
                if (appAction.Size == null || appAction.Size.Value == 0 || !appAction.IsEnable)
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
