/*
 * Builds a lazily expanded tree of folder nodes for a navigation view and picks an icon for each
 * node. A root node is built from the list of top-level folder infos and holds no folder info of
 * its own. Every other node wraps one folder info and creates its child nodes from SubFolders the
 * first time Children is enumerated. Marking a node as primary reports it to the shared
 * FolderSettingViewModel, and activating a node runs navigation inside a wait dialog. Equality and
 * hashing follow the wrapped folder info, and FolderIconSelector reads each node's folder info and
 * category to choose a template.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using DataTemplate = System.Windows.DataTemplate;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class GenericSyncFolderViewModel : ViewModelBase, INavigationItem
    {
        private FolderSettingViewModel _folderSettingsViewModel;

        /// <summary>
        /// The category passed to the root is handed on unchanged to every descendant, so all nodes
        /// in one tree share it; FolderIconSelector compares it with each folder's known type.
        /// </summary>
        internal PiCategory piCategory;

        /// <summary>
        /// Null only on the root node; the accessors and equality members below treat null as
        /// meaning the root.
        /// </summary>
        internal SyncFolderInfo syncFolderInfo;

        /// <summary>
        /// Set by the root constructor or by LoadChildren; it stops Children from appending the
        /// same sub-folders to _children a second time.
        /// </summary>
        private bool _childrenLoaded;

        private GenericSyncFolderViewModel _parentViewModel;

        private string _folderName;

        private string _folderPath;

        private bool _isPrimarySelectedFolder;

        private List<GenericSyncFolderViewModel> _children;

        /// <summary>
        /// Builds a non-root node. It starts as primary only when its folder info equals the
        /// settings' PrimaryFolder under the == operator.
        /// </summary>
        public GenericSyncFolderViewModel(FolderSettingViewModel folderSettingsViewModel, GenericSyncFolderViewModel parentViewModel, SyncFolderInfo syncFolderInfo, PiCategory category)
        {
            piCategory = category;
            _folderSettingsViewModel = folderSettingsViewModel;
            this.syncFolderInfo = syncFolderInfo;
            _parentViewModel = parentViewModel;
            _children = new List<GenericSyncFolderViewModel>();
            _isPrimarySelectedFolder = syncFolderInfo == _folderSettingsViewModel.FolderSettings.PrimaryFolder;
        }

        /// <summary>
        /// Builds the root node. Its top-level children are created here rather than lazily, each
        /// with this node as its parent, and the name is preset so FolderName never reads the null
        /// folder info.
        /// </summary>
        internal GenericSyncFolderViewModel(FolderSettingViewModel folderSettingsViewModel, List<SyncFolderInfo> topLevelSyncFolderInfos, PiCategory category)
        {
            piCategory = category;
            _folderSettingsViewModel = folderSettingsViewModel;
            syncFolderInfo = null;
            _children = new List<GenericSyncFolderViewModel>();
            foreach (var folderInfo in topLevelSyncFolderInfos)
            {
                _children.Add(new GenericSyncFolderViewModel(_folderSettingsViewModel, this, folderInfo, piCategory));
            }
            _childrenLoaded = true;
            _folderName = Language.Root;
            _parentViewModel = null;
            _isPrimarySelectedFolder = false;
        }

        public string FolderName
        {
            get
            {
                // The display name is cached on first read. An empty DisplayName is never cached,
                // so it is read again on each call.
                if (string.IsNullOrEmpty(_folderName))
                {
                    _folderName = syncFolderInfo.DisplayName;
                }
                return _folderName;
            }
        }

        /// <summary>
        /// On the root node no path is cached and there is no folder info, so no path is returned.
        /// </summary>
        public string FolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(_folderPath) && null != syncFolderInfo)
                {
                    _folderPath = syncFolderInfo.FolderPath;
                }
                return _folderPath;
            }
        }

        public bool IsPrimarySelectedFolder
        {
            get
            {
                return _isPrimarySelectedFolder;
            }
            set
            {
                // Clearing the flag only stores it. Setting it calls SelectPrimary before the
                // change notification is raised.
                _isPrimarySelectedFolder = value;
                if (_isPrimarySelectedFolder)
                {
                    _folderSettingsViewModel.SelectPrimary(this);
                }
                OnPropertyChanged("IsPrimarySelectedFolder");
            }
        }

        /// <summary>
        /// Runs only on non-root nodes, because the root already has the loaded flag set. It
        /// appends to _children, so calling it twice would list every sub-folder twice.
        /// </summary>
        private void LoadChildren()
        {
            if (syncFolderInfo.HasChildFolders)
            {
                foreach (var file in syncFolderInfo.SubFolders)
                {
                    _children.Add(new GenericSyncFolderViewModel(_folderSettingsViewModel, this, file, piCategory));
                }
            }
            _childrenLoaded = true;
        }

        public bool IsSelectable
        {
            get
            {
                return null != syncFolderInfo && syncFolderInfo.IsSelectable;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return null != syncFolderInfo && syncFolderInfo.IsReadOnly;
            }
        }

        /// <summary>
        /// Two root nodes compare as equal, and a root never equals a non-root node. Otherwise the
        /// two folder infos are compared with ==.
        /// </summary>
        internal bool Compare(GenericSyncFolderViewModel other)
        {
            if (null == syncFolderInfo)
            {
                return null == other.syncFolderInfo;
            }

            if (null == other.syncFolderInfo)
            {
                return false;
            }

            return syncFolderInfo == other.syncFolderInfo;
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            // Testing object type
            if (!(obj is GenericSyncFolderViewModel))
            {
                return false;
            }

            // Two nodes wrapping the same folder info are equal even when they are different
            // instances, and two roots are equal because both folder infos are null.
            if (syncFolderInfo == (obj as GenericSyncFolderViewModel).syncFolderInfo)
            {
                return true;
            }

            return false;
        }

        public static bool operator ==(GenericSyncFolderViewModel a, GenericSyncFolderViewModel b)
        {
            // If both are null, or both are same instance, return true.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.Equals(b);
        }

        public static bool operator !=(GenericSyncFolderViewModel a, GenericSyncFolderViewModel b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Matches Equals: all root nodes hash to 0, and other nodes use their folder info's hash,
        /// so equal nodes get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            if (!(syncFolderInfo == null))
            {
                return syncFolderInfo.GetHashCode();
            }
            return 0;
        }

        public IEnumerable<INavigationItem> Children
        {
            get
            {
                // Because this is an iterator, the lazy load happens on the first enumeration, not
                // when the property is read.
                if (!_childrenLoaded)
                {
                    LoadChildren();
                }

                foreach (var child in _children)
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// One converter instance is shared by all nodes through ContentConverter.
        /// </summary>
        private static GenericSyncFolderConverter genericSyncFolderConverter = new GenericSyncFolderConverter();

        public class GenericSyncFolderConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The value must be a GenericSyncFolderViewModel or the cast throws. ConvertBack
                // returns null, so only the display direction is used.
                return ((GenericSyncFolderViewModel)(value)).FolderName;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }

        public System.Windows.Data.IValueConverter ContentConverter
        {
            get
            {
                return genericSyncFolderConverter;
            }
        }

        public ICommand NavigationCommand
        {
            get
            {
                // Each read returns a new command. If the argument is not a Window, the currently
                // active window owns the wait dialog.
                return new CommandBase(arg =>
                {
                    var window = arg as Window ?? SyncWindowUtility.GetActiveWindow();
                    OrganizerModel.LaunchWaitSpinnerDialog(
                        () => { _folderSettingsViewModel.NavigateTo(this); },
                        "Loading folder contents", Language.LoadingFolderContents, Language.Wait, null, null, window);
                });
            }
        }

        public INavigationItem Parent
        {
            get
            {
                return _parentViewModel;
            }
        }

        public IEnumerable<INavigationItem> PathToItem
        {
            get
            {
                // Yields this node alone, not its ancestors.
                yield return this;
            }
        }
    }

    public class FolderIconSelector : DataTemplateSelector
    {
        public DataTemplate FolderIcon { get; set; }
        public DataTemplate ContactsIcon { get; set; }
        public DataTemplate CalendarIcon { get; set; }
        public DataTemplate TasksIcon { get; set; }
        public DataTemplate MemoIcon { get; set; }
        public DataTemplate ContactsWarningIcon { get; set; }
        public DataTemplate CalendarWarningIcon { get; set; }
        public DataTemplate TasksWarningIcon { get; set; }
        public DataTemplate MemoWarningIcon { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-null item of another type makes this cast throw. A null item passes the cast
            // and gets the plain folder icon.
            GenericSyncFolderViewModel folderVM = (GenericSyncFolderViewModel) item;
            if (null == folderVM)
            {
                return FolderIcon;
            }

            // Despite its name, this is the node's own folder info. The root has none, so it gets
            // the plain folder icon.
            var parentInfo = folderVM.syncFolderInfo;
            if (null == parentInfo)
            {
                return FolderIcon;
            }

            var thisCategory = folderVM.piCategory;

            PiCategory? parentCategory = parentInfo.KnownFolderType;
            if (!parentCategory.HasValue)
            {
                return FolderIcon;
            }

            // A category icon is used only when the folder's known type matches the tree's
            // category. For example, a read-only Calendar folder in a Calendar tree gets
            // CalendarWarningIcon, while the same folder in a Contacts tree gets FolderIcon.
            switch (parentCategory.GetValueOrDefault())
            {
                case PiCategory.Calendar:
                    if (thisCategory == PiCategory.Calendar)
                    {
                        return parentInfo.IsReadOnly ? CalendarWarningIcon : CalendarIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }

                case PiCategory.Contacts:
                    if (thisCategory == PiCategory.Contacts)
                    {
                        return parentInfo.IsReadOnly ? ContactsWarningIcon : ContactsIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }

                case PiCategory.Memo:
                    if (thisCategory == PiCategory.Memo)
                    {
                        return parentInfo.IsReadOnly ? MemoWarningIcon : MemoIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }

                case PiCategory.Tasks:
                    if (thisCategory == PiCategory.Tasks)
                    {
                        return parentInfo.IsReadOnly ? TasksWarningIcon : TasksIcon;
                    }
                    else
                    {
                        return FolderIcon;
                    }

                default:
                    return FolderIcon;
            }
        }
    }
}
