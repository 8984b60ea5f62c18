/*
 * Drives the restore page of the device switch wizard. The constructor starts a thread-pool task
 * that restores the target device in one of two ways: through the loader client, or from a backup
 * file through the backup/restore service. Both paths first acquire the device and do their work
 * inside the acquire callback. They show errors and warnings through dialogs sent to the UI
 * thread, run CleanUp, and move the wizard on when the restore succeeds or takes the RestoreFinish
 * route. RestoreFinish deletes the backup file after a clean restore. On USB devices it also waits
 * for a Finish click, which HandleDeviceReboot holds back while a rebooting device is still
 * attached. The worker callback and the cleanup steps share the _hasRestoreError flag,
 * SwitchWizardInternalData and SwitchWizardViewModel.WizardCanceled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Tasks;
using CalneVio.Services.Logging;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// RestoreDeviceViewModel class
    /// </summary>
    public class RestoreDeviceViewModel : DeviceSwtichViewModelBase, IDeviceClient
    {
        #region Private fields
        /// <summary>
        /// The restore error flag
        /// </summary>
        private bool _hasRestoreError;
        /// <summary>
        /// The lock object.
        /// </summary>
        private object _lock;
        /// <summary>
        /// The sub task description
        /// </summary>
        private string _ProgressSubTaskDescription;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the RestoreDeviceViewModel class
        /// </summary>
        /// <param name="wizardWindow">The wizard window to be hooked up with RestoreDeviveViewModel</param>
        public RestoreDeviceViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            Title = Resources.Language.RestoreDevicePageTitle;
            ProgressViewModel = new ProgressViewModel();
            _lock = new object();
            // Gives the shared loader event handler instance this view model's dispatcher; because
            // the instance is shared, a page built later replaces this value.
            LoaderClientEventHandler.Instance.DialogDispatcher = Dispatcher;
            // The commands must exist before the worker task starts, because both restore paths
            // end by executing NextCommand or SkipPageCommand.
            CreateCommands();

            if (DeviceSwitchWizardContext != null)
            {
                // Turns off the wizard context's automatic cancel while this page restores the
                // device.
                DeviceSwitchWizardContext.AutoCancelEnabled = false;
            }
            if (!SwitchWizardInternalData.SwitchedByLoaderClient)
            {
                // Only the backup-file path uses the backup/restore service, so only it gets an
                // event handler. On the loader path BackupRestoreHandler stays null, and
                // RestoreFinish and HandleDeviceReboot both check for that.
                this.BackupRestoreHandler = new BackupRestoreEventHandler(this, this.ProgressViewModel, Operation.RESTORE);
            }
            else
            {
                // The loader path offers no cancel: cancel is both suppressed and disabled for the
                // whole restore.
                SupressCancel = true;
                CancelEnabled = false;
            }

            // The restore runs on a thread-pool task, so the constructor returns and the page can
            // render. Every UI change made by the restore code therefore goes through Dispatcher.
            Task task = new Task("DeviceSwitchBackupDevice backup Login/Logout task");
            task.AddOperation(new Services.Tasks.Operation(() =>
            {
                if (SwitchWizardInternalData.SwitchedByLoaderClient)
                {
                    this.RestoreDeviceByLoaderClient(SwitchWizardInternalData.TargetDevice);
                }
                else
                {
                    this.RestoreDevice(SwitchWizardInternalData.TargetDevice);
                }
            }));
            task.RunOnThreadPool();
        }

        /// <summary>
        /// Finalizes an instance of the RestoreDeviceViewModel class
        /// </summary>
        ~RestoreDeviceViewModel()
        {
            this.Dispose(false);
        }
        #endregion
        #region IncludedClasses
        /// <summary>
        /// This function gets called after the view is loaded
        /// </summary>
        public override void OnLoaded()
        {
            // Clears the back history so the user cannot navigate back to pages from before the
            // restore once it has started.
            WizardWindow.ClearBackHistory();
        }

        /// <summary>
        /// Determines whether [has fatal error] [the specified validation result].
        /// </summary>
        /// <param name="validationResult">The validation result.</param>
        /// <returns>
        ///   <c>true</c> if [has fatal error] [the specified validation result]; otherwise, <c>false</c>.
        /// </returns>
        private bool HasFatalError(IValidationResult validationResult)
        {
            // Only USER_SELECTION_REQUIRED is tolerated. Codes {USER_SELECTION_REQUIRED} give
            // false, while {USER_SELECTION_REQUIRED, X} give true as soon as X is reached. A null
            // or empty code array is not fatal.
            if (validationResult.ErrorCodes != null && validationResult.ErrorCodes.Length > 0)
            {
                foreach (ValidationError error in validationResult.ErrorCodes)
                {
                    if (error != ValidationError.USER_SELECTION_REQUIRED)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Restore device by loader client
        /// </summary>
        /// <param name="device">device to be loaded</param>
        private void RestoreDeviceByLoaderClient(IDevice device)
        {
            // The real work happens in the callback, which receives the device and the access
            // token used for ValidateDeviceAccess; a non-Success return from the request itself is
            // handled after this call.
            DeviceAcquireResult acquireResult = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.UsbHost, delegate(IDevice _device, object token, DeviceAcquireResult result)
            {
                // A missing LoaderClient is handled like a failed acquire: RestoreFinish shows the
                // connection error, cleans up and navigates.
                if (result == DeviceAcquireResult.Success && LoaderClient != null)
                {
                    // Stays empty, so the later warning text ends with two line breaks followed by
                    // nothing.
                    string moreDetailsURL = string.Empty;
                    if (device.ValidateDeviceAccess(token, LoaderClient))
                    {
                        try
                        {
                            // Points the shared loader event handler at this page before any
                            // loader call is made.
                            LoaderClientEventHandler.Instance.WizardViewModel = this;

                            if (LoaderClient.ConnectDevice())
                            {
                                LogService.Logger.Info("DeviceWizard: Begin Restore. ");
                                // Starts as true and is only cleared after UpdateDevice returns.
                                // Until then, any path that leaves early is treated as a failure
                                // by the finally block, which then skips the success navigation.
                                _hasRestoreError = true;

                                // define restore app selection
                                IAppUpdateSummary updateSummary = LoaderClient.GetAppUpdateSummary(true, false, true, false);

                                // try update
                                IValidationResult validationResult = LoaderClient.ValidateUpdate();

                                // Remembers that problem apps were deselected, so a warning
                                // listing their names is shown after the update.
                                bool deslectedBadApps = false;
                                StringBuilder appNames = new StringBuilder();

                                // something is wrong with the baseline, 5.0 OS image for example
                                if (!string.IsNullOrEmpty(validationResult.ErrorMessage) && HasFatalError(validationResult))
                                {
                                    // Cleared while the retry is prepared; the second validation
                                    // below decides whether it is set again.
                                    _hasRestoreError = false;

                                    // find out which apps do not exist anymore on the device
                                    // 18211205
                                    updateSummary = LoaderClient.GetAppUpdateSummary(true, false, false, false);

                                    // The array is sized to all applications, but only the slots
                                    // of apps that need an action are filled, so the other slots
                                    // stay null when passed to SelectApps.
                                    string[] deselectedApps = new string[updateSummary.Applications.Length];

                                    // Two blank lines come first, separating the warning text from
                                    // the list of app names added below.
                                    appNames.AppendLine();
                                    appNames.AppendLine();

                                    for (int lpCnt = 0; lpCnt < updateSummary.Applications.Length; lpCnt++)
                                    {
                                        // Any app whose required action is not NONE is treated as
                                        // a cause of the failure and is deselected.
                                        if (updateSummary.Applications[lpCnt].RequiredAction != UpdateAction.NONE)
                                        {
                                            deselectedApps[lpCnt] = updateSummary.Applications[lpCnt].ID;
                                            appNames.AppendLine(updateSummary.Applications[lpCnt].Name);
                                        }
                                    }

                                    LogService.Logger.Error("DeviceWizard: restore failed, deselecting problamatic Apps");

                                    deslectedBadApps = true;
                                    // The collected IDs go in as the second argument with null as
                                    // the first; the update state is then validated again.
                                    LoaderClient.SelectApps(null, deselectedApps);

                                    // validate the new state to see if we are able to install it
                                    validationResult = LoaderClient.ValidateUpdate();
                                }

                                // A second fatal validation stops the restore: the error dialog is
                                // shown, and since _hasRestoreError is true the finally block
                                // cleans up without navigating.
                                if (!string.IsNullOrEmpty(validationResult.ErrorMessage) && HasFatalError(validationResult))
                                {
                                    LogService.Logger.Info("DeviceWizard: Second restore attempt failed. ");
                                    _hasRestoreError = true;
                                    RestoreError(validationResult.ErrorMessage);
                                    return;
                                }
                                else if (!string.IsNullOrEmpty(validationResult.WarningMessage))
                                {
                                    // A non-fatal validation warning is shown as a warning dialog,
                                    // and the update still goes ahead.
                                    LogService.Logger.Info("DeviceWizard: Restore warning received from Loader ");
                                    LoaderOperationWarning(validationResult.WarningMessage);
                                }

                                // Runs the actual restore through the loader. A null result gets
                                // the generic loader-failure text instead of an error message.
                                IUpdateResult results = LoaderClient.UpdateDevice(true);

                                if (results == null || !String.IsNullOrEmpty(results.ErrorMessage))
                                {
                                    LogService.Logger.Error(string.Format("DeviceWizard: Restore faild with the Error message: {0}", results == null ? "NULL" : results.ErrorMessage));
                                    //check if there is an error and show error screen if there is one
                                    RestoreError(results == null ? Resources.Language.RestoreFailedLoaderIssue : results.ErrorMessage);
                                }
                                else if (!string.IsNullOrEmpty(results.WarningMessage))
                                {
                                    LogService.Logger.Error(string.Format("DeviceWizard: Restore Warning message: {0}", results == null ? "NULL" : results.WarningMessage));
                                    //check if there is an warning show loader warning screen
                                    LoaderOperationWarning(string.Format("{0}{1}{1}{2}  ", results.WarningMessage, Environment.NewLine, moreDetailsURL));
                                }
                                _hasRestoreError = false;

                                if (deslectedBadApps)
                                {
                                    // appNames starts with two line breaks, so the dialog shows
                                    // the warning text, a blank line, and then one app name per
                                    // line.
                                    LoaderOperationWarning(string.Format("{0} {1}", Resources.Language.WizardRestoreAppsWarning, appNames.ToString()));
                                }

                                // Tells the rest of the wizard that the restore to the new device
                                // is done, passing the shared wizard data.
                                InternalCommands.RestoreToNewDeviceCompleted.Execute(SwitchWizardInternalData);

                                // 20194204 - update the activated device when required
                                if (DeviceSwitchWizardContext != null)
                                {
                                    // Records the restored device as the wizard's new device so
                                    // the later activation steps use it.
                                    DeviceSwitchWizardContext.NewDevice = device;
                                }
                            }
                            else
                            {
                                // ConnectDevice returned false: shown as a loader failure, and the
                                // finally block does not navigate.
                                _hasRestoreError = true;
                                RestoreError(Resources.Language.RestoreFailedLoaderIssue);
                            }
                        }
                        catch (DeviceConnectionException e)
                        {
                            // Connection exceptions and all other exceptions end the same way,
                            // with a fatal-error dialog and no navigation; they differ only in the
                            // log text.
                            LogService.Logger.Error("DeviceWizard: DeviceConnectionException", e);
                            _hasRestoreError = true;
                            RestoreError(Resources.Language.WizardRestoreFatalError);
                        }
                        catch (Exception e)
                        {
                            LogService.Logger.Error("DeviceWizard: RestoreDevice exception ", e);
                            _hasRestoreError = true;
                            RestoreError(Resources.Language.WizardRestoreFatalError);
                        }
                        finally
                        {
                            // CleanUp runs whatever the outcome, releasing the loader client and
                            // logging a USB device out before any navigation is queued.
                            CleanUp();

                            // Navigation is queued only for a restore that did not fail and was
                            // not cancelled.
                            if (!_hasRestoreError && !SwitchWizardViewModel.WizardCanceled)
                            {
                                LogService.Logger.Info("DeviceWizard: Restore completed.");

                                // BeginInvoke queues the wait and the navigation on the UI thread
                                // without blocking this callback, so the finally block finishes
                                // first.
                                Dispatcher.BeginInvoke(
                                    DispatcherPriority.Normal,
                                    (Action)(() =>
                                    {
                                        // _device is the callback's device parameter. Without a
                                        // volume collection the wait is skipped and NextCommand
                                        // runs at once.
                                        if (_device.MassStorageVolumes != null)
                                        {
                                            // baugh we can't cancel now
                                            CanCancel = false;

                                            LogService.Logger.Info("Waiting for device volumes to mount");

                                            // wait for the device icons to appear we wait till all the volumes are mounted
                                            // the device icons will diplay the correct information when we go live
                                            // timeout after 10 seconds
                                            bool mounted = false;
                                            bool hasVols = false;
                                            bool hasVolumeErrors = false;
                                            DateTime expireTime = DateTime.Now;
                                            while (!mounted)
                                            {
                                                // Each pass makes an empty dispatcher call and
                                                // sleeps 25 ms before reading the volume states
                                                // again.
                                                this.Dispatcher.Invoke((Action)(() => { }));

                                                Thread.Sleep(25);

                                                // A volume counts as done when it is mounted or
                                                // reports an enable error other than OK. The first
                                                // volume still pending sets mounted back to false
                                                // and stops the scan for this pass.
                                                foreach (CalneVio.Services.Device.Storage.IMassStorageVolume massVolume in _device.MassStorageVolumes)
                                                {
                                                    hasVols = true;
                                                    if (massVolume.IsMounted || massVolume.EnableErrorCode != CalneVio.Services.Device.FileSystem.FileSystemDetailedErrorCode.OK)
                                                    {
                                                        mounted = true;
                                                        hasVolumeErrors = true;
                                                    }
                                                    else
                                                    {
                                                        mounted = false;
                                                        break;
                                                    }
                                                }

                                                // the device may not have any volumes
                                                if (!hasVols)
                                                {
                                                    // A device with an empty volume collection has
                                                    // nothing to wait for.
                                                    mounted = true;
                                                }

                                                // expireTime holds the start time, and the wait ends
                                                // once the Seconds part of the elapsed time is over
                                                // 10; for example, 11.2 seconds elapsed gives 11.
                                                TimeSpan timespan = DateTime.Now - expireTime;
                                                if (timespan.Seconds > 10)
                                                {
                                                    LogService.Logger.Info("Volume mount wait timeout");
                                                    mounted = true;
                                                }
                                            }

                                            // now wait for either 5 seconds
                                            if (hasVols)
                                            {
                                                // After the scan, a further delay runs with
                                                // hasVolumeErrors as its loop flag. It ends when the
                                                // Seconds part of the elapsed time is over 5, and is
                                                // skipped when no volume ever set the flag.
                                                LogService.Logger.Info("Delaying transition");

                                                expireTime = DateTime.Now;
                                                while (hasVolumeErrors)
                                                {
                                                    this.Dispatcher.Invoke((Action)(() => { }));

                                                    Thread.Sleep(25);

                                                    TimeSpan timespan = DateTime.Now - expireTime;
                                                    if (timespan.Seconds > 5)
                                                    {
                                                        hasVolumeErrors = false;
                                                    }
                                                }
                                            }
                                        }

                                        // Moves to the next page once the waits are over.
                                        NextCommand.Execute(null);
                                    }));
                            }

                            // Reset again after the navigation is queued, so a cancel seen during
                            // this restore does not carry over.
                            SwitchWizardViewModel.WizardCanceled = false;
                        }
                    }
                    else
                    {
                        // A device that fails the access check ends the restore like a failed acquire.
                        RestoreFinish(Resources.Language.WizardConnectionErrorDescription, false, false);
                    }
                }
                else
                {
                    LogService.Logger.Error("DeviceWizard: Could not acquire device for device restore.");
                    RestoreFinish(Resources.Language.WizardConnectionErrorDescription, false, false);
                }
            });

            // Handles a request that does not return Success; this is separate from the result the
            // callback receives.
            if (acquireResult != DeviceAcquireResult.Success)
            {
                LogService.Logger.Error("DeviceWizard: Could not acquire device for device restore.");
                //check if there is an error and show error screen if there is one and return
                RestoreFinish(Resources.Language.WizardConnectionErrorDescription, false, false);
            }
        }

        /// <summary>
        /// Restore device
        /// </summary>
        /// <param name="device">the target device</param>
        private void RestoreDevice(IDevice device)
        {
            // Without a backup file name there is nothing to restore. RestoreFinish shows the
            // error, cleans up and still navigates, and the file deletion is skipped because a
            // message was shown.
            if (string.IsNullOrEmpty(SwitchWizardInternalData.BackupFileFullName))
            {
                LogService.Logger.Error("DeviceWizard: The restore file name is invalid.");
                //check if there is an error and show error screen if there is one and return
                RestoreFinish(Resources.Language.WizardConnectionErrorDescription, false, false);

                return;
            }

            // Declared outside the callback. It stays null when no databases are found or space is
            // short, and the check below treats null as having no errors.
            IBackupRestoreResults results = null;
            DeviceAcquireResult acquireResult = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.UsbHost, delegate(IDevice _device, object token, DeviceAcquireResult result)
            {
                // On this path a failed acquire is shown as a warning that includes the backup
                // file name. The page then moves on with NextCommand directly, without going
                // through RestoreFinish.
                if (result != DeviceAcquireResult.Success)
                {
                    LogService.Logger.Error("DeviceWizard: Could not acquire device for device restore.");
                    LoaderOperationWarning(BuildWarningMessage(Resources.Language.WizardConnectionErrorDescription));
                    CleanUp();
                    // Invoke blocks this thread until the navigation has run on the UI thread.
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => NextCommand.Execute(null)));

                    return;
                }

                bool warning = false;
                string warningMessage = null;

                // Cancel requests from the page are routed to the event handler before the service
                // starts working.
                CancelDelegate = new CancelDelegate(this.BackupRestoreHandler.CancelDelegate);
                IBackupRestoreDeviceService service = device.GetBackupRestoreService(token, this.BackupRestoreHandler);
                // Kept so that RestoreFinish or HandleDeviceReboot can dispose of the service
                // later.
                this.BackupRestoreService = service;

                try
                {
                    // Loads the backup file and copies the values of its database map into a list;
                    // a null map leaves the list empty.
                    IBackupFile backupFile = BackupFileLoader.Load(SwitchWizardInternalData.BackupFileFullName);

                    List<IBackupDatabaseInformation> databases = new List<IBackupDatabaseInformation>();

                    if (backupFile.Databases != null)
                    {
                        foreach (KeyValuePair<string, IBackupDatabaseInformation> keyValuePair in backupFile.Databases)
                        {
                            databases.Add(keyValuePair.Value);
                        }
                    }

                    // With no databases, no restore is run and results stays null.
                    if (databases.Count > 0)
                    {
                        // Free space is checked first; too little space turns into a low-capacity
                        // warning instead of a restore.
                        if (service.IsDeviceSpaceSufficientForRestore(databases))
                        {
                            results = service.RestoreDevice(databases, null, SwitchWizardInternalData.BackupFileFullName,  null);
                        }
                        else
                        {
                            warning = true;
                            warningMessage = Resources.Language.DeviceSwitchTargetDeviceLowCapacity;
                        }
                    }

                    // Null results and results without errors are both treated as a completed
                    // restore.
                    if (results == null || !results.HasErrors)
                    {
                        InternalCommands.RestoreToNewDeviceCompleted.Execute(SwitchWizardInternalData);
                    }
                    else
                    {
                        // Builds a message from the failing databases in the same format as
                        // BackupRestoreErrors, for example a name, then " - ", then "7/10".
                        StringBuilder builder = new StringBuilder();

                        //check if the database object is not null and has any errors
                        if (results.DatabaseResults != null && results.DatabaseResults.HasErrors)
                        {
                            foreach (IDatabaseBackupRestoreResult databaseResult in results.DatabaseResults)
                            {
                                if (databaseResult.FailedRecords != 0)
                                {
                                    builder.Append(databaseResult.Name);
                                    builder.Append(" - ");
                                    builder.Append(string.Format("{0}/{1}", databaseResult.SuccessfulRecords, databaseResult.SuccessfulRecords + databaseResult.FailedRecords));
                                }
                                else if (databaseResult.EncodingError)
                                {
                                    builder.Append(string.Format("{0} ({1})", databaseResult.Name, Resources.Language.BackupRestoreEncoding));
                                    builder.Append(" - ");
                                    builder.Append(string.Format("{0}/{1}", databaseResult.SuccessfulRecords, databaseResult.SuccessfulRecords + databaseResult.FailedRecords));
                                }
                            }
                        }

                        warning = true;
                        // When no database entry qualified, the generic fatal-error text is used,
                        // so the message is never empty.
                        warningMessage = builder.Length > 0 ? builder.ToString() : Resources.Language.WizardRestoreFatalError;
                    }
                }
                catch (BackupRestoreException e)
                {
                    LogService.Logger.ErrorFormat("DeviceWizard: Restore exception: BackupRestore detail error = {0}, message: {1}", e.ErrorCode, e.Message);
                    // An exception after a user cancel is only logged, and no warning is shown for
                    // it.
                    if (!BackupRestoreHandler.Cancelled)
                    {
                        warning = true;
                        warningMessage = Resources.Language.WizardRestoreFatalError;
                    }
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("DeviceWizard: Restore exception", e);
                    if (!BackupRestoreHandler.Cancelled)
                    {
                        warning = true;
                        warningMessage = Resources.Language.WizardRestoreFatalError;
                    }
                }
                finally
                {
                    // Every outcome on this path ends here. A message makes RestoreFinish show a
                    // warning that includes the backup file name, and the handler's Cancelled flag
                    // stops navigation and file deletion.
                    this.RestoreFinish(warning ? warningMessage : null, true, BackupRestoreHandler.Cancelled);
                }
            });

            // A request that fails outright gets the same warning, cleanup and navigation as a
            // failed acquire inside the callback.
            if (acquireResult != DeviceAcquireResult.Success)
            {
                LogService.Logger.Error("DeviceWizard: Could not acquire device for device restore.");
                //check if there is an error and show error screen if there is one and return
                LoaderOperationWarning(BuildWarningMessage(Resources.Language.WizardConnectionErrorDescription));
                CleanUp();
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => NextCommand.Execute(null)));
            }
        }
        #endregion




        #region Properties
        /// <summary>
        /// Gets or sets ProgressViewModel
        /// </summary>  
        public ProgressViewModel ProgressViewModel { get; set; }
        #endregion
        #region Commands
        /// <summary>
        /// Create commands for Binding purpose
        /// </summary>
        private void CreateCommands()
        {
            // The command argument is ignored; each command only passes its action name to the
            // wizard window.
            NextCommand = new CommandBase((loaderClient) =>
            {
                WizardWindow.NavigateToAction("Next");
            });

            SkipPageCommand = new CommandBase((arg) =>
            {
                WizardWindow.NavigateToAction("SkipPage");
            });
        }
        /// <summary>
        /// Gets NextCommand
        /// </summary>
        public ICommand NextCommand { get; private set; }
        /// <summary>
        /// Gets SkipPageCommand
        /// </summary>
        public ICommand SkipPageCommand { get; private set; }
        #endregion
        #region Events
        /// <summary>
        /// Gets or sets RestoreCleanupCommand
        /// </summary>
        private ICommand RestoreCleanupCommand { get; set; }
        /// <summary>
        /// Gets or sets BackupRestoreService
        /// </summary>
        private IBackupRestoreDeviceService BackupRestoreService { get; set; }
        /// <summary>
        /// Gets or sets BackupRestoreHandler
        /// </summary>
        public BackupRestoreEventHandler BackupRestoreHandler { get; set; }

        /// <summary>
        /// Update the Loader Progress 
        /// </summary>
        /// <param name="progressDetails">Process details</param>
        public void UpdateLoadingProgress(IProgressUpdateSummary progressDetails)
        {
            // Invoke runs the update on the UI thread and blocks the caller until the bound
            // progress values are set.
            Dispatcher.Invoke(
             DispatcherPriority.Normal,
             (Action)(() =>
             {
                 if (ProgressViewModel != null)
                 {
                     ProgressViewModel.ProgressMaxValue = progressDetails.OverrallProgress.TotalSteps;
                     ProgressViewModel.ProgressValue = progressDetails.OverrallProgress.CurrentStep;
                     // Uses the sub-task description when there is one, and otherwise the overall
                     // description.
                     if (!String.IsNullOrEmpty(progressDetails.SubTaskProgress.Description))
                     {
                         ProgressViewModel.Description = progressDetails.SubTaskProgress.Description;
                     }
                     else
                     {
                         ProgressViewModel.Description = progressDetails.OverrallProgress.Description;
                     }
                 }
             }
             ));
        }
        /// <summary>
        /// Gets or sets the ProgressSubTaskDescription
        /// </summary>  
        public string ProgressSubTaskDescription
        {
            get
            {
                return _ProgressSubTaskDescription;
            }

            set
            {
                _ProgressSubTaskDescription = value;
                OnPropertyChanged("ProgressSubTaskDescription");
            }
        }

        /// <summary>
        /// Write warning message 
        /// </summary>
        /// <param name="warningText">warning text</param>
        /// <returns>Built warning message</returns>
        private string BuildWarningMessage(string warningText)
        {
            string warningMessage = null;

            // With a file name, the message is the text, a blank line, the file-name label, a line
            // break and the full path. For example, "Text" and "C:\b.bak" become "Text", "",
            // "Label", "C:\b.bak" on separate lines.
            if (!string.IsNullOrEmpty(SwitchWizardInternalData.BackupFileFullName))
            {
                warningMessage = string.Format("{0}{1}{1}{2}{1}{3}",
                    warningText,
                    Environment.NewLine,
                    Resources.Language.DeviceSwitchBackupFileFullName,
                    SwitchWizardInternalData.BackupFileFullName);
            }
            else
            {
                warningMessage = warningText;
            }

            return warningMessage;
        }

        /// <summary>
        /// Display restore error message
        /// </summary>
        /// <param name="error">error message</param>
        public void RestoreError(string error)
        {
            // Error dialogs pass true as the last argument, while warnings and results pass false.
            // Invoke blocks the worker until the UI thread has run DisplayErrorMessage.
            Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    SwitchWizardViewModel.DisplayErrorMessage(Resources.Language.WizardRestoreAppsWarningTitle, error, DialogState.Error, true);
                }));
        }

        /// <summary>
        /// Display loader warning message
        /// </summary>
        /// <param name="warning">warning message</param>
        public void LoaderOperationWarning(string warning)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    SwitchWizardViewModel.DisplayErrorMessage(Resources.Language.WizardRestoreAppsWarningTitle, warning, DialogState.Warning, false);
                }));
        }

        /// <summary>
        /// Display loader operation result message
        /// </summary>
        /// <param name="Result">operation result message</param>
        public void LoaderOperationResult(string Result)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    SwitchWizardViewModel.DisplayErrorMessage(Resources.Language.ProgressDesHeaderCompleteRestore, Result, DialogState.Success, false);
                }));
        }

        /// <summary>
        /// Enable cancel
        /// </summary>
        /// <param name="cancellable">is page cancellable?</param>
        public void EnableCancel(bool cancellable)
        {
        }

        /// <summary>
        /// Clean up 
        /// </summary>
        private void CleanUp()
        {
            // Only the loader path has a loader client to release.
            if (SwitchWizardInternalData.SwitchedByLoaderClient)
            {
                CleanLoaderClient(false, true);
            }

            InternalCommands.WizardCanceledCommand.UnregisterCommand(RestoreCleanupCommand);

            // 14447509 
            // If the device source is being acquired for USB then we need to logout from the device manager so we can get out of acquired state
            // This will allow us to add the device back with no problem
            if (SwitchWizardInternalData.TargetDevice != null && SwitchWizardInternalData.TargetDevice.DeviceClass == DeviceClassType.Usb)
            {
                LogService.Logger.Info("DeviceWizard: Force device logout.");
                DesktopManagement.DeviceLogout(SwitchWizardInternalData.TargetDevice);
            }

            // A cancel that came in during the restore is published as a can-close event now that
            // cleanup is done; the flag is reset afterwards.
            if (SwitchWizardViewModel.WizardCanceled)
            {
                eventAggregator.GetEvent<DeviceWizardCanCloseEvent>().Publish(true);
            }

            SwitchWizardViewModel.WizardCanceled = false;
        }

        /// <summary>
        /// Helper method to route to the next page
        /// </summary>
        /// <param name="message">message to display</param>
        /// <param name="warning">is the message a warning</param>
        /// <param name="cancelled">was the operation cancelled</param>
        private void RestoreFinish(string message, bool warning, bool cancelled)
        {
            // hasError means a message was shown, and it alone decides whether the backup file is
            // kept.
            bool hasError = false;

            if (!string.IsNullOrEmpty(message))
            {
                hasError = true;

                if (warning)
                {
                    LoaderOperationWarning(BuildWarningMessage(message));
                }
                else
                {
                    RestoreError(message);
                }
            }

            CleanUp();

            // A cancelled restore skips both the file deletion and the navigation; cleanup has
            // already run.
            if (!cancelled)
            {
                if (!hasError)
                {
                    LogService.Logger.InfoFormat("DeviceWizard: Restore is successful, without any warning and errors. Deleting the backup file ({0}).", SwitchWizardInternalData.BackupFileFullName);

                    // The backup file is deleted only after a clean restore. A failed delete is
                    // logged, and the stored name is cleared either way.
                    if (!string.IsNullOrEmpty(SwitchWizardInternalData.BackupFileFullName))
                    {
                        try
                        {
                            File.Delete(SwitchWizardInternalData.BackupFileFullName);
                        }
                        catch (Exception e)
                        {
                            LogService.Logger.Error("DeviceWizard: Deleting the backup file failed.", e);
                        }
                    }

                    SwitchWizardInternalData.BackupFileFullName = null;
                }

                bool deviceReboot = false;

                // A USB target does not navigate from here: cancel is turned off, Finish is
                // enabled, and the Finish click goes through HandleDeviceReboot.
                if (SwitchWizardInternalData.TargetDevice != null && SwitchWizardInternalData.TargetDevice.DeviceClass == DeviceClassType.Usb)
                {
                    deviceReboot = true;
                    SupressCancel = false;
                    CancelEnabled = false;
                    CanCancel = false;
                    FinishEnabled = true;
                    CanFinish = true;

                    // On the loader path BackupRestoreHandler is null, and no reboot is then
                    // pending.
                    this.DeviceReboot = this.BackupRestoreHandler != null && this.BackupRestoreHandler.DeviceReboot;
                    // DeviceReboot is a plain auto-property, so its change is announced here by
                    // hand.
                    OnPropertyChanged("DeviceReboot");
                    OnPropertyChanged("CanFinish");

                    FinishDelegate = new FinishDelegate(HandleDeviceReboot);
                }

                if (!deviceReboot)
                {
                    // On the navigating path the service is disposed now; on the USB path
                    // HandleDeviceReboot disposes it at finish instead.
                    if (BackupRestoreService != null)
                    {
                        BackupRestoreService.Dispose();
                        BackupRestoreService = null;
                    }

                    //set this to Action once the view is loaded, so that it doesn't violate the WIZARD DESIGN
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            // Devices that support service activation go to the next page; other
                            // devices, and a null target, skip that page.
                            if ((SwitchWizardInternalData.TargetDevice != null) && SwitchWizardInternalData.TargetDevice.Capabilities.ServiceActivationSupported)
                            {
                                LogService.Logger.Info("DeviceWizard: Next navigation.");
                                NextCommand.Execute(null);
                            }
                            else
                            {
                                LogService.Logger.Info("DeviceWizard: SkipPage navigation.");
                                SkipPageCommand.Execute(null);
                            }
                        }));
                }
            }
        }

        /// <summary>
        /// Handle device wizard cancel
        /// </summary>
        /// <returns>True to cancel, False otherwise</returns>
        private bool HandleDeviceReboot()
        {
            // Holds back Finish while a reboot is pending and the device is still attached: the
            // user is told to disconnect and false is returned. For example, DeviceReboot true and
            // IsAttached true gives false; after unplugging, the next call disposes the service
            // and returns true.
            if (this.BackupRestoreHandler != null && this.BackupRestoreHandler.DeviceReboot
                && (SwitchWizardInternalData.TargetDevice != null && SwitchWizardInternalData.TargetDevice.IsAttached))
            {
                MessageDialogBox.ShowMessage(Resources.Language.BackupDevicePageTitle, Resources.Language.DisconnectDevicePromptHeader,
                    Resources.Language.DisconnectDeviceForDSWText, MessageBoxImage.Information, MessageBoxButton.OK);

                return false;
            }

            if (BackupRestoreService != null)
            {
                BackupRestoreService.Dispose();
                BackupRestoreService = null;
            }

            return true;
        }

        #endregion
        #region Logging
        /// <summary>
        /// Get name
        /// </summary>
        public string Name
        {
            get
            {
                // Fixed identifier this client reports; Status below is fixed the same way.
                return "RestoreDeviceViewModel";
            }
        }

        /// <summary>
        /// Get status
        /// </summary>
        public string Status
        {
            get
            {
                return "RestoreDeviceViewModel Status";
            }
        }
        #endregion

        #region IDeviceClient Members

        /// <summary>
        /// Loads the operation context string; no context string is provided by this client
        /// </summary>
        /// <param name="id">The context string id</param>
        /// <param name="v">The context string</param>
        /// <returns>false</returns>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        #endregion

        #region IDeviceClient Members

        /// <summary>
        /// This property represents whether device needs to reboot after restore
        /// </summary>
        public bool DeviceReboot
        { get; set; }

        #endregion
    }
}
