/*
 * Connects a device backup/restore service to a progress view model. Progress callbacks pass each
 * update to the progress view model and tell the service whether to go on, based only on State.
 * Overwrite, media card switch and out-of-space prompts are shown through the progress view
 * model's dispatcher and view. A reboot notice sets a flag on the progress model. The handler
 * keeps per-operation state on the instance (PIN, State, operation, results, exception and a
 * remembered overwrite answer), and Reset clears it so the same handler can serve another
 * operation.
 */
using Torrora.Common.Filesystem;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View.Dialog;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device.BackupRestore;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Implements device service event handling
    /// </summary>
    public class DeviceBackupRestoreEventHandler : IDeviceBackupRestoreEventHandler
    {
        #region Fields
        private BackupRestoreProgressViewModel _progress;
        /// <summary>
        /// Three-state overwrite answer: null means ask for each conflicting file, while true or
        /// false is an answer the user applied to all, returned by HandleFileOverwrite without
        /// another prompt.
        /// </summary>
        private bool? _overwriteFile;        
        /// <summary>
        /// With the one-argument constructor this stays the default token, which never requests
        /// cancellation, so Cancelled is then always false.
        /// </summary>
        private System.Threading.CancellationToken _cancellationToken;
        #endregion //Fields

        #region Properties

        /// <summary>
        /// Stays 0 when no device is given to the constructor, and Reset sets it back to 0.
        /// </summary>
        public uint CurrentDevicePIN
        {
            get;
            set;
        }

        /// <summary>
        /// Every progress handler below reads this, and once it is CANCEL they all return false to
        /// stop the service.
        /// </summary>
        public OperationState State
        {
            get;
            set;
        }

        public Operation CurrentOperation
        {
            get;
            set;
        }

        public IBackupRestoreResults Results
        {
            get;
            set;
        }

        public BackupRestoreException Exception
        {
            get;
            set;
        }

        public bool IsDeviceSpaceInSufficient
        {
            get;
            set;
        }

        #endregion //Properties

        #region Constructor

        // <summary>
        /// Initialize DeviceBackupRestoreEventHandler
        /// </summary>
        /// <param name="progress">Progress </param>
        public DeviceBackupRestoreEventHandler(BackupRestoreProgressViewModel progress)
        {
            CurrentOperation = Operation.NONE;                        
            _progress = progress;
            this._overwriteFile = null;
        }

        /// <summary>
        /// A handler of one operation on the device (null when it is not known yet), cancelled with the token.
        /// </summary>
        public DeviceBackupRestoreEventHandler(Services.Device.IDevice device, BackupRestoreProgressViewModel progress, System.Threading.CancellationToken cancellationToken)
            : this(progress)
        {
            _cancellationToken = cancellationToken;
            // A null device is allowed and leaves CurrentDevicePIN at 0.
            if (device != null)
            {
                CurrentDevicePIN = device.PIN;
            }
        }

        /// <summary>
        /// The operation's token was cancelled.
        /// </summary>
        public bool Cancelled
        {
            // Separate from State: cancelling the token does not make the progress handlers return
            // false, and setting State to CANCEL does not change this value.
            get { return _cancellationToken.IsCancellationRequested; }
        }

        #endregion //Constructor

        #region Properties

        /// <summary>
        /// Each get builds a new delegate around the matching Handle method, so callers get a fresh
        /// delegate each time but the same behaviour.
        /// </summary>
        public Services.Common.HandleProgressDelegate DatabaseProgress
        {
            get
            {
                return new Services.Common.HandleProgressDelegate(HandleDatabaseProgress);
            }
        }

        public Services.Common.HandleProgressDelegate MediaCardProgress
        {
            get
            {
                return new Services.Common.HandleProgressDelegate(HandleMediaCardProgress);
            }
        }

        public Services.Common.HandleProgressDelegate ClearDatabaseProgress
        {
            get
            {
                return new Services.Common.HandleProgressDelegate(HandleClearDatabaseProgress);
            }
        }

        public Services.Common.HandleProgressDelegate DeviceImageProgress
        {
            get
            {
                return new Services.Common.HandleProgressDelegate(HandleDeviceImageProgress);
            }
        }

        public Services.Common.HandleProgressDelegate InitializationProgress
        {
            get
            {
                return new Services.Common.HandleProgressDelegate(HandleInitializationProgress);
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// The update is passed on even when cancelling; only the return value changes, true to
        /// continue and false once State is CANCEL.
        /// </summary>
        public bool HandleDatabaseProgress(Services.Common.IProgressInformation progress)
        {
            if (_progress != null)
            {
                _progress.UpdateEx(progress);
            }
            return (State != OperationState.CANCEL);
        }

        public bool HandleMediaCardProgress(Services.Common.IProgressInformation progress)
        {
            if (_progress != null)
            {
                // Media card progress is shown with the internal memory label, unlike the
                // database, clear and image handlers.
                _progress.UpdateEx(progress, Language.BackupRestoreInternalMemory);
            }
            return (State != OperationState.CANCEL);
        }

        public bool HandleClearDatabaseProgress(Services.Common.IProgressInformation progress)
        {
            if (_progress != null)
            {
                _progress.UpdateEx(progress);
            }
            return (State != OperationState.CANCEL);
        }

        public bool HandleDeviceImageProgress(Services.Common.IProgressInformation progress)
        {
            if (_progress != null)
            {
                _progress.UpdateEx(progress);
            }
            return (State != OperationState.CANCEL);
        }

        public bool HandleInitializationProgress(Services.Common.IProgressInformation progress)
        {
            if (_progress != null)
            {
                // Initialization progress goes to a separate update method on the progress model.
                _progress.UpdateInitialization(progress);
            }
            return (State != OperationState.CANCEL);
        }

        public MediaCardFileErrorResponse HandleFileOperationFailed(BackupRestoreOperation operation, IMediaCardFileInformation file)
        {
            // Every failed media card file aborts the operation, whatever the operation or file;
            // the user is not asked.
            return MediaCardFileErrorResponse.eAbort;
        }

        public bool HandleFileOverwrite(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile)
        {
            // A stored apply-to-all answer skips the prompt for all remaining conflicts until
            // Reset.
            if (_overwriteFile != null)
            {
                return (bool)_overwriteFile;
            }

            bool applyToAll = false;
            // Needs a progress view model, since its dispatcher and view host the prompt.
            bool overwrite = BackupRestoreMediaCardEventHandler.PromptHandleFileOverwrite(_progress.Dispatcher, _progress.View, currentFile, newFile, out applyToAll);
            // Only an apply-to-all answer is kept; otherwise the next conflict prompts again.
            if (applyToAll)
            {
                _overwriteFile = overwrite;
            }
            return overwrite;
        }

        public bool RequestSwitchToExternalMediaCard()
        {
            return BackupRestoreMediaCardEventHandler.RequestSwitchToExternalMediaCard(_progress.Dispatcher, _progress.View);
        }

        /// <summary>
        /// Handle callback for when a recoverable backup file error occurs
        /// </summary>
        /// <param name="errorInfo">Information about the file error</param>
        /// <returns>How to handle the error</returns>
        public BackupFileErrorResponse HandleRecoverableBackupFileError(IBackupFileError errorInfo)
        {
            bool shouldRetry = false;
            // Only insufficient-space errors get a retry prompt; any other error type fails at
            // once.
            IBackupFileInsufficientSpaceError noDiskError = errorInfo as IBackupFileInsufficientSpaceError;
            if (noDiskError == null)
            {
                return BackupFileErrorResponse.eFail;
            }

            // Invoke blocks until the dialog is closed, so shouldRetry already holds the user's
            // answer when it is read below.
            _progress.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(delegate 
            {
                //Prompt for retry
                MessageViewModel viewModel = new MessageViewModel();
                viewModel.SetTitle(Language.BackupRestoreMessageTitle);
                viewModel.SetButtonText(Language.BackupRestoreRetry, Language.BackupRestoreCancel);

                //Figure out what drive the error referred to                
                string drive = errorInfo.DriveInfo != null ? errorInfo.DriveInfo.Name : null;
                // Order of lookup: the error's drive info, then the volume root parsed from the
                // file name, then an empty string in the message.
                if (string.IsNullOrEmpty(drive))
                {
                    //In some cases, we don't get drive info so try to parse it from the filename
                    FilePath filePath = new FilePath(errorInfo.FileName);
                    if (filePath.Volume != null && filePath.Volume.RootFolder != null)
                    {
                        drive = filePath.Volume.RootFolder.ToString();
                    }
                    else
                    {
                        //Default to an empty string if we can't figure it out 
                        drive = String.Empty;
                    }
                }

                // For example 500 required and 200 available gives 300 missing, and all three are
                // formatted as file sizes in the message.
                var sizeMissing = noDiskError.SpaceRequired - noDiskError.SpaceAvailable;
                shouldRetry = viewModel.ShowView(_progress.View, Language.InsufficientBackupDiskSpaceTitle,
                    String.Format(CultureInfo.CurrentCulture, Language.InsufficientBackupDiskSpace,
                    FileSizeFormatter.ToFileSize(noDiskError.SpaceRequired),
                    FileSizeFormatter.ToFileSize(noDiskError.SpaceAvailable), FileSizeFormatter.ToFileSize(sizeMissing), drive), MessageType.WARNING);
            }));


            // A true result from the dialog asks the service to retry the write; anything else
            // fails the backup.
            if (shouldRetry)
            {
                return BackupFileErrorResponse.eRetry;
            }
            else
            {
                return BackupFileErrorResponse.eFail;
            }
        }

        public void HandleDeviceRebootOnRestoreCompleteNotification(RestoreRebootType rebootType)
        {
            // eNoReboot is ignored; any other reboot type is logged and marks the progress model
            // so a device reboot is expected.
            if (rebootType != RestoreRebootType.eNoReboot)
            {
                LogService.Logger.InfoFormat("Device reboot is required at end of restore: {0}", rebootType);
                _progress.DeviceReboot = true;
            }
        }

        /// <summary>
        /// Clears per-operation state only; the progress view model and the cancellation token are
        /// kept.
        /// </summary>
        public void Reset()
        {
            CurrentDevicePIN = 0;
            State = OperationState.NONE;
            CurrentOperation = Operation.NONE;
            Results = null;
            Exception = null;
            this._overwriteFile = null;
        }
        #endregion //Methods
    }
}
