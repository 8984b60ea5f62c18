/*
 * Runs one device backup and reports how it ended. Execute takes a global UI lock and builds a
 * progress view model, a cancellation source and an event handler. With a device token it calls
 * ExecuteInternal at once; without one it schedules a device work item whose callback does the
 * same after the device is acquired. ExecuteInternal loads or reuses the category loader's data,
 * checks the backup folder and file, picks categories with the custom or full/quick helper, runs
 * the backup service and turns the outcome into a summary header and text. Its finally block
 * restores the pruned subcategory lists, calls FinishOperation to release the lock and view
 * session and raise OnComplete, then sends a notification or shows a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Text;

using log4net;
using Microsoft.Practices.Unity;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Notifications;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Logging;
using BackupRestoreUtility = CalneVio.BackupRestore.Model.BackupRestoreUtility;

namespace CalneVio.BackupRestore
{
    /// <summary>
    /// Performs a backup operation
    /// </summary>
    public class BackupOperation
    {
        /// <summary>
        /// Held from Execute until FinishOperation disposes it and sets it to null. If it is still
        /// set when Execute runs again, the existing lock is reused and no new one is acquired.
        /// </summary>
        private IGlobalOperationUILock _globalUiLock;
        private readonly IDeviceViewModel _deviceVm;
        private readonly INotificationsService _notificationService;
        private readonly BackupSettings _backupSettings;
        /// <summary>
        /// The caller may pass a loader in as a cache. When none is given, ExecuteInternal creates
        /// one the first time it needs it.
        /// </summary>
        private DeviceCategoryLoader _categoryLoader;
        /// <summary>
        /// Built in ExecuteInternal from the loader's database list and installed app list, after
        /// the database list has loaded.
        /// </summary>
        private DeviceCategoryList _categoryList;
        /// <summary>
        /// Pairs each category whose SubCategoryList was pruned with a copy of its full list. The
        /// two selection helpers add entries, and RestoreSubCategoryLists writes each list back and
        /// then empties this collection.
        /// </summary>
        private readonly List<KeyValuePair<IDeviceDatabaseInformation, List<ISubCategory>>> _originalSubCategories =
            new List<KeyValuePair<IDeviceDatabaseInformation, List<ISubCategory>>>();
        /// <summary>
        /// Obtained on the dispatcher thread. A null value after that Invoke tells the caller to
        /// stop the backup. FinishOperation disposes it.
        /// </summary>
        private IDeviceViewControlSession _deviceViewControlSession;
        /// <summary>
        /// A new instance is made on each Execute call. It is shared by the event handler and the
        /// blocking view, and ExecuteInternal later gives it the backup service and the total size.
        /// </summary>
        private BackupRestoreProgressViewModel _backupProgress;
        /// <summary>
        /// Passed to BackupRestoreUtility.GetBackupFileName to build the path of the backup file.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Front end applications should subscribe to this event to receive notifications
        /// when the asynchronous operation has been completed
        /// </summary>
        public EventHandler OnComplete { get; set; }

        /// <summary>
        /// Constructs a new instance of this object
        /// </summary>
        /// <param name="deviceVm"></param>
        /// <param name="fileName"></param>
        /// <param name="backupSettings"></param>
        /// <param name="categoryCache"></param>
        public BackupOperation(IDeviceViewModel deviceVm, string fileName, 
            BackupSettings backupSettings, DeviceCategoryLoader categoryCache = null)
        {
            // May be null; ExecuteInternal then creates a loader the first time it needs one.
            _categoryLoader = categoryCache;
            _deviceVm = deviceVm;
            _fileName = fileName;
            _backupSettings = backupSettings;

            // Resolved once, here, so BackupRestoreApplication.Resolver must already be set up
            // when the operation is constructed.
            _notificationService = BackupRestoreApplication.Resolver.Resolve<INotificationsService>();
        }

        /// <summary>
        /// Performs the backup operation asynchrnously. This method is only a helper for determining which
        /// asynchronous method version of backup to invoke.
        /// </summary>
        public bool Execute(object deviceToken = null, bool autoBackup = false)
        {
            // Returns false only when the global UI lock can't be acquired or, on the device-token
            // path, when no view control session can be obtained. It returns true in every other
            // case, including a failed schedule. So the result tells whether the operation
            // started, not whether the backup worked; the end is signalled through OnComplete.
            LogService.Logger.InfoFormat("Execute backup for Device ({0}).", _deviceVm.Device);

            // Aquire Global UI Lock to avoid conflicts with BBIM
            if (_globalUiLock == null)
            {
                // If this fails, FinishOperation still runs, so OnComplete is raised before false
                // is returned.
                _globalUiLock = _deviceVm.AcquireGlobalOperationUILock(true);
                if (_globalUiLock == null)
                {
                    LogService.Logger.WarnFormat("Aborting execute - faield to acquire global UI Lock -- UI should've handled this({0}).", _deviceVm.Device);
                    FinishOperation();
                    return false;
                }
            }

            // A new progress view model and a new cancellation source are made on each call, so
            // one run's cancellation does not reach another run.
            _backupProgress = new BackupRestoreProgressViewModel(Operation.BACKUP, false);
            CancellationTokenSource cts = new CancellationTokenSource();

            // Create the backup restore device client and event handler
            var deviceClient = new BackupRestoreDeviceClient("BackupRestore - Backup Now", "Backing up");
            // The handler receives the token of cts. ExecuteInternal reads the handler's Cancelled
            // and State values to tell a cancel apart from a failure.
            var backupRestoreHandler = new DeviceBackupRestoreEventHandler(
                null, _backupProgress, cts.Token) 
                { CurrentOperation = Operation.BACKUP };

            // If device token is specified to, then the device is already requested to be access and it should be NOT be re-requested.
            if (deviceToken != null)
            {
                if (_deviceViewControlSession == null)
                {
                    // Invoke blocks until the lambda has run on the UI thread. The session is
                    // therefore already set, or still null, when it is checked below.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _deviceViewControlSession = _deviceVm.GetDeviceViewWireFrameControl();
                        if (_deviceViewControlSession == null)
                        {
                            LogService.Logger.WarnFormat("Aborting execute - faield to acquire device view control session -- UI should've handled this({0}).", _deviceVm.Device);
                            // Returning here leaves only the lambda; the check after Invoke
                            // stops the backup.
                            FinishOperation();
                            return;
                        }

               
                        BlockingDeviceProgressContentViewModel deviceProgressContent = new BlockingDeviceProgressContentViewModel(_deviceVm.Device, _backupProgress);
                        _deviceViewControlSession.BlockView(new BlockedStateCommonViewModel(_deviceVm.Device, deviceProgressContent));
                    }));
                    // Null here means the lambda stopped early and has already called
                    // FinishOperation, so all that is left is to return false.
                    if (_deviceViewControlSession == null)
                    {
                        return false;
                    }
                }
                // Runs on the calling thread. ExecuteInternal always ends in its finally block,
                // which calls FinishOperation.
                ExecuteInternal(ref backupRestoreHandler, cts, deviceToken, autoBackup);
            }
            else
            {
                // The callback runs later, once the scheduler has tried to acquire the device. The
                // token it receives, not deviceToken, is passed to ExecuteInternal. cts.Token is
                // also given to the work item.
                IWorkItem workItem = _deviceVm.Device.WorkFactory.CreateDeviceOperationWorkItem(deviceClient,
                    Language.BackupDevice, _backupProgress, TransportType.SOCKET, true, WorkType.USER,
                    delegate(IDevice device, object token, DeviceAcquireResult result)
                    {
                        LogService.Logger.InfoFormat("Backup for Device ({0}) work item is running.", device);
                        // If the device could not be acquired, a Severe notification is sent and
                        // FinishOperation runs; ExecuteInternal is never called.
                        if (result != DeviceAcquireResult.DEV_ACQUIRE_SUCCESS)
                        {
                            LogService.Logger.InfoFormat("Create the backup work item for device ({0}) is failed, result = {1}", device, result);
                            _notificationService.Notify(_deviceVm.Device, Language.BackupErrorDesHeader, Language.BackupErrorDesContent, null, NotificationSeverity.Severe);
                            FinishOperation();
                            return;
                        }
                        if (_deviceViewControlSession == null)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                _deviceViewControlSession = _deviceVm.GetDeviceViewWireFrameControl();
                                if (_deviceViewControlSession == null)
                                {
                                    LogService.Logger.WarnFormat("Aborting execute - faield to acquire device view control session -- UI should've handled this({0}).", _deviceVm.Device);
                                    FinishOperation();
                                    return;
                                }

                                // Show the blocking page while were backing up
                                BlockingDeviceProgressContentViewModel deviceProgressContent = new BlockingDeviceProgressContentViewModel(_deviceVm.Device, _backupProgress);
                                _deviceViewControlSession.BlockView(new BlockedStateCommonViewModel(_deviceVm.Device, deviceProgressContent));
                            }));
                            // The lambda has already called FinishOperation, so returning here
                            // leaves only the work item callback.
                            if (_deviceViewControlSession == null)
                            {
                                return;
                            }
                        }
                        // Uses the token from the device acquisition, so the backup service is
                        // bound to this scheduled access.
                        ExecuteInternal(ref backupRestoreHandler, cts, token, autoBackup);
                    }, cts.Token);

                // If no work item is created or scheduling fails, FinishOperation releases the
                // lock and raises OnComplete, but Execute still returns true.
                if (workItem != null)
                {
                    LogService.Logger.InfoFormat("Schedule backup for device ({0}).", _deviceVm.Device);
                    if (!_deviceVm.Device.WorkScheduler.Schedule(workItem))
                    {
                        LogService.Logger.ErrorFormat("Schedule backup work for device ({0}) failed.", _deviceVm.Device);
                        FinishOperation();
                    }
                }
                else
                {
                    LogService.Logger.ErrorFormat("The backup work item is not available for device ({0}).", _deviceVm.Device);
                    FinishOperation();
                }
            }
            return true;
        }

        /// <summary>
        /// Every path through this method, early returns included, passes through the finally
        /// block. That block restores the subcategory lists, calls FinishOperation and reports the
        /// summary header and text set along the way, choosing the reporting style from the
        /// handler's State.
        /// </summary>
        private void ExecuteInternal(ref DeviceBackupRestoreEventHandler backupRestoreHandler, 
            CancellationTokenSource cts, object token, bool autoBackup)
        {
            // Declared before the try block so the catch blocks can delete a partly written file
            // and the finally block can report the summary.
            string backupFile = null;
            string backupSummaryHeader = null;
            string backupSummary = null;

            // The service is bound to the device token and to the handler that tracks progress and
            // cancellation. It is also stored on the progress view model.
            var backupService = 
                _deviceVm.Device.GetBackupRestoreService(token, backupRestoreHandler);
            _backupProgress.BackupRestoreService = backupService;

            try
            {
                // An auto backup clears a supplied cache before using it. Loading below runs
                // whenever DatabaseList is null.
                if (_categoryLoader != null)
                {
                    if (autoBackup)
                    {
                        //Clear cache
                        _categoryLoader.ClearCache();
                    }
                }

                if (_categoryLoader == null)
                {
                    _categoryLoader = new DeviceCategoryLoader();
                }
                // A cached list is reused as is; the device is queried only when no list is
                // present.
                if (_categoryLoader.DatabaseList == null)
                {
                    _categoryLoader.LoadDeviceData(_deviceVm.Device, token);
                }
                
                // Still null after loading. Cancellation is checked first, so a cancelled run is
                // reported as cancelled rather than as a failed fetch.
                if (_categoryLoader.DatabaseList == null)
                {
                    if (!IsOperationCancelled(ref backupRestoreHandler, ref backupSummaryHeader, ref backupSummary))
                    {
                        LogService.Logger.Error("Failed to fetch database list from device..");
                        backupRestoreHandler.State = OperationState.EXCEPTION;
                        backupSummaryHeader = Language.BackupErrorDesHeader;
                        backupSummary = Language.BackupErrorDesContent;
                    }
                    // This return still runs the finally block, which reports the summary set
                    // above.
                    return;
                }

                _categoryList = new DeviceCategoryList(
                    _categoryLoader.DatabaseList,
                    _categoryLoader.InstalledAppList);

                // Get backup file name
                string backupFolder = BackupRestoreApplication.MainViewModel.BackupLocation.BackupFilePath;
                // The name is computed before the folder check. From here on backupFile is
                // non-null, so the catch blocks will try to delete it.
                backupFile = BackupRestoreUtility.GetBackupFileName(_fileName);
                if (!BackupRestoreUtility.CheckBackupFolder(backupFolder))
                {
                    LogService.Logger.Error("Read Access to backup file failed. The backup folder is read only.");
                    backupRestoreHandler.State = OperationState.EXCEPTION;
                    backupSummaryHeader = Language.BackupErrorDesHeader;
                    backupSummary = string.Format(Language.BackupFileNameReadOnly, backupFolder);
                    return;
                }
                if (!BackupRestoreUtility.CheckBackupFile(backupFile))
                {
                    LogService.Logger.Error("Check the backup file name failed.");
                    backupRestoreHandler.State = OperationState.EXCEPTION;
                    backupSummaryHeader = Language.BackupErrorDesHeader;
                    backupSummary = Language.BackupFileNameInvalid;
                    return;
                }

                // Cancellation is checked between steps so a user cancel stops the run before the
                // long backup call.
                if (IsOperationCancelled(ref backupRestoreHandler, ref backupSummaryHeader, ref backupSummary))
                {
                    return;
                }

                LogService.Logger.Info("Load device category list.");

                ulong totalSize;
                List<IDeviceDatabaseInformation> backupList = 
                    new List<IDeviceDatabaseInformation>();
                CategoryErrorList errors = new CategoryErrorList();
                // Both helpers prune SubCategoryList on the cached loader objects in place; the
                // full lists are put back when the backup ends.
                if (_backupSettings.BackupType == BackupRestoreType.Custom)
                {
                    // Both helpers fill backupList, compute totalSize and collect invalid
                    // categories into errors.
                    GetCateogryListForCustom(backupList, out totalSize, errors);
                }
                else
                {
                    GetCateogryListForFullAndQuick(backupList, out totalSize, errors);
                }
                // Gives the progress view model the summed size of what will be backed up, in the
                // same units as the Size properties.
                _backupProgress.TotalSize = totalSize;

                if (IsOperationCancelled(ref backupRestoreHandler, ref backupSummaryHeader, ref backupSummary))
                {
                    return;
                }

                // Append error footers (if we have errors)
                if (errors.Errors.Count > 0)
                {
                    // FormatErrors is applied before FormatFullMessage is used below.
                    errors.FormatErrors(ErrorFormatContext.Backup);
                }

                IBackupRestoreResults backupResults = null;
                // Nothing to back up is treated as an EXCEPTION state. The summary lists the
                // category errors, or a generic message when there are none.
                if (backupList.Count == 0)
                {
                    LogService.Logger.Info("There are no categories ready to be backed up...");
                    backupRestoreHandler.State = OperationState.EXCEPTION;
                    backupSummaryHeader = Language.BackupErrorNoCategoriesReady;
                    backupSummary = errors.FormatFullMessage();

                    if (errors.Errors.Count == 0)
                    {
                        LogService.Logger.Info("...There are simply no categories available to be backed up");
                        backupSummary = Language.BackupErrorNoCategoriesReady;
                    }
                    else
                    {
                        LogService.Logger.Info("...All selected categories have errors");
                    }

                    return;
                }

                LogService.Logger.Info("Backup is starting.");
                backupResults = backupService.BackupDevice(backupList, false, backupFile);

                LogService.Logger.Info("Backup is finished.");
                // Success requires both a non-null result and no errors reported in it.
                if (backupResults != null && !backupResults.HasErrors)
                {
                    backupRestoreHandler.State = OperationState.DONE;
                    // Takes the text after the last backslash. For D:\Backups\phone.bbb this gives
                    // phone.bbb; with no backslash, LastIndexOf returns -1, plus one gives 0, and
                    // the whole string is kept.
                    backupSummaryHeader = String.Format(Language.ProgressDesHeaderCompleteBackup, backupFile.Substring(backupFile.LastIndexOf("\\") + 1));
                    backupSummary = Language.ProgressDesContentCompleteBackup;
                }
                else
                {
                    StringBuilder bldr = new StringBuilder();

                    // When CategoryResults reports errors, the name of each entry in it is added
                    // as a bulleted line and the state becomes HasError.
                    if (backupResults.CategoryResults != null && backupResults.CategoryResults.HasErrors)
                    {
                        foreach (ICategoryResult result in backupResults.CategoryResults)
                        {
                            bldr.Append("\n");
                            bldr.Append(BackupRestoreUtility.ErrorMessageListBulletPrefix);
                            bldr.Append(result.Name);
                        }
                        backupRestoreHandler.State = OperationState.HasError;
                        bldr.Append("\n");
                    }

                    // Categories rejected before the backup, such as invalid states, are appended
                    // after the service-reported ones.
                    if (errors.Errors.Count > 0)
                    {
                        // Client errors and Service errors - combine both lists
                        bldr.Append(errors.FormatFullMessage());
                    }

                    // Some categories failed - figure out the header
                    if (backupRestoreHandler.State == OperationState.HasError)
                    {
                        // The header names the file through Path.GetFileName; HasError gets the
                        // errors wording and any other state the warnings wording.
                        backupSummaryHeader = String.Format(Language.ProgressDesHeaderCompleteBackupWithErrors, Path.GetFileName(backupFile));
                    }
                    else
                    {
                        // For example, the service reports errors but its CategoryResults does
                        // not, while client-side category errors exist: the state is not HasError,
                        // so the header uses the warnings wording over the client error list.
                        backupSummaryHeader = String.Format(Language.ProgressDesHeaderCompleteBackupWithWarnings, Path.GetFileName(backupFile));
                    }

                    // Check fi the resulting list is empty - to eliminate blank notifications after formatting the errors
                    if (string.IsNullOrWhiteSpace(bldr.ToString()))
                    {
                        // An empty or whitespace-only builder would give a blank message, so the
                        // generic error text is used in its place.
                        backupSummary = Language.BackupErrorDesContent;
                    }
                    else
                    {
                        backupSummary = string.Format(Language.ProgressDesContentCompleteBackupWithErrors, bldr.ToString());
                    }
                }
            }
            catch (BackupRestoreException ex)
            {
                // The catch blocks run on a failure of any step inside the try block.
                LogService.Logger.ErrorFormat("Backup exception: BackupRestore detail error = {0} message: {1}", ex.ErrorCode, ex.Message);

                // Cleanup
                if (backupFile != null)
                {
                    // Removes the partly written backup file whenever its name was already
                    // computed.
                    BackupRestoreUtility.DeleteFile(backupFile);
                }

                // Send Operation is Cancelled otherwise Backup Failed.
                if (!IsOperationCancelled(ref backupRestoreHandler, ref backupSummaryHeader, ref backupSummary, ex))
                {
                    backupRestoreHandler.State = OperationState.EXCEPTION;

                    // INSUFFICIENT_SPACE and BBID_REQUIRED get their own messages; every other
                    // code gets the generic error text.
                    if (ex.ErrorCode == BackupRestoreErrorCode.INSUFFICIENT_SPACE)
                    {
                        backupSummaryHeader = Language.BackupErrorDesHeader;
                        backupSummary = Language.BackupNoSpace;
                    }
                    else if (ex.ErrorCode == BackupRestoreErrorCode.BBID_REQUIRED)
                    {
                        backupSummaryHeader = Language.BackupErrorDesHeader;
                        backupSummary = Language.BackupNeedBBID;
                    }
                    else
                    {
                        backupSummaryHeader = Language.BackupErrorDesHeader;
                        backupSummary = Language.BackupErrorDesContent;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged and handled like a generic failure, after the same
                // cancel check.
                LogService.Logger.Error("Backup exception", ex);

                // Cleanup
                if (backupFile != null)
                {
                    BackupRestoreUtility.DeleteFile(backupFile);
                }

                if (!IsOperationCancelled(ref backupRestoreHandler, ref backupSummaryHeader, ref backupSummary))
                {
                    backupRestoreHandler.State = OperationState.EXCEPTION;
                    backupSummaryHeader = Language.BackupErrorDesHeader;
                    backupSummary = Language.BackupErrorDesContent;
                }
            }
            finally
            {
                // The lists are restored first so the shared loader objects get their full
                // subcategory lists back even after a failure. FinishOperation then releases the
                // lock and view session and raises OnComplete before the user is told the outcome.
                RestoreSubCategoryLists();

                FinishOperation();

                LogService.Logger.InfoFormat("Backup for Device ({0}) work item is finished.", _deviceVm.Device);

                // If this is a BBIM-Driven operation (done or cancel) we can send non-blocking notifications
                if (backupRestoreHandler.State == OperationState.DONE || backupRestoreHandler.State == OperationState.CANCEL)
                {
                    // DONE and CANCEL give a Health notification and no dialog.
                    _notificationService.Notify(_deviceVm.Device, backupSummaryHeader, backupSummary, null, NotificationSeverity.Health);
                }
                else
                {
                    // Blocking notifications on the UI Thread (this is because Notifications are sent to a separate scheduler and constrained by the device lock)
                    OperationState state = backupRestoreHandler.State;
                    // State is copied into a local so the queued lambda uses its value from this
                    // point. BeginInvoke does not wait for the dialog. HasError shows a warning
                    // icon and other states an error icon; the header is passed as both the first
                    // and second arguments.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                        MessageDialogBox.ShowMessage(backupSummaryHeader, backupSummaryHeader, 
                        backupSummary, (state == OperationState.HasError) ? MessageBoxImage.Warning : MessageBoxImage.Error, MessageBoxButton.OK)));

                    // A Severe notification is also sent, alongside the dialog.
                    _notificationService.Notify(_deviceVm.Device, backupSummaryHeader, backupSummary, null, NotificationSeverity.Severe);
                }
            }
        }

        /// <summary>
        /// A subcategory is kept when its own key is selected or its parent category is selected,
        /// but in both cases only when its type is data or system or IncludeBinary is set. For
        /// example: category selected, data subcategory of size 10, another type of size 20,
        /// IncludeBinary false. Only the data one is kept, totalSize grows by 10 and the category's
        /// own Size is not added.
        /// </summary>
        private void GetCateogryListForCustom(List<IDeviceDatabaseInformation> outBackupList, out ulong totalSize, CategoryErrorList outErrors)
        {
            totalSize = 0;
            IDeviceDatabaseList Databaselist = _categoryLoader.DatabaseList;
            foreach (KeyValuePair<string, IDeviceDatabaseInformation> kp in Databaselist)
            {
                bool bSelected = _backupSettings.IsCategorySelected(kp.Key);
                bool bHasSelectedChildItems = false;
                if (kp.Value.SubCategoryList != null && kp.Value.SubCategoryList.Count > 0)
                {
                    // A copy of the full list is saved before Clear, because the same list object
                    // is rebuilt in place.
                    List<ISubCategory> categoryList = new List<ISubCategory>(kp.Value.SubCategoryList);
                    _originalSubCategories.Add(new KeyValuePair<IDeviceDatabaseInformation, List<ISubCategory>>(kp.Value, categoryList));
                    // The list is rebuilt in place, so subcategories that are not chosen are
                    // removed from the shared category object until the backup ends.
                    kp.Value.SubCategoryList.Clear();
                    foreach (ISubCategory subCategory in categoryList)
                    {
                        bool bCat = false;
                        // The subcategory key is the category key followed directly by PackageId,
                        // with no separator.
                        if (_backupSettings.IsSubCategorySelected(kp.Key + subCategory.PackageId))
                        {
                            if (subCategory.Type == "data" ||
                                subCategory.Type == "system" ||
                                _backupSettings.IncludeBinary)
                            {
                                bCat = true;
                            }
                        }
                        else if (bSelected)
                        {
                            if (subCategory.Type == "data" ||
                                subCategory.Type == "system" ||
                                _backupSettings.IncludeBinary)
                            {
                                bCat = true;
                            }
                        }

                        if (bCat)
                        {
                            kp.Value.SubCategoryList.Add(subCategory);
                            totalSize += subCategory.Size;
                            bHasSelectedChildItems = true;
                        }
                    }
                }
                // A category is included if any of its subcategories was kept or if the category
                // itself is selected.
                if (bHasSelectedChildItems || bSelected)
                {
                    // If this category has an error, don't add it to the list
                    if (kp.Value.State != CategoryState.VALID)
                    {
                        // A category whose state is not VALID is recorded as an error and left out
                        // of the backup list.
                        outErrors.AddError(kp.Value.State, kp.Value.DisplayName);
                    }
                    else
                    {
                        // Otherwise, add the category to the backup list
                        outBackupList.Add(kp.Value);

                        // Don't let the category size trump the subcategory sizes we sum up above
                        if (bHasSelectedChildItems == false)
                        {
                            // The category's own Size is added only when no subcategory was kept,
                            // so sizes are not counted twice. For example, a selected category
                            // with no kept subcategories and Size 500 adds 500.
                            totalSize += kp.Value.Size;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For full and quick backups this skips SYSTEMDB categories, and for quick it also skips
        /// the Media category. Categories that are not VALID go to outErrors. Data and system
        /// subcategories are always kept; others are kept only for Full. For example, Quick with a
        /// data subcategory of size 5 and another of size 20 keeps only the first, so totalSize is
        /// 5.
        /// </summary>
        private void GetCateogryListForFullAndQuick(List<IDeviceDatabaseInformation> outBackupList, out ulong totalSize, CategoryErrorList outErrors)
        {
            totalSize = 0;
            var Databaselist = _categoryLoader.DatabaseList;
            // A null or empty list leaves totalSize at 0 and adds nothing, so the caller reports
            // that no categories are ready.
            if (Databaselist == null || Databaselist.Count == 0)
            {
                LogService.Logger.Error("Faield to load device categories - the device category is empty.");
                return;
            }

            foreach (KeyValuePair<string, IDeviceDatabaseInformation> kp in Databaselist)
            {
                IDeviceDatabaseInformation categoryInfo = kp.Value;

                // Do not back up system databases for quick or full backups
                if (categoryInfo.Type == CategoryType.SYSTEMDB)
                {
                    continue;
                }

                // Do not backup media for quick backups
                if (categoryInfo.Name == BackupCategoryInfo.Media
                    && _backupSettings.BackupType == BackupRestoreType.Quick)
                {
                    continue;
                }

                // If this category has an error, don't add it to the list
                if (categoryInfo.State != CategoryState.VALID)
                {
                    outErrors.AddError(categoryInfo.State, categoryInfo.DisplayName);                    
                }
                else
                {
                    if (categoryInfo.SubCategoryList != null && categoryInfo.SubCategoryList.Count > 0)
                    {
                        List<ISubCategory> newSubCategoryList = new List<ISubCategory>();
                        foreach (ISubCategory subCategoryInfo in categoryInfo.SubCategoryList)
                        {
                            // Always back up user data and system sub-category
                            if (subCategoryInfo.Type == "data" || subCategoryInfo.Type == "system")
                            {
                                newSubCategoryList.Add(subCategoryInfo);
                            }
                            else
                            {
                                if (_backupSettings.BackupType == BackupRestoreType.Full)
                                {
                                    newSubCategoryList.Add(subCategoryInfo);
                                }
                            }
                        }
                        // The full list is saved before it is cleared. Clearing and re-adding
                        // keeps the same list object that other code holds.
                        _originalSubCategories.Add(new KeyValuePair<IDeviceDatabaseInformation, List<ISubCategory>>(categoryInfo, new List<ISubCategory>(categoryInfo.SubCategoryList)));
                        categoryInfo.SubCategoryList.Clear();
                        foreach (ISubCategory subCategoryInfo in newSubCategoryList)
                        {
                            categoryInfo.SubCategoryList.Add(subCategoryInfo);
                            totalSize += subCategoryInfo.Size;
                        }
                        // The category is added even if every subcategory was filtered out.
                        outBackupList.Add(categoryInfo);
                    }
                    else
                    {
                        // Without subcategories the category's own Size is counted.
                        totalSize += categoryInfo.Size;
                        outBackupList.Add(categoryInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Refills each saved category's own SubCategoryList object from the copy, then empties the
        /// record so a second call has nothing to restore.
        /// </summary>
        private void RestoreSubCategoryLists()
        {
            foreach (KeyValuePair<IDeviceDatabaseInformation, List<ISubCategory>> entry in _originalSubCategories)
            {
                entry.Key.SubCategoryList.Clear();
                foreach (ISubCategory subCategory in entry.Value)
                {
                    entry.Key.SubCategoryList.Add(subCategory);
                }
            }
            _originalSubCategories.Clear();
        }

        /// <summary>
        /// Returns true when the handler is flagged cancelled, its state is already CANCEL, or the
        /// exception carries USER_CANCEL. In that case it sets the state to CANCEL and overwrites
        /// both summary strings through ref, which is why callers test it before writing error
        /// text.
        /// </summary>
        private bool IsOperationCancelled(
            ref DeviceBackupRestoreEventHandler backupRestoreHandler, ref string backupSummaryHeader, ref string backupSummary,
            BackupRestoreException ex = null)
        {
            if (backupRestoreHandler.Cancelled || backupRestoreHandler.State == OperationState.CANCEL
                || (ex != null && ex.ErrorCode == BackupRestoreErrorCode.USER_CANCEL))
            {
                LogService.Logger.Info("Backup is cancelled.");
                backupRestoreHandler.State = OperationState.CANCEL;
                backupSummaryHeader = Language.BackupCancelled;
                backupSummary = Language.ProgressDesContentCancelBackup;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper method to finish the operation in a controlled manner
        /// </summary>
        private void FinishOperation()
        {
            // Dispose of the global lock
            if(_globalUiLock != null)
            {
                // Set to null so a later call finds no lock to dispose and a later Execute
                // acquires a new one.
                _globalUiLock.Dispose();
                _globalUiLock = null;
            }

            // Dispose of the device view wireframe
            if (_deviceViewControlSession != null)
            {
                // The session is disposed on the dispatcher thread. When already on that thread it
                // is disposed directly; otherwise Invoke waits for it, so the field is null before
                // OnComplete is raised.
                if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                {
                    _deviceViewControlSession.Dispose();
                    _deviceViewControlSession = null;
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _deviceViewControlSession.Dispose();
                        _deviceViewControlSession = null;
                    }));
                }
            }

            // Raised with null event args after cleanup, on whichever thread called
            // FinishOperation: the calling thread, the dispatcher thread or the work item's
            // thread.
            if (OnComplete != null)
            {
                OnComplete(this, null);
            }
        }
    }
}
