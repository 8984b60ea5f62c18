/*
 * Drives the folder selection screen for one sync category, where the user either keeps the
 * default folder or picks custom folders from a tree of stores and folders. All reads and writes
 * go through the configuration's SyncFolderSettings. SelectedFolders wrappers are rebuilt from
 * those settings after each add or remove, and the browse list is rebuilt after each navigation. A
 * breadcrumb stack starts at a root built from the top-level folders, records the path to
 * CurrentFolder and feeds SelectedPathTrail. When folder settings are missing or folder syncing is
 * unsupported, IsValid is false and most members return false, null or nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

using CalneVio.Common;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Folder setting view model.
    /// </summary>
    public class FolderSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// A value indicating if this V/M and its internal collection are able to be used properly.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Navigation path with CurrentFolder on top and Root at the bottom; NavigateTo trims it
        /// and pushes onto it.
        /// </summary>
        private Stack<GenericSyncFolderViewModel> _breadCrumbs;
        private bool _isCustomSyncFolder;
        /// <summary>
        /// Set while RefreshSelectedFolders runs, so the IsCustomSyncFolder setter it triggers does
        /// not start another refresh.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// Folder whose children fill AvailableFolders; set to Root by the constructor and changed
        /// afterwards only by NavigateTo.
        /// </summary>
        private GenericSyncFolderViewModel CurrentFolder;
        private IAdvancedSynchConfiguration _synchConfiguration;

        public SyncFolderSettings FolderSettings { get; private set; }

        /// <summary>
        /// Gets the message to use when choosing the default sync folder.
        /// </summary>
        public string SelectDefaultFolderDescription { get; private set; }

        /// <summary>
        /// Gets the message to use when choosing some other sync folder.
        /// </summary>
        public string SelectOtherFolderDescription { get; private set; }

        /// <summary>
        /// Gets the name of the default sync folder.
        /// </summary>
        public string DefaultFolderName { get; private set; }

        /// <summary>
        /// Gets the value that indicates whether the user selects a custom sync folder.
        /// </summary>
        public bool IsCustomSyncFolder
        {
            get
            {
                if (!IsValid)
                {
                    return false;
                }
                return _isCustomSyncFolder;
            }
            // Ignored while invalid. Turning custom mode off selects the default folder in the
            // settings when one exists, then reloads SelectedFolders. The reload is skipped during
            // a refresh, which already does it.
            set
            {
                if (!IsValid)
                {
                    return;
                }
                _isCustomSyncFolder = value;
                if (!_isCustomSyncFolder)
                {
                    // don't necessarily need this
                    if (FolderSettings.DefaultFolder != null)
                    {
                        FolderSettings.SelectDefaultFolder();
                    }

                    if (!_refreshing)
                    {
                        RefreshSelectedFolders();
                    }
                }
                OnPropertyChanged("IsCustomSyncFolder");
            }

        }

        /// <summary>
        /// Determines whether the OK button is active.
        /// </summary>
        public bool OkButtonActive
        {
            // Only an invalid state, or custom mode with no selected folders, disables OK;
            // ApplyCommand uses this value as its can-execute check.
            get
            {
                if (!IsValid)
                {
                    return false;
                }
                if (IsCustomSyncFolder)
                {
                    if (SelectedFolders.Count == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private List<GenericSyncFolderViewModel> _availableFolders;

        /// <summary>
        /// Gets the available folders.
        /// </summary>
        public List<GenericSyncFolderViewModel> AvailableFolders
        {
            // Built lazily from CurrentFolder.Children and cached. RefreshAvailableFolders clears
            // the cache so the next read rebuilds it from the current folder. Every child has to
            // be a GenericSyncFolderViewModel, or the cast throws.
            get
            {
                if (!IsValid)
                {
                    return null;
                }
                if (_availableFolders == null)
                {
                    _availableFolders = new List<GenericSyncFolderViewModel>();
                    foreach (INavigationItem go in CurrentFolder.Children)
                    {
                        _availableFolders.Add((GenericSyncFolderViewModel)go);
                    }
                    OnPropertyChanged("SelectedAvailableSubFolders");
                }
                return _availableFolders;
            }
            private set { _availableFolders = value; }
        }

        /// <summary>
        /// Gets or sets the selected available sub-folders.
        /// </summary>
        private ObservableCollection<GenericSyncFolderViewModel> _selectedAvailableSubFolders;
        public ObservableCollection<GenericSyncFolderViewModel> SelectedAvailableSubFolders
        {
            get
            {
                return _selectedAvailableSubFolders;
            }
            set
            {
                _selectedAvailableSubFolders = value;
                OnPropertyChanged("SelectedAvailableSubFolders");
            }
        }

        /// <summary>
        /// Gets the value that indicates whether the selected available folder is selectable.
        /// </summary>
        private bool _isSelectedAvailableFolderSelectable;
        public bool IsSelectedAvailableFolderSelectable
        {
            get
            {
                return _isSelectedAvailableFolderSelectable;
            }

            private set
            {
                // Change notification is raised only when the value actually changes.
                if (value != _isSelectedAvailableFolderSelectable)
                {
                    _isSelectedAvailableFolderSelectable = value;
                    OnPropertyChanged("IsSelectedAvailableFolderSelectable");
                }
            }
        }

        /// <summary>
        /// Gets the value that indicates whether the highlighted selected folder is selectable.
        /// </summary>
        public bool IsHighlightedSelectedFolderSelectable { get; private set; }

        /// <summary>
        /// Gets or sets the selected sub-folder.
        /// </summary>
        private GenericSyncFolderViewModel _selectedSubFolderSelected;
        public GenericSyncFolderViewModel SelectedSubFolderSelected
        {
            get
            {
                return _selectedSubFolderSelected;
            }
            set
            {
                // The highlighted folder counts as selectable only when more than one folder is
                // selected, e.g. 1 selected folder gives false and 2 give true. A null value keeps
                // the previous flag.
                _selectedSubFolderSelected = value;
                if (null != value)
                {
                    IsHighlightedSelectedFolderSelectable = (SelectedFolders.Count > 1);
                }
                OnPropertyChanged("IsHighlightedSelectedFolderSelectable");
            }
        }

        /// <summary>
        /// Gets the Generic folders that already got selected.
        /// </summary>
        public List<GenericSyncFolderViewModel> SelectedFolders { get; private set; }

        /// <summary>
        /// Selects a folder as the default or primary folder from the selected generic folders.
        /// </summary>
        /// <param name="folder">The value of the folder to be selected.</param>
        internal void SelectPrimary(GenericSyncFolderViewModel folder)
        {
            if (!IsValid)
            {
                return;
            }
            // Only a folder that Compare matches with one of the current selections becomes
            // primary. The first match wins, and an unmatched folder changes nothing.
            foreach (GenericSyncFolderViewModel selectedFolder in SelectedFolders)
            {
                if (folder.Compare(selectedFolder))
                {
                    FolderSettings.PrimaryFolder = folder.syncFolderInfo;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public CommandBase ApplyCommand { get; private set; }
        /// <summary>
        /// Gets the command.
        /// </summary>
        public CommandBase CancelCommand { get; private set; }
        /// <summary>
        /// Gets the command.
        /// </summary>
        public CommandBase AddCommand { get; private set; }
        /// <summary>
        /// Gets the command.
        /// </summary>
        public CommandBase RemoveCommand { get; private set; }

        /// <summary>
        /// The root folder (choices that CurrentFolder can be)
        /// </summary>
        private GenericSyncFolderViewModel Root;

        /// <summary>
        /// Initializes a new FolderSettingViewModel object.
        /// </summary>
        /// <param name="syncSection">The <see cref="SyncSectionViewModel"/> that can access the needed data sources (such as <see cref="SyncSectionViewModel.Configuration"/>).</param>
        /// <param name="synchConfiguration">The settings C/M to use for initialization (must be proper settings C/M for the type V/M).</param>
        internal FolderSettingViewModel(SyncSectionViewModel syncSection, IAdvancedSynchConfiguration synchConfiguration)
        {
            // Null arguments throw before any state is set. When folder settings are absent or
            // folder syncing is unsupported, the constructor returns with IsValid false and leaves
            // the commands, descriptions and breadcrumb stack unset.
            if (syncSection == null)
            {
                throw new ArgumentNullException("syncSection");
            }
            else if (synchConfiguration == null)
            {
                throw new ArgumentNullException("synchConfiguration");
            }

            IsValid = false;
            _synchConfiguration = synchConfiguration;

            string selectedItemName = OrganizerModel.GetPimCategoryNameLowerCase(syncSection.Configuration.Component);

            FolderSettings = _synchConfiguration.SyncFolderSettings;

            if (FolderSettings == null || !FolderSettings.IsFolderSyncingSupported)
            {
                IsValid = false;
                return;
            }

            IsValid = true;

            // For default folder
            if (FolderSettings.DefaultFolder != null)
            {
                DefaultFolderName = FolderSettings.DefaultFolder.DisplayName;
            }

            // Get all top level folders
            List<SyncFolderInfo> syncFolderInfoList = new List<SyncFolderInfo>();
            foreach (SyncFolderInfo topLevelSyncFolderInfo in FolderSettings.AvailableTopLevelFolders)
            {
                syncFolderInfoList.Add(topLevelSyncFolderInfo);
            }

            // Root wraps the whole top-level folder list and becomes the bottom of the breadcrumb
            // stack.
            Root = new GenericSyncFolderViewModel(this, syncFolderInfoList, _synchConfiguration.Component);

            // RefreshAvailableFolders may prefix DefaultFolderName with its store name, which is
            // why SelectDefaultFolderDescription is formatted only after both refreshes.
            RefreshSelectedFolders();

            RefreshAvailableFolders();

            // Apply can run only while OkButtonActive is true, and both Apply and Cancel call
            // ResetSyncFolderSettings on the configuration.
            ApplyCommand = new CommandBase((arg) => { _synchConfiguration.ResetSyncFolderSettings(); }, (o) => OkButtonActive);
            CancelCommand = new CommandBase((arg) => { _synchConfiguration.ResetSyncFolderSettings(); });
            AddCommand = new CommandBase((p) => SelectFolder(p));
            RemoveCommand = new CommandBase((p) => RemoveFolder(p));

            _breadCrumbs = new Stack<GenericSyncFolderViewModel>();
            _breadCrumbs.Push(Root);
            CurrentFolder = Root;

            // GetFolderSettingMain throws NotImplementedException for any category other than
            // calendar, contacts, memos and tasks, so a valid configuration for another category
            // fails here.
            SelectDefaultFolderDescription = String.Format(GetFolderSettingMain(_synchConfiguration.Component), DefaultFolderName);
            SelectOtherFolderDescription = GetSelectOtherFolderDescription(selectedItemName);
            FolderSettingSectionDescription = GetFolderSectionDescription(selectedItemName);
            SelectedAvailableSubFolders = new ObservableCollection<GenericSyncFolderViewModel>();

            SelectedAvailableSubFolders.CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedAvailableSubFolders_CollectionChanged);
        }

        /// <summary>
        /// Computes the add button's state: true only when at least one folder is highlighted and
        /// none of them is marked not selectable. For example, two selectable folders give true,
        /// and highlighting one more that is not selectable gives false.
        /// </summary>
        private void SelectedAvailableSubFolders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedAvailableSubFolders != null)
            {
                IsSelectedAvailableFolderSelectable = (SelectedAvailableSubFolders.Count > 0 &&
                                                       !SelectedAvailableSubFolders.Any(x => !x.syncFolderInfo.IsSelectable));
            }
        }

        /// <summary>
        /// Refreshes the available folders.
        /// </summary>
        internal void RefreshAvailableFolders()
        {
            // we need to refresh our memory of available folders since it could be changed
            // by the connector
            if (!IsValid)
            {
                return;
            }
            // Walks the top-level folders and stops at the first one in the same store as the
            // default folder. That folder's name is prefixed to DefaultFolderName, e.g. "Contacts"
            // in a store named Mailbox becomes "Mailbox\Contacts".
            AvailableFolders = new List<GenericSyncFolderViewModel>();

            foreach (SyncFolderInfo topLevelSyncFolderInfo in FolderSettings.AvailableTopLevelFolders)
            {
                AvailableFolders.Add(new GenericSyncFolderViewModel(this, null, topLevelSyncFolderInfo, _synchConfiguration.Component));

                if (topLevelSyncFolderInfo.InSameStore(FolderSettings.DefaultFolder))
                {
                    DefaultFolderName = topLevelSyncFolderInfo.DisplayName + "\\" + DefaultFolderName;
                    break;
                }
            }

            // Clearing the cache makes the next read of AvailableFolders rebuild it from
            // CurrentFolder's children; the notification prompts bound views to do that read.
            AvailableFolders = null;
            OnPropertyChanged("AvailableFolders");
        }

        /// <summary>
        /// Refreshes the selected folders.
        /// </summary>
        private void RefreshSelectedFolders()
        {
            if (!IsValid)
            {
                return;
            }

            // The flag stays set while IsCustomSyncFolder is assigned below, so its setter does
            // not call back into this method.
            _refreshing = true;

            SelectedFolders = new List<GenericSyncFolderViewModel>();

            // Custom mode is taken from the settings only when they hold at least one selected
            // folder. With none, IsCustomSyncFolder keeps its current value and SelectedFolders
            // stays empty.
            if (FolderSettings.SelectedFolders != null && FolderSettings.SelectedFolders.Count != 0)
            {
                IsCustomSyncFolder = !(FolderSettings.DefaultFolderSelected);

                foreach (SyncFolderInfo syncFolderInfo in FolderSettings.SelectedFolders)
                {
                    // Each selected folder gets a new wrapper with no parent, so these are
                    // separate objects from the wrappers in the browse tree.
                    var selectedGenericSyncFolderViewModel = new GenericSyncFolderViewModel(this, null, syncFolderInfo, _synchConfiguration.Component);
                    SelectedFolders.Add(selectedGenericSyncFolderViewModel);
                }
            }

            _refreshing = false;

            OnPropertyChanged("SelectedFolders");
        }

        /// <summary>
        /// Selects a folder and refreshes the folders.
        /// </summary>
        public bool SelectFolder(Object target)
        {
            // Each highlighted folder is passed to the settings in turn. The first one rejected
            // returns false at once and skips the refresh; folders passed before it are not undone
            // here.
            if (!IsValid)
            {
                return false;
            }
            if (AvailableFolders == null)
            {
                return false;
            }

            if (SelectedAvailableSubFolders == null)
            {
                return false;
            }

            foreach (GenericSyncFolderViewModel folder in this.SelectedAvailableSubFolders)
            {
                if (!FolderSettings.SelectFolder(folder.syncFolderInfo))
                {
                    return false;
                }
            }
            RefreshSelectedFolders();
            return true;
        }

        /// <summary>
        /// Removes a folder and refreshes the folders.
        /// </summary>
        public bool RemoveFolder(Object target)
        {
            // Removes the highlighted entry of the selected list. SelectedFolders is reloaded
            // whether or not the settings accept the removal, and the result tells whether they
            // did.
            if (!IsValid)
            {
                return false;
            }
            if (SelectedFolders == null || (null == SelectedSubFolderSelected))
            {
                return false;
            }

            GenericSyncFolderViewModel folder = SelectedSubFolderSelected;

            // The highlighted wrapper has to be in the current SelectedFolders list by the list's
            // equality check. Each refresh replaces that list with new wrappers.
            if (SelectedFolders.Contains(folder))
            {
                if (FolderSettings.RemoveFolder(folder.syncFolderInfo))
                {
                    RefreshSelectedFolders();
                    return true;
                }
            }

            RefreshSelectedFolders();
            return false;
        }

        /// <summary>
        /// Gets the folder setting main.
        /// </summary>
        /// <param name="category">The PIM category.</param>
        public string GetFolderSettingMain(PiCategory category)
        {
            switch (category)
            {
                case PiCategory.Calendar:
                    return Language.FolderSettingMainCalendar;
                case PiCategory.Contacts:
                    return Language.FolderSettingMainContacts;
                case PiCategory.Memos:
                    return Language.FolderSettingMainMemos;
                case PiCategory.Tasks:
                    return Language.FolderSettingMainTasks;
                default:
                    {
                        throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        public IEnumerable<INavigationItem> SelectedPathTrail
        {
            // While invalid, the trail is a single null item. Otherwise the stack, which
            // enumerates top first, is reversed so the trail runs from Root to CurrentFolder.
            get
            {
                if (!IsValid)
                {
                    yield return null;
                    yield break;
                }
                foreach (INavigationItem model in _breadCrumbs.Reverse())
                {
                    yield return model;
                }
                yield break;
            }
        }

        /// <summary>
        /// Navigates the to.
        /// </summary>
        public bool NavigateTo(GenericSyncFolderViewModel folderInfo)
        {
            if (!IsValid)
            {
                return false;
            }

            // Navigating to the folder already shown, as judged by Compare, changes nothing and
            // reports success.
            if (CurrentFolder.Compare(folderInfo))
            {
                // same store
                return true;
            }

            bool hasParent = !(null == folderInfo.Parent);
            bool stepBack = false;

            // Three cases, shown for a stack Root, A, B with B on top. Going to A, which is
            // already on the path, pops B and A and then pushes A back, giving Root, A. Going to C
            // whose parent is A pops until A is on top, giving Root, A, C. Any other folder is
            // pushed on top of the whole path.
            if (_breadCrumbs.Contains(folderInfo))
            {
                while (_breadCrumbs.Contains(folderInfo))
                {
                    _breadCrumbs.Pop();
                }
                stepBack = true;
            }
            if (!stepBack)
            {
                if (hasParent && _breadCrumbs.Contains(folderInfo.Parent as GenericSyncFolderViewModel))
                {
                    // Pops until the parent object itself is on top of the stack.
                    while (_breadCrumbs.Peek() != folderInfo.Parent as GenericSyncFolderViewModel)
                    {
                        _breadCrumbs.Pop();
                    }
                    stepBack = true;
                }
            }
            _breadCrumbs.Push(folderInfo);
            OnPropertyChanged("SelectedPathTrail");
            // CurrentFolder has to change before the refresh, because the rebuilt AvailableFolders
            // is read from its children.
            CurrentFolder = folderInfo;
            RefreshAvailableFolders();
            return true;
        }

        /// <summary>
        /// Gets the select other folder description.
        /// </summary>
        public string GetSelectOtherFolderDescription(string name)
        {
            // The name is the lower-case category name from OrganizerModel, compared with
            // localized names; a name that matches none returns null.
            if (name == Language.FolderSyncContacts)
            {
                return Language.FolderSettingOtherContacts;
            }
            else if (name == Language.FolderSyncCalendar)
            {
                return Language.FolderSettingOtherCalendar;
            }
            else if (name == Language.FolderSyncMemos)
            {
                return Language.FolderSettingOtherMemos;
            }
            else if (name == Language.FolderSyncTasks)
            {
                return Language.FolderSettingOtherTasks;
            }
            return null;
        }

        /// <summary>
        /// Gets the folder section description.
        /// </summary>
        public string GetFolderSectionDescription(string name)
        {
            // Uses the same matching as GetSelectOtherFolderDescription and returns null for a
            // name that matches none.
            if (name == Language.FolderSyncContacts)
            {
                return Language.ContactsFolderSettingDescription;
            }
            else if (name == Language.FolderSyncCalendar)
            {
                return Language.CalendarFolderSettingDescription;
            }
            else if (name == Language.FolderSyncMemos)
            {
                return Language.MemosFolderSettingDescription;
            }
            else if (name == Language.FolderSyncTasks)
            {
                return Language.TasksFolderSettingDescription;
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the description of the folder setting section.
        /// </summary>
        private string _folderSettingSectionDescription;
        public string FolderSettingSectionDescription
        {
            get
            {
                if (!IsValid)
                {
                    return null;
                }
                return _folderSettingSectionDescription;
            }
            set
            {
                _folderSettingSectionDescription = value;
            }
        }
    }
}
