/*
 * Binding converter that makes an element visible only for an AppAction whose Action is an
 * upgrade, downgrade or reload.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.AppManagement.ViewModel
{
    public class UpdateVisibilityConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The Collapsed default removes the element from layout, so no space is reserved when
            // there is no update. Null and non-AppAction input keep this default.
            Visibility visibility = Visibility.Collapsed;


            if (o != null && o is AppAction)
            {
                AppAction appAction = o as AppAction;
                if (appAction.Action == UpdateAction.Upgrade ||
                    appAction.Action == UpdateAction.Downgrade ||
                    appAction.Action == UpdateAction.Reload)
                {
                    visibility = Visibility.Visible;
                }
            }

            return visibility;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
