/*
 * Runs a device restore or migration from a chosen backup file and works out which backup
 * categories and sub-categories can go onto the connected device. Execute takes the global UI lock
 * and shows the options dialog. On commit, ExecuteRestore blocks the device view and schedules a
 * device work item whose callback performs the migration or restore, maps the outcome to a summary
 * header and text, waits for any reboot, and reports to the user. The static helpers compare
 * backup-file categories with device categories: BuildRestoreList builds the list offered for
 * selection, and GetRestoreInfo turns a selection into ordered categories, sub-categories and a
 * total size. The lock, the blocked view session and the progress view model are held in fields,
 * and FinishOperation releases the first two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Notifications;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Logging;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.BackupRestore.Model;
using CalneVio.Common.Commands;
using BackupRestoreUtility = CalneVio.BackupRestore.Model.BackupRestoreUtility;

namespace CalneVio.BackupRestore
{
    /// <summary>
    ///  Aggregates and runs the different parts of the restore operation. Each part of the operation guides the
    /// user to select data to restore and choose other related actions to perform during the restore. Each part has
    /// its own View layer and set of ViewModels to drive it, but they all share a common model of data from the backup
    /// file being restored.
    /// </summary>
    public class RestoreOperation
    {
        private delegate void CategoryListCompareEventHandler(IDatabaseInformation category, List<ISubCategory> filteredList);

        /// <summary>
        /// A lock for locking down the global ui. Should never be null when operation runs. 
        /// Needs to be a field since it has to be disposed on cancellation/completion.
        /// </summary>
        private IGlobalOperationUILock _globalUiLock;

        /// <summary>
        /// The view control object for the operation. UI would get blocked on this and BackupProgress.
        /// </summary>
        private IDeviceViewControlSession _deviceViewControlSession;

        /// <summary>
        /// Progress updates for progress screen.
        /// </summary>
        private BackupRestoreProgressViewModel _backupProgress;
        /// <summary>
        /// Resolved once in the constructor and used for every toast: acquisition, scheduling and
        /// work-item failures, early cancellation, and the final summary.
        /// </summary>
        private readonly INotificationsService _notificationService;
        /// <summary>
        /// Source of the DeviceViewModel (device, UI lock, view control, work factory and
        /// scheduler) and of WaitForReboot, which the work item calls in its finally block.
        /// </summary>
        private readonly BackupRestoreViewModel _backupRestoreViewModel;

        /// <summary>
        /// Callback for telling the other part (flow coordinator) that this operation is ready for cleanup (stopped globally)
        /// </summary>
        public EventHandler OnComplete { get; set; }
        /// <summary>
        /// Holds the dialog's choices (Customize, LegacyBackupMigration, RestoreEMMC, selected
        /// backup file, password, device category list and free space). The work-item callback
        /// reads them after the dialog commits. It is created once per operation, so every Execute
        /// call on the same instance reuses it.
        /// </summary>
        public RestoreOptionsViewModel RestoreOptions { get; private set; }

        /// <summary>
        /// Constructor for restore operation.
        /// </summary>
        /// <param name="backupRestoreViewModel"></param>
        public RestoreOperation(BackupRestoreViewModel backupRestoreViewModel)
        {
            _backupRestoreViewModel = backupRestoreViewModel;
            // Resolution goes through the application's Unity container at construction time, so
            // the container must already have the notifications service registered when a
            // RestoreOperation is created.
            _notificationService = BackupRestoreApplication.Resolver.Resolve<INotificationsService>();
            RestoreOptions = new RestoreOptionsViewModel(_backupRestoreViewModel);
        }

        /// <summary>
        /// This should be only place that Finishes the Operation (in/out)
        /// </summary>
        private void FinishOperation()
        {
            // Each resource is disposed and then set to null, so a repeated call skips it.
            // OnComplete and RestoreEndedCommand, however, fire on every call. This is called from
            // Execute, from ExecuteRestore's scheduling failures and from the work-item callback.
            if (_globalUiLock != null)
            {
                _globalUiLock.Dispose();
                _globalUiLock = null;
            }

            if (_deviceViewControlSession != null)
            {
                _deviceViewControlSession.Dispose();
                _deviceViewControlSession = null;
            }

            // The event arguments are always null here, so handlers can only rely on the sender.
            if (OnComplete != null)
            {
                OnComplete(this, null);
            }

            // This runs even when the dialog was declined or the lock was not obtained, where
            // RestoreStartedCommand was never executed. Listeners can therefore see an end without
            // a matching start.
            InternalCommands.RestoreEndedCommand.Execute(null);
        }      

        /// <summary>
        /// Kicks off the restore operation
        /// </summary>
        public void Execute()
        {
            // The lock is taken only when none is held, so a second Execute on the same instance
            // reuses the existing lock instead of asking again.
            if (_globalUiLock == null)
            {
                _globalUiLock = _backupRestoreViewModel.DeviceViewModel.AcquireGlobalOperationUILock(true);
                // A null lock aborts the operation. FinishOperation still runs so OnComplete and
                // RestoreEndedCommand fire and the caller can clean up.
                if (_globalUiLock == null)
                {
                    LogService.Logger.WarnFormat("Aborting execute - faield to acquire global UI Lock -- UI should've handled this({0}).",
                        _backupRestoreViewModel.DeviceViewModel.Device);
                    FinishOperation();
                    return;
                }
            }

            // ShowDialog blocks until the options dialog closes. A true result means the user
            // committed the options that the work item will read.
            bool resultCommit = RestoreOptions.ShowDialog();

            if (resultCommit)
            {
                // ExecuteRestore returns once the work item is scheduled. The lock stays held
                // until the work item's finally block or a scheduling failure calls
                // FinishOperation.
                ExecuteRestore();
                return;
            }
            // A declined dialog ends the operation at once and releases the lock taken above.
            LogService.Logger.InfoFormat("Device ({0}) restore operation is set no execute.", _backupRestoreViewModel.DeviceViewModel.Device);
            FinishOperation();
        }

        private void ExecuteRestore()
        {
            LogService.Logger.InfoFormat("Device ({0}) restore operation is executing.", _backupRestoreViewModel.DeviceViewModel.Device);
            // RestoreStartedCommand is only reached after the dialog commits; FinishOperation
            // later pairs it with RestoreEndedCommand.
            InternalCommands.RestoreStartedCommand.Execute(null);

            // The progress view model is created only when null. The MIGRATION or RESTORE choice
            // is fixed by LegacyBackupMigration at that first creation and kept for later runs on
            // this instance.
            if (_backupProgress == null)
            {
                _backupProgress = new BackupRestoreProgressViewModel(RestoreOptions.LegacyBackupMigration ?
                Operation.MIGRATION : Operation.RESTORE, false);
                _backupProgress.Details = CalneVio.BackupRestore.Resources.Language.InitializingRestoreProcess;
            }

            if (_deviceViewControlSession == null)
            {
                // The session blocks the device view with content bound to _backupProgress, so
                // progress written by the restore shows in the blocked view until FinishOperation
                // disposes the session.
                _deviceViewControlSession = _backupRestoreViewModel.DeviceViewModel.GetDeviceViewWireFrameControl();
                var progressContent = new BlockingDeviceProgressContentViewModel(_backupRestoreViewModel.DeviceViewModel.Device, _backupProgress);
                _deviceViewControlSession.BlockView(new BlockedStateCommonViewModel(_backupRestoreViewModel.DeviceViewModel.Device, progressContent));
            }

            // One token source per run. Its token goes both to the event handler and to the work
            // item, so both see the same cancellation signal.
            CancellationTokenSource cts = new CancellationTokenSource();
            BackupRestoreDeviceClient client = new BackupRestoreDeviceClient("BackupRestore - RestoreOperation", "Restoring");
            // The factory may return null, which is handled after this call. Otherwise the lambda
            // runs when the scheduler acquires the device, receiving the device, a token and the
            // acquire result.
            IWorkItem workItem = _backupRestoreViewModel.DeviceViewModel.Device.WorkFactory.CreateDeviceOperationWorkItem(
                    client,
                    CalneVio.BackupRestore.Resources.Language.RestoreDevice,
                    _backupProgress,
                    TransportType.USB,
                    true,
                    WorkType.Normal,
                    (device, token, result) =>
                    {
                        string logPrefix = string.Format("RestoreOperation WorkItem [{0}] - ", _backupRestoreViewModel.DeviceViewModel.Device);

                        // When acquisition fails, no backup service exists yet, so only a
                        // notification and FinishOperation are needed. The finally block further
                        // down is never reached.
                        if (result != DeviceAcquireResult.Success)
                        {
                            LogService.Logger.InfoFormat(String.Concat(logPrefix, "Device acquisition failed, result = {0}"), result);
                            _notificationService.Notify(_backupRestoreViewModel.DeviceViewModel.Device,
                                CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader,
                                CalneVio.BackupRestore.Resources.Language.RestoreErrorDesContent,
                                null, NotificationSeverity.Error);
                            FinishOperation();
                            return;
                        }

                        LogService.Logger.InfoFormat(String.Concat(logPrefix, "Work item is running."));

                        // This starts null and is passed by ref to MigrateDevice or RestoreDevice,
                        // which may set it. WaitForReboot in the finally block receives whatever
                        // it holds, including null when neither call ran or one threw first.
                        IDeviceRebootService deviceRebootService = null;

                        LogService.Logger.InfoFormat(String.Concat(logPrefix, "Beginning restore"));
                        // The handler's Cancelled flag and State field act as the outcome record.
                        // Every branch below sets State, and the finally block reads it to choose
                        // between a success toast and an error dialog.
                        var eventHandler = new DeviceBackupRestoreEventHandler(device, _backupProgress, cts.Token);
                        IBackupRestoreDeviceService backupRestoreService = device.GetBackupRestoreService(token, eventHandler);
                        // Handing the service to the progress view model lets the progress screen
                        // reach the service for this run.
                        _backupProgress.BackupRestoreService = backupRestoreService;

                        // This cancellation check sits outside the try, so it skips the reboot
                        // wait, friendly-name write-back and summary dialog. That is why the
                        // service is disposed here before finishing.
                        if (eventHandler.Cancelled)
                        {
                            LogService.Logger.Info(String.Concat(logPrefix, "Restore is cancelled."));
                            _notificationService.Notify(_backupRestoreViewModel.DeviceViewModel.Device,
                            CalneVio.BackupRestore.Resources.Language.RestoreCancelled,
                            CalneVio.BackupRestore.Resources.Language.ProgressDesContentCancelRestore,
                            null, NotificationSeverity.Error);
                            backupRestoreService.Dispose();
                            FinishOperation();
                            return;
                        }

                        // The name is captured before any restore step. The finally block then
                        // writes this value back and raises FriendlyNameChangedCommand after the
                        // restore and reboot.
                        string friendlyName = device.FriendlyName;
                        // Both strings stay null unless a branch sets them. The finally block
                        // passes them to the notification and dialog as they are.
                        string restoreSummaryHeader = null;
                        string restoreSummary = null;

                        try
                        {
                            if (RestoreOptions.LegacyBackupMigration)
                            {
                                LogService.Logger.InfoFormat(String.Concat(logPrefix, "Prepare migrating BBOS backup file to the device ({0})."),
                                _backupRestoreViewModel.DeviceViewModel.Device);

                                var databasesToMigrate = new Dictionary<string, IDatabaseInformation>();
                                // Only backup categories that also exist on the device with
                                // CategoryType.Database are migrated. A null Selected counts as
                                // selected, and with Customize off the selection is ignored. For
                                // example, Selected false with Customize true excludes the
                                // category, while Selected false with Customize false includes it.
                                if (RestoreOptions.DeviceCategoryList.RawList.Count > 0 && RestoreOptions.SelectedBackupFile.Categories.Items != null)
                                {
                                    foreach (BackupCategoryInfo category in RestoreOptions.SelectedBackupFile.Categories.Items)
                                    {
                                        if (RestoreOptions.DeviceCategoryList.RawList.ContainsKey(category.Category.Name)
                                            && (RestoreOptions.DeviceCategoryList.RawList[category.Category.Name].Type == CategoryType.Database))
                                        {
                                            if ((category.Selected ?? true) || !RestoreOptions.Customize)
                                            {
                                                // The dictionary is keyed by category name, so a
                                                // repeated name keeps the last category seen.
                                                databasesToMigrate[category.Category.Name] = category.Category;
                                            }
                                        }
                                    }
                                }

                                // Migration runs when at least one database qualifies or
                                // RestoreEMMC is set. When neither holds, nothing is sent to the
                                // device but the outcome below is still reported as complete.
                                if (databasesToMigrate.Count > 0 || RestoreOptions.RestoreEMMC)
                                {
                                    LogService.Logger.InfoFormat(String.Concat(logPrefix, "Starting migrating BBOS backup file to the device ({0})."),
                                    _backupRestoreViewModel.DeviceViewModel.Device);
                                    backupRestoreService.MigrateDevice(databasesToMigrate, RestoreOptions.RestoreEMMC,
                                        RestoreOptions.SelectedBackupFile.FileName,
                                        RestoreOptions.Password,
                                        ref deviceRebootService);
                                }
                                else
                                {
                                    LogService.Logger.InfoFormat(String.Concat(logPrefix, "No data can be migrating BBOS backup file to the device ({0})."),
                                    _backupRestoreViewModel.DeviceViewModel.Device);
                                }

                                // The completion summary and DONE state are set whether or not
                                // anything was migrated. Only an exception changes them.
                                restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.ProgressDesHeaderCompleteRestore;
                                restoreSummary = CalneVio.BackupRestore.Resources.Language.ProgressDesContentCompleteRestore;
                                eventHandler.State = OperationState.DONE;
                                LogService.Logger.Info(String.Concat(logPrefix, "Migarion is finished."));
                            }
                            else
                            {
                                // listCat stays null when Customize is off, and GetRestoreInfo
                                // treats a null selection as every category selected.
                                List<String> listCat = null;

                                if (RestoreOptions.Customize)
                                {
                                    // Invoke is synchronous, so the selection is read from the
                                    // category view models on the UI thread and listCat is
                                    // assigned before GetRestoreInfo uses it.
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                    () =>
                                    {
                                        listCat = RestoreOptions.SelectedBackupFile.Categories.GetSelectedStatus();
                                    }));
                                }

                                RestoreInfo restoreInfo = GetRestoreInfo(RestoreOptions.SelectedBackupFile.CategoryList,
                                    RestoreOptions.DeviceCategoryList,
                                    listCat,
                                    _backupRestoreViewModel.DeviceViewModel.Device.PlatformVersion,
                                    RestoreOptions.SelectedBackupFile.BackupFile.DeviceVersion);
                                // An empty result means nothing restorable was selected. The
                                // return inside the try still runs the finally block, which shows
                                // this summary with the category errors appended after a blank
                                // line.
                                if (restoreInfo.Categories == null || restoreInfo.Categories.Count == 0)
                                {
                                    LogService.Logger.Error(String.Concat(logPrefix, "Restore failed, the selected category information contains errors."));

                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesNoData;
                                    eventHandler.State = OperationState.EXCEPTION;
                                    if (restoreInfo.Errors.Errors.Count > 0)
                                    {
                                        restoreSummary += "\n\n";
                                        // FormatErrors is run with the Restore context before
                                        // FormatFullMessage reads the error list.
                                        restoreInfo.Errors.FormatErrors(ErrorFormatContext.Restore);
                                        restoreSummary += restoreInfo.Errors.FormatFullMessage();
                                    }

                                    return;
                                }
                                // A cancellation seen after the category list was built also
                                // returns through the finally block. There, the CANCEL state leads
                                // to the error dialog and error toast.
                                if (eventHandler.Cancelled)
                                {
                                    LogService.Logger.Info(String.Concat(logPrefix, "Restore is cancelled - post get selected categories."));
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreCancelled;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.ProgressDesHeaderCancelRestore;
                                    eventHandler.State = OperationState.CANCEL;
                                    return;
                                }
                                // The size check compares against the free space captured earlier
                                // in RestoreOptions, not a fresh reading from the device, plus the
                                // space of the device databases the restore replaces.
                                ulong freeSpace = RestoreOptions.DeviceFreeSpace;
                                Dictionary<string, IDatabaseInformation> deviceCategories = RestoreOptions.DeviceCategoryList.RawList;
                                // Each selected category found on the device adds that device
                                // category's Size to the captured free space. Categories not on
                                // the device add nothing.
                                foreach (RestoreInfoCategory category in restoreInfo.Categories)
                                {
                                    IDatabaseInformation deviceCategory;
                                    if (deviceCategories.TryGetValue(category.Category.Name, out deviceCategory))
                                        freeSpace += deviceCategory.Size;
                                }
                                // Example: captured free space 100, one selected category with
                                // device size 40, TotalSize 150. Then freeSpace is 140 and 150 >
                                // 140, so the restore stops with the low-capacity message before
                                // anything is sent.
                                if (restoreInfo.TotalSize > freeSpace)
                                {
                                    LogService.Logger.Info(String.Concat(logPrefix, "Restore - not enough space on the device."));
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.DeviceRestoreLowCapacity;
                                    eventHandler.State = OperationState.EXCEPTION;
                                    return;
                                }
                                // The progress view model gets the computed total before
                                // RestoreDevice starts.
                                _backupProgress.TotalSize = restoreInfo.TotalSize;
                                LogService.Logger.InfoFormat(String.Concat(logPrefix, "Starting the restore for device ({0})."), _backupRestoreViewModel.DeviceViewModel.Device);
                                // GetFlatDatabaseList trims the sub-category lists of the backup
                                // file's own database entries in place, so the service receives
                                // only the chosen sub-categories in restore order.
                                IBackupRestoreResults restoreResults = backupRestoreService.RestoreDevice(
                                    restoreInfo.GetFlatDatabaseList(RestoreOptions.SelectedBackupFile.CategoryList.RawListConcrete),
                                    null,
                                    RestoreOptions.SelectedBackupFile.FileName,
                                    null, ref deviceRebootService);

                                // DONE and the completion text are set first. The result checks
                                // below override them when the service or the category selection
                                // reported errors.
                                eventHandler.State = OperationState.DONE;
                                restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.ProgressDesHeaderCompleteRestore;
                                restoreSummary = CalneVio.BackupRestore.Resources.Language.ProgressDesContentCompleteRestore;
                                LogService.Logger.Info(String.Concat(logPrefix, "Restore finished."));
                                // A clean service result can still carry errors collected while
                                // building restoreInfo, such as skipped categories. Those switch
                                // the state to HasError, which shows a warning dialog instead of
                                // the success toast.
                                if (restoreResults.HasErrors == false)
                                {
                                    if (restoreInfo.Errors.Errors.Count > 0)
                                    {
                                        StringBuilder errors = new StringBuilder();
                                        restoreInfo.Errors.FormatErrors(ErrorFormatContext.Restore);
                                        errors.Append("\n");
                                        errors.Append(restoreInfo.Errors.FormatFullMessage());
                                        eventHandler.State = OperationState.HasError;
                                        restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.ProgressDesHeaderCompleteRestoreWithErrors;
                                        restoreSummary = String.Format(CalneVio.BackupRestore.Resources.Language.ProgressDesContentCompleteRestoreWithErrors,
                                            errors.ToString());
                                    }
                                    else
                                    {
                                        eventHandler.State = OperationState.DONE;
                                        restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.ProgressDesHeaderCompleteRestore;
                                        restoreSummary = CalneVio.BackupRestore.Resources.Language.ProgressDesContentCompleteRestore;
                                    }
                                }
                                else if (restoreResults.CategoryResults != null && (restoreResults.CategoryResults.HasErrors == true))
                                {
                                    StringBuilder errors = new StringBuilder();
                                    foreach (ICategoryResult categoryResult in restoreResults.CategoryResults)
                                    {
                                        errors.Append("\n");
                                        errors.Append(BackupRestoreUtility.ErrorMessageListBulletPrefix);
                                        errors.Append(categoryResult.Name);
                                    }
                                    if (restoreInfo.Errors.Errors.Count > 0)
                                    {
                                        restoreInfo.Errors.FormatErrors(ErrorFormatContext.Restore);
                                        errors.Append("\n");
                                        errors.Append(restoreInfo.Errors.FormatFullMessage());
                                    }
                                    eventHandler.State = OperationState.HasError;
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.ProgressDesHeaderCompleteRestoreWithErrors;
                                    restoreSummary = String.Format(CalneVio.BackupRestore.Resources.Language.ProgressDesContentCompleteRestoreWithErrors,
                                        errors.ToString());
                                }
                                else
                                {
                                    // The service reported errors without any category-level
                                    // errors, so only the generic failure text is available.
                                    eventHandler.State = OperationState.EXCEPTION;
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesContent;
                                }
                            }
                        }
                        catch (BackupRestoreException e)
                        {
                            LogService.Logger.ErrorFormat(String.Concat(logPrefix, "Restore exception: BackupRestore detail error = {0}, message: {1}"), e.ErrorCode, e.Message);
                            if (eventHandler.Cancelled || (eventHandler.State == OperationState.CANCEL)
                                || (e.ErrorCode == BackupRestoreErrorCode.OperationCancelled))
                            {
                                eventHandler.State = OperationState.CANCEL;
                                restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreCancelled;
                                restoreSummary = CalneVio.BackupRestore.Resources.Language.ProgressDesContentCancelRestore;
                            }
                            else
                            {
                                eventHandler.State = OperationState.EXCEPTION;
                                if (e.ErrorCode == BackupRestoreErrorCode.InvalidBackupPackage)
                                {
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreFileCorruptedHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreFileCorrupted;
                                }
                                else if (e.ErrorCode == BackupRestoreErrorCode.DBComparisonMismatch)
                                {
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreFileCorruptedHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreNeedBBID;
                                }
                                else if (e.ErrorCode == BackupRestoreErrorCode.EMMCDOAReformatRequired)
                                {
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreErrorOsUpdateRequiredHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreErrorOsUpdateRequired;
                                }
                                else
                                {
                                    restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader;
                                    restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesContent;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other exception is treated as cancellation only if the handler
                            // was already cancelled. Otherwise it sets EXCEPTION with the generic
                            // failure text.
                            LogService.Logger.Error(String.Concat(logPrefix, "Restore exception"), e);
                            if (eventHandler.Cancelled || (eventHandler.State == OperationState.CANCEL))
                            {
                                restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreCancelled;
                                restoreSummary = CalneVio.BackupRestore.Resources.Language.ProgressDesContentCancelRestore;
                            }
                            else
                            {
                                eventHandler.State = OperationState.EXCEPTION;
                                restoreSummaryHeader = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader;
                                restoreSummary = CalneVio.BackupRestore.Resources.Language.RestoreErrorDesContent;
                            }
                        }
                        finally
                        {
                            // This block runs on every exit from the try, including the early
                            // returns for no data, cancellation and low space. The reboot wait
                            // comes before the name write-back and the disposal of the service.
                            LogService.Logger.Info(String.Concat(logPrefix, "Restore - check if the reboot required."));
                            _backupRestoreViewModel.WaitForReboot(deviceRebootService, _backupProgress, false);

                            // The name is written back only when one was read before the restore;
                            // an empty or null name leaves the device's current name alone.
                            if (!String.IsNullOrEmpty(friendlyName))
                            {
                                device.FriendlyName = friendlyName;
                                device.FriendlyNameChangedCommand.Execute(null);
                            }

                            LogService.Logger.Info(String.Concat(logPrefix, "Restore - reboot is finished."));

                            // The service is disposed only after the reboot wait, since
                            // deviceRebootService was obtained through it.
                            backupRestoreService.Dispose();

                            LogService.Logger.InfoFormat(String.Concat(logPrefix, "Don't retry to restore for Device ({0})."), _backupRestoreViewModel.DeviceViewModel.Device);

                            // Notify popup
                            if (eventHandler.State == OperationState.DONE)
                            {
                                _notificationService.Notify(_backupRestoreViewModel.DeviceViewModel.Device,
                                 restoreSummaryHeader,
                                 restoreSummary,
                                 null, NotificationSeverity.OK);
                            }
                            else
                            {
                                // The state is copied into a local so the BeginInvoke lambda uses
                                // the value at this point when it runs later on the UI thread.
                                OperationState state = eventHandler.State;
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // The header is passed both as caption and as title. HasError
                                    // gets a warning icon and every other non-DONE state an error
                                    // icon.
                                    MessageDialogBox.ShowMessage(restoreSummaryHeader, restoreSummaryHeader,
                                    restoreSummary, state == OperationState.HasError ? MessageBoxImage.Warning : MessageBoxImage.Error, MessageBoxButton.OK);
                                }));
                                _notificationService.Notify(_backupRestoreViewModel.DeviceViewModel.Device,
                                restoreSummaryHeader,
                                restoreSummary,
                                null, NotificationSeverity.Error);
                            }

                            LogService.Logger.InfoFormat(String.Concat(logPrefix, "Restore for Device ({0}) work item is finished."), _backupRestoreViewModel.DeviceViewModel.Device);
                            // Finishing last releases the lock and unblocks the device view only
                            // after the reboot wait and the notifications have been issued.
                            FinishOperation();
                        }
                    },
                    cts.Token);

            // Once scheduling succeeds, the work-item callback owns finishing the operation. A
            // null work item or a failed Schedule call must finish here, or the lock and blocked
            // view would stay held.
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the restore for device ({0}).", _backupRestoreViewModel.DeviceViewModel.Device);
                if (!_backupRestoreViewModel.DeviceViewModel.Device.WorkScheduler.Schedule(workItem))
                {
                    LogService.Logger.ErrorFormat("Schedule restore work for device ({0}) failed.", _backupRestoreViewModel.DeviceViewModel.Device);
                    _notificationService.Notify(_backupRestoreViewModel.DeviceViewModel.Device,
                                                CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader,
                                                CalneVio.BackupRestore.Resources.Language.RestoreErrorDesContent,
                                                null, NotificationSeverity.Error);
                    FinishOperation();
                }

            }
            else
            {
                LogService.Logger.ErrorFormat("The restore work item is not available for device ({0}).", _backupRestoreViewModel.DeviceViewModel.Device);
                _notificationService.Notify(_backupRestoreViewModel.DeviceViewModel.Device,
                                            CalneVio.BackupRestore.Resources.Language.RestoreErrorDesHeader,
                                            CalneVio.BackupRestore.Resources.Language.RestoreErrorDesContent,
                                            null, NotificationSeverity.Error);
                FinishOperation();
            }
        }

        /// <summary>
        /// Decides which backup categories can be offered for restore. Each category is checked for
        /// presence on the device, key compatibility, settings OS version and surviving
        /// sub-categories. Failures are recorded in Errors and in the backup category's State, and
        /// the states written here are the ones GetRestoreInfo later checks through dbInfo.State
        /// when given the same list.
        /// </summary>
        public static RestoreOptionsInfo BuildRestoreList(bool isLegacyBackupFile,
            DeviceCategoryList backupFileCategories, DeviceCategoryList deviceCategories,
            string deviceOsVersion, string backupFileOsVersion)
        {
            RestoreOptionsInfo optionInfo = new RestoreOptionsInfo();

            foreach (var categoryInfo in backupFileCategories.RawList)
            {
                IDatabaseInformation deviceCategory;
                // Device categories are matched by Name. A missing category is marked
                // NotConfiguredOnDevice, but only a Work-perimeter one adds a visible error.
                if (!deviceCategories.RawList.TryGetValue(categoryInfo.Value.Name, out deviceCategory))
                {
                    if (categoryInfo.Value.PerimeterType == CategoryPerimeterType.Work)
                    {
                        optionInfo.Errors.AddError(CategoryState.WorkCategoryNotConfigured, categoryInfo.Value.DisplayName);
                    }
                    categoryInfo.Value.State = CategoryState.NotConfiguredOnDevice;
                    continue;
                }

                // The backup value is cast to IBackupDatabaseInformation, so a list holding any
                // other IDatabaseInformation type would throw InvalidCastException here.
                CategoryState state = CompareCategoriesForRestore(isLegacyBackupFile,
                    (IBackupDatabaseInformation)categoryInfo.Value, deviceCategory);
                if (state != CategoryState.Ok)
                {
                    optionInfo.Errors.AddError(state, categoryInfo.Value.DisplayName);
                    categoryInfo.Value.State = state;
                    continue;
                }
                // The settings categories are matched by literal names here, while GetRestoreInfo
                // uses BackupCategoryInfo.Settings and ESettings.
                if (categoryInfo.Value.Name == "settings" || categoryInfo.Value.Name == "esettings")
                {
                    if (!String.IsNullOrEmpty(deviceOsVersion) && !String.IsNullOrEmpty(backupFileOsVersion))
                    {
                        // As in GetRestoreInfo, this parse runs only when both strings are
                        // non-empty.
                        Version deviceOsVersionInfo = new Version(deviceOsVersion);
                        Version backupVersionInfo = new Version(backupFileOsVersion);
                        // Example: device "10.2.1" and backup "10.3.0" give 10.2.1 < 10.3.0, so
                        // settings are marked SettingsVerionMismatch. Components left out are -1,
                        // so "10.2" compares less than "10.2.0".
                        if (deviceOsVersionInfo < backupVersionInfo)
                        {
                            optionInfo.Errors.AddError(CategoryState.SettingsVerionMismatch, categoryInfo.Value.DisplayName);
                            categoryInfo.Value.State = CategoryState.SettingsVerionMismatch;
                            continue;
                        }
                    }
                }

                // A backup category without sub-categories is offered whole, with no further
                // device checks.
                if (categoryInfo.Value.SubCategoryList == null || categoryInfo.Value.SubCategoryList.Count == 0)
                {
                    optionInfo.CategoryList.AddItem(categoryInfo.Value, isLegacyBackupFile);
                    continue;
                }
                // A backup category with sub-categories is dropped without an error when the
                // device category has none.
                if (deviceCategory.SubCategoryList == null || deviceCategory.SubCategoryList.Count == 0)
                {
                    continue;
                }
                List<ISubCategory> filteredList = new List<ISubCategory>();
                foreach (ISubCategory subCategory in categoryInfo.Value.SubCategoryList)
                {
                    if (subCategory.Type == "bin") // binaries we merge with data
                    {
                        continue;
                    }
                    ISubCategory result;
                    // Keys are the category name followed by the package id. A category "A" with
                    // package "P" gives "AP". The lookups go through device sub-categories, then
                    // the device binary cache, then the backup binary cache, and a hit in any of
                    // them keeps the sub-category.
                    if (!deviceCategories.SubCategoryList.TryGetValue(categoryInfo.Value.Name + subCategory.PackageId, out result)
                        && !deviceCategories.ApplicationBinaryCache.TryGetValue(categoryInfo.Value.Name + subCategory.PackageId, out result)
                        && !backupFileCategories.ApplicationBinaryCache.TryGetValue(categoryInfo.Value.Name + subCategory.PackageId, out result))
                    {
                        // Work-perimeter sub-categories are kept even when no lookup matched; they
                        // are only logged.
                        if (categoryInfo.Value.PerimeterType == CategoryPerimeterType.Work)
                        {
                            LogService.Logger.InfoFormat("The selected backup sub category({0} - {1}) is in the work perimeter.",
                           subCategory.Name, subCategory.PackageId);
                            filteredList.Add(subCategory);
                        }
                        else
                        {
                            string value;
                            // A personal sub-category with no match is kept only if its package id
                            // is in the device's installed app list. Otherwise BinariesNotInBackup
                            // is recorded and it is dropped.
                            if (deviceCategories.InstalledAppList == null || !deviceCategories.InstalledAppList.TryGetValue(subCategory.PackageId, out value))
                            {
                                LogService.Logger.InfoFormat("The selected backup sub category({0} - {1}) can't be found in the dynamic properties.",
                                subCategory.Name, subCategory.PackageId);
                                optionInfo.Errors.AddError(ExtendedCategoryError.BinariesNotInBackup, subCategory.Name);
                                continue;
                            }

                            LogService.Logger.InfoFormat("The selected backup sub category({0} - {1}) is found in the dynamic properties.",
                                subCategory.Name, subCategory.PackageId);
                            filteredList.Add(subCategory);
                        }
                    }
                    else
                    {
                        filteredList.Add(subCategory);
                    }
                }
                // A category whose sub-categories were all filtered out is not offered; only the
                // per-sub-category errors remain.
                if (filteredList.Count > 0)
                {
                    optionInfo.CategoryList.AddItem(categoryInfo.Value, isLegacyBackupFile, filteredList);
                }

            }
            // The list is sorted once after every category has been added.
            optionInfo.CategoryList.Sort();
            return optionInfo;
        }

        #region Get restore info

        /// <summary>
        /// Result of BuildRestoreList: the categories offered for selection and the errors
        /// explaining what was left out.
        /// </summary>
        public class RestoreOptionsInfo
        {
            public BackupCategoryListViewModel CategoryList = new BackupCategoryListViewModel();
            public CategoryErrorList Errors = new CategoryErrorList();
        }

        /// <summary>
        /// A null or empty SubCategories means the whole Category is restored. Both
        /// ComputeTotalSize and GetFlatDatabaseList treat it that way.
        /// </summary>
        public class RestoreInfoCategory
        {
            public IDatabaseInformation Category;
            public List<ISubCategory> SubCategories;
        }

        /// <summary>
        /// Result of GetRestoreInfo: ordered categories to restore, their total size and the errors
        /// for selections that were skipped.
        /// </summary>
        public class RestoreInfo
        {
            public List<RestoreInfoCategory> Categories = new List<RestoreInfoCategory>();
            /// <summary>
            /// TotalSize is only meaningful after ComputeTotalSize has run; GetRestoreInfo calls it
            /// before returning.
            /// </summary>
            public UInt64 TotalSize = 0;
            public CategoryErrorList Errors = new CategoryErrorList();

            /// <summary>
            /// Example: one category with sub-categories of sizes 5 and 7 and a second whole backup
            /// category of size 20 give 32. A whole category matching neither interface adds
            /// nothing, and the backup interface is checked before the device interface.
            /// </summary>
            public void ComputeTotalSize()
            {
                TotalSize = 0;

                foreach (RestoreInfoCategory restoreInfo in Categories)
                {
                    if (restoreInfo.SubCategories != null && restoreInfo.SubCategories.Count > 0)
                    {
                        foreach (ISubCategory subCategory in restoreInfo.SubCategories)
                        {
                            TotalSize += subCategory.Size;
                        }
                    }
                    else if (restoreInfo.Category is IBackupDatabaseInformation)
                    {
                        TotalSize += (restoreInfo.Category as IBackupDatabaseInformation).Size;
                    }
                    else if (restoreInfo.Category is IDeviceDatabaseInformation)
                    {
                        TotalSize += (restoreInfo.Category as IDeviceDatabaseInformation).Size;
                    }
                }
            }

            /// <summary>
            /// The returned entries come from databaseList, not from Categories. Their
            /// SubCategoryList is cleared and refilled in place, so a second call on the same list
            /// sees the already trimmed sub-categories.
            /// </summary>
            public List<IBackupDatabaseInformation> GetFlatDatabaseList(IBackupDatabaseList databaseList)
            {
                List<IBackupDatabaseInformation> flatDatabaseList = new List<IBackupDatabaseInformation>();
                IBackupDatabaseInformation databaseInfo;

                foreach (RestoreInfoCategory restoreInfo in Categories)
                {
                    // Categories with no entry of the same name in databaseList are left out of
                    // the result without an error.
                    if (databaseList.TryGetValue(restoreInfo.Category.Name, out databaseInfo))
                    {
                        flatDatabaseList.Add(databaseInfo);
                        if (restoreInfo.SubCategories != null && restoreInfo.SubCategories.Count > 0)
                        {
                            // A copy is taken before Clear so the matching sub-category objects
                            // can still be found after the list is emptied.
                            List<ISubCategory> originalList = new List<ISubCategory>(databaseInfo.SubCategoryList);
                            databaseInfo.SubCategoryList.Clear();
                            foreach (ISubCategory subCat in restoreInfo.SubCategories)
                            {
                                // Matching uses both PackageId and Type, so a binary and a data
                                // entry for one package stay distinct. The order of
                                // restoreInfo.SubCategories, such as player first and system last,
                                // is carried into the database entry, and entries without a match
                                // are dropped.
                                ISubCategory tempSubCategory = originalList.FirstOrDefault( x => x.PackageId == subCat.PackageId && x.Type == subCat.Type);
                                if (tempSubCategory != null)
                                {
                                    databaseInfo.SubCategoryList.Add(tempSubCategory);
                                }
                            }
                        }
                    }
                }

                return flatDatabaseList;
            }
        }

        #endregion

        /// <summary>
        /// Turns a selection into what will actually be restored. A null selectedCategories selects
        /// everything. Categories with sub-categories are filtered to data and system entries and
        /// get their app binaries placed first, an androidplayer entry ahead of them, and the
        /// system entry last. Whole categories are checked against the device, and skipped
        /// selections are recorded in Errors.
        /// </summary>
        public static RestoreInfo GetRestoreInfo(DeviceCategoryList backupFileCategories, DeviceCategoryList deviceCategories,
            List<string> selectedCategories, string deviceOsVersion, string backupFileOsVersion)
        {
            RestoreInfo restoreInfo = new RestoreInfo();
            // Both version strings are parsed up front, before any category is looked at. An empty
            // version string is left unparsed, and the later checks for an empty version skip the
            // comparisons that would use it.
            Version deviceOsVersionInfo = String.IsNullOrEmpty(deviceOsVersion) ? null : new Version(deviceOsVersion);
            Version backupVersionInfo = String.IsNullOrEmpty(backupFileOsVersion) ? null : new Version(backupFileOsVersion);
            //  Hard code to skip platform media for 10.3.1
            Version version_10_3_1_AndLater = new Version(10, 3, 1, 0);
            Version version_10_2_2_AndEarlier = new Version(10, 2, 2, 0);
            bool skipPlatformMedia = false;
            if (backupVersionInfo != null && deviceOsVersionInfo != null
                && backupVersionInfo >= version_10_3_1_AndLater && deviceOsVersionInfo <= version_10_2_2_AndEarlier)
                skipPlatformMedia = true;
            foreach (IDatabaseInformation dbInfo in backupFileCategories.RawList.Values)
            {
                RestoreInfoCategory restoreInfoCategory = new RestoreInfoCategory()
                {
                    Category = dbInfo
                };

                if (dbInfo.SubCategoryList != null && dbInfo.SubCategoryList.Count > 0)
                {
                    restoreInfoCategory.SubCategories = new List<ISubCategory>();
                    ISubCategory systemFile = null;
                    ISubCategory mediaFile = null;

                    foreach (ISubCategory subCat in dbInfo.SubCategoryList)
                    {
                        // A sub-category is selected when there is no selection list, or when the
                        // list holds the category name plus package id, or the category name
                        // alone.
                        if ((selectedCategories == null) || selectedCategories.Contains(dbInfo.Name + subCat.PackageId) ||
                            selectedCategories.Contains(dbInfo.Name))
                        {

                            // Only data and system entries are taken from the selection. Binaries
                            // are added separately from the binary caches further down.
                            if (subCat.Type != "data" && subCat.Type != "system")
                            {
                                continue;
                            }
                            // The parent's State is recorded as an error once for each selected
                            // data or system sub-category of that parent.
                            if (dbInfo.State != CategoryState.Ok)
                            {
                                LogService.Logger.ErrorFormat("The selected backup sub category's parent ({0}) contain error ({1}).",
                                    dbInfo.Name, dbInfo.State.ToString());
                                restoreInfo.Errors.AddError(dbInfo.State, dbInfo.DisplayName);
                                continue;
                            }

                            // Media categories keep every selected data or system sub-category
                            // unchanged, with no device or version checks.
                            if (dbInfo.Name == BackupCategoryInfo.Media || dbInfo.Name == BackupCategoryInfo.EMedia)
                            {
                                restoreInfoCategory.SubCategories.Add(subCat);
                            }
                            else if (dbInfo.Name == BackupCategoryInfo.Settings || dbInfo.Name == BackupCategoryInfo.ESettings)
                            {
                                // Settings sub-categories are kept only when both version strings
                                // are present and the backup version is not newer. With either
                                // string empty they are dropped without an error.
                                if (!String.IsNullOrEmpty(deviceOsVersion) && !String.IsNullOrEmpty(backupFileOsVersion))
                                {         
                                    if(backupVersionInfo <= deviceOsVersionInfo)
                                    {
                                        restoreInfoCategory.SubCategories.Add(subCat);
                                    }else{
                                        restoreInfo.Errors.AddError(CategoryState.SettingsVerionMismatch, subCat.Name);
                                    }
                                }
                            }
                            else
                            {

                                // A system entry is held back and appended at the end; if several
                                // exist, the last one wins. With skipPlatformMedia it is not held
                                // back but recorded as an error and carries on through the checks
                                // below.
                                if (subCat.Type == "system")
                                {
                                    if (skipPlatformMedia == false)
                                    {
                                        systemFile = subCat;
                                        continue;
                                    }
                                    else
                                    {
                                        restoreInfo.Errors.AddError(CategoryState.SettingsVerionMismatch, subCat.Name);
                                    }
                                }
                                // The androidplayer entry is held back and inserted at the front
                                // after the loop; only the last one seen is kept.
                                if (subCat.Detail == "androidplayer")
                                {
                                    mediaFile = subCat;
                                    continue;
                                }
                                bool canNotBeMerged = false;
                                ISubCategory deviceSubCategoryInfo;
                                // canNotBeMerged is set only for a personal-perimeter sub-category
                                // that is neither on the device nor in the installed app list.
                                if (!deviceCategories.SubCategoryList.TryGetValue(dbInfo.Name + subCat.PackageId, out deviceSubCategoryInfo)
                                    && !deviceCategories.ApplicationBinaryCache.TryGetValue(dbInfo.Name + subCat.PackageId, out deviceSubCategoryInfo))
                                {
                                    LogService.Logger.ErrorFormat("The selected sub backup category ({0}) is not on the device.", subCat.Name);

                                    if (dbInfo.PerimeterType != CategoryPerimeterType.Work)
                                    {
                                        LogService.Logger.InfoFormat("The selected sub backup category ({0}) is on the personal perimeter.", subCat.Name);
                                        string value;
                                        if (deviceCategories.InstalledAppList == null || !deviceCategories.InstalledAppList.TryGetValue(subCat.PackageId, out value))
                                        {
                                            LogService.Logger.InfoFormat("The selected sub backup category ({0}) binary can't be found in the dynamic properties.", subCat.Name);
                                            // drop the binary.
                                            canNotBeMerged = true;
                                        }
                                    }
                                }
                                ISubCategory backupSubCategoryInfo = null;
                                backupFileCategories.ApplicationBinaryCache.TryGetValue(dbInfo.Name + subCat.PackageId, out backupSubCategoryInfo);
                                // This second lookup replaces the earlier device result with the
                                // device binary cache entry alone, and it is that entry whose
                                // version is compared below.
                                deviceCategories.ApplicationBinaryCache.TryGetValue(dbInfo.Name + subCat.PackageId, out deviceSubCategoryInfo);
                                if (backupSubCategoryInfo != null)
                                {
                                    // Don't restore the same version or lower version
                                    if ((deviceSubCategoryInfo != null)
                                        && !String.IsNullOrEmpty(deviceSubCategoryInfo.Version) && !String.IsNullOrEmpty(backupSubCategoryInfo.Version))
                                    {
                                        // Example: device binary "2.1.0" and backup binary "2.0.5"
                                        // give 2.0.5 <= 2.1.0, so the backup binary is not
                                        // restored, although the data entry can still be.
                                        var deviceAppVersion = new Version(deviceSubCategoryInfo.Version);
                                        var backupAppVersion = new Version(backupSubCategoryInfo.Version);
                                        if (backupAppVersion <= deviceAppVersion)
                                        {
                                            LogService.Logger.InfoFormat("The selected sub category ({0}) binary version ({1}) is lower than or same as the current one ({2}) on the device, so skip to restore.",
                                                backupSubCategoryInfo.Name, backupSubCategoryInfo.Version, deviceSubCategoryInfo.Version);
                                            backupSubCategoryInfo = null;
                                        }
                                    }
                                }
                                else
                                {
                                    LogService.Logger.ErrorFormat("The category ({0}) does not have binaries in the backup file.", subCat.Name);
                                }
                                // The sub-category is skipped only when there is no backup binary
                                // to restore and the app is absent from the device.
                                if ((backupSubCategoryInfo == null) && canNotBeMerged == true)
                                {
                                    LogService.Logger.ErrorFormat("Can't restore category ({0}), because does not have binaries in the backup file and device.", subCat.Name);
                                    continue;
                                }

                                if (backupSubCategoryInfo != null)
                                {
                                    // Each binary goes to the front. Example: apps A then B give
                                    // [A-bin, A-data] and then [B-bin, A-bin, A-data, B-data]. The
                                    // player entry is inserted before all of these after the loop.
                                    restoreInfoCategory.SubCategories.Insert(0, backupSubCategoryInfo);
                                }
                                // When platform media is skipped, the data entry is recorded as an
                                // error instead, but a binary already inserted above stays in the
                                // list.
                                if (skipPlatformMedia)
                                {
                                    restoreInfo.Errors.AddError(CategoryState.SettingsVerionMismatch, subCat.Name);
                                }
                                else if (subCat.Size > 0)
                                {
                                    restoreInfoCategory.SubCategories.Add(subCat);
                                }
                            }
                        }
                    }
                    if (mediaFile != null)
                    {
                        //  Make sure Android player will be restored before media data.
                        restoreInfoCategory.SubCategories.Insert(0, mediaFile);
                    }
                    if (systemFile != null)
                    {
                        restoreInfoCategory.SubCategories.Add(systemFile);
                    }

                    // A category is added only if at least one sub-category survived.
                    if (restoreInfoCategory.SubCategories.Count > 0)
                    {
                        restoreInfo.Categories.Add(restoreInfoCategory);
                    }
                }
                else
                {
                    // Whole categories are selected only by their category name.
                    if (selectedCategories != null && !selectedCategories.Contains(dbInfo.Name))
                    {
                        continue;
                    }

                    IDatabaseInformation deviceInfo;
                    // A whole category missing from the device is skipped without an error.
                    if (deviceCategories.RawList.TryGetValue(dbInfo.Name, out deviceInfo))
                    {
                        if (dbInfo.State != CategoryState.Ok)
                        {
                            restoreInfo.Errors.AddError(dbInfo.State, dbInfo.DisplayName);
                            continue;
                        }

                        // Whole media categories are added with no version check.
                        if (dbInfo.Name == BackupCategoryInfo.Media || dbInfo.Name == BackupCategoryInfo.EMedia)
                        {
                            restoreInfo.Categories.Add(new RestoreInfoCategory()
                            {
                                Category = dbInfo
                            });
                        }
                        else
                        {
                            // Other whole categories need both version strings. With either empty
                            // they are dropped silently, and when the device version is older than
                            // the backup version a mismatch error is recorded.
                            if (!String.IsNullOrEmpty(deviceOsVersion) && !String.IsNullOrEmpty(backupFileOsVersion))
                            {         
                                if(deviceOsVersionInfo < backupVersionInfo)
                                {
                                    restoreInfo.Errors.AddError(CategoryState.SettingsVerionMismatch, dbInfo.DisplayName);
                                }else{
                                    restoreInfo.Categories.Add(new RestoreInfoCategory()
                                    {
                                        Category = dbInfo
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // The total is computed from the final category list, so it matches what the restore
            // will send.
            restoreInfo.ComputeTotalSize();
            return restoreInfo;
        }
        /// <summary>
        /// Checks in order: no device category, legacy backup, backup without a key id, then key
        /// match. Example: a non-legacy work-perimeter backup category whose KeyId is absent from
        /// the device's KeyIdList gives KeyMisMatchWork, and a personal one gives
        /// KeyMismatchPersonal.
        /// </summary>
        public static CategoryState CompareCategoriesForRestore(bool isLegacyBackup, IBackupDatabaseInformation backupCategory, IDatabaseInformation deviceCategory)
        {
            if (deviceCategory == null)
            {
                return CategoryState.NotConfiguredOnDevice;
            }
            if (isLegacyBackup)
            {
                return CategoryState.Ok;
            }
            if (String.IsNullOrEmpty(backupCategory.KeyId))
            {
                if (backupCategory.PerimeterType == CategoryPerimeterType.Work)
                {
                    return CategoryState.NoKeysWork;
                }
                return CategoryState.Ok;
            }
            bool keyIdMatch = deviceCategory.KeyIdList.Any(keyId => keyId == backupCategory.KeyId);
            if (!keyIdMatch)
            {
                if (backupCategory.PerimeterType == CategoryPerimeterType.Work)
                {
                    return CategoryState.KeyMisMatchWork;
                }
                return CategoryState.KeyMismatchPersonal;
            }
            return CategoryState.Ok;
        }
    }
}
