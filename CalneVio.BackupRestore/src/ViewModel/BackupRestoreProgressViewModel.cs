/*
 * Drives the progress dialog of a device backup, restore or clear. ChangeOperation first picks the
 * title, the header and the format string for the item line. Progress reports then arrive through
 * UpdateEx, UpdateInitialization or HandleDeviceRebootProgress, and each of these ends in Update.
 * Update copies texts and percentages into bound properties and returns false once CancelRequested
 * is set, which lets a caller stop. SetState switches between the running layout and the finished
 * layout (State NORMAL), and the done controls, button caption and reboot warning all follow from
 * that. ShowView blocks in a modal dialog and holds View only while it is open.
 */
using System;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Services.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;

using System.Windows;
using System.Windows.Threading;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Front Logic of Backup Restore Operation Progress View
    /// </summary>
    public class BackupRestoreProgressViewModel : ProgressViewModel
    {
        /// <summary>
        /// Supplies the current device whose friendly name AppendDeviceName puts into the title. It
        /// is null when the object is built through the parameterless constructor, and
        /// AppendDeviceName's catch then supplies the title.
        /// </summary>
        private BackupRestoreModel _model;

        /// <summary>
        /// Set only while ShowView's dialog is open and null otherwise, which is why CloseView and
        /// SetState check it before touching the window.
        /// </summary>
        public BackupRestoreProgressView View { get; private set; }

        /// <summary>
        /// Progress Window Title
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Progress Description Header
        /// </summary>
        public string DesHeader { get; private set; }

        /// <summary>
        /// Progress Description
        /// </summary>
        public string Des { get; private set; }

        /// <summary>
        /// Reboot Warning
        /// </summary>
        public string RebootWarning { get; set; }

        /// <summary>
        /// Progress current main Operation
        /// </summary>
        public string Operation { get; private set; }
        /// <summary>
        /// A format string whose {0} receives DataNameWithDetailInfo in UpdateEx. ChangeOperation
        /// or SetOperationPrefix must set it before UpdateEx formats with it, because string.Format
        /// throws ArgumentNullException on a null format.
        /// </summary>
        private string _operationPrefix;

        /// <summary>
        /// Progress Operation Description
        /// </summary>
        public string OperationDescription { get; private set; }

        /// <summary>
        /// Progress Operation Location
        /// </summary>
        public string OperationLocation { get; private set; }

        /// <summary>
        /// Text for automatically close view when operation was done
        /// </summary>
        public string AutoCloseCheckboxText { get; set; }
        
        /// <summary>
        /// Caption text supplied through SetButton.
        /// </summary>
        public string Restart { get; private set; }

        /// <summary>
        /// Progress Operation type
        /// </summary>
        public Operation CurrentOperation { get; private set; }

        /// <summary>
        /// Update keeps this as the inverse of the report's IsIncrementalProgressAvailable, so the
        /// bar spins when no percentage is known.
        /// </summary>
        public bool IsProgressIndeterminate { get; private set; }


        private bool _error;
        /// <summary>
        /// Flag for check if it's have error occurent
        /// </summary>
        public bool Error 
        {
            // Setting Error raises a change notification, so bound error visuals refresh without a
            // separate call.
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }

        public IBackupRestoreDeviceService BackupRestoreService { get; set; }

        /// <summary>
        /// indicate that device is rebooted
        /// </summary>
        public bool DeviceReboot { get; set; }

        /// <summary>
        /// Property for showing restart button for restore operation incase client don't want auto reboot
        /// </summary>
        public Visibility ShowExtraButton
        {
            get
            {
                // Always Collapsed, so the extra restart button never takes layout space whatever
                // the state.
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Show visibility of Done control when not reboot
        /// </summary>
        public Visibility ShowDoneHidden
        {
            get
            {
                // While a reboot is pending the done control stays Hidden, keeping its space, even
                // in the finished state; ShowDoneCollapsed gives the layout that frees the space
                // instead.
                if (DeviceReboot)
                {
                    return Visibility.Hidden;
                }

                if (State == BackupRestoreProgressState.NORMAL)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Show visibility of Done control when reboot
        /// </summary>
        public Visibility ShowDoneCollapsed
        {
            get
            {
                // Unlike ShowDoneHidden this ignores DeviceReboot and collapses the control,
                // removing it from layout, while the operation is still running.
                if (State == BackupRestoreProgressState.NORMAL)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Show visibility of progress control
        /// </summary>
        public Visibility ShowProgress
        {
            get
            {
                // The bar shows in every state except NORMAL, the finished state in which the done
                // controls appear instead.
                if (State != BackupRestoreProgressState.NORMAL)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Button action text: Cancel or Close
        /// </summary>
        public string ActionButtonText
        {
            get
            {
                // While running the one action button reads Cancel; once State is NORMAL the same
                // button reads Close.
                if (State != BackupRestoreProgressState.NORMAL)
                {
                    return Language.BackupRestoreCancel;
                }

                return Language.BackupRestoreClose;
            }
        }

        /// <summary>
        /// True if cancel Button is enable
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Set state of progress view: Cancel require or Done
        /// </summary>
        public BackupRestoreProgressState State { get; set; }

        /// <summary>
        /// True if view is auto closed when operation done
        /// </summary>
        public bool AutoClose { get; set; }

        /// <summary>
        /// Name of database or media card
        /// </summary>
        public string DataName { get; private set; }

        /// <summary>
        /// Include detail data name 
        /// </summary>
        public string DataNameWithDetailInfo { get; private set; }

        /// <summary>
        /// Command for Cancel button
        /// </summary>
        public CommandBase CancelProgressCommand { get; private set; }

        /// <summary>
        /// Delegate call to cancel operation
        /// </summary>
        private CancelOperation CancelDelegate { get; set; }

        /// <summary>
        /// Constructor of Backup and Restore View Model
        /// </summary>
        /// <param name="cancelOperation">Delegates Call Cancel Operation</param>
        public BackupRestoreProgressViewModel(CancelOperation cancelOperation, BackupRestoreModel model)
        {
            _model = model;

            CancelDelegate = cancelOperation;
            // The object starts in the finished state, and Reset returns to it. Callers switch to
            // a running state through SetState before progress arrives, so the bar and the Cancel
            // caption show.
            State = BackupRestoreProgressState.NORMAL;
            IsEnabled = true;
            //set command for button
            CancelProgressCommand = new CommandBase(p => CancelExecute());
        }

        /// <summary>
        /// A progress with no cancel delegate: the per-device operations cancel through their device work item.
        /// </summary>
        public BackupRestoreProgressViewModel()
            : this(null, null)
        {
        }

        /// <summary>
        /// A progress of the operation (see ChangeOperation).
        /// </summary>
        public BackupRestoreProgressViewModel(Operation operation, bool isDeviceSwitch)
            : this()
        {
            // Sets the texts at once, so a dialog shown right after construction already has its
            // title and header.
            ChangeOperation(operation, isDeviceSwitch);
        }

        /// <summary>
        /// Bytes the operation transfers.
        /// </summary>
        public ulong TotalSize { get; set; }

        /// <summary>
        /// Moves the progress to the operation: its title, header and item text. A migration reads as a restore and a
        /// migration backup as a backup; a device switch shows the same texts. A reboot keeps the texts.
        /// </summary>
        public void ChangeOperation(Operation operation, bool isDeviceSwitch)
        {
            // Migration shares the restore texts and migration backup shares the backup texts.
            // Operations without a case leave the title, header and prefix as they were.
            switch (operation)
            {
                case CalneVio.BackupRestore.ViewModel.Operation.BACKUP:
                case CalneVio.BackupRestore.ViewModel.Operation.MIGRATION_BACKUP:
                    SetTitle(CalneVio.BackupRestore.ViewModel.Operation.BACKUP);
                    SetDescriptionHeader(Language.ProgressDesHeaderBackup);
                    SetOperationPrefix(Language.ProgressOperationBackup);
                    break;
                case CalneVio.BackupRestore.ViewModel.Operation.RESTORE:
                case CalneVio.BackupRestore.ViewModel.Operation.MIGRATION:
                    SetTitle(CalneVio.BackupRestore.ViewModel.Operation.RESTORE);
                    SetDescriptionHeader(Language.ProgressDesHeaderRestore);
                    SetOperationPrefix(Language.ProgressOperationRestore);
                    break;
                case CalneVio.BackupRestore.ViewModel.Operation.CLEAR:
                    SetTitle(operation);
                    SetDescriptionHeader(Language.ProgressDesHeaderClear);
                    SetOperationPrefix(Language.PregressOperationClear);
                    break;
            }

            // SetTitle has just stored the mapped value (BACKUP or RESTORE), so this line puts
            // back the real operation; for example, MIGRATION stays MIGRATION here even though its
            // title is the restore title.
            CurrentOperation = operation;
        }

        /// <summary>
        /// Progress of waiting for the device to come back from its reboot.
        /// </summary>
        public bool HandleDeviceRebootProgress(Services.Device.DeviceReboot.IRebootProgressInformation progress)
        {
            // Reboot waiting reuses Update, so it fills the same bars and also returns false once
            // a cancel has been requested.
            return Update(progress);
        }

        /// <summary>
        /// Handle Cancel command
        /// </summary>
        internal void CancelExecute()
        {
            // The button is disabled and announced before the delegate runs, so it can't be
            // pressed a second time while the cancel is in progress. With no delegate, as after
            // the parameterless constructor, only the button changes.
            EnableCloseButton(false);

            //Call to invoke cancel task
            if (CancelDelegate != null)
            {
                CancelDelegate();
            }
        }

        /// <summary>
        /// Enable/disable close button
        /// </summary>
        /// <param name="enable">if true Close button is enable, other are disabled</param>
        public void EnableCloseButton(bool enable)
        {
            // IsEnabled has a private setter with no notification of its own, so the name is
            // raised here for the binding.
            IsEnabled = enable;
            OnPropertyChanged("IsEnabled");
        }

        #region Public functions

        public bool UpdateEx(IProgressInformation progress)
        {
            // At most one branch below is taken, in the order image, media card, database. Any
            // other report uses its plain sub-task text.
            IDeviceImageBackupProgressInformation imageProgress = progress as IDeviceImageBackupProgressInformation;
            IMediaCardBackupProgressInformation mediaProgress = progress as IMediaCardBackupProgressInformation;
            IDatabaseBackupProgressInformation databaseProgress = progress as IDatabaseBackupProgressInformation;

            bool updateFlag = false;
            if (imageProgress != null)
            {
                // A new file name always refreshes the detail text and restarts the one-second
                // throttle window.
                if (DataName != progress.DescriptionSubTask)
                {
                    //Make sure we always update GUI when we start to work with a new file.
                    DataName = progress.DescriptionSubTask;
                    _lastDateTime = System.DateTime.Now;
                    updateFlag = true;
                }
                else if (imageProgress.Progress == 1.0f || imageProgress.ProgressSubTask == 1.0f)
                {
                    // Completion of the whole task or of the sub-task always refreshes, so the
                    // final byte counts are shown even inside the throttle window.
                    _lastDateTime = System.DateTime.Now;
                    updateFlag = true;
                }
                else
                {
                    // Otherwise the detail text is rebuilt at most once a second; for example,
                    // reports 0.3 s apart update only about every fourth one.
                    System.TimeSpan timeSpan = new System.TimeSpan(0, 0, 0, 1);
                    if (_lastDateTime + timeSpan <= System.DateTime.Now)
                    {
                        _lastDateTime = System.DateTime.Now;
                        updateFlag = true;
                    }

                    if (!updateFlag)
                    {
                        // This also refreshes when the stored time lies more than a second ahead
                        // of now, for example after the system clock moved back, so the throttle
                        // does not stall until the clock catches up.
                        if (_lastDateTime >= (System.DateTime.Now + timeSpan))
                        {
                            _lastDateTime = System.DateTime.Now;
                            updateFlag = true;
                        }
                    }
                }
                if (updateFlag)
                {
                    // The larger of current and total is shown as the total, so the line never
                    // reads more done than exists; for example, current 5 MB with total 4 MB shows
                    // 5 MB of 5 MB.
                    var totalImage = imageProgress.CurrentImageBytes > imageProgress.TotalImageBytes ? imageProgress.CurrentImageBytes : imageProgress.TotalImageBytes;
                    DataNameWithDetailInfo = string.Format(Language.BackupRestoreImageFormat, progress.DescriptionSubTask, imageProgress.CurrentImageBytes.ToFileSizeEx(), totalImage.ToFileSizeEx());
                }                
            }
            else if (mediaProgress != null)
            {                
                // Media card progress is not throttled; the same "larger of current and total"
                // rule keeps the shown total at or above the current size.
                var totalCard = mediaProgress.CurrentSize > mediaProgress.TotalSize ? mediaProgress.CurrentSize : mediaProgress.TotalSize;
                DataNameWithDetailInfo = string.Format(Language.BackupRestoreImageFormat, progress.DescriptionSubTask, mediaProgress.CurrentSize.ToFileSizeEx(), totalCard.ToFileSizeEx());
            }
            else if (databaseProgress != null)
            {
                // The plural format is chosen when there is more than one record, for example
                // record 2 of 7. It receives the sub-task text, the current record number and the
                // record total.
                DataNameWithDetailInfo = string.Format(databaseProgress.TotalDatabaseRecords > 1 ? Language.BackupRestoreDatabaseNameFormats : Language.BackupRestoreDatabaseNameFormat,
                    progress.DescriptionSubTask, databaseProgress.CurrentDatabaseRecord, databaseProgress.TotalDatabaseRecords);
            }
            else
            {
                // Reports of other kinds show only their sub-task text as the detail.
                DataNameWithDetailInfo = progress.DescriptionSubTask;
            }

            // Runs on every call, even when the throttle skipped the rebuild, so Operation shows
            // the last detail text that was built.
            Operation = string.Format(_operationPrefix, DataNameWithDetailInfo);
            OnPropertyChanged("Operation");

            // Every UpdateEx path ends here, so the percentages and the cancel result come from
            // Update.
            return Update(progress);
        }

        public bool UpdateEx(IProgressInformation progress, string description)
        {
            // Only media card reports change the item line, and for them the caller's description
            // replaces the report's sub-task text. Other kinds go straight to Update.
            IMediaCardBackupProgressInformation mediaProgress = progress as IMediaCardBackupProgressInformation;
            if (mediaProgress != null)
            {                
                var totalCard = mediaProgress.CurrentSize > mediaProgress.TotalSize ? mediaProgress.CurrentSize : mediaProgress.TotalSize;
                DataNameWithDetailInfo = string.Format(Language.BackupRestoreImageFormat, description, mediaProgress.CurrentSize.ToFileSizeEx(), totalCard.ToFileSizeEx());

                // Relies on the same _operationPrefix as the other overload, so ChangeOperation
                // must have run first.
                Operation = string.Format(_operationPrefix, DataNameWithDetailInfo);
                OnPropertyChanged("Operation");
            }

            return Update(progress);
        }

        public bool UpdateInitialization(IProgressInformation progress)
        {
            // The initializing text is assigned and announced only when it differs, so repeated
            // calls don't raise a notification each time.
            if (Operation == null || (!Operation.Equals(Language.InitializingBackupProcess)))
            {
                Operation = Language.InitializingBackupProcess;
                OnPropertyChanged("Operation");
            }

            return Update(progress);
        }

        /// <summary>
        /// Description of current sub task
        /// </summary>
        public string SubTaskDescription { get; private set; }

        /// <summary>
        /// Current Progress value of sub Task
        /// </summary>
        public int SubTaskProgress { get; private set; }

        /// <summary>
        /// flag to detect that require cancel from progress View UI
        /// </summary>
        public bool CancelRequested { get; set; }

        public void SetState(BackupRestoreProgressState state)
        {
            // State has no notification of its own, so this method raises the change for every
            // property derived from it at the end.
            State = state;
            // Clearing Operation blanks the item line; the notification for it is raised at the
            // end of this method.
            Operation = null;

            if (State != BackupRestoreProgressState.NORMAL)
            {
                // Dispatcher.Invoke runs this synchronously on the UI thread, so the call can come
                // from a worker thread. IsDefault and IsCancel let Enter and Escape press the
                // action button while the operation runs. Nothing happens when no dialog is open.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {                    
                    if (View != null)
                    {
                        View.ActionButton.IsDefault = true;
                        View.ActionButton.IsCancel = true;
                    }
                }));
            }

            // The prompt to disconnect is only shown once the operation has finished and the
            // device is rebooting.
            if (State == BackupRestoreProgressState.NORMAL && DeviceReboot)
            {
                RebootWarning = Language.DisconnectDevicePromptText;
                OnPropertyChanged("RebootWarning");
            }
            //set xaml
            OnPropertyChanged("ShowProgress");
            // Both done variants are raised, so either layout used by the view picks up the new
            // state.
            OnPropertyChanged("ShowDoneHidden");
            OnPropertyChanged("ShowDoneCollapsed");
            OnPropertyChanged("ActionButtonText");
            OnPropertyChanged("Operation");
        }


        /// <summary>
        /// Time of the last image detail refresh, used by the one-second throttle in UpdateEx;
        /// Reset sets it to now.
        /// </summary>
        private DateTime _lastDateTime;

        public bool Update(IProgressInformation progress)
        {
            // The description is compared first, so an unchanged text raises no notification; a
            // null current value always takes the new one.
            if (this.Description == null || (!this.Description.Equals(progress.Description)))
            {
                this.Description = progress.Description;
                OnPropertyChanged("Description");
            }

            // The same change-only rule is used for the sub-task text.
            if (SubTaskDescription == null || !SubTaskDescription.Equals(progress.DescriptionSubTask))
            {
                SubTaskDescription = progress.DescriptionSubTask;
                OnPropertyChanged("SubTaskDescription");
            }

            // Equal values mean the two are out of step, because indeterminate must be the inverse
            // of incremental availability; only then is it flipped and announced.
            if (IsProgressIndeterminate == progress.IsIncrementalProgressAvailable)
            {
                IsProgressIndeterminate = !progress.IsIncrementalProgressAvailable;
                OnPropertyChanged("IsProgressIndeterminate");
            }

            // Fractions become whole percents by truncation; for example, 0.756 gives 75 and 1.0
            // gives 100.
            int intProgress = (int)(progress.Progress * 100);
            if (ProgressValue != intProgress)
            {
                ProgressValue = intProgress;
            }

            // The sub-task percent is worked out the same way and announced only when it changes.
            intProgress = (int)(progress.ProgressSubTask * 100);
            if (SubTaskProgress != intProgress)
            {
                SubTaskProgress = intProgress;
                OnPropertyChanged("SubTaskProgress");
            }

            // True means continue; the result turns false once CancelRequested is set, so every
            // update path reports a cancel.
            return !CancelRequested;
        }

        public void Reset()
        {
            // Puts back the starting values so one instance can run another operation. Change
            // notifications are raised only for the three texts at the end.
            DeviceReboot = false;
            _lastDateTime = DateTime.Now;
            this.Description = null;
            SubTaskDescription = null;
            ProgressValue = 0;            
            SubTaskProgress = 0;
            Error = false;
            CancelRequested = false;
            State = BackupRestoreProgressState.NORMAL;
            AutoClose = false;            
            IsEnabled = true;
            DataNameWithDetailInfo = null;
            Operation = null;
            OperationLocation = null;
            OperationDescription = null;
            RebootWarning = null;
            OnPropertyChanged("Operation");
            OnPropertyChanged("OperationLocation");
            OnPropertyChanged("OperationDescription");
        }

        /// <summary>
        /// Each title is a format string that AppendDeviceName fills with the device name.
        /// Operations without a case get an empty title.
        /// </summary>
        public void SetTitle(Operation operation)
        {
            switch (operation)
            {
                case CalneVio.BackupRestore.ViewModel.Operation.BACKUP:
                    Title = AppendDeviceName(Language.ProgressBackupTitle);
                    break;
                case CalneVio.BackupRestore.ViewModel.Operation.RESTORE:
                    Title = AppendDeviceName(Language.ProgressRestoreTitle);
                    break;
                case CalneVio.BackupRestore.ViewModel.Operation.CLEAR:
                    Title = AppendDeviceName(Language.PregressClearTitle);
                    break;
                default:
                    Title = string.Empty;
                    break;
            }

            // Records the passed operation; ChangeOperation overwrites this afterwards with the
            // unmapped value.
            CurrentOperation = operation;
            OnPropertyChanged("Title");
        }

        public void SetDescriptionHeader(string text)
        {
            DesHeader = text;
            OnPropertyChanged("DesHeader");
        }

        public void SetDescription(string text)
        {
            Des = text;
            OnPropertyChanged("Des");
        }

        public void SetDescription(string text1, string text2)
        {
            // Joins the two texts on separate lines, for example a header sentence over a detail
            // sentence.
            Des = text1 + Environment.NewLine + text2;
            OnPropertyChanged("Des");
        }

        public void SetOperationLocation(string text)
        {
            OperationLocation = text;
            OnPropertyChanged("OperationLocation");
        }

        public void SetOperationPrefix(string text)
        {
            // Nothing is raised here because the prefix only takes effect the next time UpdateEx
            // or the media overload formats Operation.
            _operationPrefix = text;            
        }

        /// <summary>
        /// Update text of Database or Media Card names
        /// </summary>
        /// <param name="text"></param>
        public void SetOperationDescription(string text)
        {
            OperationDescription = text;
            OnPropertyChanged("OperationDescription");
        }

        public void SetAutoCloseCheckboxText(string text)
        {
            AutoCloseCheckboxText = text;
            OnPropertyChanged("AutoCloseCheckboxText");
        }

        public void SetButton(string text)
        {
            Restart = text;
            OnPropertyChanged("Restart");
        }

        public bool ShowView(Window owner)
        {
            bool result = true;

            // The view is made with this object, so its bindings read the properties above.
            View = new BackupRestoreProgressView(this);
            View.Owner = owner;

            // Blocks until the dialog closes; CloseView can end it from other code while it waits.
            View.ShowDialog();

            // Only an explicit false counts as a refusal; a true or unset DialogResult returns
            // true.
            if (View.DialogResult.HasValue && View.DialogResult.Value == false)
            {
                result = false;
            }

            // Clearing View makes later CloseView and SetState calls leave the closed window
            // alone.
            View = null;

            return result;            
        }

        public void CloseView()
        {
            // Safe to call when no dialog is open; it does nothing then.
            if (View != null)
            {
                View.Close();
            }
        }

        public string AppendDeviceName(string text)
        {
            try
            {
                // Fills the {0} of the given format with the current device's friendly name.
                return string.Format(text, _model.CurrentDevice.FriendlyName);
            }
            catch
            {
                // On any failure, such as a null model or device, the backup title is used with an
                // empty name, whatever text was passed.
                return string.Format(Language.ProgressBackupTitle, string.Empty);
            }
        }

        #endregion
    }
}
