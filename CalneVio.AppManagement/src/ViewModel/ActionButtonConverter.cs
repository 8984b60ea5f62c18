/*
 * Binding converter that turns an AppAction into its IsEnable flag, such as for enabling a button.
 * Null or any other input yields false, and converting back throws.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.AppManagement.ViewModel
{
    public class ActionButtonConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            bool value = false;
            if (o != null && o is AppAction)
            {
                AppAction appAction = o as AppAction;
                value = appAction.IsEnable;
            }

            return value;
        }
        
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
