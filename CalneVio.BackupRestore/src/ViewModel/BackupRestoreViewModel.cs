/*
 * Runs the backup and restore workflow for one device. It works out whether the device's policy
 * blocks backup and restore, and whether the device can do it (it must be online with USB). Its
 * commands may run only when not blocked, capable, and no operation is in progress. Each backup,
 * restore or reset sets BackupRestoreFinished to false before starting and back to true in its
 * OnComplete callback. Every assignment to that flag works out the device state again and
 * refreshes command availability. Device attribute and disconnect events arrive on the UI thread.
 * They update transport state, can trigger an auto backup check that compares the last backup time
 * with an interval chosen by frequency, and close an open settings dialog.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.View;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Logging;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Services.Device.Events;
using CalneVio.Services.DeviceManager;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// This class manages the backup and restore ui workflow, and keeps an
    /// internal cache of the configurations. A new instance is allocated for
    /// each connected device by the BackupRestore application.
    /// 
    /// The Configuration allocated is the in memory representation of the
    /// backup configuration for the device, and all reads/writes are done
    /// in memory.
    /// 
    /// It is the responsibility of the application views to persist the
    /// configurations at an appropriate point.
    /// </summary>
    public class BackupRestoreViewModel : ViewModelBase
    {
        public BackupRestoreConfigurationViewModel Configuration
        {
            get; 
            private set;
        }
        public BackupOperationPageViewModel BackupOptionsViewModel
        {
            get;
            private set;
        }

        public IBackupRestoreDeviceService BackupRestoreService { get; set; }

        public ICommand BackupNowCommand
        {
            get;
            private set;
        }

        public ICommand ConfigureCustomAutoBackupCommand
        {
            get;
            private set;
        }

        public ICommand RestoreCommand
        {
            get;
            private set;
        }

        public ICommand FactoryResetCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// All three operation commands share one guard: not blocked, capable, and finished. This
        /// is called last in the constructor, so the command properties stay null until then.
        /// </summary>
        private void InitializeCommands()
        {
            BackupNowCommand = new CommandBase(
                                    (p) => ExecuteManualBackup(),
                                    (p) =>
                                    {
                                        if (IsBackupRestoreBlocked)
                                        {
                                            return false;
                                        }

                                        if (!IsBackupRestoreCapable)
                                        {
                                            return false;
                                        }

                                        if (!BackupRestoreFinished)
                                        {
                                            return false;
                                        }

                                        return true;
                                    });

            // This command has no CanExecute check. DoSettingsDialog itself refuses to open a
            // second dialog, and the returned result and category cache are discarded here.
            ConfigureCustomAutoBackupCommand = new CommandBase((p) => DoSettingsDialog(Configuration.BackupSettings, out DeviceCategoryLoader cache));

            RestoreCommand = new CommandBase(
                                    (p) =>
                                    {
                                        var restoreOp = new RestoreOperation(this);

                                        // Clearing the flag disables every guarded command until
                                        // OnComplete sets it back. The requery there is needed
                                        // because command state depends on this flag.
                                        BackupRestoreFinished = false;

                                        restoreOp.OnComplete = (s, e) =>
                                        {
                                            BackupRestoreFinished = true;
                                            CommandManager.InvalidateRequerySuggested();
                                        };

                                        restoreOp.Execute();
                                    },
                                    (p) => !IsBackupRestoreBlocked && IsBackupRestoreCapable && BackupRestoreFinished);

            FactoryResetCommand = new CommandBase(
                                    (p) =>
                                    {
                                        var resetOp = new FactoryResetOperation(DeviceViewModel, this);

                                        BackupRestoreFinished = false;

                                        resetOp.OnComplete = (s, e) =>
                                        {
                                            BackupRestoreFinished = true;
                                            CommandManager.InvalidateRequerySuggested();
                                        };

                                        resetOp.Execute();
                                    },
                                    (p) => !IsBackupRestoreBlocked && IsBackupRestoreCapable && BackupRestoreFinished);
        }

        #region Member Variables
        private bool _isBackupRestoreCapable = false;
        private bool _isBackupRestoreBlocked = false;
        private bool _backupRestoreFinished = false;
        private DefaultDeviceOperationTab _backupOperationTab = null;
        /// <summary>
        /// This is non-null only while the settings dialog is open. It guards against opening the
        /// dialog twice, and the disconnect handler clears it to signal an abort.
        /// </summary>
        private BackupSettingsDialogViewModel _activeCustomizeDialog = null;
        #endregion

        #region Properties
        public IDeviceViewModel DeviceViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// This caches USB support, so the attribute handler can detect a change from unsupported
        /// to supported and run the auto backup check only on that change.
        /// </summary>
        public bool IsUSBTransportSupported { get; set; }

        public bool IsBackupRestoreCapable
        {
            get
            {
                return _isBackupRestoreCapable;
            }
            private set
            {
                if (_isBackupRestoreCapable == value)
                {
                    return;
                }

                _isBackupRestoreCapable = value;
                OnPropertyChanged("IsBackupRestoreCapable");
                // The commands' CanExecute reads this value, so WPF is told to query them again.
                CommandManager.InvalidateRequerySuggested();

                if (!_isBackupRestoreCapable)
                {
                    // In case it was in the middle of some operation when we become
                    // incapable of backing up or restoring, end any other operations.
                    BackupRestoreFinished = true;
                }
            }
        }

        public bool IsBackupRestoreBlocked
        {
            get 
            {
                return _isBackupRestoreBlocked;
            }

            set
            {
                if (_isBackupRestoreBlocked == value)
                {
                    return;
                }

                _isBackupRestoreBlocked = value;
                OnPropertyChanged("IsBackupRestoreBlocked");
            }
        }

        /// <summary>
        /// There is no check for an unchanged value, so every assignment runs RefreshUI. That call
        /// re-derives the blocked and capable flags from the device. The recursion through the
        /// capable setter stops because that setter returns early when its value does not change.
        /// </summary>
        public bool BackupRestoreFinished
        {
            get
            {
                return _backupRestoreFinished;
            }
            set
            {
                _backupRestoreFinished = value;

                RefreshUI();

                if (_backupRestoreFinished)
                {
                    // BackupOptionsViewModel must already exist here, so the constructor creates
                    // it before it first assigns this flag.
                    BackupOptionsViewModel.UpdateFileName();
                }
            }
        }
        #endregion Properties

        #region Constructor, Initialization and destructor
        public BackupRestoreViewModel(IDeviceViewModel deviceViewModel)
        {
            DeviceViewModel = deviceViewModel;
            // This takes the initial USB support value. Attribute changes update it later.
            IsUSBTransportSupported = DeviceViewModel.Device.TransportSupported(TransportType.Usb);
            Configuration = new BackupRestoreConfigurationViewModel(deviceViewModel.Device);
            // The stored configuration is loaded before the options page or the commands read its
            // settings.
            Configuration.LoadConfiguration();

            IEventAggregator eventAggregator = BackupRestoreApplication.Resolver.Resolve<IEventAggregator>();

            // This class would need to know about these changes because of 
            // how this class evaluates if its Backup/Restore is capable or not.

            eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributeChangedEventHandler, ThreadOption.UIThread);
            // Both handlers are dispatched on the UI thread, so they can change bound properties
            // and close the dialog directly.
            eventAggregator.GetEvent<DeviceDisconnectedEvent>().Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);
            BackupOptionsViewModel = new BackupOperationPageViewModel(this);
            // This first assignment runs RefreshUI, which sets the initial blocked and capable
            // state and the file name.
            BackupRestoreFinished = true;

            // The midnight refresh raises the Configuration change again and recomputes the backup
            // file name.
            InternalCommands.RefreshAtMidnight.RegisterCommand(new CommandBase(arg =>
                                                                                        {
                                                                                            OnPropertyChanged("Configuration");
                                                                                            BackupOptionsViewModel.UpdateFileName();
                                                                                        }));

            InitializeCommands();
        }
        #endregion Constructor, Initialization and destructor

        /// <summary>
        /// This returns false without opening anything when a dialog is already open. ShowDialog
        /// blocks until the dialog closes. A device disconnect during that time nulls the field,
        /// and the check after the call detects it. Only a true result saves the configuration. The
        /// out cache is the dialog's CategoryCache, or null on any early return.
        /// </summary>
        private bool DoSettingsDialog(Model.BackupSettings settings, out DeviceCategoryLoader cache)
        {
            cache = null;
            if (_activeCustomizeDialog != null)
            {
                return false;
            }

            // the Save button would commit the configuration changes.
            _activeCustomizeDialog = new BackupSettingsDialogViewModel(DeviceViewModel.Device, settings);

            var result = _activeCustomizeDialog.ShowDialog();
            if (_activeCustomizeDialog == null)
            {
                // window was closed/disconnected while modal, abort
                return false;
            }
            cache = _activeCustomizeDialog.CategoryCache;
            if (result)
            {
                Configuration.SaveConfiguration();
            }
            // Clearing the field allows the next call to open a dialog again.
            _activeCustomizeDialog = null;

            return result;
        }

        /// <summary>
        /// The file name is read when the operation starts. On completion, LastBackupTime is set to
        /// the current local time, and that value is the base EvaluateAutoBackup uses for the next
        /// due date. A null device token is passed.
        /// </summary>
        public bool ExecuteManualBackup()
        {
            var backupOperation = new BackupOperation(DeviceViewModel, BackupOptionsViewModel.Filename, Configuration.BackupSettings);

            BackupRestoreFinished = false;

            backupOperation.OnComplete = (s, e) =>
            {
                LogService.Logger.Info("Setting the last backup time.");
                Configuration.LastBackupTime = DateTime.Now;
                BackupRestoreFinished = true;
                CommandManager.InvalidateRequerySuggested();
            };

            return backupOperation.Execute(null, true);
        }

        /// <summary>
        /// This works like ExecuteManualBackup but passes through the device token received from
        /// the login delegate.
        /// </summary>
        public bool ExecuteAutoBackup(object deviceToken)
        {
            var backupOperation = new BackupOperation(DeviceViewModel, BackupOptionsViewModel.Filename, Configuration.BackupSettings);

            BackupRestoreFinished = false;

            backupOperation.OnComplete = (s, e) =>
            {
                LogService.Logger.Info("Setting the last backup time.");
                Configuration.LastBackupTime = DateTime.Now;
                BackupRestoreFinished = true;
                CommandManager.InvalidateRequerySuggested();
            };

            return backupOperation.Execute(deviceToken, true);
        }

        /// <summary>
        /// This can be called from a thread other than the dispatcher's, such as an operation
        /// callback. In that case the command requery is queued onto the dispatcher thread.
        /// HandleDeviceStateUpdate still runs on the calling thread.
        /// </summary>
        public void RefreshUI()
        {
            HandleDeviceStateUpdate();

            // invalidate requery suggested
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CommandManager.InvalidateRequerySuggested));
            }
            else
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #region device events
        /// <summary>
        /// Callbacks for another device, and failed acquisitions, are only logged. The auto backup
        /// check runs only after a successful login of this view model's device.
        /// </summary>
        internal void DeviceLoginDelegate(IDevice loginDevice, object deviceToken, DeviceAcquireResult deviceResult)
        {
            LogService.Logger.InfoFormat("Run Device ({0}) Device Login Delegate delegate.", loginDevice);
            if (!loginDevice.Equals(DeviceViewModel.Device))
            {
                LogService.Logger.ErrorFormat("The Device {0} Login Delegate is not for the device {1}.", loginDevice, DeviceViewModel.Device);
                return;
            }

            if (deviceResult != DeviceAcquireResult.Success)
            {
                LogService.Logger.ErrorFormat("The Device Login Delegate failed, result = {0}.", deviceResult);
                return;
            }

            this.EvaluateAutoBackupAndDispatch(deviceToken);
        }

        private void EvaluateAutoBackupAndDispatch(object deviceToken = null)
        {
            if (IsBackupRestoreBlocked)
            {
                LogService.Logger.InfoFormat("Device ({0}) auto backup check stopped bacause the backup/restore is bloacked by ITPolicy.", DeviceViewModel.Device);
                return;
            }

            if (EvaluateAutoBackup())
            {
                // run auto backup now!
                LogService.Logger.Info("All configuration for auto Backup is done, start auto backing up.");
                ExecuteAutoBackup(deviceToken);
            }
        }

        /// <summary>
        /// Auto backup is due when it is enabled and either there has never been a backup or the
        /// interval has passed. Frequency 0 means 1 day, 2 means 14 days, 3 means 30 days, and any
        /// other value, 1 included, means 7 days. For example, frequency 2 with the last backup 14
        /// days and 1 hour ago puts the next time 1 hour in the past, so a backup runs.
        /// </summary>
        private bool EvaluateAutoBackup()
        {
            LogService.Logger.InfoFormat("Run device ({0}) auto backup check up.", DeviceViewModel.Device);

            var needToDoAutoBackup = false;
            if (IsBackupRestoreBlocked)
            {
                LogService.Logger.Info("Backup and Restore is blocked");
            }
            else if (BackupOptionsViewModel.AutoBackup)
            {
                // check if needs auto backup
                if (Configuration.LastBackupTime == null)
                {
                    LogService.Logger.Info("Never backup, need to run auto Backup.");
                    needToDoAutoBackup = true;
                }
                else
                {
                    var days = 7;
                    var frequency = BackupOptionsViewModel.SelectedAutoBackupFrequency;
                    if (frequency == 3)
                    {
                        days = 30;
                    }
                    else if (frequency == 2)
                    {
                        days = 14;
                    }
                    else if (frequency == 0)
                    {
                        days = 1;
                    }

                    var nextBackupTime = Configuration.LastBackupTime.Value.AddDays(days);
                    // Both times come from DateTime.Now, so the comparison stays on local time.
                    if (DateTime.Now >= nextBackupTime)
                    {
                        LogService.Logger.InfoFormat("Device ({0}) needs to run auto Backup.", DeviceViewModel.Device);
                        needToDoAutoBackup = true;
                    }
                }
            }

            return needToDoAutoBackup;
        }

        /// <summary>
        /// With execute false, this only ends the in-progress state. With execute true, it marks an
        /// operation as running and creates a restore progress model with its initial details text.
        /// </summary>
        public void FactoryResetOperation(bool execute, BackupRestoreAction action)
        {
            LogService.Logger.InfoFormat("Run Device ({0}) factory-reset operation.", DeviceViewModel.Device);

            if (!execute)
            {
                LogService.Logger.InfoFormat("Device ({0}) factory-reset operation is set no execute.", DeviceViewModel.Device);
                this.BackupRestoreFinished = true;
                return;
            }

            LogService.Logger.InfoFormat("Device ({0}) factory-reset operation is executing.", DeviceViewModel.Device);
            this.BackupRestoreFinished = false;
            var restoreProgress = new BackupRestoreProgressViewModel(Operation.RESTORE, false);
            restoreProgress.Details = Resources.Language.InitializingRestoreProcess;
        }

        /// <summary>
        /// Blocked means computer access is disallowed, or the device is online and backup or
        /// restore is disallowed. For example, an offline device that disallows backup is not
        /// blocked but is not capable either. The null check covers calls made before the options
        /// page exists.
        /// </summary>
        internal void HandleDeviceStateUpdate()
        {
            var device = DeviceViewModel.Device;
            IsBackupRestoreBlocked = device.IsComputerAccessDisallowed || (device.IsOnline && device.IsBackupRestoreDisallowed);

            IsBackupRestoreCapable = DeviceViewModel.Device.IsOnline && DeviceViewModel.Device.TransportSupported(TransportType.Usb);

            if (BackupOptionsViewModel != null)
            {
                BackupOptionsViewModel.HandleDeviceStateUpdate(this.IsBackupRestoreBlocked);
            }
        }

        /// <summary>
        /// Events for other devices, and changes other than connect or transport status, are
        /// ignored. Only a change from no USB to USB starts an auto backup check, without a device
        /// token. State is then re-derived for both kinds of change.
        /// </summary>
        internal void DeviceAttributeChangedEventHandler(IDeviceAttributeChangedEventData attributeChange)
        {
            if (!attributeChange.Device.Equals(DeviceViewModel.Device))
            {
                return;
            }

            if ((attributeChange.ChangedAttribute != DeviceAttributeChangeItem.ConnectStatus &&
                    attributeChange.ChangedAttribute != DeviceAttributeChangeItem.TransportStatus))
            {
                return;
            }

            if (attributeChange.ChangedAttribute == DeviceAttributeChangeItem.TransportStatus)
            {
                if (DeviceViewModel.Device.TransportSupported(TransportType.Usb))
                {
                    if (!this.IsUSBTransportSupported)
                    {
                        this.IsUSBTransportSupported = true;

                        // auto backup with transport changed.
                        LogService.Logger.Info("Device transport changed, and USB supported now, recheck the auto backup again.");

                        // Invoke backup.
                        EvaluateAutoBackupAndDispatch();
                    }
                }
                else
                {
                    LogService.Logger.Info("Device transport changed, and USB is not supported now.");
                    this.IsUSBTransportSupported = false;
                }
            }

            HandleDeviceStateUpdate();
        }

        private void DeviceDisconnectedEventHandler(IDevice device)
        {
            // This is a reference comparison, so only this view model's device instance is
            // affected.
            if (device == DeviceViewModel.Device)
            {
                if (_activeCustomizeDialog != null)
                {
                    // if we have a backup configuration dialog open and the device disconnects, close the dialog.
                    _activeCustomizeDialog.Close();
                    // Closing the dialog makes the blocking ShowDialog return. Nulling the field
                    // lets DoSettingsDialog see the abort and skip saving.
                    _activeCustomizeDialog = null;
                }
            }
        }
        #endregion device events

        /// <summary>
        /// Cancel is disabled even when there is no reboot service. When there is one, this blocks
        /// until the reboot wait finishes, only logs the outcome, and disposes the service, so
        /// callers must not use it afterwards.
        /// </summary>
        internal void WaitForReboot(IDeviceRebootService rebootService, BackupRestoreProgressViewModel restoreProgress, bool isDeviceSwitch)
        {
            restoreProgress.CancelEnabled = false;

            if (rebootService == null)
            {
                return;
            }

            restoreProgress.ChangeOperation(Operation.REBOOT, isDeviceSwitch);

            LogService.Logger.Info("Restore - reboot in progress.");
            if (rebootService.WaitForDeviceReboot(restoreProgress.HandleDeviceRebootProgress))
            {
                LogService.Logger.Info("Restore - reconnect the device.");
            }
            else
            {
                LogService.Logger.Error("Restore - reboot failed.");
            }

            rebootService.Dispose();
            return;
        }

        /// <summary>
        /// This builds the device's operation tab with the options page as its content and order
        /// index 100, and registers it on the device view model.
        /// </summary>
        public void AddBackupRestoreMenuItems()
        {
            var icon = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/backup-sm.png"));
            _backupOperationTab = new DefaultDeviceOperationTab(BackupOptionsViewModel)
            {
                Header = Resources.Language.OperationTabTitle,
                AutomationID = "BackupRestoreTab",
                IconImageSource = icon,
                OrderIndex = 100
            };
            
            DeviceViewModel.AddDeviceOperationTab(_backupOperationTab);
        }
    }
}
