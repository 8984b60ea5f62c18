/*
 * Maps a nullable PiCategory item to an icon template. Null gets the organizer icon, and calendar,
 * contacts, memos and tasks each get their own icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    // Enables to select icon display based on selected PiCategory
    public class PiCategoryDisplayIconAtConflictSelector : DataTemplateSelector
    {
        public DataTemplate OrganizerIcon { get ; set;}
        public DataTemplate ContactIcon {get;set;}
        public DataTemplate CalendarIcon {get;set;}
        public DataTemplate TasksIcon {get;set;}
        public DataTemplate MemoIcon { get ; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast requires item to be a PiCategory or null; a value of an unrelated type,
            // such as a string, throws an InvalidCastException.
            PiCategory? category = (PiCategory?) item;
            if (category == null)
            {
                return OrganizerIcon;
            }
            switch (category.GetValueOrDefault())
            {
                case PiCategory.Calendar:
                    return CalendarIcon;
                case PiCategory.Contacts:
                    return ContactIcon;
                case PiCategory.Memos:
                    return MemoIcon;
                case PiCategory.Tasks:
                    return TasksIcon;
            }
            // Any other category value throws NotImplementedException.
            throw new NotImplementedException();
        }
    }
}
