/*
 * Turns a folder view model into the icon shown beside it, as a one-way WPF value converter. The
 * constructor loads one plain folder icon plus a normal and a read-only warning icon for each of
 * four categories. Convert picks a category icon only when the folder's known type matches the
 * category the view model wants, and falls back to the plain folder icon in every other case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FolderIconConverter : IValueConverter
    {
        /// <summary>
        /// FolderIcon has a private setter, so it stays the image loaded in the constructor; the
        /// eight category icons have public setters and can be replaced after construction.
        /// </summary>
        public ImageSource FolderIcon { get; private set; }
        public ImageSource ContactsIcon { get; set; }
        public ImageSource CalendarIcon { get; set; }
        public ImageSource TasksIcon { get; set; }
        public ImageSource MemoIcon { get; set; }
        public ImageSource ContactsWarningIcon { get; set; }
        public ImageSource CalendarWarningIcon { get; set; }
        public ImageSource TasksWarningIcon { get; set; }
        public ImageSource MemoWarningIcon { get; set; }

        public FolderIconConverter()
        {
            // Each URI uses the relative "/Assembly;component/path" form, so WPF resolves it
            // against resources packed into the named assembly rather than the file system.
            FolderIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/Folder_24.png", UriKind.RelativeOrAbsolute));
            ContactsIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/Contacts_24.png", UriKind.RelativeOrAbsolute));
            CalendarIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/Calendar_24.png", UriKind.RelativeOrAbsolute));
            TasksIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/Tasks_24.png", UriKind.RelativeOrAbsolute));
            MemoIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/Memo_24.png", UriKind.RelativeOrAbsolute));
            ContactsWarningIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/ContactsWarning_24.png", UriKind.RelativeOrAbsolute));
            CalendarWarningIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/CalendarWarning_24.png", UriKind.RelativeOrAbsolute));
            TasksWarningIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/TasksWarning_24.png", UriKind.RelativeOrAbsolute));
            MemoWarningIcon = new BitmapImage(new Uri("/CalneVio.DataSync.Organizer;component/Resources/MemoWarning_24.png", UriKind.RelativeOrAbsolute));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var folderViewModel = value as GenericSyncFolderViewModel;

            // Any value that is not a GenericSyncFolderViewModel, including null, gets the plain
            // folder icon.
            if (null == folderViewModel)
            {
                return FolderIcon;
            }

            var folderInfo = folderViewModel.SyncFolderInfo;

            if (null == folderInfo)
            {
                return FolderIcon;
            }

            var desiredCat = folderViewModel.DesiredCategory;
            var folderCat = folderInfo.KnownFolderType;


            // A folder with no known type is none of the four categories, so it keeps the plain
            // icon; after this check GetValueOrDefault below always returns the real value.
            if(!folderCat.HasValue)
            {
                return FolderIcon;
            }

            // Each case shows a category icon only when the folder's type equals the desired
            // category. Example: KnownFolderType Contacts with DesiredCategory Contacts and
            // IsReadOnly true returns ContactsWarningIcon; the same folder with DesiredCategory
            // Calendar returns FolderIcon.
            switch (folderCat.GetValueOrDefault())
            {
                case PiCategory.Calendar:
                    if (desiredCat == PiCategory.Calendar)
                    {
                        return (folderInfo.IsReadOnly) ? CalendarWarningIcon : CalendarIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }
                case PiCategory.Contacts:
                    if (desiredCat == PiCategory.Contacts)
                    {
                        return (folderInfo.IsReadOnly) ? ContactsWarningIcon : ContactsIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }
                case PiCategory.Memos:
                    if (desiredCat == PiCategory.Memos)
                    {
                        return (folderInfo.IsReadOnly) ? MemoWarningIcon : MemoIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }
                case PiCategory.Tasks:
                    if (desiredCat == PiCategory.Tasks)
                    {
                        return (folderInfo.IsReadOnly) ? TasksWarningIcon : TasksIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }
            }

            // Known types outside the four cases reach this line.
            return FolderIcon;
        }

        /// <summary>
        /// Converting an icon back to a folder is not possible, so this throws
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
