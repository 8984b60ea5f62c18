/*
 * Picks the add-filter icon when the item is the boolean true, and the remove-filter icon for
 * false, null or any non-boolean item.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FilterOperationIconSelector : DataTemplateSelector
    {
        public DataTemplate AddFilterIcon { get; set;}
        public DataTemplate RemoveFilterIcon { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is bool && (bool) item)
            {
                return AddFilterIcon;
            }
            return RemoveFilterIcon;
        }
    }
}
