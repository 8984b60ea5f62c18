/*
 * Runs the backup page of the device switch wizard. The constructor checks the source device, then
 * prepares either a service-based backup (backup file name plus event handler) or a loader-based
 * one with cancel disabled. It then queues a thread-pool task that logs the device out and back in
 * and starts the chosen backup. Both backup paths acquire the device with a callback that does the
 * work, and most outcomes end in BackupFinish. BackupFinish shows any error, runs CleanUp and
 * moves to the next page only when no error stands and the wizard was not cancelled. Loader
 * progress, warnings and errors come in through public methods that marshal onto the page's
 * dispatcher.
 */
using Torrora.Common.Filesystem;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View.DeviceSwitchWizard;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;


namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// The view model of the device backup page.
    /// </summary>
    public class BackupDeviceViewModel : DeviceSwtichViewModelBase, IDeviceClient
    {
        #region Fields

        /// <summary>
        /// Set in the loader path's finally block (true when the wizard was cancelled or an error
        /// text was set) and passed by CleanUp as the second argument to CleanLoaderClient.
        /// </summary>
        private bool _cleanupLoader;
        /// <summary>
        /// Backing field for ProgressSubTaskDescription, whose setter raises the change
        /// notification.
        /// </summary>
        private string _progressSubTaskDescription;

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters: commands are created before any BackupFinish call, because
        /// BackupFinish can execute NextCommand.
        /// </summary>
        public BackupDeviceViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            Title = Language.BackupDevicePageTitle;
            ProgressViewModel = new ProgressViewModel();
            //Create commands
            this.CreateCommands();
            // The loader event handler is a single shared instance, and its dialogs are pointed at
            // this page's dispatcher.
            LoaderClientEventHandler.Instance.DialogDispatcher = this.Dispatcher;
            if (DeviceSwitchWizardContext != null)
            {
                DeviceSwitchWizardContext.AutoCancelEnabled = false;
            }

            // With no source device an error is shown and the constructor returns without queuing
            // the backup task.
            if (this.SwitchWizardInternalData.SourceDevice == null)
            {
                LogService.Logger.Error("DeviceWizard: device object is null, could not retrive value from WizardData.");
                this.BackupFinish(null, Language.WizardBackupFatalError, false);
                return;
            }

            BackupRestoreModel backupRestoreModel = null;
            BackupRestoreEventHandler eventHandler = null;

            // Only the service path builds a model and handler; on the loader path both stay null
            // and BackupDevice is not called.
            if (this.SwitchWizardInternalData.SwitchedByLoaderClient == false)
            {
                backupRestoreModel = new BackupRestoreModel();
                backupRestoreModel.CurrentDevice = this.SwitchWizardInternalData.SourceDevice;
                backupRestoreModel.BackupLocationViewModel = new BackupLocationViewModel(null);
                BackupOptionsSheetViewModel sheetViewModel = new BackupOptionsSheetViewModel(backupRestoreModel);
                // BackupDevice refuses to run if this name comes back empty.
                this.SwitchWizardInternalData.BackupFileFullName = sheetViewModel.GetBackupFileName();                
                //Set up the backup progress and extended progress pages
                eventHandler = new BackupRestoreEventHandler(this, this.ProgressViewModel, Operation.BACKUP);
            }
            else
            {
                //We cannot cancel a loader based operation mid transfer
                this.SupressCancel = true;
                this.CancelEnabled = false;
            }


            //This task is to make sure that the device is logged in and get ready for the transfer
            Task task = new Task("DeviceSwitchBackupDevice backup Login/Logout task");
            // Captured by the task's delegate and set only when DeviceLogin throws
            // DeviceConnectionException.
            bool hasLoginError = false;
            task.AddOperation(new CalneVio.Services.Tasks.Operation(delegate()
                {
                    //Connecting to the device gives an error if the device is still in the OS.  Workaround is logout from device, then login.
                    if (this.SwitchWizardInternalData.SourceDevice.IsOnline)
                    {
                        LogService.Logger.InfoFormat("Logging out to device for Device switch backup. Device: {0}", this.SwitchWizardInternalData.SourceDevice);
                        DesktopManagement.DeviceLogout(this.SwitchWizardInternalData.SourceDevice);
                    }
                    if (!this.SwitchWizardInternalData.SourceDevice.IsConnected)
                    {
                        LogService.Logger.InfoFormat("Logging into to device for Device switch backup. Device: {0}", this.SwitchWizardInternalData.SourceDevice);
                        try
                        {
                            DesktopManagement.DeviceLogin(this.SwitchWizardInternalData.SourceDevice);
                        }
                        catch (DeviceConnectionException e)
                        {
                            LogService.Logger.Error("DeviceLogin failed.", e);
                            hasLoginError = true;
                        }
                    }
                    // A failed login shows the connection error and no backup is attempted.
                    if (hasLoginError)
                    {
                        LogService.Logger.InfoFormat("Logging into to device is failed. Device: {0}", this.SwitchWizardInternalData.SourceDevice);
                        this.BackupFinish(Language.WizardConnectionError, Language.WizardConnectionErrorDescription, false);
                        return;
                    }
                    if (this.SwitchWizardInternalData.SwitchedByLoaderClient)
                    {
                        BackupDeviceByLoaderClient(this.SwitchWizardInternalData.SourceDevice);
                    }
                    else
                    {
                        this.BackupDevice(this.SwitchWizardInternalData.SourceDevice, backupRestoreModel, eventHandler);
                    }
                }));
            // The work runs off the UI thread, which is why the dialogs and progress updates below
            // go through Dispatcher.Invoke.
            task.RunOnThreadPool();

        }

        #endregion

        #region Destructor

        /// <summary>
        /// The finalizer passes false to the base Dispose.
        /// </summary>
        ~BackupDeviceViewModel()
        {
            Dispose(false);
        }

        #endregion

        #region Override

        public override void OnLoaded()
        {
            WizardWindow.ClearBackHistory();
        }

        #endregion

        #region Private Members
        
        private void BackupDeviceByLoaderClient(IDevice device)
        {
            // The callback does the backup once the device is granted, with the token it receives;
            // a non-success result in the callback logs out and shows the connection error.
            DeviceAcquireResult acquireDeviceResult = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.All, delegate(IDevice _device, object token, DeviceAcquireResult result)
            {
                if (result != DeviceAcquireResult.eSuccess)
                {
                    if (device.IsOnline)
                    {
                        LogService.Logger.Info("DeviceWizard: Force device logout.");
                        DesktopManagement.DeviceLogout(device);
                    }
                    LogService.Logger.Error("DeviceWizard: Could not acquire device.");
                    this.BackupFinish(Language.WizardConnectionError, Language.WizardConnectionErrorDescription, false);
                    return;
                }
                string desc = null;
                LoaderClientEventHandler leh = LoaderClientEventHandler.Instance;
                leh.WizardViewModel = this;
                // Stored on the page so that NextCommand can later hand the loader object to the
                // wizard data.
                LoaderClient = device.CreateLoaderClient(token, leh);
                try
                {
                    //If there is a Loader error, this operation will hang until recovery is initiated by the user (this operation would not return another wise).
                    IsBesActiveinSourceDevice = IsCurrentDeviceServicedByBES(token);
                    // If the client is null or the connect fails, the fatal error text is set, so
                    // BackupFinish stops instead of moving on to the next page.
                    if (LoaderClient != null && LoaderClient.ConnectDevice())
                    {
                        LogService.Logger.Info("DeviceWizard: Begin backup.");
                        // Called before BackupDevice with its arguments passed as they stand.
                        LoaderClient.GetAppUpdateSummary(true, false, true, false);
                        // A false result logs and sets the fatal error text, so this path also
                        // stops instead of going on to the next page.
                        bool backedUp = LoaderClient.BackupDevice(DeviceSwitchOptionsViewModel.CopyDeviceFiles, DeviceSwitchOptionsViewModel.CopyThirdPartyApplications);
                        if (backedUp)
                        {
                            // On success desc stays null, so the BackupFinish call in finally goes
                            // on to the next page.
                            InternalCommands.BackupOldDeviceCompleted.Execute(this.SwitchWizardInternalData);
                        }
                        else
                        {
                            LogService.Logger.Info("DeviceWizard: Backup error occured due to Loader related error.");
                            desc = Language.WizardBackupFatalError;
                        }
                    }
                    else
                    {
                        desc = Language.WizardBackupFatalError;
                    }
                }
                catch (DeviceConnectionException eConnect)
                {
                    LogService.Logger.Error("BackupDevice DeviceConnectionException", eConnect);
                    desc = Language.WizardBackupFatalError;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("BackupDevice exception", e);
                    desc = Language.WizardBackupFatalError;
                }
                finally
                {
                    //On clean, disconnect is done here as we want to disconnect after releasing the loader
                    //On error, we do not want to release the loader object so disconnect must happen in the tasks completed command
                    this._cleanupLoader = SwitchWizardViewModel.WizardCanceled || !String.IsNullOrEmpty(desc);
                    BackupFinish(null, desc, false);
                }
            });
            // The request itself failed, not the callback: log out if online and show the fatal
            // backup error.
            if (acquireDeviceResult != DeviceAcquireResult.eSuccess)
            {
                if (device.IsOnline)
                {
                    LogService.Logger.Info("DeviceWizard: Force device logout.");
                    DesktopManagement.DeviceLogout(device);
                }
                LogService.Logger.Error("DeviceWizard: Could not acquire device.");
                this.BackupFinish(null, Language.WizardBackupFatalError, false);
            }
        }

        private void BackupDevice(IDevice device, BackupRestoreModel model, BackupRestoreEventHandler backupRestoreHandler)
        {
            //Check that the file name is correct
            if (string.IsNullOrEmpty(this.SwitchWizardInternalData.BackupFileFullName))
            {
                LogService.Logger.Error("DeviceWizard: The backup file name is invalid.");
                this.BackupFinish(null, Language.WizardBackupFatalError, false);
                return;
            }
            IBackupRestoreResults backupResults = null;
            DeviceAcquireResult acquireDeviceResult = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.All, delegate(IDevice _device, object token, DeviceAcquireResult result)
                {
                    if (result != DeviceAcquireResult.eSuccess)
                    {
                        if (device.IsOnline)
                        {
                            LogService.Logger.Info("DeviceWizard: Force device logout.");
                            DesktopManagement.DeviceLogout(device);
                        }
                        LogService.Logger.Error("DeviceWizard: Could not acquire device.");
                        // This path shows the error with BackupError and calls CleanUp directly
                        // instead of BackupFinish, so the wizard does not move on from here.
                        BackupError(null, Language.WizardBackupFatalError, false);
                        CleanUp();
                        return;
                    }
                    string desc = null;
                    bool continueOption = false;
                    //Register the cancel delegate
                    base.CancelDelegate = new CancelDelegate(backupRestoreHandler.CancelDelegate);
                    //Create Backup/Restore service
                    IBackupRestoreDeviceService backupRestore = device.GetBackupRestoreService(token, backupRestoreHandler);
                    try
                    {
                        
                        // Database choice: a key that exactly equals "media" (case-sensitive) is
                        // added when BackupMediaData is set, and every other key when
                        // BackupApplicationData is set. For example, keys media, A and B with only
                        // application data chosen give A and B.
                        IDeviceDatabaseList databases = backupRestore.DeviceDatabases();
                        List<IDeviceDatabaseInformation> lst = new List<IDeviceDatabaseInformation>();
                        foreach (KeyValuePair<string, IDeviceDatabaseInformation> kvp in databases)
                        {
                            if (String.Compare(kvp.Key.ToString(), "media", false) == 0 && DeviceSwitchOptionsViewModel.BackupMediaData == true)
                                lst.Add(kvp.Value);
                            if (String.Compare(kvp.Key.ToString(), "media", false) != 0 && DeviceSwitchOptionsViewModel.BackupApplicationData == true)
                                lst.Add(kvp.Value);
                        }
                        //BackupRestore
                        if (lst.Count > 0)
                        {
                            // GallaVia Handhelds Flash File System (HFFS) Application Data
                            if (lst.Count == 3)
                                backupResults = backupRestore.BackupDevice(false, this.SwitchWizardInternalData.BackupFileFullName);
                            else
                                backupResults = backupRestore.BackupDevice(lst, false, this.SwitchWizardInternalData.BackupFileFullName);
                        }

                        //Do NOT clear the source device on an error we want to continue using it
                        if (backupResults == null || !backupResults.HasErrors)
                        {
                            InternalCommands.BackupOldDeviceCompleted.Execute(this.SwitchWizardInternalData);
                        }
                        else
                        {
                            //log value of successful backup in case of error
                            StringBuilder sb = new StringBuilder();
                            // Only database results flagged with errors add detail to the message.
                            if (backupResults.DatabaseResults != null && backupResults.DatabaseResults.HasErrors == true)
                            {
                                // Even Mobile Data Service (MDS), DRMStorage and PIMStorage are not in device database collections!
                                foreach (IDatabaseBackupRestoreResult dbResult in backupResults.DatabaseResults)
                                {
                                    // For example 8 successful and 2 failed records give "Name -
                                    // 8/10".
                                    if (dbResult.FailedRecords != 0) // Displayed by MediaCardManifest
                                    {
                                        sb.Append(dbResult.Name);
                                        sb.Append(" - ");
                                        sb.Append(string.Format("{0}/{1}", dbResult.SuccessfulRecords, dbResult.SuccessfulRecords + dbResult.FailedRecords));
                                    }
                                    else if (dbResult.EncodingError == true)
                                    {
                                        sb.Append(string.Format("{0} ({1})", dbResult.Name, Resources.Language.BackupRestoreEncoding));
                                        sb.Append(" - ");
                                        sb.Append(string.Format("{0}/{1}", dbResult.SuccessfulRecords, dbResult.SuccessfulRecords + dbResult.FailedRecords));
                                    }
                                }
                            }                            
                            // Falls back to the generic fatal text when no database gave detail.
                            // continueOption lets the error dialog offer continuing, and a Yes
                            // answer still moves the wizard on.
                            desc = sb.Length > 0 ? sb.ToString() : Language.WizardBackupFatalError;
                            continueOption = true;
                        }
                    }
                    catch (BackupRestoreException eBackup)
                    {                        
                        LogService.Logger.ErrorFormat(
                            "DeviceWizard backup exception: BackupRestore detail error = {0}, message: {1}",
                            eBackup.ErrorCode, eBackup.Message);
                        // When the handler's token was cancelled, desc stays null, so the
                        // exception is only logged and no error dialog is shown.
                        if (!backupRestoreHandler.Cancelled)
                        {
                            desc = Language.WizardBackupFatalError;
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("DeviceWizard backup exception", e);
                        desc = Language.WizardBackupFatalError;
                    }
                    finally
                    {
                        // Runs on every outcome after acquisition, so cleanup and navigation are
                        // decided in one place.
                        BackupFinish(null, desc, continueOption);
                    }
                });

            if (acquireDeviceResult != DeviceAcquireResult.eSuccess)
            {
                if (device.IsOnline)
                {
                    LogService.Logger.Info("DeviceWizard: Force device logout.");
                    DesktopManagement.DeviceLogout(device);
                }
                LogService.Logger.Error("DeviceWizard: Could not acquire device.");
                this.BackupFinish(null, Language.WizardBackupFatalError, false);
            }
        }

        /// <summary>
        /// Returns true if any service book with one of the five CIDs (case-insensitive) has a
        /// matching vendor id, or has no ServiceId but uses per-service encryption and a Uid
        /// without '@'. A connection error is logged and whatever was found before it is returned.
        /// </summary>
        public bool IsCurrentDeviceServicedByBES(object token)
        {
            const string CMIME_CID = "CMIME";
            const string CICAL_CID = "CICAL";
            const string SYNC_CID = "SYNC";
            const string IPPP_CID = "IPPP";
            const string ALP_CID = "ALP";
            const uint PER_SERVICE_ENCRYPTION = 2;

            bool bDeviceServicedByBES = false; 

            // Load the device service books from the handheld
            IHandheldAgentService handheldAgentService = SwitchWizardInternalData.SourceDevice.GetHandheldAgentService(token);
            try
            {
                IDeviceServiceBooks serviceBooks = handheldAgentService.GetDeviceServiceBooks(HandheldAgentLoadType.ServiceBooksOnly);
                foreach (IDeviceServiceBook serviceBook in serviceBooks)
                {
                    // Checks the CID as the other values may differ depending on the loading method
                    if ((String.Compare(serviceBook.Cid, CMIME_CID, true) == 0) ||
                        (String.Compare(serviceBook.Cid, CICAL_CID, true) == 0) ||
                        (String.Compare(serviceBook.Cid, SYNC_CID, true) == 0) || 
                        (String.Compare(serviceBook.Cid, IPPP_CID, true) == 0) ||
                        (String.Compare(serviceBook.Cid, ALP_CID,  true) == 0))
                    {
                        string Uid = serviceBook.Uid;
                        if (serviceBook.ServiceId != null)
                        {
                            // Keeps the low 16 bits; for example 0x00030005 gives 5.
                            uint? VendorId = serviceBook.ServiceId & 0xFFFF;
                            switch(VendorId)
                            {
                                // Vendor 0 never sets the flag: a name other than "Unite" skips to
                                // the next book, and "Unite" just breaks out of the switch.
                                case 0: // TORRORA BES
                                    if (String.Compare(serviceBook.Name, "Unite", true) != 0)
                                        continue;   // Checks for Unite Daemon (Outlook access) and other non-BES services (ie. BIS Mail)
                                    break;
                                case 1: // Novell GroupWise NotifyLink
                                case 5: // Lotus Domino Web Access
                                case 6: // Lotus Domino Native (Traveler)
                                case 7: // IBM Traveler (Selectivesync)
                                    bDeviceServicedByBES = true;
                                    break;
                                // Any other vendor id skips this book.
                                default:
                                    continue;
                            }
                        }
                        else if (serviceBook.EncryptionType == PER_SERVICE_ENCRYPTION && Uid.IndexOf('@')==-1)
                        {
                            bDeviceServicedByBES = true;
                        }
                    }
                }
            }
            catch (DeviceConnectionException e)
            {
                LogService.Logger.Error("Restore Wizard: Error occuring loading DeviceServiceBooks", e);
            }
            return bDeviceServicedByBES;
        }

        #endregion

        #region Implementing IDeviceClient

        public string Name
        {
            get { return "BackupDeviceViewModel"; }
        }

        public string Status
        {
            get { return "BackupDeviceViewModel Status"; }
        }

        /// <summary>
        /// No context strings are supplied, so the device layer gets false for every id.
        /// </summary>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        #endregion //Implementing IDeviceClient

        #region Properties

        public ProgressViewModel ProgressViewModel { get; private set; }
        
        public string ProgressSubTaskDescription
        {
            get { return _progressSubTaskDescription; }
            set
            {
                _progressSubTaskDescription = value;
                this.OnPropertyChanged("ProgressSubTaskDescription");
            }
        }

        #endregion

        #region Command and Command Handlers

        private void CreateCommands()
        {

            // The command argument is ignored; the page's LoaderClient is copied into the wizard
            // data before navigating so the next page can use it.
            NextCommand = new CommandBase(delegate(object loaderClient)
            {
                SwitchWizardInternalData.LoaderObject = LoaderClient;
                WizardWindow.NavigateToAction("Next");
            });
        }

        public ICommand NextCommand { get; private set; }

        /// <summary>
        /// Static and shared across pages; CleanUp unregisters it from the wizard cancel command.
        /// </summary>
        internal static ICommand BackupCleanupCommand { get; set; }

        /// <summary>
        /// Static, so the result of the loader path outlives this page.
        /// </summary>
        internal static bool IsBesActiveinSourceDevice { get; private set; }

        #endregion //Command and Command Handlers

        #region Loader Connection Handle Progress Event

        /// <summary>
        /// Called from the loader side and marshalled synchronously to the UI thread. A non-empty
        /// sub-task description wins over the overall description.
        /// </summary>
        public void UpdateLoadingProgress(IProgressUpdateSummary progressDetails)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                if (this.ProgressViewModel != null)
                {
                    this.ProgressViewModel.ProgressMaxValue = progressDetails.OverrallProgress.TotalSteps;
                    this.ProgressViewModel.ProgressValue = progressDetails.OverrallProgress.CurrentStep;
                    if (String.IsNullOrEmpty(progressDetails.SubTaskProgress.Description))
                    {
                        this.ProgressViewModel.Description = progressDetails.OverrallProgress.Description;
                    }
                    else
                    {
                        this.ProgressViewModel.Description = progressDetails.SubTaskProgress.Description;
                    }
                }
            });
        }

        /// <summary>
        /// Blocks until the dialog closes and returns the user's choice for BackupFinish. A null or
        /// empty errorText is replaced by the generic backup error title.
        /// </summary>
        public MessageBoxResult BackupError(string errorText, string errorExplanation, bool continueOption)
        {
            MessageBoxResult messageResult = MessageBoxResult.None;
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
           {
               messageResult = SwitchWizardViewModel.DisplayErrorMessage(string.IsNullOrEmpty(errorText) ? Language.WizardBackupError : errorText, errorExplanation, DialogState.Error, true, continueOption);
           });
            return messageResult;
        }

        public void LoaderOperationWarning(string warning)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                // Warnings offer no continue option, and their result is discarded.
                SwitchWizardViewModel.DisplayErrorMessage(Language.WizardBackupError, warning, DialogState.Warning, false);
            });
        }

        /// <summary>
        /// Loading of software is not cancellable, so set it to false, if an operation is called cancellble
        /// </summary>
        /// <param name="cancellable">if set to <c>true</c> [cancellable].</param>
        public void EnableCancel(bool cancellable)
        {
            // Do notihing
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Cleans up the UI.
        /// </summary>
        private void CleanUp()
        {
            // Only the loader path has a loader client to release.
            if (this.SwitchWizardInternalData.SwitchedByLoaderClient)
            {
                CleanLoaderClient(false, _cleanupLoader);
            }
            // The source device is logged out on every outcome.
            if (this.SwitchWizardInternalData.SourceDevice != null)
            {
                LogService.Logger.Info("DeviceWizard: Force device logout.");
                DesktopManagement.DeviceLogout(this.SwitchWizardInternalData.SourceDevice);
            }
            //Unregister for the cancel event
            InternalCommands.WizardCanceledCommand.UnregisterCommand(BackupCleanupCommand);
            //notify main WizardWindow to close
            if (SwitchWizardViewModel.WizardCanceled)
            {
                eventAggregator.GetEvent<DeviceWizardCanCloseEvent>().Publish(true);
            }
            SwitchWizardViewModel.WizardCanceled = false;
        }

        private void BackupFinish(string errorText, string errorExplanation, bool continueOption)
        {
            bool shouldCancel = false;
            // Either text being non-empty counts as an error; with both null or empty no dialog is
            // shown and the wizard can advance.
            if (!string.IsNullOrEmpty(errorText) || !string.IsNullOrEmpty(errorExplanation))
            {
                shouldCancel = true;
            }
            MessageBoxResult messageResult = MessageBoxResult.None;
            if (shouldCancel)
            {
                messageResult = this.BackupError(errorText, errorExplanation, continueOption);
            }
            //If the error message is YES, then the wizard should continue to restore
            if (continueOption && messageResult == MessageBoxResult.Yes)
            {
                shouldCancel = false;
            }
            // Cleanup runs on every outcome, before deciding whether to go on; it also resets
            // WizardCanceled, so the value is read before the reset.
            bool wasCanceled = SwitchWizardViewModel.WizardCanceled;
            this.CleanUp();
            // For example, a database error with continueOption true and a Yes answer advances,
            // while a No answer, or any cancel, stops on this page.
            if (!shouldCancel && !wasCanceled)
            {
                LogService.Logger.Info("DeviceWizard: Backup completed.");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(delegate
                {
                    this.NextCommand.Execute(null);
                }));
            }
        }

        #endregion
    }
}
