/*
 * Drives the WPF dialog where the user picks a backup file and chooses a full or partial restore
 * onto the current device. Two loads start at construction and run side by side: the backup file
 * list for the folder on a worker task, and a device request that reads the device's databases and
 * free space. Choosing a file starts a switch task that blocks until the device load signals
 * _eventLoadDevice, or until _eventStop is set by a device failure or by FinishWorker. It then
 * opens the backup file and, where the device reports size estimates, loads its database list. The
 * restore type, the selection count and UpdateRestoreInformationText together decide whether the
 * Restore command is enabled and what notice or estimate is shown. ShowView runs the dialog
 * modally, stops every worker when it closes, and leaves the outcome in properties such as
 * Customize, RestoreEMMC and Password.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System;
using System.Security;
using System.Text;
using System.Threading;
using System.Collections.ObjectModel;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.Helpers;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Tasks;
using CalneVio.Services.Logging;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Holds the dialog's state; several setters raise notifications for other, computed
    /// properties, so those stay bound correctly.
    /// </summary>
    public class RestoreOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the current device, the backup location, the file-list loader and the device
        /// acquisition used below.
        /// </summary>
        private Model.BackupRestoreModel _model;
        /// <summary>
        /// Created in Initialize and set to null once ShowView returns, which is why SwitchFile
        /// checks it before use.
        /// </summary>
        private View.RestoreOptionsView _view;
        /// <summary>
        /// Set by ShowView before the dialog opens; Bluetooth turns off eMMC restore in
        /// SwitchFileTask and CreateRestoreContent.
        /// </summary>
        private TransportType _transportType;
        /// <summary>
        /// Manual-reset, and nothing in this class resets it, so once set by FinishWorker or a
        /// failed device load, every later SwitchFileTask returns without loading a file.
        /// </summary>
        private readonly EventWaitHandle _eventStop;
        /// <summary>
        /// Manual-reset and set once the device databases and free space are read, so every file
        /// switch after that passes its wait at once.
        /// </summary>
        private readonly EventWaitHandle _eventLoadDevice;

        /// <summary>
        /// Worker references are kept so FinishWorker can stop whichever are still running; each
        /// completion handler sets its own back to null.
        /// </summary>
        private Task _workerLoadBackupFiles;
        private Task _workerLoadDeviceDatabase;
        private Task _workerLoadRestoreContent;
        private Task _workerSwitchFile;
        /// <summary>
        /// Makes SwitchFileTask bodies run one at a time, so two quick file switches cannot dispose
        /// and replace BackupFile at the same time.
        /// </summary>
        private readonly object _switchFileLock = new object();

        private RestoreType _restoreType;

        private string _filePath;

        /// <summary>
        /// Running total changed by the deltas passed to SetSelectedCount and reset to 0 when
        /// content is reloaded; a partial restore needs it above 0 or eMMC chosen.
        /// </summary>
        private int _selectedCount;
        private bool _isSelectedAll;

        /// <summary>
        /// True for an encrypted backup whose database list cannot be read until a password is
        /// entered.
        /// </summary>
        private bool _isManifestUnavailable;

        /// <summary>
        /// Raw choice; the EMMC getter reports false whenever the device has no internal SD card.
        /// </summary>
        private bool _emmc;

        /// <summary>
        /// The device's own databases, null until the device request succeeds; used to enable
        /// backup databases and to count space already used on the device.
        /// </summary>
        private IDeviceDatabaseList _deviceDatabaseList;

        private bool _showContentString;
        private string _linkStringInContentCtrl;
        private string _stringInContentCtrl;
        /// <summary>
        /// Set when reading the backup content throws; it blocks the Restore command until a
        /// partial restore is chosen again.
        /// </summary>
        private bool _loadingContentFailed;

        private string _restoreInformationText;
        private bool _restoreInformationError;

        /// <summary>
        /// False while a file is loading; set true on success and on failure, so the UI stops
        /// waiting in both cases.
        /// </summary>
        private bool _restoreContentReady;

        private bool _deviceDatabasesReady;

        /// <summary>
        /// CanExecute comes from RestoreCanExecute and is re-queried through CommandManager
        /// whenever load state changes.
        /// </summary>
        public CommandBase RestoreCommand { get; private set; }

        public CommandBase ShowContentCommand { get; private set; }

        public CommandBase ChangeFolderCommand { get; private set; }

        public CommandBase RestoreFullCommand { get; private set; }

        public CommandBase RestorePartialCommand { get; private set; }

        public CommandBase SelectAllCommand { get; private set; }

        public CommandBase ViewBackupFolderCommand { get; private set; }

        /// <summary>
        /// Null while a folder is loading and after a load failure; an empty list keeps the restore
        /// controls disabled.
        /// </summary>
        public ObservableCollection<BackupFileMeta> FileList { get; private set; }

        #region constructor, destructor
        /// <summary>
        /// Commands and wait handles must exist before Initialize, because Initialize starts the
        /// device request, whose failure path sets _eventStop.
        /// </summary>
        public RestoreOptionsViewModel(Model.BackupRestoreModel model)
        {
            _model = model;

            RestoreCommand = new CommandBase((p) => RestoreExecute(), (p) => RestoreCanExecute());
            ShowContentCommand = new CommandBase((p) => ShowContentExecute());
            ChangeFolderCommand = new CommandBase((p) => ChangeFolderExecute());
            RestoreFullCommand = new CommandBase((p) => RestoreFullExecute());
            RestorePartialCommand = new CommandBase((p) => RestorePartialExecute());
            SelectAllCommand = new CommandBase((p) => SelectAllExecute(), (p) => SelectAllCanExecute());
            // Opens the folder currently in FilePath in the shell, passing two Language resource
            // strings to the helper.
            ViewBackupFolderCommand = new CommandBase((p) =>
                {
                    ViewInExplorerHelper.ViewFolderPathInExplorer(new Torrora.Common.Filesystem.FolderPath(FilePath),
                        Resources.Language.BackupPath, Resources.Language.BackupFolderUnavailable);
                });

            // Both events start unsignalled, so a switch task waits until the device load succeeds
            // or fails.
            _eventStop = new EventWaitHandle(false, EventResetMode.ManualReset);
            _eventLoadDevice = new EventWaitHandle(false, EventResetMode.ManualReset);

            Initialize();
        }
        public bool HasInternalSDCard
        {
            get { return _model.HasInternalSDCard; }
        }
        #endregion

        #region binding member
        /// <summary>
        /// Changing the type re-enables or disables the loaded databases against the device list
        /// and recomputes the notice text, because the selection that is counted differs between
        /// full and partial.
        /// </summary>
        public RestoreType RestoreType
        {
            get { return _restoreType; }
            set
            {
                _restoreType = value;

                // RestoreFileDatabases is null until content is loaded; CreateRestoreContent then
                // applies the enable state itself.
                if (RestoreFileDatabases != null)
                {
                    // A full restore takes every database, so individual checkboxes are disabled;
                    // a partial restore enables them.
                    if (_restoreType == RestoreType.FULL)
                        RestoreFileDatabases.SetEnableAll(false, _deviceDatabaseList);
                    else
                        RestoreFileDatabases.SetEnableAll(true, _deviceDatabaseList);
                }

                OnPropertyChanged("ShowCustomRestore");
                OnPropertyChanged("EnableEMMC");
                OnPropertyChanged("RestoreFull");
                OnPropertyChanged("RestorePartial");

                UpdateRestoreInformationText();

                // Command enablement depends on the restore type, so WPF is told to ask again.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        public bool RestoreFull
        {
            get { return _restoreType == RestoreType.FULL; }
        }
        public bool RestorePartial
        {
            get { return _restoreType == RestoreType.PARTIAL; }
        }
        /// <summary>
        /// False when no device is set, so no size column or time estimate is shown.
        /// </summary>
        public bool DeviceSupportsSizeAndTransferEstimates
        {
            get
            {
                return _model.CurrentDevice != null &&
                    _model.CurrentDevice.Capabilities.BackupTransferSizeEstimatesSupported;
            }
        }

        public bool DeviceSupportsSpaceSufficientForRestoreCheck
        {
            // Connected restore processes on DeviceClassType.HANDHELD devices need checked
            get
            {
                return _model.CurrentDevice != null &&
                    _model.CurrentDevice.DeviceClass == DeviceClassType.HANDHELD;
            }
        }
        public bool ShowSizeColumn
        {
            get { return DeviceSupportsSizeAndTransferEstimates; }
        }
        /// <summary>
        /// The name column takes the room freed when the size column is hidden: 220 with sizes, 300
        /// without.
        /// </summary>
        public double NameColumnWidth
        {
            get { return ShowSizeColumn ? 220 : 300; }
        }
        /// <summary>
        /// Null until the user enters a password in a dialog; handed to BackupFile.Load on every
        /// load.
        /// </summary>
        public System.Security.SecureString EncryptionPassword { get; set; }
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }
        /// <summary>
        /// Null until the backup file's content has been loaded; cleared on each file switch and
        /// each folder load.
        /// </summary>
        public BackupRestoreFileDatabases RestoreFileDatabases { get; set; }
        /// <summary>
        /// Free application space read from the device status; the starting figure for the space
        /// check.
        /// </summary>
        public ulong DeviceFreeSpace { get; set; }

        /// <summary>
        /// Selected Sync databases.
        /// </summary>
        public System.Collections.Generic.HashSet<string> SyncDatabases { get; set; }

        /// <summary>
        /// Replaced on each file switch; the old file is disposed first.
        /// </summary>
        public IBackupFile BackupFile { get; set; }

        public bool IsSelectedAll
        {
            get { return _isSelectedAll; }
            set
            {
                _isSelectedAll = value;
                OnPropertyChanged("IsSelectedAll");
                CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Raises no property change, only a command re-query, so bindings to it do not refresh by
        /// themselves.
        /// </summary>
        public bool IsManifestUnavailable
        {
            get { return _isManifestUnavailable; }
            set
            {
                _isManifestUnavailable = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }
        /// <summary>
        /// Without an internal SD card the stored choice is ignored and false is reported.
        /// </summary>
        public bool EMMC
        {
            get
            {
                if (!HasInternalSDCard)
                    return false;
                return _emmc;
            }
            set
            {
                _emmc = value;
                OnPropertyChanged("EMMC");
            }
        }
        public bool EnableEMMC
        {
            get
            {
                // eMMC restore is offered only when the chosen backup holds a media card backup
                // and the transport allows it.
                return BackupFile != null && BackupFile.HasMediaCardBackup && EMMCNotSupported == false;
            }
        }
        /// <summary>
        /// Set for Bluetooth on devices with an internal SD card; cleared on each file switch and
        /// when the dialog closes.
        /// </summary>
        public bool EMMCNotSupported { get; set; }

        public bool ShowCustomRestore
        {
            get { return RestoreType.PARTIAL == RestoreType; }
        }
        public bool ShowContentString
        {
            get { return _showContentString; }
            set
            {
                _showContentString = value;
                OnPropertyChanged("ShowContentString");
            }
        }
        public string LinkStringInContentCtrl
        {
            get { return _linkStringInContentCtrl; }
            set
            {
                _linkStringInContentCtrl = value;
                OnPropertyChanged("LinkStringInContentCtrl");
            }
        }
        public string StringInContentCtrl
        {
            get { return _stringInContentCtrl; }
            set
            {
                _stringInContentCtrl = value;
                OnPropertyChanged("StringInContentCtrl");
            }
        }
        public bool LoadingContentFailed
        {
            get { return _loadingContentFailed; }
            set
            {
                _loadingContentFailed = value;
                OnPropertyChanged("LoadingContentFailed");
            }
        }
        public string RestoreInformationText
        {
            get { return _restoreInformationText; }
            set
            {
                _restoreInformationText = value;
                OnPropertyChanged("RestoreInformationText");
            }
        }
        public bool RestoreInformationError
        {
            get { return _restoreInformationError; }
            set
            {
                _restoreInformationError = value;
                OnPropertyChanged("RestoreInformationError");
            }
        }
        /// <summary>
        /// RestoreTypeEnabled reads this value, so its notification is raised from here as well.
        /// </summary>
        public bool RestoreContentReady
        {
            get { return _restoreContentReady; }
            set
            {
                _restoreContentReady = value;
                OnPropertyChanged("RestoreTypeEnabled");
                OnPropertyChanged("RestoreContentReady");
            }
        }
        /// <summary>
        /// Setting false also clears RestoreContentReady; setting true leaves it as it was.
        /// </summary>
        public bool DeviceDatabasesReady
        {
            get { return _deviceDatabasesReady; }
            set
            {
                _deviceDatabasesReady = value;
                if (!_deviceDatabasesReady)
                {
                    this.RestoreContentReady = false;
                }
                OnPropertyChanged("DeviceDatabasesReady");
            }
        }
        /// <summary>
        /// Returns true only with no information error, content ready, and at least one backup file
        /// listed.
        /// </summary>
        public bool RestoreTypeEnabled
        {
            get
            {
                if (RestoreInformationError)
                    return false;
                if (!RestoreContentReady)
                    return false;
                if (FileList == null || FileList.Count == 0)
                    return false;
                return true;
            }
        }
        #endregion

        /// <summary>
        /// The view is created first so it can bind to this object; the loads start last, once all
        /// state is reset.
        /// </summary>
        private void Initialize()
        {
            _view = new View.RestoreOptionsView(this);

            // Must exist before RestoreType is set below: that setter reaches
            // UpdateRestoreInformationText, which can call GetSelectedDatabases, and that clears
            // this set.
            SyncDatabases = new System.Collections.Generic.HashSet<string>();

            RestoreType = RestoreType.FULL;

            // Starts in the folder chosen in the backup location view model.
            FilePath = _model.BackupLocationViewModel.BackupFilePath;

            // Drops any password, file, database list and device list held from before, so loading
            // starts from nothing.
            EncryptionPassword = null;
            if (BackupFile != null)
            {
                BackupFile.Dispose();
                BackupFile = null;
            }

            if (RestoreFileDatabases != null)
            {
                RestoreFileDatabases.Clear();
                RestoreFileDatabases = null;
            }

            IsManifestUnavailable = false;

            this.DeviceDatabasesReady = false;
            this.RestoreContentReady = false;
            this.RestoreInformationText = null;

            if (_deviceDatabaseList != null)
            {
                _deviceDatabaseList.Clear();
                _deviceDatabaseList = null;
            }

            // The two loads run at the same time; a file switch waits on _eventLoadDevice so it
            // never uses a half-loaded device list.
            LoadBackupFiles();
            LoadDeviceDatabases();
        }
        /// <summary>
        /// Reloads BackupFile with the current password on every call and rebuilds SyncDatabases as
        /// a side effect. A database is taken when it is ticked, when all are selected, or for any
        /// full restore, and only if the backup holds a database of that name. For example, a full
        /// restore of a backup with Calendar and Memos returns both and leaves SyncDatabases as
        /// {Calendar, Memos}.
        /// </summary>
        public System.Collections.Generic.List<IBackupDatabaseInformation> GetSelectedDatabases()
        {
            System.Collections.Generic.List<IBackupDatabaseInformation> selectedDatabases = new System.Collections.Generic.List<IBackupDatabaseInformation>();

            SyncDatabases.Clear();

            if (BackupFile != null)
            {
                BackupFile.Load(EncryptionPassword);
                if (RestoreFileDatabases != null)
                {
                    foreach (var db in RestoreFileDatabases)
                    {
                        if (db.IsSelected || IsSelectedAll || RestoreType == RestoreType.FULL)
                        {
                            if (BackupFile.Databases.ContainsKey(db.Name))
                            {
                                selectedDatabases.Add(BackupFile.Databases[db.Name]);
                                // Only these six names are recorded as sync databases; any other
                                // selected database is returned but not added to the set.
                                if (db.Database.Name.Equals("Address Book")
                                    || db.Database.Name.Equals("Address Book - All")
                                    || db.Database.Name.Equals("Calendar")
                                    || db.Database.Name.Equals("Calendar - All")
                                    || db.Database.Name.Equals("Tasks")
                                    || db.Database.Name.Equals("Memos"))
                                {
                                    SyncDatabases.Add(db.Database.Name);
                                }
                            }
                        }
                    }
                }
            }

            return selectedDatabases;
        }

        /// <summary>
        /// Takes a delta rather than a total. Only increases can turn IsSelectedAll on: with 5
        /// databases, 1 of them read-only, reaching a count of 4 sets it true. Decreases never
        /// clear it here.
        /// </summary>
        public void SetSelectedCount(int i)
        {
            _selectedCount += i;

            if (i > 0)
            {
                if (RestoreFileDatabases != null)
                {
                    if (_selectedCount == (RestoreFileDatabases.Count - RestoreFileDatabases.ReadOnlyCount))
                    {
                        this.IsSelectedAll = true;
                    }
                }
            }

            // The selection changes the total size, so the estimate and space check are rebuilt.
            UpdateRestoreInformationText();
        }

        /// <summary>
        /// Clears the list and content and notifies at once so the view empties while the new
        /// folder is read on a worker thread.
        /// </summary>
        internal void LoadBackupFiles()
        {
            this.FileList = null;
            this.RestoreFileDatabases = null;

            this.ShowContentString = false;
            OnPropertyChanged("FileList");
            OnPropertyChanged("RestoreFileDatabases");

            CommandManager.InvalidateRequerySuggested();

            _workerLoadBackupFiles = new Task("Load Restore FileList");

            _workerLoadBackupFiles.AddOperation(new Services.Tasks.Operation(
                delegate
                {
                    // Assigned without a notification; the completion handler raises FileList once
                    // the task finishes.
                    this.FileList = _model.LoadBackupFileList(this, FilePath);
                }));

            _workerLoadBackupFiles.WhenComplete(new Services.Tasks.Operation(
                delegate
                {
                    _workerLoadBackupFiles = null;
                    OnPropertyChanged("RestoreTypeEnabled");

                    OnPropertyChanged("FileList");
                }));

            // On failure the list is left null, which keeps the restore type and the Restore
            // command disabled.
            _workerLoadBackupFiles.ExceptionDelegate = new TaskExceptionDelegate(
                delegate(Exception ex)
                    {
                        LogService.Logger.Error("Load restore files list exception", ex);
                        this.FileList = null;
                        _workerLoadBackupFiles = null;
                        OnPropertyChanged("RestoreTypeEnabled");

                        OnPropertyChanged("FileList");

                        return false;
                    });

            // With no files nothing will ever switch a file, so content is marked ready here; the
            // empty list still keeps Restore disabled.
            _workerLoadBackupFiles.WhenEnded(new Services.Tasks.Operation(
                delegate
                {
                    if (this.FileList == null || this.FileList.Count == 0)
                        this.RestoreContentReady = true;
                    // CommandManager re-queries must happen on the UI thread, so the call is
                    // marshalled through the dispatcher.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            CommandManager.InvalidateRequerySuggested();
                        }));
                }));

            _workerLoadBackupFiles.RunOnNewThread();
        }

        #region command
        /// <summary>
        /// Asks for confirmation, asks for a password when one is still needed, then closes the
        /// dialog with DialogResult true so ShowView reports a restore.
        /// </summary>
        internal void RestoreExecute()
        {
            MessageViewModel messageViewModel = new MessageViewModel();
            messageViewModel.SetTitle(CalneVio.BackupRestore.Resources.Language.BackupRestoreMessageTitle);
            messageViewModel.SetButtonText(CalneVio.BackupRestore.Resources.Language.BackupRestoreYes, CalneVio.BackupRestore.Resources.Language.BackupRestoreNo);
            if (!messageViewModel.ShowView(_view, Resources.Language.RestoreConfirmHeader,
                CalneVio.BackupRestore.Resources.Language.RestoreConfirmDes, MessageType.WARNING))
            {
                return;
            }

            if (BackupFile.Encrypted)
            {
                // A BACKUPFILE whose manifest was already unlocked through Show Content keeps that
                // password, so the user is not asked again; other encrypted file types are always
                // asked.
                if (BackupFile.FileType != global::CalneVio.Services.Device.BackupRestore.BackupFileType.BACKUPFILE || (BackupFile.FileType == global::CalneVio.Services.Device.BackupRestore.BackupFileType.BACKUPFILE && IsManifestUnavailable == true))
                {
                    RestorePasswordViewModel restorePasswordVM = new RestorePasswordViewModel(RestorePasswordType.RESTORE);
                    if (!restorePasswordVM.ShowView(_view))
                        return;
                    this.EncryptionPassword = restorePasswordVM.Password;
                }
            }

            _view.DialogResult = true;
            _view.Close();
        }

        /// <summary>
        /// Blocks restore while content loads, after a load failure, with an error notice, or with
        /// an empty file list.
        /// </summary>
        internal bool RestoreCanExecute()
        {
            if (!RestoreContentReady)
                return false;

            if (LoadingContentFailed)
                return false;

            if (RestoreInformationError)
            {
                return false;
            }

            if (FileList == null || FileList.Count == 0)
            {
                return false;
            }

            // For partial restores, a selection is required
            if (!RestoreFull && _selectedCount == 0 && !EMMC)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only when the user confirms the password dialog is the password kept and content loaded;
        /// passing true clears IsManifestUnavailable once loading succeeds.
        /// </summary>
        internal void ShowContentExecute()
        {
            RestorePasswordViewModel restorePasswordViewModel = new RestorePasswordViewModel(RestorePasswordType.SHOW_CONTENT);
            if (!restorePasswordViewModel.ShowView(_view))
                return;

            this.EncryptionPassword = restorePasswordViewModel.Password;
            this.LoadRestoreContent(true);
        }

        /// <summary>
        /// The browser opens at the fixed backup folder constant, not at the current FilePath;
        /// choosing a folder reloads its file list.
        /// </summary>
        internal void ChangeFolderExecute()
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = CalneVio.BackupRestore.Resources.Language.BackupRestoreSelectFolderDes;
            folderDialog.SelectedPath = CalneVio.Common.Constants.ConstantFolders.BackupRestore.OriginalPath;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FilePath = folderDialog.SelectedPath;
                this.LoadBackupFiles();
            }
        }

        internal void RestoreFullExecute()
        {
            this.RestoreType = RestoreType.FULL;
        }

        /// <summary>
        /// For an encrypted backup with no readable database list, switching to partial opens the
        /// password prompt at once. Otherwise content is loaded only when the type actually
        /// changes, and LoadRestoreContent returns early if the list already exists.
        /// </summary>
        internal void RestorePartialExecute()
        {
            this.LoadingContentFailed = false;

            bool autoShowContent = false;

            if (BackupFile.Databases == null && IsManifestUnavailable == true)
                autoShowContent = true;

            // Loading is started before the type changes so the loading text is in place when the
            // custom area becomes visible.
            if (RestoreType != RestoreType.PARTIAL && !autoShowContent)
                this.LoadRestoreContent(false);
            this.RestoreType = RestoreType.PARTIAL;

            if (autoShowContent)
            {
                this.StringInContentCtrl = CalneVio.BackupRestore.Resources.Language.RestoreFileEncrypted;
                this.LinkStringInContentCtrl = CalneVio.BackupRestore.Resources.Language.RestoreFileEncryptionShowContent;
                this.ShowContentExecute();
            }
        }

        /// <summary>
        /// Passes the current IsSelectedAll value to SetSelectedAll, so the list follows the
        /// checkbox.
        /// </summary>
        internal void SelectAllExecute()
        {
            if (this.RestoreFileDatabases != null && RestoreFileDatabases.Count > 0)
            {
                this.RestoreFileDatabases.SetSelectedAll(this.IsSelectedAll);
            }
        }

        internal bool SelectAllCanExecute()
        {
            return this.RestoreFileDatabases != null && RestoreFileDatabases.Count > 0;
        }
        #endregion

        /// <summary>
        /// Marks content not ready and resets the view to full restore at once on the calling
        /// thread, then does the loading on a worker thread.
        /// </summary>
        internal void SwitchFile(string fileName)
        {
            this.RestoreContentReady = false;
            if (_view != null)
            {
                this._view.RestoreFull.IsChecked = true;
            }

            _workerSwitchFile = new Task("Switch file");

            _workerSwitchFile.AddOperation(new Services.Tasks.Operation(
                delegate
                {
                    // The lock keeps a second switch from running while an earlier one is still
                    // loading.
                    lock (_switchFileLock)
                    {
                        this.SwitchFileTask(fileName);
                    }
                }));

            _workerSwitchFile.WhenComplete(new Services.Tasks.Operation(
                delegate
                {
                    _workerSwitchFile = null;
                }));

            // Any exception from the switch is shown as a corrupted file, which blocks Restore
            // through RestoreInformationError.
            _workerSwitchFile.ExceptionDelegate = new TaskExceptionDelegate(
                delegate(Exception ex)
                {
                    LogService.Logger.Error("switch file exception", ex);

                    this.RestoreInformationError = true;
                    this.RestoreInformationText = CalneVio.BackupRestore.Resources.Language.RestoreErrorCorrupted;

                    return false;
                });

            _workerSwitchFile.WhenEnded(new Services.Tasks.Operation(
                delegate
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }));
                }));

            _workerSwitchFile.RunOnNewThread();
        }

        /// <summary>
        /// Blocks until the device load has either finished or failed. WaitAny returns the lowest
        /// signalled index, so when both are set the stop event wins and nothing is loaded.
        /// </summary>
        private void SwitchFileTask(string fileName)
        {
            LoadingContentFailed = false;

            WaitHandle[] handles = new WaitHandle[2] { _eventStop, _eventLoadDevice };

            int index = WaitHandle.WaitAny(handles);
            if (index == 0)
                return; //_eventStop

            // Everything tied to the previous file is reset before the new one is opened, so a
            // failure below leaves no stale content.
            if (BackupFile != null)
            {
                BackupFile.Dispose();
                BackupFile = null;
            }
            this.RestoreInformationError = false;
            this.RestoreInformationText = null;

            this.RestoreFileDatabases = null;
            OnPropertyChanged("RestoreFileDatabases");


            this.IsManifestUnavailable = false;
            this.EMMCNotSupported = false;

            this.LinkStringInContentCtrl = null;
            this.ShowContentString = true;

            this.RestoreType = RestoreType.FULL;

            // Over Bluetooth, eMMC restore is turned off on devices with an internal SD card.
            if (_transportType == TransportType.BLUETOOTH && HasInternalSDCard)
            {
                this.EMMCNotSupported = true;
            }

            // Joins folder and name with one backslash: "C:\Backups" and "file1" give
            // "C:\Backups\file1", and a folder already ending in a backslash gets none added.
            StringBuilder fileFullPath = new StringBuilder(FilePath);
            if (!FilePath[FilePath.Length - 1].Equals('\\'))
                fileFullPath.Append(@"\");
            fileFullPath.Append(fileName);

            string backupFilePath = fileFullPath.ToString();

            try
            {
                BackupFile = BackupFileLoader.Load(backupFilePath);
                if (BackupFile.FileType == BackupFileType.BACKUPFILE)
                {
                    // For a BACKUPFILE, encryption means the database list stays unreadable until
                    // a password is given.
                    IsManifestUnavailable = BackupFile.Encrypted;
                }
            }
            catch (BackupRestoreException ex)
            {
                LogService.Logger.ErrorFormat("Failed to get the backup file error = {0} message: {1}", ex.ErrorCode, ex.Message);
                this.RestoreInformationError = true;
                this.RestoreInformationText = CalneVio.BackupRestore.Resources.Language.RestoreErrorCorrupted;
                // Content is marked ready even on failure so the UI stops waiting; the error flag
                // keeps Restore disabled.
                this.RestoreContentReady = true;
                return;
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Failed to get the backup file information.", ex);
                this.RestoreInformationError = true;
                this.RestoreInformationText = CalneVio.BackupRestore.Resources.Language.RestoreErrorCorrupted;
                this.RestoreContentReady = true;
                return;
            }

            // eMMC is pre-selected whenever it is available for this file.
            this.EMMC = EnableEMMC;

            // An encrypted file on a device without estimates shows the Show Content link instead
            // of loading; with estimates, the encrypted case falls to the else branch and
            // LoadRestoreContent is attempted.
            if (IsManifestUnavailable && !DeviceSupportsSizeAndTransferEstimates)
            {
                this.LinkStringInContentCtrl = CalneVio.BackupRestore.Resources.Language.RestoreFileEncryptionShowContent;
                this.StringInContentCtrl = CalneVio.BackupRestore.Resources.Language.RestoreFileEncrypted;
                this.RestoreContentReady = true;
            }
            else
            {
                this.LinkStringInContentCtrl = null;

                if (DeviceSupportsSizeAndTransferEstimates && !this.RestoreInformationError)
                {
                    // When sizes are always displayed, showing content is not optional since
                    // it is the only way to ensure that the device has enough space for the restore.
                    this.LoadRestoreContent(false);
                }
                else
                {
                    // Without estimates the content is loaded only when the user asks for a
                    // partial restore.
                    this.RestoreContentReady = true;
                }
            }
            OnPropertyChanged("EnableEMMC");
        }

        /// <summary>
        /// Marks the device side done so the UI stops waiting, shows the failure notice, and sets
        /// _eventStop so pending and later switch tasks return without loading.
        /// </summary>
        private void LoadDeviceDatabasesFailed()
        {
            this.DeviceDatabasesReady = true;
            this.RestoreInformationError = true;
            this.RestoreInformationText = CalneVio.BackupRestore.Resources.Language.RestoreLoadDeviceDatabaseFailed;

            _eventStop.Set();
        }

        /// <summary>
        /// Asks the model for the device; the callback reads the backup service's database list and
        /// the agent's free space, then releases waiting switch tasks. Any failure, whether
        /// reported, thrown or at the request itself, ends in LoadDeviceDatabasesFailed.
        /// </summary>
        private void LoadDeviceDatabases()
        {
            DeviceAcquireResult result = _model.AcquireDeviceRequest(
                delegate(IDevice device, object token, DeviceAcquireResult request_result)
                {
                    if (request_result != DeviceAcquireResult.OK)
                    {
                        LogService.Logger.ErrorFormat("Load content failed: result = {0}", request_result);
                        LoadDeviceDatabasesFailed();
                        return;
                    }

                    try
                    {
                        DeviceBackupRestoreEventHandler eventCallbacks = new DeviceBackupRestoreEventHandler(null);

                        IBackupRestoreDeviceService backupService = device.GetBackupRestoreService(token, eventCallbacks);

                        _deviceDatabaseList = backupService.DeviceDatabases();
                        IHandheldAgentService agentService = device.GetHandheldAgentService(token);
                        IDeviceStatus deviceStatus = agentService.GetDeviceStatus(HandheldAgentLoadType.Full);
                        DeviceFreeSpace = deviceStatus.FreeApplicationSpace;

                        // Marked ready before _eventLoadDevice is set, so a switch task released
                        // by the event already sees the device as ready.
                        this.DeviceDatabasesReady = true;

                        _eventLoadDevice.Set();
                    }
                    catch (BackupRestoreException ex)
                    {
                        LogService.Logger.ErrorFormat("Load content exception: BackupRestore detail error = {0}, message: {1}", ex.ErrorCode, ex.Message);
                        LoadDeviceDatabasesFailed();
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error("Load content exception", ex);
                        LoadDeviceDatabasesFailed();
                    }
                }
            );

            // The request can also fail before any callback runs, so its immediate result is
            // checked as well.
            if (result != DeviceAcquireResult.OK)
            {
                LogService.Logger.ErrorFormat("Load content failed: device acquire result = {0}", result);
                LoadDeviceDatabasesFailed();
            }
        }

        /// <summary>
        /// Puts up the loading text and reads the backup file on a worker thread; if the database
        /// list already exists it only marks content ready. The selection count is reset because a
        /// new list starts with nothing selected.
        /// </summary>
        private void LoadRestoreContent(bool passwordSet)
        {
            this.StringInContentCtrl = CalneVio.BackupRestore.Resources.Language.RestoreLoadContent;

            if (this.RestoreFileDatabases != null)
            {
                this.RestoreContentReady = true;
                return;
            }

            this.LinkStringInContentCtrl = null;
            this.ShowContentString = true;

            this._selectedCount = 0;

            _workerLoadRestoreContent = new Task("Loading Database form backup file");

            _workerLoadRestoreContent.AddOperation(new Services.Tasks.Operation(
                delegate
                {
                    this.LoadBackupFileInfo();
                }));

            _workerLoadRestoreContent.WhenComplete(new Services.Tasks.Operation(
                delegate
                {
                    // A successful load with a user-entered password means the manifest is now
                    // readable.
                    if (BackupFile.Encrypted == true)
                    {
                        if (passwordSet == true)
                            IsManifestUnavailable = false;
                    }

                    _workerLoadRestoreContent = null;

                    // Without the device list nothing is built, so RestoreFileDatabases stays null
                    // and a later call loads again.
                    if (_deviceDatabaseList != null)
                    {
                        this.CreateRestoreContent();
                    }

                    this.RestoreContentReady = true;

                    OnPropertyChanged("EnableEMMC");
                    OnPropertyChanged("RestoreFileDatabases");

                    // Sizes are now known, so the estimate and the space check are rebuilt.
                    this.UpdateRestoreInformationText();
                }));

            _workerLoadRestoreContent.ExceptionDelegate = new TaskExceptionDelegate(
                delegate(Exception ex)
                {
                    LogService.Logger.Error("Load restore file content exception", ex);

                    // Content is marked ready so the UI stops waiting; LoadingContentFailed set
                    // below keeps Restore disabled.
                    this.RestoreContentReady = true;

                    _workerLoadRestoreContent = null;

                    this.LoadRestoreContentFailed();
                    return false;
                });

            _workerLoadRestoreContent.WhenEnded(new Services.Tasks.Operation(
                delegate
                {
                    base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }));
                }));

            _workerLoadRestoreContent.RunOnNewThread();
        }

        /// <summary>
        /// Sets _eventStop first so a switch task blocked in WaitAny wakes and returns, then stops
        /// each worker still referenced.
        /// </summary>
        public void FinishWorker()
        {
            _eventStop.Set();
            if (_workerLoadBackupFiles != null)
            {
                Task.Stop(_workerLoadBackupFiles);
                _workerLoadBackupFiles = null;
            }

            if (_workerLoadDeviceDatabase != null)
            {
                Task.Stop(_workerLoadDeviceDatabase);
                _workerLoadDeviceDatabase = null;
            }

            if (_workerLoadRestoreContent != null)
            {
                Task.Stop(_workerLoadRestoreContent);
                _workerLoadRestoreContent = null;
            }

            if (_workerSwitchFile != null)
            {
                Task.Stop(_workerSwitchFile);
                _workerSwitchFile = null;
            }
        }

        /// <summary>
        /// Loads the backup with the current password only for the BACKUPFILE type; other file
        /// types are left as opened.
        /// </summary>
        public void LoadBackupFileInfo()
        {
            if (BackupFile == null)
                return;

            this.SyncDatabases.Clear();

            if (BackupFile != null && BackupFile.FileType == global::CalneVio.Services.Device.BackupRestore.BackupFileType.BACKUPFILE)
            {
                BackupFile.Load(EncryptionPassword);
            }
        }

        /// <summary>
        /// Replaces the loading text with the database list, matched against the device list. Every
        /// database starts unselected and IsSelectedAll false, in line with the count reset in
        /// LoadRestoreContent.
        /// </summary>
        public void CreateRestoreContent()
        {
            this.ShowContentString = false;

            if (this.BackupFile != null)
            {
                // Over Bluetooth the eMMC choice is cleared when content is built.
                if (_transportType == TransportType.BLUETOOTH)
                    this.EMMC = false;

                if (this.BackupFile.Databases != null)
                {
                    this.RestoreFileDatabases = BackupRestoreFileDatabases.GetDatabases(this.BackupFile.Databases, this);
                    this.RestoreFileDatabases.SetEnableAll(true, this._deviceDatabaseList);
                    this.RestoreFileDatabases.SetSelectedAll(false);
                    this.IsSelectedAll = false;
                }
            }
        }

        /// <summary>
        /// Keeps Restore disabled and offers the Show Content link again so the user can retry, for
        /// example with another password.
        /// </summary>
        private void LoadRestoreContentFailed()
        {
            this.LoadingContentFailed = true;
            this.LinkStringInContentCtrl = CalneVio.BackupRestore.Resources.Language.RestoreFileEncryptionShowContent;
            this.StringInContentCtrl = CalneVio.BackupRestore.Resources.Language.BackupLoadContentFailed;
        }

        /// <summary>
        /// Rebuilds the notice from scratch and resets the error first. In order it adds a
        /// read-only notice for a partial restore, then either the encrypted-estimate notice or the
        /// space check and the size and time estimate.
        /// </summary>
        private void UpdateRestoreInformationText()
        {
            this.RestoreInformationError = false;

            var informationBuilder = new StringBuilder();

            if (ShowCustomRestore && RestoreFileDatabases != null && RestoreFileDatabases.ReadOnlyCount > 0)
                informationBuilder.Append(CalneVio.BackupRestore.Resources.Language.RestoreReadOnly);

            if (DeviceSupportsSizeAndTransferEstimates && IsManifestUnavailable)
            {
                informationBuilder.Append(Language.RestoreEncryptedForEstimate);
            }
            else
            {
                // Only handheld devices are checked for space; a shortfall sets the error that
                // disables Restore.
                if (DeviceSupportsSpaceSufficientForRestoreCheck && !IsDeviceSpaceSufficientForRestore())
                {
                    this.RestoreInformationError = true;
                    informationBuilder.Append(CalneVio.BackupRestore.Resources.Language.DeviceRestoreLowCapacity);
                }

                // No estimate is shown once space has been found insufficient.
                if (!this.RestoreInformationError && DeviceSupportsSizeAndTransferEstimates)
                {
                    string estimateInfo = String.Empty;
                    ulong totalSize = 0;

                    if (this.DeviceSupportsSizeAndTransferEstimates)
                    {
                        totalSize = GetSelectedDatabaseSizeTotal();
                    }
                    if (totalSize > 0)
                    {
                        uint rate = 0;
                        ITransferRateEstimates estimates = _model.CurrentDevice.Capabilities.TransferRateEstimates;
                        if (estimates != null)
                        {
                            rate = estimates.DatabaseRestoreTransferRate;
                        }
                        if (rate > 0)
                        {
                            // Size in KB divided by the device rate, plus 15: 2,048,000 bytes is
                            // 2000 KB, and at a rate of 100 that gives 20 + 15 = 35, which is
                            // passed to FormatDuration.
                            double duration = ((double)totalSize / 1024) / rate + 15;
                            estimateInfo = string.Format(Language.RestoreTimeSpaceEstimate, FileSizeFormatter.ToFileSize(totalSize), CalneVio.Common.Utils.Time.FormatDuration(duration));
                            if (informationBuilder.Length > 0) informationBuilder.Append(" ");
                            informationBuilder.Append(estimateInfo);

                        }

                    }
                }
            }

            this.RestoreInformationText = informationBuilder.ToString();
        }

        /// <summary>
        /// Without a device list the check passes. Otherwise the available space is the free space
        /// plus the size of each device database with the same name as a selected one. For example,
        /// free 100 with Calendar 80 and Memos 50 selected and Calendar 40 on the device gives 140
        /// against 130, so it passes.
        /// </summary>
        private bool IsDeviceSpaceSufficientForRestore()
        {
            if (this._deviceDatabaseList == null)
                return true;

            ulong sizeDeviceSpace = DeviceFreeSpace;
            ulong sizeRestoreData = 0;

            // This call reloads the backup file and rebuilds SyncDatabases.
            var selectedDatabases = this.GetSelectedDatabases();
            if (selectedDatabases != null)
                selectedDatabases.ForEach(
                    delegate(IBackupDatabaseInformation db)
                    {
                        sizeRestoreData += db.Size;
                        if (_deviceDatabaseList != null && _deviceDatabaseList.ContainsKey(db.Name))
                            sizeDeviceSpace += _deviceDatabaseList[db.Name].Size;
                    });

            return sizeDeviceSpace >= sizeRestoreData;
        }

        /// <summary>
        /// Sums the sizes of the selected databases; with no backup file it returns 0, and
        /// UpdateRestoreInformationText then shows no estimate.
        /// </summary>
        private ulong GetSelectedDatabaseSizeTotal()
        {
            var selectedDatabases = this.GetSelectedDatabases();
            ulong totalSize = 0;
            selectedDatabases.ForEach(
                delegate(IBackupDatabaseInformation db)
                {
                    totalSize += db.Size;
                });
            return totalSize;
        }

        /// <summary>
        /// The transport is set before the dialog opens because switch tasks read it. Once the
        /// modal dialog closes, all workers are stopped and the view is dropped. The result stays
        /// true unless DialogResult is explicitly false.
        /// </summary>
        public bool ShowView(Window owner, TransportType transportType)
        {
            bool result = true;

            this._transportType = transportType;
            _view.Owner = owner;

            _view.RestoreFull.IsChecked = true;
            _view.ShowDialog();

            this.FinishWorker();

            if (_view.DialogResult.HasValue && _view.DialogResult == false)
            {
                result = false;
            }
            // Cleared so the next file switch starts without the Bluetooth restriction.
            EMMCNotSupported = false;
            _view = null;
            return result;
        }

        #region The per-device restore (RestoreOperation, BackupFileInfo)

        /// <summary>
        /// The restore dialog for a device tab: the tab's device and the module's backup folder.
        /// </summary>
        public RestoreOptionsViewModel(BackupRestoreViewModel backupRestoreViewModel)
            : this(new Model.BackupRestoreModel
            {
                CurrentDevice = backupRestoreViewModel.DeviceViewModel.Device,
                BackupLocationViewModel = BackupRestoreApplication.MainViewModel.BackupLocation
            })
        {
        }

        /// <summary>
        /// The backup file chosen through its BackupFileInfo (null until one is).
        /// </summary>
        public BackupFileInfo SelectedBackupFile { get; private set; }

        /// <summary>
        /// The chosen file is a device (BBOS) backup that is migrated onto the device.
        /// </summary>
        public bool LegacyBackupMigration
        {
            get { return SelectedBackupFile != null && SelectedBackupFile.LegacyBackupFile; }
        }

        public bool Customize
        {
            // A customized restore is the partial restore type.
            get { return RestorePartial; }
        }

        public bool RestoreEMMC
        {
            // Reads through EMMC, so it is false on devices without an internal SD card.
            get { return EMMC; }
        }

        public SecureString Password
        {
            // The password entered in this dialog; null when none was asked for.
            get { return EncryptionPassword; }
        }

        /// <summary>
        /// The categories of the device, as loaded for this dialog.
        /// </summary>
        public Model.DeviceCategoryList DeviceCategoryList
        {
            // Builds a new list on each read from the device databases, which are null until the
            // device load succeeds.
            get { return new Model.DeviceCategoryList(_deviceDatabaseList, null); }
        }

        /// <summary>
        /// Modal over the main window (USB); true when the user chose to restore.
        /// </summary>
        public bool ShowDialog()
        {
            // Passing USB means the Bluetooth eMMC restriction never applies on this path.
            return ShowView(Application.Current.MainWindow, TransportType.USB);
        }

        /// <summary>
        /// Makes the file the chosen one and loads it; null clears the choice.
        /// </summary>
        public void SwitchBackupFile(BackupFileInfo file)
        {
            // The choice is stored even when null, which clears it.
            SelectedBackupFile = file;
            if (file != null)
            {
                // Only the name is passed; SwitchFileTask joins it to FilePath, so the file is
                // looked up in the dialog's current folder.
                SwitchFile(System.IO.Path.GetFileName(file.FileName));
            }
        }

        public void UpdateRestoreSpaceInformation()
        {
            // Recomputes the notice, estimate and space check from the current selection and
            // device free space.
            UpdateRestoreInformationText();
        }

        #endregion
    }
}
