/*
 * Runs the backup, restore and clear-content operations for the current device, both when the user
 * chooses them from the menu and as an automatic backup when a device is acquired. The constructor
 * creates the model, the progress view model and one shared DeviceBackupRestoreEventHandler,
 * subscribes to device events, registers the settings commands, and adds the menu items and views
 * to their regions. Each operation claims the handler and loads its options. It then checks the
 * backup folder and file, and requests the device through Model.AcquireDeviceRequest. The callback
 * runs the device service, records State, Results and Exception on the handler, and calls
 * CloseProgressDialog. ProgressClose then reads the handler to pick a message, resets it, and
 * requeries the commands so the menu is enabled again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.Presentation.Commands;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Extensions;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.Messages;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using Torrora.Common.Filesystem;
using CalneVio.Services.Logging;
using Microsoft.Win32;
using Language = CalneVio.BackupRestore.Resources.Language;


namespace CalneVio.BackupRestore.ViewModel
{
    #region Main View Model
    /// <summary>
    /// View model behind the backup, restore and clear-content menu entries and views. One
    /// DeviceBackupRestoreEventHandler is shared by every operation. Its CurrentOperation acts as
    /// the busy flag: the commands are enabled only while it is Operation.NULL and the device is
    /// online.
    /// </summary>
    public class BackupRestoreMainViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor. It is used to subscribe to the device and progress
        /// events, and by AutoBackupDelegate to publish ProgressStartEvent.
        /// </summary>
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Backing field for DeviceOnline. It starts false, so the commands stay disabled until
        /// HandleDeviceOnlineUpdate sees an online current device.
        /// </summary>
        bool _deviceOnline;
        /// <summary>
        /// Created once in the constructor around Progress and passed to each
        /// GetBackupRestoreService call. The callbacks write State, Results, Exception,
        /// CurrentDevicePIN and IsDeviceSpaceInSufficient on it, and ProgressClose and
        /// HandleDeviceReboot read them back.
        /// </summary>
        private DeviceBackupRestoreEventHandler _backupRestoreHandler;
        /// <summary>
        /// Kept as a field because this menu item alone gets a Visibility binding to ShowClearMenu,
        /// with this view model as its DataContext.
        /// </summary>
        private MenuItem _clearLaunch;

        /// <summary>
        /// Holds the current device and the location, auto backup and help view models. The same
        /// instance is handed to Options, Progress, RestoreOptionsViewModel and
        /// ClearContentViewModel, so they all see the same current device.
        /// </summary>
        public BackupRestoreModel Model { get; set; }
        
        /// <summary>
        /// All three commands use OperationCanExecute as their CanExecute. Any one running
        /// operation therefore disables the other two, and disables itself as well.
        /// </summary>
        public CommandBase BackupNowCommand  { get; set; }
        public CommandBase RestoreNowCommand { get; set; }
        public CommandBase ClearContentCommand { get; set; }
        /// <summary>
        /// One progress dialog view model is reused for every operation. Each run reconfigures it
        /// with Reset and the Set* calls before showing it.
        /// </summary>
        public BackupRestoreProgressViewModel Progress { get; set; }

        /// <summary>
        /// Set only by InitializeOptions. Until a device is present it is null, so most code
        /// reaches it only after InitializeOptions has returned true.
        /// </summary>
        public BackupOptionsViewModel Options { get; set; }

        /// <summary>
        /// The backup folder setting (the model's).
        /// </summary>
        public BackupLocationViewModel BackupLocation
        {
            get { return Model.BackupLocationViewModel; }
        }

        /// <summary>
        /// Read by OperationCanExecute. It changes only through HandleDeviceOnlineUpdate.
        /// </summary>
        public bool DeviceOnline
        {
            get
            {
                return _deviceOnline;
            }

            private set
            {
                _deviceOnline = value;
                
                // Invalidate the query manager so it will update the state of the install
                // command.
                CommandManager.InvalidateRequerySuggested();
            }
        }


        /// <summary>
        /// Each read of this getter goes through InitializeOptions. That can create Options, and it
        /// also reverts unsaved edits in the options sheet. A binding refresh after
        /// CurrentDeviceChangedEventHandler, RefreshAtMidnight or a finished backup therefore has
        /// that side effect too. It returns null when there is no device.
        /// </summary>
        public DateTime? LastBackupTime
        {
            get
            {
                DateTime? retTime = null;
                if (Model.CurrentDevice != null)
                {
                    if (InitializeOptions())
                    {
                        retTime = Options.GetBackupLastTime();
                    }
                }
                return retTime;
            }
        }


        /// <summary>
        /// Collapsed with no current device and Visible otherwise. CurrentDeviceChangedEventHandler
        /// raises its change notification, because nothing else would update the binding.
        /// </summary>
        public Visibility ShowLastBackupTime
        {
            get
            {
                if (Model.CurrentDevice == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Bound to _clearLaunch's Visibility in the constructor. It is re-raised in
        /// CurrentDeviceChangedEventHandler so the menu entry follows the device class.
        /// </summary>
        public Visibility ShowClearMenu
        {
            get
            {
                // The clear menu is hidden only for tablets. It stays visible when there is no
                // device.
                if (Model.CurrentDevice == null || (Model.CurrentDevice.DeviceClass != DeviceClassType.TABLET))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BackupRestoreMainViewModel()
        {
            // Both resource cultures are set before any Language string is read, so the menu
            // headers created below use the UI culture of the constructing thread.
            Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Common.Resources.Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // The model must exist before AutoBackupDelegate is registered with it and before
            // Progress and the settings view models are attached to it.
            Model = new BackupRestoreModel();
            Model.RegisterDeviceDelegate(AutoBackupDelegate);

            // Get the event aggregator
            _eventAggregator = DesktopApplication.Resolver.Resolve<IEventAggregator>();

            // Set up an event coming from the Device Manager when the current device is changed.
            _eventAggregator.GetEvent<CurrentDeviceChangeEvent>().Subscribe(CurrentDeviceChangedEventHandler, ThreadOption.UIThread);

            // Set up an event coming from the Device Manager when device attributes change.
            _eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributeChangedEventHandler, ThreadOption.UIThread);

            // Subscribed on the UI thread. AutoBackupDelegate publishes this event so the progress
            // dialog opens on the UI thread.
            _eventAggregator.GetEvent<ProgressStartEvent>().Subscribe(ProgressStartEventHandler, ThreadOption.UIThread);

            // arg is unboxed to ResetToDefaultSection. Only the backup folder and the auto backup
            // warning sections are handled here, and any other section does nothing in this view
            // model.
            InternalCommands.ResetToDefaultSettings.RegisterCommand(new CommandBase(arg =>
                {
                    if ((ResetToDefaultSection) arg == ResetToDefaultSection.ApplicationBackupFolder)
                    {
                        BackupRestoreApplication.BackupRestoreConfig.LoadApplicationSettings();
                    }
                    else if ((ResetToDefaultSection) arg == ResetToDefaultSection.MessageWarningAutoBackup)
                    {
                        BackupRestoreApplication.BackupRestoreConfig.LoadMessageSettings();
                    }
                }));

            // The Save and Cancel pairs below either persist the pending settings or revert them
            // to the stored values. The location, the device options and the auto backup settings
            // each have their own pair.
            InternalCommands.SaveDefaultSettings.RegisterCommand(new CommandBase(arg =>
                                                                                     {
                                                                                        BackupRestoreApplication.BackupRestoreConfig.SaveBackupLocation();
                                                                                     }));
            
            InternalCommands.CancelDefaultSettings.RegisterCommand(new CommandBase(arg =>
                                                                                       {
                                                                                           BackupRestoreApplication.BackupRestoreConfig.RevertBackupLocation();
                                                                                       }));

            // Saves the device settings first and the auto backup settings second. The Cancel
            // command reverts only the device settings.
            InternalCommands.SaveDeviceOptions.RegisterCommand(
            new CommandBase(arg =>
                                {
                                    BackupRestoreApplication.BackupRestoreConfig.SaveSettings();
                                    BackupRestoreApplication.BackupRestoreConfig.SaveAutoBackup();
                                }));
            InternalCommands.CancelDeviceOptions.RegisterCommand(
            new CommandBase(arg =>
                                {
                                    BackupRestoreApplication.BackupRestoreConfig.RevertSettings();
                                }));
            // Only raises the LastBackupTime notification, so bound views read it again through
            // its getter.
            InternalCommands.RefreshAtMidnight.RegisterCommand(new CommandBase(arg =>
                                                                                   {
                                                                                       OnPropertyChanged("LastBackupTime");
                                                                                   }));

            // Stays null until a device is present. InitializeOptions creates it.
            Options = null; // On demand. It is to check if device is null or not.
            // The dialog's cancel button calls CancelExecute. Progress has to exist before the
            // next line, because the handler is constructed with it.
            Progress = new BackupRestoreProgressViewModel(() => { CancelExecute(); },Model);

            _backupRestoreHandler = new DeviceBackupRestoreEventHandler(Progress);
            BackupNowCommand = new CommandBase(p => BackupNowExecute(), p => OperationCanExecute());
            RestoreNowCommand = new CommandBase(p => RestoreNowExecute(), p => OperationCanExecute());
            ClearContentCommand = new CommandBase(p => ClearContentExecute(), p => OperationCanExecute());

            // Create the model that will be used for the backup settings screen
            Model.BackupLocationViewModel = new BackupLocationViewModel(null);
            Model.AutoBackupViewModel = new AutoBackupViewModel();
            Model.BackupHelpViewModel = new BackupHelpViewModel();
            
            // Created separately from the other menu items so that its Visibility binding can be
            // set up before it is added to the region.
            _clearLaunch = CreateMenuItem(Language.MenuClearContent, ClearContentCommand);
            _clearLaunch.DataContext = this;
            var binding = new Binding();
            binding.Path = new System.Windows.PropertyPath("ShowClearMenu");
            _clearLaunch.SetBinding(UIElement.VisibilityProperty, binding);

            // Register Views with the Regions
            var regionManager = DesktopApplication.Resolver.Resolve<IRegionManager>();
            try
            {
                var menuScope = "DeviceMenu";
                // The numbers are ordering indexes within the DeviceMenu region. A failure here is
                // logged, and construction continues without the menu entries.
                regionManager.Regions[menuScope].Add(new Separator(), 30);
                regionManager.Regions[menuScope].Add(CreateMenuItem(Language.MenuBackup, BackupNowCommand), 31);
                regionManager.Regions[menuScope].Add(CreateMenuItem(Language.MenuRestoreFromBackup, RestoreNowCommand), 33);
                regionManager.Regions[menuScope].Add(_clearLaunch, 34);

                // The views are registered as factories, so each one is built when its region
                // first needs it. The backup and last-backup views get this view model, and the
                // others get their own view model from Model.
                regionManager.RegisterViewWithRegion("BackupNow", () => new CalneVio.BackupRestore.View.BackupNowView(this));
                regionManager.RegisterViewWithRegion("LastBackupTime", () => new CalneVio.BackupRestore.View.LastBackupView(this));
                regionManager.RegisterViewWithRegion("BackupLocation", () => new CalneVio.BackupRestore.View.BackupLocationView(Model.BackupLocationViewModel));
                regionManager.RegisterViewWithRegion("AutoBackup", () => new CalneVio.BackupRestore.View.AutoBackupView(Model.AutoBackupViewModel));
                regionManager.RegisterViewWithRegion("BackupHelp", () => new CalneVio.BackupRestore.View.BackupHelpView(Model.BackupHelpViewModel));
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Problem during CAG region registration", e);
            }
        }

        /// <summary>
        /// Sets only Header and Command. A WPF MenuItem then follows the command's CanExecute, so
        /// these entries grey out whenever OperationCanExecute is false.
        /// </summary>
        private MenuItem CreateMenuItem(string text, ICommand cmd)
        {
            return new MenuItem()
            {
                Header = text,
                Command = cmd
            };
        }

        #endregion

        #region Device Events

        /// <summary>
        /// Initialize Options
        /// </summary>
        /// <returns>true/false</returns>
        public bool InitializeOptions()
        {
            // Options is created lazily and only when a device is present. Callers must check the
            // return value, because Options stays null without a device.
            if (Options == null)
            {
                // Create the new Backup and Restore options model if a device is attached
                if (Model.CurrentDevice != null)
                {
                    // Options is created once and kept after that. Later device changes reuse this
                    // instance, which sees the new device through the shared Model.
                    Options = new BackupOptionsViewModel(Model);
                }
                else
                {
                    LogService.Logger.Info("InitializeOptions failed - the Model's current device is null.");
                    return false;
                }

            }
            // Discards any unsaved edits in the options sheet so each use starts from the stored
            // settings.
            Options.SheetViewModel.RevertSettings();
            // A true result guarantees that Options is not null.
            return true;
        }

        /// <summary>
        /// Called from CurrentDeviceChangedEventHandler and from ONLINE attribute changes, both of
        /// which are subscribed on the UI thread.
        /// </summary>
        internal void HandleDeviceOnlineUpdate()
        {
            // A missing device counts as offline.
            bool isRefresh = (Model.CurrentDevice != null) ? Model.CurrentDevice.IsOnline : false;
            if (DeviceOnline == isRefresh)
            {
                return;
            }

            // The DeviceOnline setter requeries commands, so it is called only when the value
            // actually changes.
            DeviceOnline = isRefresh; // DESK-4345 - Always update UI to enable/disable when device goes on/offline
        }

        /// <summary>
        /// Handles device changes from the Device Manager. The property getters and
        /// HandleDeviceOnlineUpdate treat a null newDevice as no device.
        /// </summary>
        internal void CurrentDeviceChangedEventHandler(IDevice newDevice)
        {
            // The device is stored before the settings are loaded and before notifications are
            // raised, because the getters read Model.CurrentDevice.
            Model.CurrentDevice = newDevice;

            // When the device state change, read the new device state
            BackupRestoreApplication.BackupRestoreConfig.LoadSettingsByDevice(Model.CurrentDevice);

            HandleDeviceOnlineUpdate();
            // Raising LastBackupTime makes the binding call its getter, which can create Options
            // for the new device at this point.
            OnPropertyChanged("LastBackupTime");
            OnPropertyChanged("ShowLastBackupTime");
            OnPropertyChanged("ShowClearMenu");
            
        }

        /// <summary>
        /// Only an ONLINE change of the current device reaches HandleDeviceOnlineUpdate. Any other
        /// attribute, or a change on another device, is ignored.
        /// </summary>
        internal void DeviceAttributeChangedEventHandler(IDeviceAttributeChangedEventData attributeChange)
        {
            // Attribute changes from devices other than the current one are ignored.
            if (!attributeChange.Device.Equals(Model.CurrentDevice))
            {
                return;
            }

            if (attributeChange.ChangedAttribute != DeviceAttributeChangeItem.ONLINE)
            {
                // If the changed attribute is not the online state, we have no interest
                return;
            }

            HandleDeviceOnlineUpdate();
        }

        /// <summary>
        /// Returns true only when the name is not empty, a FolderPath can be built from it, and
        /// that folder reports write access. Each failure shows its own modal error, so callers
        /// just reset and return.
        /// </summary>
        private bool CheckBackupFolder(string folderName)
        {
            if (String.IsNullOrEmpty(folderName))
            {
                MessageViewModel messageViewModel = new MessageViewModel();
                messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                messageViewModel.HideCancelButton();
                messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDataHeader, Language.BackupFilenameError, MessageType.ERROR);
                return false;
            }

            FolderPath backupFolder;
            try
            {
                // Both the constructor and HasWriteAccess can throw, which is why the catch below
                // exists. Access denied and an exception get different dialogs: the
                // folder-specific text for the first and the generic fatal error for the second.
                backupFolder = new FolderPath(folderName);
                if (!backupFolder.HasWriteAccess())
                {
                    // The folder name fills the {0} slot of the access-denied text.
                    string noWriterText = String.Format(Language.BackupFileAccessDenied, folderName);
                    MessageViewModel messageViewModel = new MessageViewModel();
                    messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                    messageViewModel.HideCancelButton();
                    messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDataHeader, noWriterText, MessageType.ERROR);
                    return false;
                }
            }
            catch (Exception exception)
            {
                LogService.Logger.Error("CheckBackupFolder exception",exception);
                MessageViewModel messageViewModel = new MessageViewModel();
                messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                messageViewModel.HideCancelButton();
                messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDesHeader, Language.WizardBackupFatalError, MessageType.ERROR);
                // This path resets the handler and reverts Options itself. The callers then reset
                // and revert again, which leaves the same result.
                _backupRestoreHandler.Reset();
                
                // Options may still be null here if CheckBackupFolder runs before
                // InitializeOptions has succeeded.
                Options.RevertSettings();
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns false for an empty name, when the user declines to overwrite, or when the old
        /// file cannot be removed. Each case shows its own dialog.
        /// </summary>
        private bool CheckBackupFile(string backupFileName)
        {
            if (String.IsNullOrEmpty(backupFileName))
            {
                MessageViewModel messageViewModel = new MessageViewModel();
                messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                messageViewModel.HideCancelButton();
                messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDataHeader, Language.BackupFilenameError, MessageType.ERROR);
                return false;
            }

            // An existing file is overwritten only after the user confirms. If the old file cannot
            // be deleted, the backup is aborted.
            if (File.Exists(backupFileName))
            {
                // The warning text is built from the backup folder and Options.FileName, not from
                // backupFileName. The clear flow passes a name from ClearContentViewModel, but
                // this message still shows the Options file name.
                string existedText = String.Format(Language.BackupFileExisted, Model.BackupLocationViewModel.BackupFilePath, Options.FileName);
                MessageViewModel messageViewModel = new MessageViewModel();
                messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                messageViewModel.SetButtonText(Language.BackupRestoreYes, Language.BackupRestoreNo);
                // ShowView returns false when the user answers No, and the existing file is then
                // left untouched.
                if (!messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDesHeader, existedText, MessageType.WARNING))
                {
                    return false;
                }

                // delete existed file in backup folder
                if (!DeleteFile(backupFileName))
                {
                    LogService.Logger.ErrorFormat("Can't delete the existed backup file ({0}).", backupFileName);
                    String deleteErrorText = String.Format(Language.BackupErrorDeleteFile, backupFileName);
                    messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                    messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                    // Hide cancel button since it is not able to cancel the warning
                    messageViewModel.HideCancelButton();
                    messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDesHeader, deleteErrorText, MessageType.ERROR);
                    return false;
                }
            }

            return true;
        }

        private bool DeleteFile(string fileName)
        {
            bool isDeleted = false;
            LogService.Logger.InfoFormat("Delete the backup file ({0}).", fileName);
            // A file that is already gone counts as deleted. Delete failures are logged and
            // reported through the return value, never thrown.
            if (File.Exists(fileName))
            {
                try
                {
                    // The outcome is reported only through the return value. CheckBackupFile turns
                    // false into an error dialog, and the exception handlers ignore it.
                    File.Delete(fileName);
                    isDeleted = true;
                }
                catch (Exception exception)
                {
                    LogService.Logger.Error("Can't delete the backup file.", exception);
                }
            }
            else
            {
                isDeleted = true;
            }
            return isDeleted;
        }

        /// <summary>
        /// This is the auto backup callback. It is run when the connected device is requested.
        /// </summary>
        internal void AutoBackupDelegate(IDevice device, object token, DeviceAcquireResult result)
        {
            LogService.Logger.Info("Run Auto Backup delegate.");

            // Preset please work in UI thread since backup is not in the UI thread.
            bool autoBackup = false;
            // When the device is on Bluetooth and has an internal SD card, the media card is
            // excluded from the backup even if Options.Memory asks for it.
            bool forceNoMemory = false;
            // The three locals above are set inside the UI-thread lambda and read after Invoke
            // returns. Any early return inside leaves backupFileName null, which skips the
            // background backup below.
            String backupFileName = null;

            // Runs on the device acquisition thread. The options and dialog work is marshalled to
            // the UI thread with a blocking Invoke, and the backup itself then runs here, off the
            // UI thread.
            Model.CurrentDevice = device;

            // The Invoke call is synchronous, so this thread waits for the option checks and
            // dialogs to finish before it tests autoBackup and backupFileName.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // With auto backup disabled, nothing runs and the handler is never claimed, so the
                // commands stay as they were.
                if (Model.AutoBackupViewModel.AutoBackupEnabled)
                {
                    if (!InitializeOptions())
                    {
                        LogService.Logger.Info("AutoBackupDelegate - InitializeOptions failed, stop auto backup checkup.");
                        return;
                    }
                    // OPTIONS is set before LoadOptions, so the saved settings are loaded before
                    // the skip, encryption and selection checks below.
                    Options.SetState(BackupOptionsState.OPTIONS);
                    Options.LoadOptions();
                    LogService.Logger.Info("Check if need to run auto Backup.");
                    // A missing value means no backup has been recorded for this device, and a
                    // backup is started at once.
                    DateTime? lastDateTime = Options.GetBackupLastTime();
                    if (!lastDateTime.HasValue)
                    {
                        // there is not the value in the registry that means that it is never backup before.
                        LogService.Logger.Info("Never backup, need to run auto Backup.");
                        autoBackup = true;
                    }
                    else
                    {
                        // Maps the frequency to a number of days. The default is 7, MONTHLY gives
                        // 30, BIWEEKLY 14 and DAILY 1, and any other value keeps 7. The second
                        // test is a separate if, but one frequency can match only one of them, so
                        // the result is the same. Example: BIWEEKLY with a last backup ten days
                        // ago is due in four more days.
                        int frequency = Model.AutoBackupViewModel.AutoBackupFreq;
                        long days = 7;

                        if (frequency == (int)FrequencyType.MONTHLY)
                        {
                            days = 30;
                        }

                        if (frequency == (int)FrequencyType.BIWEEKLY)
                        {
                            days = 14;
                        }
                        else if (frequency == (int)FrequencyType.DAILY)
                        {
                            days = 1;
                        }
                        DateTime autoBackupDateTime = ((DateTime)lastDateTime).AddDays(days);
                        // Uses >=, so a backup that is exactly due runs now. DateTime.Now is local
                        // time, the same kind of value that SaveBackupLastTime stores.
                        if (DateTime.Now >= autoBackupDateTime)
                        {
                            LogService.Logger.Info("Need to run auto Backup.");
                            LogService.Logger.Info("Run Auto Backup delegate.");
                            autoBackup = true;
                        }
                    }
                    if (autoBackup)
                    {
                        LogService.Logger.Info("Auto Backup starting.");
                        // The handler is claimed as a BACKUP here, before any dialog. This
                        // disables the commands while the auto backup is configured and running.
                        Options.SetState(BackupOptionsState.AUTOBACKUP);
                        _backupRestoreHandler.Reset();
                        _backupRestoreHandler.CurrentOperation = Operation.BACKUP;

                        // Example: a Bluetooth device with an internal SD card and Memory on gives
                        // forceNoMemory true, and the backup calls below then get false for the
                        // memory flag.
                        if (Model.CurrentDevice != null 
                            && Model.CurrentDevice.DefaultTransport == TransportType.BLUETOOTH
                            && Model.HasInternalSDCard
                            && Options.Memory)
                        {
                            forceNoMemory = true;
                        }
                        
                        // The options dialog is shown when skipping is turned off, when encryption
                        // needs a password, or when a custom backup has an empty selection.
                        // Otherwise the backup runs with the saved options, with at most a
                        // one-time warning about memory over Bluetooth.
                        if (!Options.SkipAuto || Options.Encryption ||
                            (Options.BackupCustom &&(Options.SheetViewModel.BackupListViewModel.SelectedSet != null && Options.SheetViewModel.BackupListViewModel.SelectedSet.Count == 0)))
                        {
                            // The acquired device and token are passed so the options dialog can
                            // load the device databases through this acquisition. The manual path
                            // passes null for both.
                            if (!ShowBackupOptions(Model.CurrentDevice.DefaultTransport, device, token))
                            {
                                _backupRestoreHandler.Reset();
                                return;
                            }
                        }
                        else
                        {
                            // The Bluetooth memory warning appears only when it has not been
                            // turned off earlier. Ticking its checkbox stores that choice through
                            // SaveNoWarningForMemory.
                            if (forceNoMemory && !Options.GetNoWarningForMemory())
                            {
                                MessageViewModel warningVm = new MessageViewModel();
                                warningVm.SetTitle(Language.BackupRestoreMessageTitle);
                                warningVm.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                                warningVm.HideCancelButton();
                                warningVm.CheckBox = true;
                                warningVm.ShowView(Application.Current.MainWindow, Language.BackupWarningDesHeader, Language.BackupOptionNoMemoryByBT, MessageType.WARNING);
                                if (warningVm.NotShowAgain)
                                {
                                    Options.SaveNoWarningForMemory();
                                }
                            }
                        }

                        // The folder and file are checked after the options dialog, so any
                        // location or name the user changed there is the one validated.
                        if (!CheckBackupFolder(Model.BackupLocationViewModel.BackupFilePath))
                        {
                            _backupRestoreHandler.Reset();
                            Options.RevertSettings();
                            return;
                        }
                        backupFileName = Options.GetBackupFileName();
                        if (!CheckBackupFile(backupFileName))
                        {
                            _backupRestoreHandler.Reset();
                            Options.RevertSettings();
                            return;
                        }
                        
                        // The progress texts are set before publishing, because
                        // ProgressStartEventHandler only shows the view and does not configure it.
                        Progress.Reset();
                        Progress.SetTitle(Operation.BACKUP);
                        Progress.SetDescriptionHeader(Language.ProgressDesHeaderBackup);
                        Progress.SetDescription(Language.ProgressDesContentBackup);
                        Progress.SetOperationLocation(backupFileName);
                        Progress.SetOperationPrefix(Language.ProgressOperationBackup);
                        Progress.SetOperationDescription(Language.ProgressOperationDesBackup);
                        Progress.SetButton(Language.ProgressBackupRestart);

                        // ProgressStartEventHandler shows the dialog only while an operation is
                        // set and its state is still NULL.
                        ProgressStartEvent progressEvt = _eventAggregator.GetEvent<ProgressStartEvent>();
                        progressEvt.Publish(Progress);
                    }
                }
            }));

            // Auto Backup, start backup in background.
            if (autoBackup && backupFileName != null && Options != null)
            {
                LogService.Logger.Info("All configuratino for auto Backup is done, start backing up.");
                DateTime backupDateTime = DateTime.Now;
                IBackupRestoreResults results = null;
                // The PIN is recorded so HandleDeviceReboot can tell whether the attached device
                // is the one this operation ran on.
                _backupRestoreHandler.CurrentDevicePIN = Model.CurrentDevice.PIN;
                // The service receives the shared handler, so the handler's CANCEL state is
                // visible to the running transfer.
                var backup = device.GetBackupRestoreService(token, _backupRestoreHandler);
                try
                {
                    // A full backup uses the whole-device calls. Otherwise the device's database
                    // list is filtered by the custom selection or the quick sync set. If neither
                    // is chosen the selection stays null, nothing is written, and results stays
                    // null.
                    if (Options.BackupFull)
                    {
                        if (Options.Encryption)
                        {
                            results = backup.EncryptedBackupDevice(!forceNoMemory && Options.Memory, backupFileName, Options.EncryptionPassword);
                        }
                        else
                        {
                            results = backup.BackupDevice(!forceNoMemory && Options.Memory, backupFileName);
                        }
                    }
                    else
                    {
                        IDeviceDatabaseList databaseList = backup.DeviceDatabases();
                        List<IDeviceDatabaseInformation> selectedDatabases = null;

                        if (Options.BackupCustom)
                        {
                            selectedDatabases = Options.GetSelectedDatabaseNames(databaseList, false);
                        }
                        else if (Options.BackupQuick)
                        {
                            selectedDatabases = Options.GetQuickSyncDatabaseNames(databaseList);
                        }
                        // Auto backup skips an empty selection. The manual path passes an empty
                        // list through to the service.
                        if (selectedDatabases != null && selectedDatabases.Count > 0)
                        {
                            if (Options.Encryption)
                            {
                                results = backup.EncryptedBackupDevice(selectedDatabases, !forceNoMemory && Options.Memory, backupFileName, Options.EncryptionPassword);
                            
                            }
                            else
                            {
                                results = backup.BackupDevice(selectedDatabases, !forceNoMemory && Options.Memory, backupFileName);
                            }
                        }
                        else
                        {
                            LogService.Logger.Info("No content is selected for AutoBackup.");
                        }
                    }

                    // Update the last backup time. Should always update the last
                    // backup time. User can cancel but still can have partial 
                    // backup since the database backup is sequentially. Should always
                    // update the last backup time.
                    LogService.Logger.Info("Auto Backup is finish, set the last backup time.");
                    // backupDateTime was taken before the backup started, so the stored time is
                    // when the backup began, not when it ended.
                    Options.SaveBackupLastTime(backupDateTime);
                    OnPropertyChanged("LastBackupTime");

                    LogService.Logger.Info("Auto Backup is finished.");
                    // State and Results are set before any close, because ProgressClose uses them
                    // to choose between a partial-error warning, an error and no message.
                    _backupRestoreHandler.State = OperationState.DONE;
                    _backupRestoreHandler.Results = results;
                    Progress.EnableCloseButton(true);
                    // Example: with nothing selected, results is null, so control goes to the else
                    // branch. ProgressClose then sees DONE with no Results and shows no message.
                    if (results != null && !results.HasErrors)
                    {
                        LogService.Logger.Info("Auto Backup is finish, no error.");
                        // The per-operation auto-close setting decides whether the dialog closes
                        // at once. Otherwise it switches to its completed state, and the user's
                        // close button goes through CancelExecute with DONE, which closes it.
                        if (Options.GetAutoClose(_backupRestoreHandler.CurrentOperation))
                        {
                            LogService.Logger.Info("Close auto Backup progress dialog.");
                            CloseProgressDialog();
                        }
                        else
                        {
                            LogService.Logger.Info("Reset auto Backup progress dialog.");
                            Progress.SetAutoCloseCheckboxText(Language.ProgressCheckboxAutoCloseBackup);
                            Progress.SetDescriptionHeader(Language.ProgressDesHeaderCompleteBackup);
                            Progress.SetDescription(Language.ProgressDesContentCompleteBackup,Language.ProgressDesContentCompleteDiconnectDevice);
                            Progress.SetState(BackupRestoreProgressState.DONE);

                        }
                    }
                    else
                    {
                        LogService.Logger.Info("Auto Backup is finish, has errors.");
                        // Errors are shown by ProgressClose, which displays the partial-error
                        // details from the handler's Results.
                        CloseProgressDialog();
                    }
                }
                catch (BackupRestoreException e)
                {
                    LogService.Logger.ErrorFormat("Backup exception: BackupRestore detail error = {0} message: {1}",
                                    e.ErrorCode, e.Message);

                    // A cancel or a pending device reboot is not reported as an error. Only other
                    // failures set EXCEPTION and keep the exception for the error message.
                    if (_backupRestoreHandler.State != OperationState.CANCEL &&
                        e.ErrorCode != BackupRestoreErrorCode.DEVICE_REBOOT_REQUIRED)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                        _backupRestoreHandler.Exception = e;
                    }
                    // A failed or cancelled backup leaves no partial archive behind.
                    DeleteFile(backupFileName);
                    CloseProgressDialog();
                }
                catch (Exception e)
                {
                    // A non-BackupRestoreException stores no Exception on the handler.
                    // ProgressClose then skips its error-code switch and shows the operation's
                    // generic text.
                    LogService.Logger.Error("Backup exception",e);
                    if (_backupRestoreHandler.State != OperationState.CANCEL)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                    }
                    DeleteFile(backupFileName);
                    CloseProgressDialog();
                }
                finally
                {
                    // Options is reloaded from saved settings after every run, so temporary
                    // choices such as the encryption password are not kept.
                    Options.RevertSettings();
                }
            }
        }


        /// <summary>
        /// Closes the progress dialog and reports the outcome. It must run on the UI thread, which
        /// CloseProgressDialog handles. Its last step always resets the handler and requeries
        /// commands, which re-enables the menu.
        /// </summary>
        private void ProgressClose()
        {
            // Runs on the UI thread through CloseProgressDialog. Every branch below except the
            // reboot wait ends with the handler Reset.
            if (Progress != null)
            {
                if (Progress.AutoClose)
                {
                    // Remembers the auto-close checkbox separately for each operation.
                    Options.SaveAutoClose(true, _backupRestoreHandler.CurrentOperation);
                }
                // While a reboot is pending, the dialog stays open until the device is detached
                // (see HandleDeviceReboot).
                if (!Progress.DeviceReboot)
                {
                    // Only the restore callback sets BackupRestoreService in this class. For
                    // backup and clear it is null here, and nothing is disposed.
                    if (Progress.BackupRestoreService != null)
                    {
                        Progress.BackupRestoreService.Dispose();
                        Progress.BackupRestoreService = null;
                    }
                    Progress.Reset();
                    Progress.CloseView();
                    
                    // A cancelled operation closes silently.
                    if (_backupRestoreHandler.State != OperationState.CANCEL)
                    {
                        // A finished operation with partial errors shows a warning listing the
                        // failed databases. CLEAR matches neither the BACKUP nor the RESTORE
                        // branch, so a clear with partial errors shows no dialog here.
                        if (_backupRestoreHandler.State == OperationState.DONE &&
                            _backupRestoreHandler.Results != null && _backupRestoreHandler.Results.HasErrors)
                        {

                            MessageViewModel messageViewModel = new MessageViewModel();
                            messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                            messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                            messageViewModel.HideCancelButton();
                            messageViewModel.HasDetailsInfo = true;
                            messageViewModel.ErrorDatabases = new BackupRestoreErrors(_backupRestoreHandler.Results);
                            if (_backupRestoreHandler.CurrentOperation == Operation.BACKUP)
                            {
                                messageViewModel.ShowView(GetParentWindow(), Language.BackupPartialErrorDesHeader, Language.BackupPartialErrorDesContent, MessageType.WARNING);
                            }
                            else if (_backupRestoreHandler.CurrentOperation == Operation.RESTORE)
                            {
                                messageViewModel.ShowView(GetParentWindow(), Language.RestorePartialErrorDesHeader, Language.RestorePartialErrorDesContent, MessageType.WARNING);
                            }
                        }
                        else if (_backupRestoreHandler.State == OperationState.EXCEPTION)
                        {
                            // The generic texts are chosen by operation first: BACKUP, RESTORE,
                            // and anything else (CLEAR) gets the clear texts. The switch below may
                            // then replace them.
                            String desHeader;
                            String desContent;
                            if (_backupRestoreHandler.CurrentOperation == Operation.BACKUP)
                            {
                                desHeader = Language.BackupErrorDesHeader;
                                desContent = Language.BackupErrorDesContent;
                            }
                            else if (_backupRestoreHandler.CurrentOperation == Operation.RESTORE)
                            {
                                desHeader = Language.RestoreErrorDesHeader;
                                desContent = Language.RestoreErrorDesContent;
                            }
                            else
                            {
                                desHeader = Language.ClearErrorDesHeader;
                                desContent = Language.ClearErrorDesContent;
                            }
                            MessageViewModel messageViewModel = new MessageViewModel();
                            messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                            messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                            messageViewModel.HideCancelButton();
                            // Exception is null after a general exception or a failed acquisition.
                            // In those cases the generic texts chosen above are shown.
                            if (_backupRestoreHandler.Exception != null)
                            {
                                // Error codes not listed here keep the generic text for the
                                // operation.
                                switch (_backupRestoreHandler.Exception.ErrorCode)
                                {
                                    case BackupRestoreErrorCode.DATABASE_NO_RECORD:
                                    case BackupRestoreErrorCode.DATABASE_CREATE_ERROR:
                                    case BackupRestoreErrorCode.INTERNAL_ERROR:
                                        break;
                                    case BackupRestoreErrorCode.OUT_OF_SPACE:
                                        desContent = Language.BackupNoSpace;
                                        break;
                                    case BackupRestoreErrorCode.MEDIA_CARD_ERROR:
                                         desContent = Language.BackupMediaCardCommunicationError;
                                        break;
                                    case BackupRestoreErrorCode.MEDIA_CARD_INVALID_OPERATION_ON_WRITE:
                                        desContent = Language.BackupeMMCFailed;
                                        break;
                                    case BackupRestoreErrorCode.MEDIA_CARD_INVALID_OPERATION_ON_READ:
                                        desContent = Language.BackupeMMCFailed;
                                        break;
                                    case BackupRestoreErrorCode.MEDIA_CARD_NOT_PRESENT:
                                        desContent = Language.eMMCNotAvaible;
                                        break;
                                    case BackupRestoreErrorCode.USB_TRANSPORT_NOT_SUPPORT:
                                        desContent = Language.eMMCInMtpMode;
                                        break;
                                    case BackupRestoreErrorCode.MEDIA_CARD_NOT_EMPTY:
                                        desContent = Language.RestoreeMMCFull;
                                        break;
                                    case BackupRestoreErrorCode.VERSION_MISMATCH:
                                        if (Model.CurrentDevice != null && Model.CurrentDevice.DeviceClass == DeviceClassType.TABLET)
                                        {
                                            desHeader = Language.RestoreErrorOsUpdateRequiredHeaderTablet;
                                            desContent = Language.RestoreErrorOsUpdateRequiredTablet;
                                        }
                                        else
                                        {
                                            desHeader = Language.RestoreErrorOsUpdateRequiredHeader;
                                            desContent = Language.RestoreErrorOsUpdateRequired;
                                        }
                                        break;
                                    case BackupRestoreErrorCode.ARCHIVE_NOT_EXISTED:
                                        desContent = Language.RestoreErrorCorrupted;
                                        break;
                                    case BackupRestoreErrorCode.DECRYPTION_FAILURE:
                                        desHeader = Language.RestoreFileCorruptedHeader;
                                        desContent = Language.RestoreFileCorrupted;
                                        break;
                                    case BackupRestoreErrorCode.CROSS_DEVICE_NOT_ALLOWED:
                                        // The header and text pairs are the reverse of the
                                        // operation names: a BACKUP gets the restore texts and a
                                        // RESTORE gets the backup texts.
                                        if (_backupRestoreHandler.CurrentOperation == Operation.BACKUP)
                                        {
                                            desHeader = Language.RestoreFileCorruptedHeader;
                                            desContent = Language.RestoreNeedBBID;
                                        }
                                        else if (_backupRestoreHandler.CurrentOperation == Operation.RESTORE)
                                        {
                                            desHeader = Language.BackupNeedBBIDHeader;
                                            desContent = Language.BackupNeedBBID;
                                        }
                                        break;
                                }
                            }
                            // Set only by the restore space check. It replaces the content text
                            // with the low-capacity message and keeps the header chosen above.
                            if (_backupRestoreHandler.IsDeviceSpaceInSufficient)
                            {
                                messageViewModel.ShowView(GetParentWindow(), desHeader, Language.DeviceSwitchTargetDeviceLowCapacity, MessageType.ERROR);
                            }
                            else
                            {
                                messageViewModel.ShowView(GetParentWindow(), desHeader, desContent, MessageType.ERROR);
                            }
                        }
                    }
                }
                else
                {
                    // When the same device is still attached, the user is asked to disconnect it
                    // and the dialog stays open with its close button enabled. The early return
                    // skips the Reset below, so the commands stay disabled until a later close
                    // gets through.
                    if (!HandleDeviceReboot())
                    {
                        Progress.EnableCloseButton(true);
                        return;
                    }
                    // The device has gone or is a different one, so the dialog is closed and any
                    // restore service is disposed.
                    Progress.Reset();
                    Progress.CloseView();
                    if (Progress.BackupRestoreService != null)
                    {
                        Progress.BackupRestoreService.Dispose();
                        Progress.BackupRestoreService = null;
                    }
                }
                // Clearing the handler sets CurrentOperation back to NULL, which lets
                // OperationCanExecute return true again once the requery below runs.
                _backupRestoreHandler.Reset();
                // Invalidate the query manager so it will update the state of the install
                // command.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        
        /// <summary>
        /// Handle device reboot.
        /// Only handle the current device and not yet warn and the device ic on line.
        /// </summary>
        private bool HandleDeviceReboot()
        {
            // All four conditions must hold: a reboot is pending, a device is present, its PIN
            // matches the one recorded when the operation started, and it is still attached. The
            // null test comes before the PIN comparison. A true match shows the disconnect prompt
            // and returns false.
            if (Progress.DeviceReboot
                    && Model.CurrentDevice != null
                    && _backupRestoreHandler.CurrentDevicePIN == Model.CurrentDevice.PIN
                    && Model.CurrentDevice.IsAttached)
            {
                MessageDialogBox.ShowMessage(Language.ApplicationName,
                                                                    Language.DisconnectDevicePromptHeader, 
                                                                    Language.DisconnectDevicePromptText, MessageBoxImage.Asterisk, MessageBoxButton.OK);
                return false;
            }
            return true;
        }


        /// <summary>
        /// There is a chance that after restore, the device is close, and show model dialog
        /// for progress dialog. We should treate the progress window is the main window.
        /// </summary>
        private Window GetParentWindow()
        {
            // After a restore that needs a reboot, the progress window stays up, so follow-up
            // messages are parented to it.
            if (!Progress.DeviceReboot)
            {
                return Application.Current.MainWindow;
            }
            // During a reboot wait without a progress window, the main window is used as the
            // parent.
            if (Progress.View == null)
            {
                return Application.Current.MainWindow;
            }
            return Progress.View;
        }
        #endregion

        #region Progress Events
        /// <summary>
        /// Auto backup publishes this event so the dialog opens through the aggregator on the UI
        /// thread. The check prevents showing a dialog for an operation that has already finished
        /// or failed.
        /// </summary>
        internal void ProgressStartEventHandler(BackupRestoreProgressViewModel progressViewModel)
        {
            // The operation is done. It should not show the view and should not show Cancel Button
            // The operation is running, but is auto backup operation.
            if ((_backupRestoreHandler.CurrentOperation != Operation.NULL) && (_backupRestoreHandler.State == OperationState.NULL))
            {
                // Example: if the background backup has already set State to DONE or EXCEPTION by
                // the time this runs, the dialog is not shown at all.
                progressViewModel.ShowView(Application.Current.MainWindow);
            }
        }
        #endregion

        #region Functions
        private void CloseProgressDialog()
        {
            // Called both from device callback threads and from the UI thread through
            // CancelExecute. ProgressClose always runs through the dispatcher.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ProgressClose();
            }));
        }

        /// <summary>
        /// Cancel closes the dialog once the operation has ended. While it is running, it only sets
        /// CANCEL, which the event handler checks to stop the transfer.
        /// </summary>
        private void CancelExecute()
        { 
            // Closing after the run has ended goes through ProgressClose. A click while the run is
            // still going only sets CANCEL, and the exception handlers keep that state, so
            // ProgressClose later closes without a message.
            if ((_backupRestoreHandler.State == OperationState.DONE) || (_backupRestoreHandler.State == OperationState.EXCEPTION))
            {
                CloseProgressDialog(); // close the progress window.
            }
            else
            {
                // Set the state to CANCEL and OnHandleData to stop the current operation.
                _backupRestoreHandler.State = OperationState.CANCEL;
            }
            // Invalidate the query manager so it will update the state of the install
            // command.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Returns false when there is no device or when the user dismisses the options dialog.
        /// With a null device and token, LoadDeviceDatabases works without an acquired device.
        /// </summary>
        private bool ShowBackupOptions(TransportType? transportType, IDevice device, object token)
        {
            if (!InitializeOptions())
            {
                LogService.Logger.Info("ShowBackupOptions - InitializeOptions failed, stop the ShowBackupOptions.");
                return false;
            }
            Options.LoadDeviceDatabases(device, token);
            return Options.ShowView(Application.Current.MainWindow, transportType);
        }
        #endregion

        #region Operations
        /// <summary>
        /// Re-evaluated whenever CommandManager.InvalidateRequerySuggested is called: by the
        /// DeviceOnline setter, CancelExecute, ProgressClose and the failure paths of the
        /// operations.
        /// </summary>
        internal bool OperationCanExecute()
        {
            // Allows only one operation at a time; every exit path must Reset the handler, or the
            // menu stays disabled.
            return (_backupRestoreHandler.CurrentOperation == Operation.NULL) && (DeviceOnline);
        }

        internal void BackupNowExecute()
        {
            // The operation is claimed before any dialog opens, so the commands are disabled while
            // the user is choosing options.
            _backupRestoreHandler.Reset();
            _backupRestoreHandler.CurrentOperation = Operation.BACKUP;

            if (!InitializeOptions())
            {
                LogService.Logger.Info("BackupNowExecute - InitializeOptions failed, stop the BackupNowExecute.");
                return;
            }
            // The saved options are loaded before the decisions below, which read SkipManual,
            // Encryption, Memory and the custom selection.
            Options.SetState(BackupOptionsState.OPTIONS);
            Options.LoadOptions();
           

            bool forceNoMemory = false;

            if (Model.CurrentDevice != null 
                && Model.CurrentDevice.DefaultTransport == TransportType.BLUETOOTH
                && Model.HasInternalSDCard
                && Options.Memory)
            {
                forceNoMemory = true;
            }

            // Same rule as auto backup, but with SkipManual. BACKUP is set as the options state
            // before the dialog opens, where auto backup uses AUTOBACKUP.
            if (!Options.SkipManual || Options.Encryption ||
                            (Options.BackupCustom && (Options.SheetViewModel.BackupListViewModel.SelectedSet != null && Options.SheetViewModel.BackupListViewModel.SelectedSet.Count == 0) ))
            {
                Options.SetState(BackupOptionsState.BACKUP);
                if (!ShowBackupOptions(Model.CurrentDevice.DefaultTransport, null, null))
                {
                    _backupRestoreHandler.Reset();
                    return;
                }
            }
            else
            {
                if (forceNoMemory && !Options.GetNoWarningForMemory())
                {
                    MessageViewModel warningVm = new MessageViewModel();
                    warningVm.SetTitle(Language.BackupRestoreMessageTitle);
                    warningVm.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                    warningVm.HideCancelButton();
                    warningVm.CheckBox = true;
                    warningVm.ShowView(Application.Current.MainWindow, Language.BackupWarningDesHeader, Language.BackupOptionNoMemoryByBT, MessageType.WARNING);
                    if (warningVm.NotShowAgain)
                    {
                        Options.SaveNoWarningForMemory();
                    }
                }
            }
            if (!CheckBackupFolder(Model.BackupLocationViewModel.BackupFilePath))
            {
                _backupRestoreHandler.Reset();
                Options.RevertSettings();
                return; 
            }
            string backupFileName = Options.GetBackupFileName();
            if (!CheckBackupFile(backupFileName))
            {
                _backupRestoreHandler.Reset();
                Options.RevertSettings();
                return;
            }

            // Taken before the device is requested, so a long backup still records the moment the
            // user started it.
            DateTime backupDateTime = DateTime.Now;
            DeviceAcquireResult result = DeviceAcquireResult.RESULT_SUCCESS;
            IBackupRestoreResults results = null;
            // The callback may run on another thread once the device is acquired. The progress
            // dialog is shown only if the request was accepted.
            result = Model.AcquireDeviceRequest((IDevice device, object token, DeviceAcquireResult deviceResult) =>
            {
                // A local copy of the captured flag, read by every backup call in this callback.
                bool _forceNoMemory = forceNoMemory;
                // A failed acquisition only reverts the options and marks EXCEPTION. It does not
                // call the service and does not close the progress dialog.
                if (deviceResult != DeviceAcquireResult.RESULT_SUCCESS)
                {
                    Options.RevertSettings();
                    _backupRestoreHandler.State = OperationState.EXCEPTION;
                    return;
                }
                // Recorded for HandleDeviceReboot, as in the auto backup path.
                _backupRestoreHandler.CurrentDevicePIN = Model.CurrentDevice.PIN;
                var backup = device.GetBackupRestoreService(token, _backupRestoreHandler);
                try
                {
                    if (Options.BackupFull)
                    {
                        if (Options.Encryption)
                        {
                            results = backup.EncryptedBackupDevice(!_forceNoMemory && Options.Memory, backupFileName, Options.EncryptionPassword);
                        }
                        else
                        {
                            results = backup.BackupDevice(!_forceNoMemory && Options.Memory, backupFileName);
                        }
                    }
                    else
                    {
                        IDeviceDatabaseList databaseList = backup.DeviceDatabases();
                        List<IDeviceDatabaseInformation> selectedDatabases = null;

                        if (Options.BackupCustom)
                        {
                            selectedDatabases = Options.GetSelectedDatabaseNames(databaseList, false);
                        }
                        else if (Options.BackupQuick)
                        {
                            selectedDatabases = Options.GetQuickSyncDatabaseNames(databaseList);
                        }
                        // A null selection skips the backup call. An empty list is still passed to
                        // the service.
                        if (selectedDatabases != null)
                        {
                            if (Options.Encryption)
                            {
                                results = backup.EncryptedBackupDevice(selectedDatabases, !_forceNoMemory && Options.Memory, backupFileName, Options.EncryptionPassword);
                            }
                            else
                            {
                                results = backup.BackupDevice(selectedDatabases, !_forceNoMemory && Options.Memory, backupFileName);
                            }
                        }
                    }

                    // Update the last backup time. Should always update the last
                    // backup time. User can cancel but still can have partial 
                    // backup since the database backup is sequentially. Should always
                    // update the last backup time.
                    Options.SaveBackupLastTime(backupDateTime);
                    OnPropertyChanged("LastBackupTime");

                    _backupRestoreHandler.State = OperationState.DONE;
                    _backupRestoreHandler.Results = results;
                    Progress.EnableCloseButton(true);

                    // Unlike auto backup, results is not null-checked here. It stays null if the
                    // selection came back null.
                    if (!results.HasErrors)
                    {
                        if (Options.GetAutoClose(_backupRestoreHandler.CurrentOperation))
                        {
                            CloseProgressDialog();
                        }
                        else
                        {
                            Progress.SetAutoCloseCheckboxText(Language.ProgressCheckboxAutoCloseBackup);
                            Progress.SetDescriptionHeader(Language.ProgressDesHeaderCompleteBackup);
                            Progress.SetDescription(Language.ProgressDesContentCompleteBackup,Language.ProgressDesContentCompleteDiconnectDevice);
                            Progress.SetState(BackupRestoreProgressState.DONE);

                        }
                    }
                    else
                    {
                        CloseProgressDialog();
                    }
                }
                catch(BackupRestoreException e)
                {
                    LogService.Logger.ErrorFormat("Backup exception: BackupRestore detail error = {0}, message: {1}",
                                    e.ErrorCode,e.Message);

                    if (_backupRestoreHandler.State != OperationState.CANCEL &&
                        e.ErrorCode != BackupRestoreErrorCode.DEVICE_REBOOT_REQUIRED)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                        _backupRestoreHandler.Exception = e;
                    }
                    DeleteFile(backupFileName);
                    CloseProgressDialog();
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("Backup exception",e);
                    if (_backupRestoreHandler.State != OperationState.CANCEL)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                    }
                    DeleteFile(backupFileName);
                    CloseProgressDialog();
                }
                finally
                {
                    Options.RevertSettings();
                }

            });

            // The progress dialog is configured and shown only when the request was accepted. The
            // callback's own outcome is reported through the handler and CloseProgressDialog.
            if (result == DeviceAcquireResult.RESULT_SUCCESS)
            {
                Progress.Reset();
                Progress.SetTitle(Operation.BACKUP);
                Progress.SetDescriptionHeader(Language.ProgressDesHeaderBackup);
                Progress.SetDescription(Language.ProgressDesContentBackup);
                Progress.SetOperationLocation(backupFileName);
                Progress.SetOperationPrefix(Language.ProgressOperationBackup);
                Progress.SetOperationDescription(Language.ProgressOperationDesBackup);
                Progress.SetButton(Language.ProgressBackupRestart);
                Progress.ShowView(Application.Current.MainWindow);
            }
            else
            {
                // A rejected request shows the backup error, releases the handler, reverts the
                // options and requeries the commands so the menu is usable again.
                MessageViewModel messageViewModel = new MessageViewModel();
                messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                messageViewModel.HideCancelButton();
                messageViewModel.ShowView(Application.Current.MainWindow, Language.BackupErrorDesHeader, Language.BackupErrorDesContent, MessageType.ERROR);
                _backupRestoreHandler.Reset();
                Options.RevertSettings();
                // Invalidate the query manager so it will update the state of the install
                // command.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        internal void RestoreNowExecute()
        {
            // Set from inside the acquire callback when decryption fails. The loop only repeats if
            // the callback has already run by the time AcquireDeviceRequest returns.
            bool retryPassword = false;
         
            _backupRestoreHandler.Reset();
            _backupRestoreHandler.CurrentOperation = Operation.RESTORE;

            if (!InitializeOptions())
            {
                LogService.Logger.Info("RestoreNowExecute - InitializeOptions failed, stop the RestoreNowExecute.");
                return;
            }

            // Created once outside the loop, so the chosen file, the selection and the loaded
            // databases carry over to each password retry.
            RestoreOptionsViewModel restoreOptions = new RestoreOptionsViewModel(Model);
            do
            {
                if (!retryPassword)
                {
                    // The first pass shows the restore options dialog. Dismissing it releases the
                    // handler and ends the restore.
                    if (!restoreOptions.ShowView(Application.Current.MainWindow, Model.CurrentDevice.DefaultTransport))
                    {
                        _backupRestoreHandler.Reset();
                        return;
                    }
                }
                else
                {
                    // Cleared first, so the next pass repeats only if the new password fails too.
                    retryPassword = false;
                    MessageViewModel retryPasswordVm = new MessageViewModel();
                    retryPasswordVm.SetTitle(Language.BackupRestoreMessageTitle);
                    retryPasswordVm.SetButtonText(Language.BackupRestoreRetry, Language.BackupRestoreCancel);
                    if (!retryPasswordVm.ShowView(Application.Current.MainWindow, Language.RestoreDecryptionFailureHeader, Language.RestoreDecryptionFailureDes, MessageType.WARNING))
                    {
                        _backupRestoreHandler.Reset();
                        return;
                    }
                    // On a retry, the user confirms the retry and then enters a new password. Only
                    // the password changes, and the file and selection stay as chosen.
                    RestorePasswordViewModel restorePasswordVm = new RestorePasswordViewModel(RestorePasswordType.RESTORE);
                    if (!restorePasswordVm.ShowView(Application.Current.MainWindow))
                    {
                        _backupRestoreHandler.Reset();
                        return;
                    }
                    restoreOptions.EncryptionPassword = restorePasswordVm.Password;
                }
                // A missing or empty backup file ends the restore without requesting the device.
                if (restoreOptions.BackupFile == null ||
                    String.IsNullOrEmpty(restoreOptions.BackupFile.FileName))
                {
                    _backupRestoreHandler.Reset();
                    return;
                }
                DeviceAcquireResult result = DeviceAcquireResult.RESULT_SUCCESS;
                IBackupRestoreResults results = null;
                result = Model.AcquireDeviceRequest((IDevice device, object token, DeviceAcquireResult deviceResult) =>
                {
                    if (deviceResult != DeviceAcquireResult.RESULT_SUCCESS)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                        return;
                    }
                    _backupRestoreHandler.CurrentDevicePIN = Model.CurrentDevice.PIN;

                    var restore = device.GetBackupRestoreService(token, _backupRestoreHandler);
                    // Stored on Progress so ProgressClose can dispose the service when the dialog
                    // closes.
                    Progress.BackupRestoreService = restore;
                    bool isDone = false;
                    try
                    {
                        // Backup file info is loaded lazily. On a password retry the databases
                        // already loaded are reused.
                        if (restoreOptions.RestoreFileDatabases == null)
                        {
                            restoreOptions.LoadBackupFileInfo();
                            restoreOptions.CreateRestoreContent();
                        }

                        // The selected databases are recomputed on each pass, including password
                        // retries.
                        List<IBackupDatabaseInformation> databaseInformation = restoreOptions.GetSelectedDatabases();

                        // check if device have sufficient to perform restore
                        if (!restore.IsDeviceSpaceSufficientForRestore(databaseInformation))
                        {
                            _backupRestoreHandler.State = OperationState.EXCEPTION;
                            _backupRestoreHandler.IsDeviceSpaceInSufficient = true;
                            return;
                        }

                        if (restoreOptions.BackupFile != null && !String.IsNullOrEmpty(restoreOptions.BackupFile.FileName))
                        {
                            // With EMMC chosen, the backup file's MediaCard is passed. Otherwise
                            // null is passed, and the password is passed as entered.
                            results = restore.RestoreDevice(databaseInformation, restoreOptions.EMMC ? restoreOptions.BackupFile.MediaCard : null, restoreOptions.BackupFile.FileName, restoreOptions.EncryptionPassword);
                        }
                        else
                        {
                            LogService.Logger.Info("Backup File information is invalid.");
                        }

                        // DONE is set even when the file check above skipped the restore. results
                        // then stays null, and ProgressClose shows no message.
                        _backupRestoreHandler.State = OperationState.DONE;
                        _backupRestoreHandler.Results = results;

                        Progress.EnableCloseButton(true);
                        LogService.Logger.Info("Restore finished.");
                        // isDone is set only when the dialog is switched to its completed state.
                        // In every other non-reboot case, the finally block closes the dialog so
                        // ProgressClose can show any error.
                        if (results != null && !results.HasErrors && !Options.GetAutoClose(_backupRestoreHandler.CurrentOperation))
                        {
                            Progress.SetAutoCloseCheckboxText(Language.ProgressCheckboxAutoCloseRestore);
                            Progress.SetDescription(Language.ProgressDesContentCompleteRestore,Language.ProgressDesContentCompleteDiconnectDevice);
                            Progress.SetDescriptionHeader(Language.ProgressDesHeaderCompleteRestore);
                            Progress.SetState(BackupRestoreProgressState.DONE);
                            isDone = true;
                        }

                        // Writes a per-PIN DWORD named "Restored" under HKCU that records which
                        // sync databases were overwritten. It is written even when the restore had
                        // errors, as long as no exception was thrown.
                        if (restoreOptions.SyncDatabases.Count > 0)
                        {
                            int syncValue = 0;
                            foreach (string restoreDatabase in restoreOptions.SyncDatabases)
                            {
                                if (restoreDatabase.Equals("Address Book") ||
                                    restoreDatabase.Equals("Address Book - All"))
                                {
                                    // Each restored sync database sets one bit: address book 2,
                                    // calendar 4, tasks 8, memos 16. Example: restoring "Calendar"
                                    // and "Memos" stores 4 | 16 = 20. Names are matched exactly
                                    // and case-sensitively, and any other name contributes no bit.
                                    syncValue |= 2;
                                }
                                else if (restoreDatabase.Equals("Calendar") ||
                                         restoreDatabase.Equals("Calendar - All"))
                                {
                                    syncValue |= 4;
                                }
                                else if (restoreDatabase.Equals("Tasks"))
                                {
                                    syncValue |= 8;
                                }
                                else if (restoreDatabase.Equals("Memos"))
                                {
                                    syncValue |= 16;
                                }
                            }
                            // The key path comes from the device PIN. CreateSubKey opens the key
                            // or creates it under HKCU.
                            string syncRestorePath = RegistryPaths.GetPinDataPath(device.PIN);
                            LogService.Logger.InfoFormat("Restore: the restore registry path: {0}.", syncRestorePath);
                            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(syncRestorePath);
                            if (regKey != null)
                            {
                                LogService.Logger.InfoFormat("Restore: save the restore value: {0}.", syncValue);
                                // The value is replaced, not combined with an earlier one.
                                // Example: an earlier value of 2 followed by a restore of only
                                // Memos leaves 16.
                                regKey.SetValue("Restored", syncValue, RegistryValueKind.DWord);
                            }
                        }
                    }
                    catch (BackupRestoreException e)
                    {
                        // INTERNAL_ERROR is treated as a wrong decryption password. Setting the
                        // state to CANCEL keeps it out of the EXCEPTION branch below, so no error
                        // dialog is shown. The retryPassword flag then drives another pass of the
                        // do/while loop, which asks for a new password.
                        if (e.ErrorCode == BackupRestoreErrorCode.INTERNAL_ERROR)
                        {
                            LogService.Logger.ErrorFormat("Restore exception: decryption password is wrong.");
                            _backupRestoreHandler.State = OperationState.CANCEL;
                            retryPassword = true;
                        }
                        LogService.Logger.ErrorFormat("Restore exception: BackupRestore detail error = {0}, message: {1}",
                                        e.ErrorCode, e.Message);

                        // After INTERNAL_ERROR the state is already CANCEL, so this block is
                        // skipped and no Exception is stored.
                        if (_backupRestoreHandler.State != OperationState.CANCEL &&
                            e.ErrorCode != BackupRestoreErrorCode.DEVICE_REBOOT_REQUIRED)
                        {
                            _backupRestoreHandler.State = OperationState.EXCEPTION;
                            _backupRestoreHandler.Exception = e;
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Restore exception", e);
                        // Without a BackupRestoreException, no Exception is stored, so a
                        // reboot-pending restore shows the generic failure texts below.
                        if (_backupRestoreHandler.State != OperationState.CANCEL)
                        {
                            _backupRestoreHandler.State = OperationState.EXCEPTION;
                        }
                    }
                    finally
                    {
                        // When a reboot is pending, the progress dialog stays open as the final
                        // status window. ProgressClose later refuses to close it while the same
                        // device is still attached.
                        if (Progress.DeviceReboot)
                        {
                            LogService.Logger.Info("Restore finished with device reboot required.");
                            Progress.SetAutoCloseCheckboxText(Language.ProgressCheckboxAutoCloseRestore);

                            // The reboot dialog's final text follows the handler state: decryption
                            // and cross-device errors get their own texts, other errors the
                            // generic failure text, a cancel the cancel text, and anything else
                            // the completed text.
                            if (_backupRestoreHandler.State == OperationState.EXCEPTION)
                            {
                                // Marks the still-open progress dialog as an error, because no
                                // separate message dialog follows in this case.
                                Progress.Error = true;
                                
                                // DESK-7600: The error description needs to be changed.
                                if (_backupRestoreHandler.Exception != null && _backupRestoreHandler.Exception.ErrorCode == BackupRestoreErrorCode.DECRYPTION_FAILURE)
                                {
                                    Progress.SetDescriptionHeader(Language.RestoreFileCorruptedHeader);
                                    Progress.SetDescription(Language.RestoreFileCorrupted);
                                }
                                else if (_backupRestoreHandler.Exception != null &&
                                         _backupRestoreHandler.Exception.ErrorCode == BackupRestoreErrorCode.CROSS_DEVICE_NOT_ALLOWED)
                                {
                                    Progress.SetDescriptionHeader(Language.RestoreFileCorruptedHeader);
                                    Progress.SetDescription(Language.RestoreNeedBBID);
                                }
                                else
                                {
                                    Progress.SetDescriptionHeader(Language.ProgressDesHeaderErrorRestore);
                                    Progress.SetDescription(Language.ProgressDesContentFailedRestore);
                                }
                            }
                            else if (_backupRestoreHandler.State == OperationState.CANCEL)
                            {
                                Progress.SetDescriptionHeader(Language.ProgressDesHeaderCancelRestore);
                                Progress.SetDescription(Language.ProgressDesContentCancelRestore);
                            }
                            else
                            {
                                Progress.SetDescriptionHeader(Language.ProgressDesHeaderCompleteRestore);
                                Progress.SetDescription(Language.ProgressDesContentCompleteRestore);
                            }

                            Progress.SetState(BackupRestoreProgressState.DONE);
                            Progress.EnableCloseButton(true);
                        }
                        else
                        {
                            // Without a reboot, the dialog is closed unless it was switched to its
                            // completed state. A password retry (CANCEL) therefore closes silently
                            // before the loop asks again.
                            if (!isDone)
                            {
                                CloseProgressDialog();
                            }
                        }
                    }
                });

                // The progress texts use the chosen backup file's name. On each retry pass the
                // dialog is reset and shown again.
                if (result == DeviceAcquireResult.RESULT_SUCCESS)
                {
                    Progress.Reset();
                    Progress.SetTitle(Operation.RESTORE);
                    Progress.SetDescriptionHeader(Language.ProgressDesHeaderRestore);
                    Progress.SetDescription(Language.ProgressDesContentRestore);
                    Progress.SetOperationLocation(restoreOptions.BackupFile.FileName);
                    Progress.SetOperationPrefix(Language.ProgressOperationRestore);
                    Progress.SetOperationDescription(Language.ProgressOperationDesRestore);
                    Progress.SetButton(Language.ProgressRestoreRestart);
                    Progress.ShowView(Application.Current.MainWindow);
                }
                else
                {
                    MessageViewModel messageViewModel = new MessageViewModel();
                    messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
                    messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                    messageViewModel.HideCancelButton();
                    messageViewModel.ShowView(Application.Current.MainWindow, Language.RestoreErrorDesHeader, Language.RestoreErrorDesContent, MessageType.ERROR);
                    _backupRestoreHandler.Reset();
                    // Invalidate the query manager so it will update the state of the install
                    // command.
                    CommandManager.InvalidateRequerySuggested();
                }
            } while (retryPassword);
        }

        internal void ClearContentExecute()
        {
          
            _backupRestoreHandler.Reset();
            // CLEAR is claimed first so the commands are disabled during the clear dialogs. It is
            // switched to BACKUP before the device request.
            _backupRestoreHandler.CurrentOperation = Operation.CLEAR;

            if (!InitializeOptions())
            {
                LogService.Logger.Info("ClearContentExecute - InitializeOptions failed, stop the ClearContentExecute.");
                return;
            }
            // Only the options state is set here. LoadOptions is not called in the clear flow.
            Options.SetState(BackupOptionsState.OPTIONS);

            ClearContentViewModel clearContentViewModel = new ClearContentViewModel(Model);
            // The clear dialog chooses full or custom clearing, whether to back up first,
            // encryption and the memory clear. Dismissing it releases the handler.
            if (!clearContentViewModel.ShowView(Application.Current.MainWindow))
            {
                _backupRestoreHandler.Reset();
                return;   
            }

            MessageViewModel messageViewModel = new MessageViewModel();
            messageViewModel.SetTitle(Language.BackupRestoreMessageTitle);
            messageViewModel.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
            // A second confirmation is required. Declining it releases the handler and reverts the
            // options.
            if (!messageViewModel.ShowView(Application.Current.MainWindow, Language.ClearConfirmDesHeader, Language.ClearConfirmDesContent, MessageType.INFORMATION))
            {
                _backupRestoreHandler.Reset();
                Options.RevertSettings();
                return;
            }
            bool forceNoMemory = false;

            // Uses the backup Options.Memory setting, not the clear dialog's Memory choice, which
            // controls only ClearInternalMediaCard.
            if (Model.CurrentDevice != null 
                && Model.CurrentDevice.DefaultTransport == TransportType.BLUETOOTH
                && Model.HasInternalSDCard
                && Options.Memory)
            {
                forceNoMemory = true;
            }
            String backupFileName = null;
            // The folder and file are checked only when a backup before clearing was requested.
            // Otherwise backupFileName stays null.
            if (clearContentViewModel.Backup)
            {
                if (!CheckBackupFolder(Model.BackupLocationViewModel.BackupFilePath))
                {
                    _backupRestoreHandler.Reset();
                    Options.RevertSettings();
                    return;
                }
                backupFileName = clearContentViewModel.GetBackupFileName();
                if (!CheckBackupFile(backupFileName))
                {
                    _backupRestoreHandler.Reset();
                    Options.RevertSettings();
                    return;
                }
            }

            DateTime backupDateTime = DateTime.Now;
            // The clear flow reports as BACKUP until the backup phase ends. The exception handlers
            // rely on this to delete a partial backup file only if the failure happened before the
            // clear began.
            _backupRestoreHandler.CurrentOperation = Operation.BACKUP;
            DeviceAcquireResult result = DeviceAcquireResult.RESULT_SUCCESS;
            IBackupRestoreResults results = null;
            result = Model.AcquireDeviceRequest((IDevice device, object token, DeviceAcquireResult deviceResult) =>
            {
                bool _forceNoMemory = forceNoMemory;
                if (deviceResult != DeviceAcquireResult.RESULT_SUCCESS)
                {
                    Options.RevertSettings();
                    _backupRestoreHandler.State = OperationState.EXCEPTION;
                    return;
                }
                _backupRestoreHandler.CurrentDevicePIN = Model.CurrentDevice.PIN;
                var backup = device.GetBackupRestoreService(token, _backupRestoreHandler);
                try
                {
                    // The database list is fetched once and used for both the backup selection and
                    // the clear selection.
                    IDeviceDatabaseList databaseList = backup.DeviceDatabases();

                    // check if backup is enabled
                    if (clearContentViewModel.Backup)
                    {
                        List<IDeviceDatabaseInformation> selectedDatabases = null;
                        // The same selection call is made in both cases, and only its boolean
                        // argument follows ClearFull.
                        if (clearContentViewModel.ClearFull)
                        {
                            selectedDatabases = clearContentViewModel.BackupListViewModel.GetSelectedDatabaseNames(databaseList,true);
                        }
                        else 
                        {
                            selectedDatabases = clearContentViewModel.BackupListViewModel.GetSelectedDatabaseNames(databaseList, false);
                        }
                        
                        // The progress texts are set to the backup phase here. They are replaced
                        // with the clear texts just before ClearDeviceDatabases runs.
                        Progress.Reset();
                        Progress.SetTitle(Operation.BACKUP);
                        Progress.SetDescriptionHeader(Language.ProgressDesHeaderBackup);
                        Progress.SetDescription(Language.ProgressDesContentBackup);
                        Progress.SetOperationLocation(backupFileName);
                        Progress.SetOperationPrefix(Language.ProgressOperationBackup);
                        Progress.SetOperationDescription(Language.ProgressOperationDesBackup);
                        Progress.SetButton(Language.ProgressBackupRestart);

                        // If selectedDatabases is null, results stays null and no backup file is
                        // written, but the last backup time is still saved below.
                        if (selectedDatabases != null)
                        {
                            if (clearContentViewModel.Encryption)
                            {
                                // The encryption choice and password come from the clear dialog,
                                // while the memory flag still comes from Options and
                                // forceNoMemory.
                                results = backup.EncryptedBackupDevice(selectedDatabases, !_forceNoMemory && Options.Memory, backupFileName, clearContentViewModel.EncryptionPassword);
                            }
                            else
                            {
                                results = backup.BackupDevice(selectedDatabases, !_forceNoMemory && Options.Memory, backupFileName);
                            }
                        }
                        // Results are stored for ProgressClose, but as CLEAR the operation matches
                        // no partial-error branch there.
                        _backupRestoreHandler.Results = results;
                        // Update the last backup time. Should always update the last
                        // backup time. User can cancel but still can have partial 
                        // backup since the database backup is sequentially. Should always
                        // update the last backup time.
                        Options.SaveBackupLastTime(backupDateTime);
                        OnPropertyChanged("LastBackupTime");
                    }

                   
                    // With a null device, neither a clear nor a wipe runs, and CurrentOperation
                    // stays BACKUP for the completion logic below.
                    if (device != null)
                    {
                        // From here on, failures belong to the clear. The backup file is kept, and
                        // GetAutoClose and the error text use the CLEAR settings.
                        _backupRestoreHandler.CurrentOperation = Operation.CLEAR;
                        // Check if the device is handheld. Clear it.
                        if (device.DeviceClass != DeviceClassType.TABLET)
                        {
                            // Clear the databases in handheld
                            List<IDeviceDatabaseInformation> clearDatabase = null;
                            if (clearContentViewModel.ClearFull)
                            {
                                clearDatabase = clearContentViewModel.BackupListViewModel.GetSelectedNotReadOnlyDatabaseName(databaseList, true);
                            }
                            else
                            {
                                clearDatabase = clearContentViewModel.BackupListViewModel.GetSelectedNotReadOnlyDatabaseName(databaseList, false);
                            }
                            
                            if (clearDatabase != null)
                            {
                                Progress.Reset();
                                Progress.SetTitle(Operation.CLEAR);
                                Progress.SetDescriptionHeader(Language.ProgressDesHeaderClear);
                                Progress.SetDescription(Language.ProgressDesContentClear);
                                Progress.SetOperationPrefix(Language.PregressOperationClear);
                                if (clearContentViewModel.Backup)
                                {
                                    Progress.SetOperationLocation(backupFileName);
                                    Progress.SetOperationDescription(Language.ProgressOperationDesBackup);
                                }
                                backup.ClearDeviceDatabases(clearDatabase);
                            }

                            // Check if it is necessary to clear the internal memory.
                            if (clearContentViewModel.Memory)
                            {
                                // Follows the clear dialog's Memory choice alone. forceNoMemory
                                // affects only the backup's memory flag.
                                backup.ClearInternalMediaCard();
                            }
                        }
                        else
                        {
                            // Wipe out the tablet
                            device.SecurityWipeDevice(token);
                        }
                    }

                    // A cancel during the operation leaves the state as CANCEL, so the dialog
                    // closes without a success or error message.
                    if (_backupRestoreHandler.State != OperationState.CANCEL)
                    {
                        _backupRestoreHandler.State = OperationState.DONE;
                        Progress.EnableCloseButton(true);
                        // By this point CurrentOperation is normally CLEAR, so the clear
                        // auto-close setting decides whether the dialog closes at once.
                        if (Options.GetAutoClose(_backupRestoreHandler.CurrentOperation))
                        {
                            CloseProgressDialog();
                        }
                        else
                        {
                            Progress.SetAutoCloseCheckboxText(Language.ProgressCheckboxAutoCloseClear);
                            Progress.SetDescription(Language.ProgressDesContentCompleteClear,Language.ProgressDesContentCompleteDiconnectDevice);
                            Progress.SetDescriptionHeader(Language.ProgressDesHeaderCompleteClear);
                            Progress.SetState(BackupRestoreProgressState.DONE);

                        }
                    }
                    else
                    {
                        CloseProgressDialog();
                    }
                }
                catch (BackupRestoreException e)
                {
                    LogService.Logger.ErrorFormat("Clear Content (Backup) exception: BackupRestore detail error = {0} message: {1}",
                                    e.ErrorCode, e.Message);

                    if (_backupRestoreHandler.State != OperationState.CANCEL &&
                        e.ErrorCode != BackupRestoreErrorCode.DEVICE_REBOOT_REQUIRED)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                        _backupRestoreHandler.Exception = e;
                    }
                    // Only a failure in the backup phase deletes the file. A failure during
                    // clearing keeps the backup that was made.
                    if (_backupRestoreHandler.CurrentOperation == Operation.BACKUP)
                    {
                        DeleteFile(backupFileName);
                    }
                    CloseProgressDialog();
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("Clear Content (Backup) exception", e);
                    if (_backupRestoreHandler.State != OperationState.CANCEL)
                    {
                        _backupRestoreHandler.State = OperationState.EXCEPTION;
                    }
                    if (_backupRestoreHandler.CurrentOperation == Operation.BACKUP)
                    {
                        DeleteFile(backupFileName);
                    }
                    CloseProgressDialog();
                }
                finally
                {
                    Options.RevertSettings();
                }
            });

            // On success the first texts shown match the first phase: backup texts when a backup
            // was requested, otherwise clear texts.
            if (result == DeviceAcquireResult.RESULT_SUCCESS)
            {
                if (clearContentViewModel.Backup)
                {
                    Progress.SetDescriptionHeader(Language.ProgressDesHeaderBackup);
                    Progress.SetDescription(Language.ProgressDesContentBackup);
                }
                else
                {
                    Progress.SetDescriptionHeader(Language.ProgressDesHeaderClear);
                    Progress.SetDescription(Language.ProgressDesContentClear);
                }
                Progress.ShowView(Application.Current.MainWindow);
            }
            else
            {
                // A rejected request shows the clear error, releases the handler, reverts the
                // options and requeries the commands.
                MessageViewModel errorMsg = new MessageViewModel();
                errorMsg.SetTitle(Language.BackupRestoreMessageTitle);
                errorMsg.SetButtonText(Language.BackupRestoreOk, Language.BackupRestoreCancel);
                errorMsg.HideCancelButton();
                errorMsg.ShowView(Application.Current.MainWindow, Language.ClearErrorDesHeader, Language.ClearErrorDesContent, MessageType.ERROR);
                _backupRestoreHandler.Reset();
                Options.RevertSettings();
                // Invalidate the query manager so it will update the state of the install
                // command.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion
    }
    #endregion

}
