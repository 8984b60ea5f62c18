/*
 * Binding converter that picks a localized status label for an AppAction from the Language
 * resources. A disabled action reads as required. An enabled, selected action reads as pending
 * installed with IsUndo and as installed without it. An enabled, unselected action reads as
 * pending removal only when IsUndo is set.
 */
using System;
using CalneVio.AppManagement.Resources;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.AppManagement.ViewModel
{
    public class InstallStateTextConverter : IValueConverter
    {  
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null && o is AppAction)
            {
                AppAction appAction = o as AppAction;
                string value = null;
                if (!appAction.IsEnable)
                {
                    value = Language.AppRequired;
                }
                else
                {
                    if (appAction.IsSelected)
                    {
                        if(appAction.IsUndo)
                            value = Language.AppPendingInstalled;
                        else
                            value = Language.AppInstalled;
                    }
                    else
                    {
                        // An enabled, unselected action without IsUndo keeps value null, so null
                        // is returned.
                        if(appAction.IsUndo)
                            value = Language.AppPendingRemoval;
                    }
                }

                return value;
            }

            return null;
        }
        
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
