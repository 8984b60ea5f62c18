/*
 * Picks the icon template for a sync category: each of the four known categories maps to its own
 * template, a null item gets the organizer icon, and any other value falls back to the base
 * selector.
 */
using CalneVio.Common.ViewModel;
using System.Windows.Controls;
using System.Windows;
using CalneVio.DataSync.PiSynchFacade;


namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class PiCategoryDisplayIconSelector : DataTemplateSelector
    {

        public DataTemplate OrganizerIcon { get; set; }
        public DataTemplate ContactIcon { get; set; }
        public DataTemplate CalendarIcon { get; set; }
        public DataTemplate TasksIcon { get; set; }
        public DataTemplate MemoIcon { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is unboxed as a nullable category, so a null item reaches the
            // organizer-icon branch.
            PiCategory? category = (PiCategory?)item;
            if (category == null) return OrganizerIcon;

            switch (category)
            {
                case PiSynchFacade.PiCategory.Calendar:
                    {
                        return CalendarIcon;
                    }

                case PiSynchFacade.PiCategory.Contact:
                    {
                        return ContactIcon;
                    }

                case PiSynchFacade.PiCategory.Memo:
                    {
                        return MemoIcon;
                    }
                case PiSynchFacade.PiCategory.Task:
                    {
                        return TasksIcon;
                    }
                default:
                    {
                        return base.SelectTemplate(item, container);
                    }
            }            
        }

    }    
}
