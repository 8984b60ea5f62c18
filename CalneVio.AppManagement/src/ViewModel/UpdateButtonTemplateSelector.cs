/*
 * Template selector that gives every AppAction the DisableActionTemplate resource whatever its
 * state, and returns null for any other item or for a container that is not a FrameworkElement.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.AppManagement.ViewModel
{
    public class UpdateButtonTemplateSelector : DataTemplateSelector
    {  
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is AppAction)
            {
                return element.FindResource("DisableActionTemplate") as DataTemplate;
            }

            return null;
        }
    }
}
