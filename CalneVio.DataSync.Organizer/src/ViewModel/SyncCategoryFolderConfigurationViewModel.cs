/*
 * Backs the folder settings of one sync category: it mirrors the configuration's
 * SyncFolderSettings as lists of FolderItemVM rows and writes the user's choices back.
 * RefreshSelectedFolders rebuilds both lists from the settings and picks the default folder again.
 * It runs at construction, after a successful add, after a removal through a row's RemoveCommand,
 * and from the callback given to the error message box. AddCommand opens the folder picker and
 * passes the chosen folder to FolderSettings.SelectFolder. DefaultFolder writes its folder back to
 * FolderSettings.PrimaryFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using Torrora.Common.Utilities;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// A View-Model for a single folder item
    /// </summary>
    public class FolderItemVM : ViewModelBase
    {
        private string _folderName;
        private string _folderPath;
        private SyncCategoryFolderConfigurationViewModel _owner;

        public SyncFolderInfo Object { get; private set; }

        /// <summary>
        /// The value is cached on first read. An empty DisplayName is read again on every access,
        /// because the check treats an empty string the same as unset.
        /// </summary>
        public string FolderName
        {
            get
            {
                if (String.IsNullOrEmpty(_folderName))
                {
                    _folderName = Object.DisplayName;
                }
                return _folderName;
            }
        }

        public string FolderPath
        {
            get
            {
                if (String.IsNullOrEmpty(_folderPath))
                {
                    _folderPath = Object.FolderPath;
                }
                return _folderPath;
            }
        }

        public ICommand RemoveCommand { get; private set; }

        /// <summary>
        /// Each row keeps its owner so that RemoveCommand can route removal through RemoveFolder,
        /// which also rebuilds the owner's lists.
        /// </summary>
        public FolderItemVM(SyncCategoryFolderConfigurationViewModel owner, SyncFolderInfo folderInfo)
        {
            _owner = owner;
            Object = folderInfo;

            RemoveCommand = new CommandBase((p) =>
            {
                _owner.RemoveFolder(Object);
            });
        }
    }

    /// <summary>
    /// VM for the folder selection dialog
    /// </summary>
    public class SyncCategoryFolderConfigurationViewModel : ViewModelBase
    {
        private bool _canSelectDefaultFolder;
        private FolderItemVM _defaultFolder;

        private IAdvancedSynchConfiguration _syncConfiguration;
        private IDeviceViewModel _deviceVM;
        /// <summary>
        /// Non-null only while AddCommand's dialog is open, which makes it the guard against
        /// opening a second one.
        /// </summary>
        private FolderSelectionDialogViewModel _activeFolderSelectionDialog;

        /// <summary>
        /// Sync folder settings object used to populate this VM's fields
        /// </summary>
        public SyncFolderSettings FolderSettings { get; private set; }

        /// <summary>
        /// The list of user selected folders for synchronization
        /// </summary>
        public List<FolderItemVM> SelectedFolders { get; private set; }

        /// <summary>
        /// The list of all folders that can be considered as the default
        /// </summary>
        public List<FolderItemVM> AvailableDefaultFolders { get; private set; }

        /// <summary>
        /// Whether the default folder selection combo box can be shown
        /// </summary>
        public bool CanSelectDefaultFolder
        {
            get
            {
                return _canSelectDefaultFolder;
            }
            set
            {
                _canSelectDefaultFolder = value;
                OnPropertyChanged("CanSelectDefaultFolder");
            }
        }

        /// <summary>
        /// The default folder for this synchronization category
        /// </summary>
        public FolderItemVM DefaultFolder
        {
            get
            {
                return _defaultFolder;
            }
            // A null value clears the selection without touching PrimaryFolder. A non-null value
            // writes its folder into PrimaryFolder when the two differ.
            set
            {
                if (_defaultFolder == value)
                {
                    return;
                }
                if (value != null && FolderSettings.PrimaryFolder != value.Object)
                {
                    FolderSettings.PrimaryFolder = value.Object;
                }
                _defaultFolder = value;
                OnPropertyChanged("DefaultFolder");
            }
        }

        /// <summary>
        /// Bind this command to the button for launching the folder selection dialog
        /// </summary>
        public ICommand AddCommand { get; private set; }

        /// <summary>
        /// Instantiate this VM's commands
        /// </summary>
        public void InitializeCommands()
        {
            // Only an OK result with a selected folder changes the settings. The refresh or error
            // message that follows is queued with Dispatcher.BeginInvoke, so it runs after this
            // handler returns.
            AddCommand = new CommandBase((p) =>
            {
                if (_activeFolderSelectionDialog != null)
                {
                    // Prevent this from launching multiple dialogs
                    return;
                }

                _activeFolderSelectionDialog = new FolderSelectionDialogViewModel(FolderSettings,
                    _syncConfiguration.Category);

                _activeFolderSelectionDialog.ViewSource = new FolderSelectionDialogView()
                {
                    DataContext = _activeFolderSelectionDialog
                };

                MessageBoxResult boxResult =
                    MessageDialogBox.ShowContent(Language.FolderSelectionDialogTitle,
                        Language.FolderSelectionDialogTitle, _activeFolderSelectionDialog,
                        MessageBoxImage.None, MessageBoxButton.OKCancel, 700, 600);

                if (boxResult == MessageBoxResult.OK && _activeFolderSelectionDialog.SelectedFolder != null)
                {
                    // User selected a new folder

                    // PimSync Service should have already validated this folder
                    bool success = FolderSettings.SelectFolder(_activeFolderSelectionDialog.SelectedFolder.SyncFolderInfo);

                    if (!success)
                    {
                        // Should not happen due to PimSync Service already validating the folder
                        LogService.Logger.ErrorFormat("Failed to select folder '" +
                                                      _activeFolderSelectionDialog.SelectedFolder.FolderName);

                        Dispatcher.BeginInvoke(new System.Action(OnFailedFolderAdd), null);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new System.Action(RefreshSelectedFolders), null);
                    }
                }

                // nullify the reference to the folder selection dialog
                _activeFolderSelectionDialog = null;
            });
        }

        /// <summary>
        /// FolderSettings is asserted non-null before the first refresh. InitializeCommands runs
        /// last, so AddCommand is still null while the first refresh raises its notifications.
        /// </summary>
        public SyncCategoryFolderConfigurationViewModel(IDeviceViewModel deviceVM,
            IAdvancedSynchConfiguration synchConfiguration)
        {
            _deviceVM = deviceVM;
            _syncConfiguration = synchConfiguration;
            FolderSettings = synchConfiguration.SyncFolderSettings;
            Validate.AssertNotNull(FolderSettings);
            RefreshSelectedFolders();
            InitializeCommands();
        }

        /// <summary>
        /// Shows the error through the embedded view service resolved from the Unity container,
        /// targeted at this device. RefreshSelectedFolders is passed as the message box's result
        /// callback.
        /// </summary>
        private void OnFailedFolderAdd()
        {
            IDesktopEmbeddedViewService desktopEmbeddedViewService =
                PimSynchApplicationManager.UnityContainer.Resolve<IDesktopEmbeddedViewService>();

            // Display the error message
            MessageBoxViewModel vm = new MessageBoxViewModel(MessageBoxType.Error,
                MessageBoxButton.OKCancel,
                (sender, result) => RefreshSelectedFolders(),
                "RefreshSelectedFolder");

            vm.HeaderText = Language.SettingsFolderValidationErrorHeader;
            vm.MessageText = Language.SettingsFolderValidationErrorDescription;

            desktopEmbeddedViewService.RaiseDeviceEmbeddedView(_deviceVM.Device, vm);
        }

        /// <summary>
        /// Builds new lists instead of editing the old ones, then raises change notifications for
        /// both so bindings pick up the new instances. Every selected folder appears in
        /// SelectedFolders, and only writable ones appear in AvailableDefaultFolders. The default
        /// is the row whose folder equals PrimaryFolder, or null when none matches. The default
        /// picker is enabled only when there are two or more writable folders. Example: three
        /// selected folders, one of them read-only, give three rows, two default candidates and
        /// CanSelectDefaultFolder set to true.
        /// </summary>
        private void RefreshSelectedFolders()
        {
            SelectedFolders = new List<FolderItemVM>();
            AvailableDefaultFolders = new List<FolderItemVM>();

            if (FolderSettings.SelectedFolders != null && FolderSettings.SelectedFolders.Count > 0)
            {
                FolderItemVM vm;
                foreach (var iter in FolderSettings.SelectedFolders)
                {
                    vm = new FolderItemVM(this, iter);
                    SelectedFolders.Add(vm);

                    // Add writable folders to the list of default folders
                    if (!iter.IsReadOnly)
                    {
                        AvailableDefaultFolders.Add(vm);
                    }
                }
            }

            var folder =
                SelectedFolders.FirstOrDefault(x => x.Object == FolderSettings.PrimaryFolder);

            // The found row already wraps PrimaryFolder, so the setter writes nothing back. A null
            // result leaves PrimaryFolder as it is.
            DefaultFolder = folder;

            CanSelectDefaultFolder = AvailableDefaultFolders.Count > 1;

            OnPropertyChanged("SelectedFolders");
            OnPropertyChanged("AvailableDefaultFolders");
        }

        /// <summary>
        /// Removes the folder from the settings first and then rebuilds, so the rebuilt lists
        /// reflect the removal.
        /// </summary>
        internal void RemoveFolder(SyncFolderInfo syncFolderInfo)
        {
            FolderSettings.RemoveFolder(syncFolderInfo);
            RefreshSelectedFolders();
        }
    }
}
