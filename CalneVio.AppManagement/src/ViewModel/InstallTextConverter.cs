/*
 * Binding converter that gives the localized action caption for an AppAction. For a selected
 * action it gives undo install or remove, and for an unselected one undo remove or install, with
 * IsUndo choosing the undo form in each case.
 */
using System;
using CalneVio.AppManagement.Resources;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.AppManagement.ViewModel
{
    public class InstallTextConverter : IValueConverter
    {  
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null && o is AppAction)
            {
                AppAction appAction = o as AppAction;
                string value = null;
                // A disabled action gets no caption: value stays null.
                if (appAction.IsEnable)
                {
                    if (appAction.IsSelected)
                    {
                        if(appAction.IsUndo)
                            value = Language.AppUndoInstall;
                        else
                            value = Language.AppRemove;
                    }
                    else
                    {
                        if(appAction.IsUndo)
                            value = Language.AppUndoRemove;
                        else
                            value = Language.AppInstall;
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
