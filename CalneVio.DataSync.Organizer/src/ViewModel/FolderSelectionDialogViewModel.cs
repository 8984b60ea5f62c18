/*
 * Backs a dialog for picking one folder of a given category from a set of sync folder settings.
 * The constructor wraps each available top-level folder in a GenericSyncFolderViewModel tied back
 * to this view model, and SelectedFolder tracks the pick. BeginBackgroundLoadFolders asks a folder
 * to load its children while IsLoadingFolders and its inverse report the busy state to bindings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class FolderSelectionDialogViewModel : ViewModelBase
    {
        public SyncFolderSettings FolderSettings { get; private set; }

        public FolderSelectionDialogViewModel(SyncFolderSettings folderSettings, PiCategory category)
        {
            _category = category;
            FolderSettings = folderSettings;

            // A null folder list becomes an empty list, so AvailableFolders is never null after
            // construction and bindings need no null check.
            if (FolderSettings.AvailableTopLevelFolders == null)
            {
                AvailableFolders = new List<GenericSyncFolderViewModel>();
            }
            else
            {
                AvailableFolders = FolderSettings.AvailableTopLevelFolders.Select(x => new GenericSyncFolderViewModel(this, x, category)).ToList();
            }
        }

        public List<GenericSyncFolderViewModel> AvailableFolders { get; private set; }

        public GenericSyncFolderViewModel SelectedFolder
        {
            get { return m_selectedFolder; }

            set
            {
                if (m_selectedFolder != value)
                {
                    m_selectedFolder = value;
                    OnPropertyChanged("SelectedFolder");
                    // Forces WPF to re-query CanExecute on commands, so any command that depends
                    // on the selection refreshes right away instead of waiting for the next input
                    // event.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Begins loading the children of the provided folder without consuming the GUI thread.
        /// </summary>
        public void BeginBackgroundLoadFolders(GenericSyncFolderViewModel folder)
        {
            LogService.Logger.DebugFormat("BeginBackgroundLoadFolders for folder [{0}] ", folder.FolderName ?? "");
            // Only one load runs at a time; a request for another folder while one is in progress
            // is dropped with a warning, not queued.
            if (IsLoadingFolders)
            {
                LogService.Logger.WarnFormat("BeginBackgroundLoadFolders aborting for folder [{0}] as a load is already in progress", folder.FolderName ?? "");
                return;
            }

            IsLoadingFolders = true;

            // IsLoadingFolders is cleared only by this completion callback, so it stays true until
            // the folder reports that its children have loaded.
            folder.BeginLoadChildren(() =>
                {
                    LogService.Logger.DebugFormat("BeginBackgroundLoadFolders folder [{0}] -- Complete", folder.FolderName ?? "");
                    IsLoadingFolders = false;
                });
        }

        /// <summary>
        /// indicates that the folder list is in the middle of a load.  If set, the dialog should indicate
        /// a loading state visually.
        /// </summary>
        public bool IsLoadingFolders
        {
            get { return _isLoadingFolders; }
            set
            {
                if (_isLoadingFolders != value)
                {
                    _isLoadingFolders = value;
                    // IsNotLoadingFolders reads the same field, so both names are raised together
                    // to keep both bindings in step.
                    OnPropertyChanged("IsLoadingFolders");
                    OnPropertyChanged("IsNotLoadingFolders");
                }
            }
        }

        /// <summary>
        /// Helper property to get the inverted IsLoadingFolders.  Useful for data binding
        /// </summary>
        public bool IsNotLoadingFolders
        {
            get { return !_isLoadingFolders; }
        }

        private GenericSyncFolderViewModel m_selectedFolder;

        private bool _isLoadingFolders;
        private PiCategory _category;
    }
}
