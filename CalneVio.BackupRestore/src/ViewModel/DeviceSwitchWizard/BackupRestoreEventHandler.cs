namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    using Torrora.Common.Filesystem;
using CalneVio.BackupRestore.Resources;
    using CalneVio.BackupRestore.View;
    using CalneVio.BackupRestore.ViewModel;
    using CalneVio.BackupRestore.ViewModel.Helpers;
    using CalneVio.Common;
    using CalneVio.Common.ViewModel;
    using CalneVio.Common.ViewModel.Helpers;
    using SizeConverter = CalneVio.Common.ViewModel.Helpers.SizeConverter;
    using CalneVio.Services.Common;
    using CalneVio.Services.Device.BackupRestore;
    using CalneVio.Services.Device.MediaCard;
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// This class implements the IDeviceBackupRestore interface.
    /// It handles all the events that the device backup/restore communicates to it in handler call backs
    /// </summary>
    public sealed class BackupRestoreEventHandler : ViewModelBase, IDeviceBackupRestoreEventHandler
    {
        //the sync root
        private object _lock;
        //storing the current operation used in progress tasks
        private Operation _currentOperation;
        //the navigatoon view andview model that are passed from the viewer and view model
        private NavigationViewModel _navigationViewModel;
        //the viewmodel from progress control (bar, progress)
        private ProgressViewModel _progressViewModel;
        //the flag used for signalling cancel from outside to the process
        public bool Cancelled { get; set; }

        public bool DeviceReboot { get; set; }
        //the flags for file overwrite on media card (so not to ask every time user if he wants to overwrite)
        bool? _overwriteFile;
        // Keep a record of the timestamp of our last progress update (used for throttlling updates)
        DateTime _lastDateTime;
       

        /// <summary>
        /// Constructor for the backup restore event handler
        /// </summary>
        /// <param name="navigationViewModel">the navigation view model where the delegates are hooked to</param>
        /// <param name="progressViewModel">the progress view model: the progress window where we update the status</param>
        /// <param name="currentOperation">the current operation being performed: backup/restore.</param>
        public BackupRestoreEventHandler(NavigationViewModel navigationViewModel, ProgressViewModel progressViewModel, Operation currentOperation)
        {
            Cancelled = false;
            _navigationViewModel = navigationViewModel;
            _progressViewModel = progressViewModel;
            _currentOperation = currentOperation;
            _overwriteFile = null;
            _lock = new Object();
        }

        /// <summary>
        /// A Cancel Delegate that sets the flag for cancelling to true.
        /// I make the suposition that the update for the task with this setting will be the last step
        /// in them updatging task of the current operation
        /// </summary>
        public void CancelDelegate()
        {
            // Cancelled is read without taking the lock in the progress handlers, so the lock
            // gives no ordering on that side.
            lock (_lock)
            {
                Cancelled = true;
            }
        }
        
        /// <summary>
        /// Will update the progress bar for the backup of the database, when the database is read
        /// </summary>
        public HandleProgressDelegate DatabaseProgress
        {
            get { return this.HandleDatabaseProgress; }
        }
        /// <summary>
        /// No progress handler for the card image
        /// </summary>
        public HandleProgressDelegate MediaCardProgress
        {
            // A null delegate means the device service gets no progress callbacks for this phase.
            get { return null; }
        }
        /// <summary>
        /// No progress handler for the clearing of the database in the restore device operation
        /// </summary>
        public HandleProgressDelegate ClearDatabaseProgress
        {
            get { return null; }
        }
        /// <summary>
        /// Will update the progress bar with the device image status
        /// </summary>
        public HandleProgressDelegate DeviceImageProgress
        {
            get { return this.HandleDeviceImageProgress; }
        }
        /// <summary>
        /// Will update the progress bar for the initialization phase of the backup/restore phase
        /// </summary>
        public HandleProgressDelegate InitializationProgress
        {
            get { return this.HandleInitializationProgress; }
        }

        /// <summary>
        /// Accepts a db progress update without displaying it
        /// </summary>
        public bool HandleDatabaseProgress(IProgressInformation progress)
        {
            // Always returns true, so database progress never reports cancellation. A cancel is
            // seen only at the next image or initialization progress callback.
            return true;
        }

        public string DataName { get; set; }
        /// <summary>
        /// Will display a device image progress update in the progress viewer window
        /// </summary>
        public bool HandleDeviceImageProgress(IProgressInformation progress)
        {            
            // Invoke is synchronous, so the service thread waits until the UI has applied this
            // update.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (this._progressViewModel != null)
                {
                    // Progress is a 0 to 1 fraction scaled to percent. For example, 0.4567 gives
                    // 45, because the cast truncates.
                    int progressValue = (int)(progress.Progress * 100);
                    _progressViewModel.ProgressMaxValue = 100;
                    _progressViewModel.ProgressValue = progressValue;
                    if(!string.IsNullOrEmpty(progress.Description))
                        _progressViewModel.Description = progress.Description + " " + progress.ProgressSubTask;

                    IDeviceImageBackupProgressInformation imgInfo = progress as IDeviceImageBackupProgressInformation;

                    if (imgInfo != null)
                    {
                        // Only the size text is throttled. The bar value and description above are
                        // updated on every call.
                        bool update = false;
                        
                       
                        // Only update UI if any of these first two conditions are met:
                        // 1. This is the first time we are updating for this volume
                        // 2. This is the last time we will be updating for this volume;
                        //   A) Progress=1, but we still need to genreate another hives_assets_XXX.xproj (since Totals below to not increase in each call)
                        //   B) Progress<1, but this specific volume has just finished.
                        if (DataName != progress.DescriptionSubTask)
                        {
                            DataName = progress.DescriptionSubTask;
                            _lastDateTime = DateTime.Now;
                            update = true;
                        }
                        else if (progress.Progress == 1f || progress.ProgressSubTask == 1f)
                        {
                            _lastDateTime = DateTime.Now;
                            update = true;
                        }
                        else 
                        { 
                            // If the above two conditions are not met, then we will only update the UI with new progress iff
                            //   1. Next up condition is desynced from the clock (i.e. we haven't done this amount of progress updates recently)
                            //   OR
                            //   2. Next up condition is way too far off (if, for example, suddently clock is in future, then we should update at least this once)

                            TimeSpan reportInterval = new TimeSpan(1000  * 1000 * 10); // 1 sec report interval
                            DateTime nextUpdate = _lastDateTime + reportInterval;

                            if (nextUpdate <= DateTime.Now)
                            {
                                // DESYNC from clock state: Check if we have reached next update target
                                _lastDateTime = DateTime.Now;
                                update = true;
                            }

                            if (!update)
                            {
                                // SYNCED: Check if the next update is way too far off; this should not happen unless the system time is set back in time.
                                nextUpdate = DateTime.Now + reportInterval;
                                // After the clock moves back by more than one interval, the stored
                                // time lies ahead of now plus one interval, so without this reset
                                // updates would stall until the clock caught up.
                                if (_lastDateTime >= nextUpdate)
                                {
                                    // We are way off! System time must have been wiped backwards, so let's update and reset our "next update time"
                                    _lastDateTime = DateTime.Now;
                                    update = true;
                                }
                            }
                        }

                        if (update)
                        {
                            // Replaces the plain description set above with the formatted volume
                            // name and current and total image sizes.
                            string subTask = string.Format(Language.BackupRestoreImageFormat, progress.DescriptionSubTask, SizeConverter.ToFileSizeEx(imgInfo.CurrentImageBytes), SizeConverter.ToFileSizeEx(imgInfo.TotalImageBytes));
                            _progressViewModel.Description = string.Format(_currentOperation == Operation.BACKUP ? Language.ProgressOperationBackup : Language.ProgressOperationRestore, subTask);
                        }
                    }
                }
            }));

            // The cancel flag is read after the UI update, so a cancel made during the update is
            // reported in this same call.
            return !Cancelled;
        }
        
        /// <summary>
        /// Will display progress for the initialization phase of backup and restore
        /// </summary>
        public bool HandleInitializationProgress(IProgressInformation progress)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (this._progressViewModel != null)
                {
                    this._progressViewModel.Description = Language.InitializingBackupProcess;
                }
            }));

            return !Cancelled;
        }

        /// <summary>
        /// Aborts the failed media card file operation
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public MediaCardFileErrorResponse HandleFileOperationFailed(BackupRestoreOperation operation, IMediaCardFileInformation file)
        {
            // Any failed media card file operation stops the whole operation. The user is never
            // offered a retry or skip.
            return MediaCardFileErrorResponse.Abort;
        }

        /// <summary>
        /// Asks the user whether to overwrite a file, remembering the answer when the user chooses to
        /// </summary>
        /// <param name="currentFile"></param>
        /// <param name="newFile"></param>
        /// <returns></returns>
        public bool HandleFileOverwrite(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile)
        {
            // A remembered answer is per handler instance, which lives for one operation.
            if (_overwriteFile != null)
            {
                return (bool)_overwriteFile;
            }

            bool canRememberChoice = false;
            bool overwrite = BackupRestoreMediaCardEventHandler.PromptHandleFileOverwrite(this.Dispatcher, this.ViewSource as Window, currentFile, newFile, out canRememberChoice);
            if (canRememberChoice)
            {
                _overwriteFile = overwrite;
            }

            return overwrite;
        }

        /// <summary>
        /// Asks the user whether to switch to the external media card
        /// </summary>
        /// <returns></returns>
        public bool RequestSwitchToExternalMediaCard()
        {
            return BackupRestoreMediaCardEventHandler.RequestSwitchToExternalMediaCard(this.Dispatcher, this.ViewSource as Window);
        }

        /// <summary>
        /// Offers a retry when the backup disk runs out of space; aborts on any other error.
        /// </summary>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public BackupFileErrorResponse HandleRecoverableBackupFileError(IBackupFileError errorInfo)
        {
            bool retry = false;

            // Only insufficient-space errors can be retried. Every other recoverable error aborts
            // at once.
            IBackupFileInsufficientSpaceError noDiskError = errorInfo as IBackupFileInsufficientSpaceError;
            
            //user not handled 
            if(noDiskError == null)
            {
                return BackupFileErrorResponse.Abort;
            }

            // Blocks the service thread until the user answers the dialog on the UI thread.
            _navigationViewModel.Dispatcher.Invoke(() => 
            {
                MessageViewModel msgBox = new MessageViewModel();
                msgBox.SetTitle(Language.BackupRestoreMessageTitle);
                msgBox.SetButtonText(Language.BackupRestoreRetry, Language.BackupRestoreCancel);

                // Uses the drive name first and falls back to the root of the failing file path.
                // If neither is known, an empty name is shown.
                string volumeName = errorInfo.DriveInfo != null ? errorInfo.DriveInfo.Name : null;
                if (string.IsNullOrEmpty(volumeName))
                {
                    IFilePath errorFilePath = new FilePath(errorInfo.FileName);
                    if (errorFilePath.Volume != null && errorFilePath.Volume.RootFolder != null)
                    {
                        volumeName = errorFilePath.Volume.RootFolder.ToString();
                    }
                    else
                    {
                        volumeName = string.Empty;
                    }
                }


                // The shortfall is required minus available. For example, 5 GB required and 3 GB
                // available shows 2 GB missing.
                retry = msgBox.ShowView(Application.Current.MainWindow, Language.InsufficientBackupDiskSpaceTitle, 
                    string.Format(Language.InsufficientBackupDiskSpace, 
                    FileSizeFormatter.ToFileSize(noDiskError.SpaceRequired), FileSizeFormatter.ToFileSize(noDiskError.SpaceAvailable), FileSizeFormatter.ToFileSize(noDiskError.SpaceRequired-noDiskError.SpaceAvailable), volumeName), MessageType.WARNING);
            });
            
            if(!retry)
            {
                return  BackupFileErrorResponse.Abort;
            }

            return BackupFileErrorResponse.Retry;
        }

        public void HandleDeviceRebootOnRestoreCompleteNotification(RestoreRebootType rebootType)
        {
            // We should reboot unless reboot is "none"

            if (rebootType != RestoreRebootType.None)
            {
                LogService.Logger.InfoFormat("Device reboot is required at end of restore: {0}", rebootType);
                DeviceReboot = true;
            }
        }
    }
}
