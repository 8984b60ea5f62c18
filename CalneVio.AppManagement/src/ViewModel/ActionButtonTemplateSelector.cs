/*
 * Chooses the button template for an AppAction by looking up a named resource from the container's
 * resource scope. The checks run in priority order. A disabled action always gets the disabled
 * template. A selected action gets the undo-remove or remove template, and an unselected one gets
 * the undo-install or install template, with IsUndo choosing the undo form.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.AppManagement.ViewModel
{
    public class ActionButtonTemplateSelector : DataTemplateSelector
    {  
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is AppAction)
            {
                AppAction appAction = item as AppAction;

                // FindResource throws if the key is found neither in the element's tree nor in
                // application resources.
                if(!appAction.IsEnable)
                    return element.FindResource("DisableActionTemplate") as DataTemplate;

                if (appAction.IsSelected)
                {
                    if(appAction.IsUndo)
                        return element.FindResource("UndoRemoveActionTemplate") as DataTemplate;
                    else
                        return element.FindResource("RemoveActionTemplate") as DataTemplate;
                }
                
                if (appAction.IsUndo)
                {
                    return element.FindResource("UndoInstallActionTemplate") as DataTemplate;
                }
                
                return element.FindResource("InstallActionTemplate") as DataTemplate;
            }

            return null;
        }
    }
}
