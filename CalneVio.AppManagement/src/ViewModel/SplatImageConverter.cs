/*
 * Binding converter that shows an indicator image for an AppAction whose Action is an upgrade,
 * downgrade or reload. It hides the image for every other action, for non-AppAction input and for
 * null. It uses Hidden, so the image keeps its layout space.
 */
using System;
using System.Windows;
using CalneVio.Services.Device.SoftwareLoading;
using System.Globalization;
using System.Windows.Data;
using CalneVio.AppManagement.Resources;

namespace CalneVio.AppManagement.ViewModel
{
    public class SplatImageConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Hidden;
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
