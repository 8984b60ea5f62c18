/*
 * Binding converter that gives the localized caption for an AppAction's update kind. Upgrade,
 * downgrade and reload each map to their own Language string.
 */
using System;
using System.Windows;
using CalneVio.Services.Device.SoftwareLoading;
using System.Globalization;
using System.Windows.Data;
using CalneVio.AppManagement.Resources;

namespace CalneVio.AppManagement.ViewModel
{
    public class UpdateTextConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            string updateText = null;
            if (o != null && o is AppAction)
            {
                AppAction appAction = o as AppAction;
                if (appAction.Action == UpdateAction.Upgrade)
                {
                     updateText = Language.AppUpdate;
                }
                else if(appAction.Action == UpdateAction.Downgrade)
                {
                    updateText = Language.AppDowngrade;
                }
                else if(appAction.Action == UpdateAction.Reload)
                {
                    updateText = Language.AppReload;
                }
            }

            // Any other action, non-AppAction input or null returns null. These are the same cases
            // in which UpdateVisibilityConverter collapses the element.
            return updateText;
        }
        
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
