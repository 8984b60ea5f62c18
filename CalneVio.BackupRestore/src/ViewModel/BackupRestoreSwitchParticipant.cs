/*
 * Runs the backup and restore steps of a device switch wizard and reports each step's outcome as a
 * list of result items. ParticipateSwitchWizard builds progress views and operation models around
 * SwitchBackupDevice and SwitchRestoreDevice and hands them to the coordinator. Each step
 * dispatches on the source device's OS type. The standard path backs up and restores; the
 * DataMigration path backs up and then migrates. Each step queues a device work item and blocks on
 * one shared auto-reset event until the work item signals it. Results, exceptions, the cancel flag
 * and the backup file name live in fields that the error and success builders read after the wait
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using Torrora.Common.Utilities;
using CalneVio.BackupRestore.Controls.Wizard;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common.Models;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Services.Device.Storage;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// One instance carries the state of a whole switch run: the restore step reads the file name
    /// and category selection left by the backup step, so both steps must run on the same instance,
    /// backup first.
    /// </summary>
    public class BackupRestoreSwitchParticipant
    {
        // Fields
        private readonly DeviceSwitchCoordinatorModel _coordinatorModel;
        /// <summary>
        /// Created in ParticipateSwitchWizard; the standard backup reads its category list to
        /// decide which databases to back up.
        /// </summary>
        private SwitchBackupOptionsViewModel _switchOptionsViewModel;

        private BackupRestoreProgressViewModel _switchBackupProgress; // device switch backup progress view
        private BackupRestoreProgressViewModel _switchRestoreProgress; // device switch restore progress view
       
        /// <summary>
        /// Cleared at the start of each backup, written by the backup work item, then read by
        /// BB10BackupGetError after the wait returns.
        /// </summary>
        private IBackupRestoreResults _switchBackupResults;
        private Exception _switchBackupException;

        /// <summary>
        /// Cleared at the start of each restore, written by the restore work items, then read by
        /// RestoreGetError and MigartionIsSuccessful.
        /// </summary>
        private IBackupRestoreResults _switchRestoreResults;
        private Exception _switchRestoreException;

        /// <summary>
        /// Set only when MigrateDevice actually runs; stays null when no database qualifies for
        /// migration.
        /// </summary>
        private IMigrationResults _migrationResults;
        /// <summary>
        /// Copied from the loaded backup file's HasMediaCardBackup flag; MigartionGetError uses it
        /// to report a media error when no file results come back.
        /// </summary>
        private bool _migrationInternalMemory;
        /// <summary>
        /// Set when a restore or migration ends because of cancellation; each result builder checks
        /// it first and then reports only the cancellation.
        /// </summary>
        private bool _restoreCancelled = false;
        /// <summary>
        /// Created on the first standard restore and reused afterwards: its ready list is cleared
        /// and its Errors are replaced on each run. SwitchRestoreDevice does not reset it.
        /// </summary>
        private Model.BackupRestoreUtility.CategorySelectedResult _selectedResult;

        /// <summary>
        /// Written by a backup work item once acquisition succeeds, and read by the restore and
        /// migration work items as the file to load; it stays null until a backup work item has
        /// reached that point.
        /// </summary>
        private string _backupFilename;

        /// <summary>
        /// Shared by all four operations: each work item calls Set exactly once on every exit path,
        /// and the scheduling thread's WaitOne returns on that signal.
        /// </summary>
        private readonly EventWaitHandle _eventWork;

        public BackupRestoreSwitchParticipant(DeviceSwitchCoordinatorModel coordinatroModel)
        {
            _coordinatorModel = coordinatroModel;
            // Starts unsignaled and resets automatically, so each WaitOne consumes exactly one
            // Set. A stray extra Set would let the next wait return at once.
            _eventWork = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        // Methods
        public void ParticipateSwitchWizard()
        {
            // Keeps the backup progress view's operation in step with later source device changes;
            // the direct call further down covers a device that is already selected.
            _coordinatorModel.NotifySourceDeviceChanged += UpdateSourceDevice;

            // create the backup models
            _switchBackupResults = null;
            _switchBackupException = null;

            // A fresh progress view is created for each participation; the backup work items and
            // UpdateSourceDevice all write to this instance.
            _switchBackupProgress = new BackupRestoreProgressViewModel();
            // The operation model wraps SwitchBackupDevice as the callback the wizard invokes to
            // run the backup step; the restore model below wraps SwitchRestoreDevice the same way.
            var switchBackupModel = new DeviceSwitchOperationModel(SwitchBackupDevice, _switchBackupProgress, null);

            // create the restore models
            _switchRestoreResults = null;
            _switchRestoreException = null;

            _switchRestoreProgress = new BackupRestoreProgressViewModel();
            var switchRestoreModel = new DeviceSwitchOperationModel(SwitchRestoreDevice, _switchRestoreProgress, null);

            // create and connect the switch options
            _switchOptionsViewModel = new SwitchBackupOptionsViewModel();
            // The options model receives this participant, the coordinator and the options view
            // model, which links the wizard's option page to the category selection read during
            // backup.
            var optionsModel = new BackupRestoreDeviceSwitchOptions(this, _coordinatorModel, _switchOptionsViewModel);

            // UpdateSourceDevice writes to _switchBackupProgress, so this call must come after the
            // progress view above is created.
            if (_coordinatorModel.SourceDevice != null)
                UpdateSourceDevice(_coordinatorModel.SourceDevice);

            // The backup model goes in the second argument and the restore model in the fifth; the
            // null slots are left empty for this participant.
            var memberModel = new DeviceSwitchMemberModel("Device Switch Backup/Restore", optionsModel, switchBackupModel, null, switchRestoreModel);
            // A refused participation is only logged; the models stay in their fields and nothing
            // is rolled back.
            if (!_coordinatorModel.RequestParticipation(memberModel))
                LogService.Logger.Error("Device Switch wizard RequestParticipation failed.");
        }

        /// <summary>
        /// Switches the backup progress view to the operation that matches the source OS type. A
        /// null device is ignored. An unknown type is logged and leaves the current operation
        /// unchanged.
        /// </summary>
        internal void UpdateSourceDevice(IDevice device)
        {
            if(device != null)
            {
                // DataMigration sources go through the migration backup, and GallaVia_OS sources
                // through the standard backup. The same mapping is used in SwitchBackupDevice and
                // SwitchRestoreDevice.
                if (device.OsType  == DeviceOsType.DataMigration)
                {
                    // The true argument is passed through to ChangeOperation on the progress view.
                    _switchBackupProgress.ChangeOperation(Operation.MIGRATION_BACKUP, true);
                }
                else if (device.OsType == DeviceOsType.GallaVia_OS)
                {
                    _switchBackupProgress.ChangeOperation(Operation.BACKUP, true);
                }
                else
                {
                    // No operation change is made here, so the progress view keeps whatever
                    // operation it last showed.
                    LogService.Logger.ErrorFormat("The device ({0}) OS type is unknown.", device);
                }
            }
        }

        /// <summary>
        /// Error list for the migration backup: yields one generic backup error when an exception
        /// was recorded and nothing otherwise. The backup results are not inspected.
        /// </summary>
        private IEnumerable<DeviceSwitchOperationResult.Item> BBOSBackupGetError()
        {
            if (_switchBackupException != null)
            {
                yield return new DeviceSwitchOperationResult.Item { Message = Language.BackupErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };
                yield break;
            }
        }

        /// <summary>
        /// Error list for the standard backup, yielding at most one item. A recorded
        /// BackupRestoreException is mapped by its error code, any other exception gets the generic
        /// message, and with no exception an error item appears only if the results report errors.
        /// </summary>
        private IEnumerable<DeviceSwitchOperationResult.Item> BB10BackupGetError()
        {
            if (_switchBackupException != null)
            {
                BackupRestoreException bre = null;
                try
                {
                    // A direct cast throws InvalidCastException when the exception is some other
                    // type; the catch leaves bre null, so the generic message below is used
                    // instead.
                    bre = (BackupRestoreException)_switchBackupException;
                }
                catch (Exception)
                {
                    LogService.Logger.Info("Can't cast to switch backup BackupRestoreException.");
                }

                if (bre != null)
                {
                    // Example: CommonOpNotEnoughSpaceFailed gives BackupNoSpace, BbidNeeded gives
                    // BackupNeedBBID, and any other code, such as CommonOpInvalidParameters, gives
                    // BackupErrorDesContent.
                    if (bre.ErrorCode == BackupRestoreErrorCode.CommonOpNotEnoughSpaceFailed)
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.BackupNoSpace, Type = DeviceSwitchOperationResult.ItemType.Error };
                    else if (bre.ErrorCode == BackupRestoreErrorCode.BbidNeeded)
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.BackupNeedBBID, Type = DeviceSwitchOperationResult.ItemType.Error };
                    else
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.BackupErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };

                    yield break;
                }

                yield return new DeviceSwitchOperationResult.Item { Message = Language.BackupErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };
                yield break;
            }

            // Reached only when no exception was recorded: a backup that returned results flagged
            // HasErrors still yields one generic error.
            if (_switchBackupResults != null && _switchBackupResults.HasErrors)
                yield return new DeviceSwitchOperationResult.Item { Message = Language.BackupErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };
        }

        /// <summary>
        /// Entry point for the wizard's backup step. It resets the backup state, checks that a
        /// source device exists, and dispatches by OS type using the same mapping as
        /// UpdateSourceDevice.
        /// </summary>
        internal DeviceSwitchOperationResult SwitchBackupDevice()
        {
            // clear variables
            _switchBackupException = null;
            // Both fields are cleared so the error builders cannot report state left over from an
            // earlier run.
            _switchBackupResults = null;

            // verify the source device
            if (_coordinatorModel.SourceDevice == null)
            {
                LogService.Logger.Error("Switch backup source device is not available");
                // The exception is recorded before building the list so that BB10BackupGetError
                // reports it as a generic backup error.
                _switchBackupException = new BackupRestoreException("Switch backup source device is not available", BackupRestoreErrorCode.CommonOpInvalidParameters);
                return new DeviceSwitchOperationResult(BB10BackupGetError().ToList());
            }

            // The branch runs synchronously and its returned list is the step's result. The
            // migration branch can also throw if scheduling fails.
            if (_coordinatorModel.SourceDevice.OsType == DeviceOsType.DataMigration)
            {
                return DeviceSwitchBBOSBackupDevice();
            }
            else if(_coordinatorModel.SourceDevice.OsType == DeviceOsType.GallaVia_OS)
            {
                return DeviceSwitchBB10BackupDevice();
            }
            else
            {
                LogService.Logger.ErrorFormat("The device ({0}) OS type is unknown, the switch backup failed.", _coordinatorModel.SourceDevice);
                return new DeviceSwitchOperationResult(BB10BackupGetError().ToList());
            }
        }

        /// <summary>
        /// Standard backup. It builds a work item whose callback writes the backup file on the
        /// source device, schedules it, blocks until the callback signals, and then turns the
        /// recorded state into result items.
        /// </summary>
        internal DeviceSwitchOperationResult DeviceSwitchBB10BackupDevice()
        {
            var client = new BackupRestoreDeviceClient("BackupRestore - DeviceSwitch", "Backup BB10");
            // The token source's token is passed both to the event handler and to the work item
            // factory, so both observe the same cancellation.
            var cts = new CancellationTokenSource();

            // The factory receives a client tag, the progress view, the USB transport and the
            // DeviceSwitch work type. The callback receives the acquired device, a token and the
            // acquisition result, and it must signal _eventWork on every exit path.
            var workItem = _coordinatorModel.SourceDevice.WorkFactory.CreateDeviceOperationWorkItem(
                        client, Language.BackupDevice, _switchBackupProgress, TransportType.USB, true, CalneVio.Services.Common.Scheduler.WorkType.DeviceSwitch,
                                                (device, token, acquiredResult) =>
                                                {
                                                    // When acquisition fails, the callback records an
                                                    // exception, signals and returns before any file is
                                                    // created, so there is no file to delete.
                                                    if (acquiredResult != DeviceAcquireResult.Success)
                                                    {
                                                        LogService.Logger.ErrorFormat("Schedule Device Switch backup work for device ({0}) failed.", _coordinatorModel.SourceDevice);
                                                        _switchBackupException = new BackupRestoreException("Failed to acquire device, device disconnected?", BackupRestoreErrorCode.CommonOpInvalidParameters);
                                                        _eventWork.Set();
                                                        return;
                                                    }

                                                    // generate the backup filename
                                                    var fileName = BackupRestoreUtility.CreateBackupFileName(BackupRestoreApplication.MainViewModel.BackupLocation.BackupFilePath, _coordinatorModel.SourceDevice.FriendlyName + "-Switch");
                                                    // The name combines the configured backup folder
                                                    // with the device's friendly name plus "-Switch" and
                                                    // is stored in the field because the later restore
                                                    // step loads this same file.
                                                    _backupFilename = BackupRestoreUtility.GetBackupFileName(fileName);

                                                    // A name that fails the check ends the work with an
                                                    // error before the device service is requested.
                                                    if (!BackupRestoreUtility.CheckBackupFile(_backupFilename))
                                                    {
                                                        LogService.Logger.Error("Check the Device Switch backup file name failed.");
                                                        _switchBackupException = new BackupRestoreException("Backup file name invalid", BackupRestoreErrorCode.CommonOpInvalidParameters);
                                                        _eventWork.Set();
                                                        return;
                                                    }

                                                    // The event handler feeds progress to the backup
                                                    // progress view and tracks cancellation state;
                                                    // CurrentOperation is set so its reporting uses the
                                                    // backup operation.
                                                    var eventHandler = new DeviceBackupRestoreEventHandler(null, _switchBackupProgress, cts.Token) { CurrentOperation = Operation.BACKUP };
                                                    var backupRestoreService = device.GetBackupRestoreService(token, eventHandler);
                                                    // The progress view holds the service, which appears
                                                    // to let the view act on the running operation, such
                                                    // as cancelling it.
                                                    _switchBackupProgress.BackupRestoreService = backupRestoreService;

                                                    try
                                                    {
                                                        // Cancellation may already be pending before any
                                                        // work starts; the return goes through finally, so
                                                        // the wait is still released and no error is
                                                        // recorded.
                                                        if (eventHandler.Cancelled)
                                                        {
                                                            LogService.Logger.Info("Device Switch backup is cancelled.");
                                                            return;
                                                        }

                                                        // Combines the device's databases with the
                                                        // categories selected on the options page and
                                                        // returns both the categories to back up and their
                                                        // total size.
                                                        var databases = SwitchOperation.GetDatabasesForBackup(backupRestoreService.DeviceDatabases(), _switchOptionsViewModel.CategoryList.GetSelectedStatus());

                                                        // The total size is set before the backup starts, so
                                                        // progress updates have a denominator from the first
                                                        // report.
                                                        _switchBackupProgress.TotalSize = databases.TotalSize;

                                                        // The false argument is passed for the flag that the
                                                        // migration backup sets from its internal volume
                                                        // check; this path passes false.
                                                        _switchBackupResults = backupRestoreService.BackupDevice(databases.Categories, false, _backupFilename);

                                                        LogService.Logger.Info("Device Switch - Backup is finished.");
                                                    }
                                                    catch (BackupRestoreException bre)
                                                    {
                                                        LogService.Logger.ErrorFormat("Device Switch Backup exception: BackupRestore detail error = {0} message: {1}", bre.ErrorCode, bre.Message);
                                                        // A cancellation, seen either through the handler
                                                        // state or through the Cancelled error code, is not
                                                        // recorded as an error, so the step reports no
                                                        // failure. The partial file is deleted either way.
                                                        if (eventHandler.State != OperationState.CANCEL && bre.ErrorCode != BackupRestoreErrorCode.Cancelled)
                                                            _switchBackupException = bre;
                                                        // A failed or cancelled backup leaves no file
                                                        // behind, so a later restore cannot pick up a
                                                        // partial one.
                                                        BackupRestoreUtility.DeleteFile(_backupFilename);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        LogService.Logger.Error("Device Switch Backup exception", e);
                                                        if (eventHandler.State != OperationState.CANCEL)
                                                            _switchBackupException = e;
                                                        BackupRestoreUtility.DeleteFile(_backupFilename);
                                                    }
                                                    finally
                                                    {
                                                        // This is the one signal for every path past
                                                        // acquisition, including the early cancel return, so
                                                        // the WaitOne in the scheduling code always returns.
                                                        _eventWork.Set();
                                                    }
                                                }, cts.Token);
            // Scheduling failures here are recorded and reported through the result list instead
            // of being thrown.
            var scheduled = false;
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the Device Switch backup for device ({0}).", _coordinatorModel.SourceDevice);
                scheduled = _coordinatorModel.SourceDevice.WorkScheduler.Schedule(workItem);
                if (!scheduled)
                    LogService.Logger.ErrorFormat("Schedule Device Switch backup work for device ({0}) failed.", _coordinatorModel.SourceDevice);
            }
            else
                LogService.Logger.ErrorFormat("The Device Switch backup work item is not available for device ({0}).", _coordinatorModel.SourceDevice);

            // The wait happens only when the item was accepted; otherwise nothing would ever
            // signal the event, and the error is recorded instead.
            if (scheduled)
                _eventWork.WaitOne();
            else
                _switchBackupException = new BackupRestoreException("Backup work item invalid", BackupRestoreErrorCode.CommonOpInvalidParameters);

            // By this point the callback has finished, or never ran, so the fields it writes are
            // final for this step.
            return new DeviceSwitchOperationResult(BB10BackupGetError().ToList());
        }

        /// <summary>
        /// Migration-source backup. It follows the same queue-and-wait pattern as the standard
        /// backup, but backs up every database except two by name, may include internal media, and
        /// throws when the work item cannot be created or scheduled.
        /// </summary>
        internal DeviceSwitchOperationResult DeviceSwitchBBOSBackupDevice()
        {
            // Shows an initializing message at once, because the callback only runs after the
            // scheduler acquires the device.
            _switchBackupProgress.Details = Language.InitializingBackupProcess;

            var client = new BackupRestoreDeviceClient("BackupRestore - DeviceSwitch", "Backup BBOS");
            var cts = new CancellationTokenSource();

            var workItem = _coordinatorModel.SourceDevice.WorkFactory.CreateDeviceOperationWorkItem(
                        client, Language.BackupDevice, _switchBackupProgress, TransportType.USB, true, CalneVio.Services.Common.Scheduler.WorkType.DeviceSwitch,
                                                (device, token, acquiredResult) =>
                                                {
                                                    // Same early exit as the standard path: an exception
                                                    // is recorded and the event is signaled before
                                                    // returning.
                                                    if (acquiredResult != DeviceAcquireResult.Success)
                                                    {
                                                        LogService.Logger.ErrorFormat("Schedule DataMigration backup work for device ({0}) failed. result={1}", _coordinatorModel.SourceDevice, acquiredResult);
                                                        _switchBackupException = new BackupRestoreException("Failed to acquire device, device disconnected?", BackupRestoreErrorCode.CommonOpInvalidParameters);
                                                        _eventWork.Set();
                                                        return;
                                                    }

                                                    LogService.Logger.Info("DataMigration - Backup is starting.");

                                                    var fileName = BackupRestoreUtility.CreateBackupFileName(BackupRestoreApplication.MainViewModel.BackupLocation.BackupFilePath, _coordinatorModel.SourceDevice.FriendlyName + "-Migration");
                                                    // Uses a "-Migration" suffix instead of "-Switch",
                                                    // so the two backup kinds get distinct file names.
                                                    _backupFilename = BackupRestoreUtility.GetBackupFileName(fileName);

                                                    if (!BackupRestoreUtility.CheckBackupFile(_backupFilename))
                                                    {
                                                        LogService.Logger.Error("Check the DataMigration backup file name failed.");
                                                        _switchBackupException = new BackupRestoreException("Backup file name invalid", BackupRestoreErrorCode.CommonOpInvalidParameters);
                                                        _eventWork.Set();
                                                        return;
                                                    }

                                                    // CurrentOperation is MIGRATION_BACKUP here,
                                                    // matching what UpdateSourceDevice shows for this
                                                    // source type.
                                                    var eventHandler = new DeviceBackupRestoreEventHandler(null, _switchBackupProgress, cts.Token) { CurrentOperation = Operation.MIGRATION_BACKUP };
                                                    var backupRestoreService = device.GetBackupRestoreService(token, eventHandler);
                                                    _switchBackupProgress.BackupRestoreService = backupRestoreService;

                                                    try
                                                    {
                                                        // The early return goes through finally, which
                                                        // signals the event; the step then reports no error.
                                                        if (eventHandler.Cancelled)
                                                        {
                                                            LogService.Logger.Error("DataMigration backup is cancelled.");
                                                            return;
                                                        }

                                                        List<IDeviceDatabaseInformation> databases = new List<IDeviceDatabaseInformation>();
                                                        IDeviceDatabaseList dbs = backupRestoreService.DeviceDatabases();

                                                        foreach (KeyValuePair<string, IDeviceDatabaseInformation> db in dbs)
                                                        {
                                                            // Exact, case-sensitive key matches: "Messages" and
                                                            // "Social Feeds" are skipped, and every other
                                                            // database is backed up regardless of the options
                                                            // page.
                                                            if (db.Key.Equals("Messages") || db.Key.Equals("Social Feeds"))
                                                            {
                                                                LogService.Logger.InfoFormat("Exclude for backing up the {0} database.", db.Key);
                                                                continue;
                                                            }
                                                            databases.Add(db.Value);
                                                        }

                                                        // If every database was excluded, the callback
                                                        // returns without an exception or results; finally
                                                        // still signals, and BBOSBackupGetError yields
                                                        // nothing.
                                                        if (databases.Count == 0)
                                                        {
                                                            LogService.Logger.Error("DataMigration failed - no selected databases are ready for backup.");
                                                            return;
                                                        }

                                                        var massStorageVolumeFound = false;
                                                        // Internal media is included only when the device
                                                        // reports support for media card backup and exposes
                                                        // a volume list; otherwise the flag stays false.
                                                        if(device != null && device.MassStorageVolumes != null && device.Capabilities.BackupMediacardBackupSupported)
                                                        {
                                                            try
                                                            {
                                                                foreach (var volume in device.MassStorageVolumes)
                                                                {
                                                                    // Example: volumes [External, Internal] give true at
                                                                    // the second entry; a list with only External
                                                                    // volumes leaves the flag false.
                                                                    if (volume != null && volume.Type == MassStorageVolumeType.Internal)
                                                                    {
                                                                        massStorageVolumeFound = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            catch(Exception mase)
                                                            {
                                                                LogService.Logger.Error("BackupRestoreModel::HasInternalSDCard exception", mase);
                                                            }
                                                        }
                                                        // The volume flag decides whether internal media
                                                        // goes into the backup file; a migration reads it
                                                        // back later through HasMediaCardBackup.
                                                        _switchBackupResults = backupRestoreService.BackupDevice(databases, massStorageVolumeFound, _backupFilename);

                                                        // Marks the handler finished once the service call
                                                        // has returned normally.
                                                        eventHandler.State = OperationState.DONE;
                                                        LogService.Logger.Info("DataMigration - Backup is finished.");
                                                    }
                                                    catch (BackupRestoreException bre)
                                                    {
                                                        LogService.Logger.ErrorFormat("DataMigration Backup exception: BackupRestore detail error = {0} message: {1}", bre.ErrorCode, bre.Message);
                                                        // Same rule as the standard backup: a cancellation
                                                        // is not recorded, and the partial file is removed
                                                        // in both catch blocks.
                                                        if (eventHandler.State != OperationState.CANCEL && bre.ErrorCode != BackupRestoreErrorCode.Cancelled)
                                                            _switchBackupException = bre;
                                                        BackupRestoreUtility.DeleteFile(_backupFilename);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        LogService.Logger.Error("DataMigration Backup exception", e);
                                                        if (eventHandler.State != OperationState.CANCEL)
                                                            _switchBackupException = e;
                                                        BackupRestoreUtility.DeleteFile(_backupFilename);
                                                    }
                                                    finally
                                                    {
                                                        _eventWork.Set();
                                                    }
                                                }, cts.Token);
            // Unlike the standard backup, a missing or rejected work item is recorded in
            // _switchBackupException and then thrown to the wizard instead of returned as an error
            // list.
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the DataMigration backup for device ({0}).", _coordinatorModel.SourceDevice);
                if (!_coordinatorModel.SourceDevice.WorkScheduler.Schedule(workItem))
                {
                    LogService.Logger.ErrorFormat("Schedule DataMigration backup work for device ({0}) failed.", _coordinatorModel.SourceDevice);
                    _switchBackupException = new Exception(string.Format("Schedule DataMigration backup work for device ({0}) failed.", _coordinatorModel.SourceDevice));
                    throw _switchBackupException;
                }
            }
            else
            {
                LogService.Logger.ErrorFormat("The DataMigration backup work item is not available for device ({0}).", _coordinatorModel.SourceDevice);
                _switchBackupException = new Exception(string.Format("The DataMigration backup work item is not available for device ({0}).", _coordinatorModel.SourceDevice));
                throw _switchBackupException;
            }
            // Reached only after a successful schedule, so the callback is guaranteed to signal.
            _eventWork.WaitOne();
            // A cancellation or an early return inside the callback leaves no exception, so the
            // list is empty.
            return new DeviceSwitchOperationResult(BBOSBackupGetError().ToList());
        }

        /// <summary>
        /// One success item per category restored by the standard restore, labeled with its display
        /// name; nothing at all when the restore was cancelled.
        /// </summary>
        private IEnumerable<DeviceSwitchOperationResult.Item> RestoreGetSuccessfulMessages()
        {
            if (_restoreCancelled)
                yield break;

            // _selectedResult is filled only by the standard restore callback, so this yields
            // nothing when that callback stopped before reaching the category step.
            if (_selectedResult != null && _selectedResult.ReadyCategoryList != null)
            {
                foreach (var switchedDatabase in _selectedResult.ReadyCategoryList)
                    yield return new DeviceSwitchOperationResult.Item { Message = switchedDatabase.DisplayName, Type = DeviceSwitchOperationResult.ItemType.Success };
            }
        }

        /// <summary>
        /// Builds the error part of a standard restore result. Cancellation short-circuits to one
        /// item. Otherwise category errors come first, then either the mapped exception or, with no
        /// exception, a generic error when the results report errors.
        /// </summary>
        private IEnumerable<DeviceSwitchOperationResult.Item> RestoreGetError()
        {
            if (_restoreCancelled)
            {
                yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreCancelled, Type = DeviceSwitchOperationResult.ItemType.Error };
                yield break;
            }

            // Category errors come from the restore info and are emitted by CreateErrorItems with
            // the Warning type; they are listed in addition to any exception item below.
            if(_selectedResult != null && _selectedResult.Errors != null && _selectedResult.Errors.Errors.Count > 0)
            {
                foreach (var item in CreateErrorItems(Operation.RESTORE, _selectedResult.Errors))
                {
                    yield return item;
                }
            }

            if (_switchRestoreException != null)
            {
                BackupRestoreException bre = null;
                try
                {
                    // As in the backup builder, a failed cast leaves bre null and falls through to
                    // the generic message.
                    bre = (BackupRestoreException)_switchRestoreException;
                }
                catch (Exception)
                {
                    LogService.Logger.Info("Can't cast to switch restore BackupRestoreException.");
                }

                if (bre != null)
                {
                    // Example: CorruptFileInvalidPackage gives RestoreFileCorrupted, and
                    // CommonOpDeviceNotEnoughSpace, which the space check raises, gives
                    // DeviceRestoreLowCapacity. Unlisted codes give the generic restore error.
                    if (bre.ErrorCode == BackupRestoreErrorCode.CorruptFileInvalidPackage)
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreFileCorrupted, Type = DeviceSwitchOperationResult.ItemType.Error };
                    else if (bre.ErrorCode == BackupRestoreErrorCode.BbidNeeded)
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreNeedBBID, Type = DeviceSwitchOperationResult.ItemType.Error };
                    else if (bre.ErrorCode == BackupRestoreErrorCode.CommonOpDeviceNotEnoughSpace)
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.DeviceRestoreLowCapacity, Type = DeviceSwitchOperationResult.ItemType.Error };
                    else if(bre.ErrorCode == BackupRestoreErrorCode.CommonOpNotSupported)
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.DeviceSwitchBackupErrorIncompatibleOSVersion, Type = DeviceSwitchOperationResult.ItemType.Error };
                    else
                        yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };

                    yield break;
                }

                yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };
                yield break;
            }

            // Reached only without an exception, so a single failure never yields both the
            // exception message and this generic one.
            if (_switchRestoreResults != null && _switchRestoreResults.HasErrors)
                yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };
        }

        /// <summary>
        /// Success test for a migration: false when cancelled, when an exception was recorded, or
        /// when no database results exist, which includes the case where MigrateDevice never ran;
        /// otherwise the database results' Succeeded value.
        /// </summary>
        internal bool MigartionIsSuccessful()
        {
            if (_restoreCancelled)
                return false;

            if (_switchRestoreException != null)
                return false;

            // A migration with no qualifying databases leaves _migrationResults null, so it counts
            // as unsuccessful.
            if ((_migrationResults == null) || (_migrationResults.DatabaseMigratonResults == null))
                return false;

            return _migrationResults.DatabaseMigratonResults.Succeeded;
        }

        /// <summary>
        /// One success item for each migrated database whose status is neither Error nor Warning.
        /// Names in the set below get a trailing " *" marker.
        /// </summary>
        private IEnumerable<DeviceSwitchOperationResult.Item> MigartionGetSuccessfulMessages()
        {
            var successDatabaseList = new HashSet<string>();

            // Names are matched exactly against database names in the migration results; any name
            // not in this set is shown unmarked.
            successDatabaseList.Add("Address Book");
            successDatabaseList.Add("Address Book - All");
            successDatabaseList.Add("Calendark");
            successDatabaseList.Add("Calendar - All");
            successDatabaseList.Add("Tasks");
            successDatabaseList.Add("Memos");
            successDatabaseList.Add("WLAN Profiles");

            if ((_migrationResults != null) && (_migrationResults.DatabaseMigratonResults != null))
            {
                foreach (var db in _migrationResults.DatabaseMigratonResults)
                {
                    if ((db.Status == MigrationStatus.Error) || (db.Status == MigrationStatus.Warning))
                        continue;

                    // Example: a successful "Memos" database is shown as "Memos *", while a
                    // successful database whose name is not in the set keeps its plain name.
                    yield return new DeviceSwitchOperationResult.Item { Message = successDatabaseList.Contains(db.Name) ? db.Name + " *" : db.Name, Type = DeviceSwitchOperationResult.ItemType.Success };
                }
            }
        }

        /// <summary>
        /// Builds the error part of a migration result. Cancellation or a recorded exception each
        /// give a single item. Otherwise every database with Error or Warning status, and every
        /// failed file, is listed by name.
        /// </summary>
        private IEnumerable<DeviceSwitchOperationResult.Item> MigartionGetError()
        {
            if (_restoreCancelled)
            {
                yield return new DeviceSwitchOperationResult.Item { Message = Language.MigrationCancelled, Type = DeviceSwitchOperationResult.ItemType.Error };
                yield break;
            }

            // A recorded exception replaces all per-database detail with one generic restore
            // error.
            if (_switchRestoreException != null)
            {
                yield return new DeviceSwitchOperationResult.Item { Message = Language.RestoreErrorDesContent, Type = DeviceSwitchOperationResult.ItemType.Error };
                yield break;
            }

            if (_migrationResults != null)
            {
                if (_migrationResults.DatabaseMigratonResults != null)
                {
                    foreach (var db in _migrationResults.DatabaseMigratonResults)
                    {
                        // Warning counts as a failure here, the complement of the success filter,
                        // so each database shows up in exactly one of the two lists.
                        if ((db.Status != MigrationStatus.Error) && (db.Status != MigrationStatus.Warning))
                            continue;

                        yield return new DeviceSwitchOperationResult.Item { Message = db.Name, Type = DeviceSwitchOperationResult.ItemType.Error };
                    }
                }

                // File results are listed when present; only when they are absent does the
                // internal-memory flag decide whether to add the media error.
                if (_migrationResults.FileMigratonResults != null)
                {
                    foreach (var mc in _migrationResults.FileMigratonResults)
                    {
                        if (mc.Succeeded)
                            continue;
                        yield return new DeviceSwitchOperationResult.Item { Message = mc.Filename, Type = DeviceSwitchOperationResult.ItemType.Error };
                    }
                }
                else if (_migrationInternalMemory)
                {
                    // The backup contained media card data, but no file results came back from the
                    // migration, so one media error item is shown.
                    yield return new DeviceSwitchOperationResult.Item { Message = Language.MigrationeMMCError, Type = DeviceSwitchOperationResult.ItemType.Error };
                }
            }
        }

        /// <summary>
        /// Entry point for the wizard's restore step. It resets the restore state and then either
        /// migrates or restores, depending on the source OS type.
        /// </summary>
        internal DeviceSwitchOperationResult SwitchRestoreDevice()
        {
            // The migration results and the cancel flag are reset too, so the builders only see
            // this run; _selectedResult is not reset.
            _switchRestoreException = null;
            _migrationResults = null;
            _restoreCancelled = false;
            _switchRestoreResults = null;

            // The source device must still be present, because its OS type decides how the backup
            // file is read back.
            if (_coordinatorModel.SourceDevice == null)
            {
                LogService.Logger.Error("Switch restore source device is not available");
                _switchRestoreException = new BackupRestoreException("Switch restore source device is not available", BackupRestoreErrorCode.CommonOpInvalidParameters);
                return new DeviceSwitchOperationResult(RestoreGetError().ToList());
            }

            
            // Branches on the source device type, not the destination: a DataMigration backup file
            // is migrated, and a GallaVia_OS backup file is restored.
            if (_coordinatorModel.SourceDevice.OsType == DeviceOsType.DataMigration)
            {
                // The chosen branch blocks until its work item finishes, and its list is the
                // step's result; the migration branch can also throw on scheduling failure.
                return DeviceSwitchMigrateDevice();
            }
            else if (_coordinatorModel.SourceDevice.OsType == DeviceOsType.GallaVia_OS)
            {
                return DeviceSwitchBB10RestoreDevice();
            }
            else
            {
                LogService.Logger.ErrorFormat("The device ({0}) OS type is unknown, the switch backup failed.", _coordinatorModel.SourceDevice);
                _switchRestoreException = new BackupRestoreException("Device type not known", BackupRestoreErrorCode.CommonOpInvalidParameters);
                return new DeviceSwitchOperationResult(RestoreGetError().ToList());
            }
        }

        /// <summary>
        /// Standard restore onto the destination device. It loads the file written by the backup
        /// step, works out which categories the device can take, checks space, restores, waits for
        /// any reboot, and reports errors then successes.
        /// </summary>
        internal DeviceSwitchOperationResult DeviceSwitchBB10RestoreDevice()
        {
            // verify the destination device
            if (_coordinatorModel.DestinationDevice == null)
            {
                LogService.Logger.Error("Switch restore destination device is not available");
                _switchRestoreException = new BackupRestoreException("Switch restore source device is not available", BackupRestoreErrorCode.CommonOpInvalidParameters);
                return new DeviceSwitchOperationResult(RestoreGetError().ToList());
            }

            // The restore progress view is switched to the restore operation before scheduling, so
            // it shows the right operation while the work waits for the device.
            _switchRestoreProgress.ChangeOperation(Operation.RESTORE, true);

            var client = new BackupRestoreDeviceClient("BackupRestore - DeviceSwitch", "Restore BB10");
            var cts = new CancellationTokenSource();

            // Uses the DeviceSwitchRestore work type and is scheduled on the destination device;
            // the callback must signal _eventWork on every exit path.
            var workItem = _coordinatorModel.DestinationDevice.WorkFactory.CreateDeviceOperationWorkItem(
                        client, Language.RestoreDevice, _switchRestoreProgress, TransportType.USB, true, CalneVio.Services.Common.Scheduler.WorkType.DeviceSwitchRestore,
                        (device, token, acquireResult) =>
                        {
                            if (acquireResult != DeviceAcquireResult.Success)
                            {
                                LogService.Logger.ErrorFormat("Schedule Device Switch restore work for device ({0}) failed.", _coordinatorModel.DestinationDevice);
                                _switchRestoreException = new BackupRestoreException("Restore work item invalid", BackupRestoreErrorCode.CommonOpInvalidParameters);
                                _eventWork.Set();
                                return;
                            }

                            LogService.Logger.Info("Switch restore is starting.");

                            // Captured before the restore so it can be reapplied to the device
                            // after a reboot.
                            string origFriendlyName = device.FriendlyName;
                            IDeviceRebootService rebootService = null;

                            // The event handler here is built without CurrentOperation, unlike the
                            // backup handlers.
                            var eventHandler = new DeviceBackupRestoreEventHandler(null, _switchRestoreProgress, cts.Token);
                            var backupRestoreService = device.GetBackupRestoreService(token, eventHandler);
                            _switchRestoreProgress.BackupRestoreService = backupRestoreService;

                            try
                            {
                                // Marks the run cancelled rather than failed; finally still runs
                                // the reboot check and signals.
                                if (eventHandler.Cancelled)
                                {
                                    LogService.Logger.Info("Device Switch restore is cancelled.");
                                    _restoreCancelled = true;
                                    return;
                                }

                                // get databases for restore from device and selected device backup file
                                var deviceDbsList = backupRestoreService.DeviceDatabases();
                                // Loads the file named by the earlier backup step; a null result
                                // is turned into a file-load error, and the return passes through
                                // finally.
                                var backupFile = BackupFileLoader.Load(_backupFilename, true);
                                if (backupFile == null)
                                {
                                    LogService.Logger.Error("Failed to load backup file.");
                                    _switchRestoreException = new BackupRestoreException("The backup file can't be open.", BackupRestoreErrorCode.CommonOpFileLoadFailed);
                                    return;
                                }

                                // reset selected
                                if (_selectedResult == null)
                                    _selectedResult = new Model.BackupRestoreUtility.CategorySelectedResult();
                                else
                                    _selectedResult.ReadyCategoryList.Clear();

                                // get restore info
                                var backupDbsList = new DeviceCategoryList(backupFile.Databases);
                                // The device-side list also includes installed applications, so
                                // GetRestoreInfo can weigh the backup's categories against what
                                // the device holds and against the platform and backup versions.
                                var deviceCategoryList = new DeviceCategoryList(deviceDbsList, backupRestoreService.InstalledApplications());
                                var restoreInfo = RestoreOperation.GetRestoreInfo(backupDbsList, deviceCategoryList, null, device.PlatformVersion, backupFile.DeviceVersion);

                                // filter restore info categories
                                foreach (var item in restoreInfo.Categories)
                                {
                                    if (item.SubCategories != null)
                                    {
                                        // Copies the subcategories first, so clearing
                                        // SubCategoryList cannot empty the source if both refer to
                                        // the same list; each category is left with exactly the
                                        // subcategories the restore info selected.
                                        var list = new List<ISubCategory>(item.SubCategories);
                                        item.Category.SubCategoryList.Clear();
                                        item.Category.SubCategoryList.AddRange(list);
                                    }
                                }

                                // add restore info
                                _selectedResult.ReadyCategoryList.AddRange(from x in restoreInfo.Categories select x.Category);
                                // Errors are replaced on each run, and RestoreGetError turns them
                                // into warning items.
                                _selectedResult.Errors = restoreInfo.Errors;

                                // With no ready categories nothing is restored and no exception is
                                // set, so the result holds only the restore-info warnings.
                                if (_selectedResult.ReadyCategoryList.Count > 0)
                                {
                                    // Each ready category is cast straight to
                                    // IBackupDatabaseInformation; a category without that
                                    // interface throws InvalidCastException, which the general
                                    // catch records.
                                    var dbs = new List<IBackupDatabaseInformation>();
                                    foreach (var item in _selectedResult.ReadyCategoryList)
                                    {
                                        // For BB10, we have only standard database.
                                        dbs.Add((IBackupDatabaseInformation)item);
                                    }

                                    // Space is checked before writing; when it fails, no restore
                                    // call is made and the low-capacity error code is recorded.
                                    if (backupRestoreService.IsDeviceSpaceSufficientForRestore(dbs))
                                    {

                                        // The service may set rebootService through the ref
                                        // argument; the finally block reboots only when it comes
                                        // back non-null.
                                        _switchRestoreResults = backupRestoreService.RestoreDevice(dbs, null, _backupFilename, (SecureString)null, ref rebootService);

                                        LogService.Logger.Info("Device Switch Restore finished.");
                                    }
                                    else
                                    {
                                        LogService.Logger.Info("Device Switch Restore failed, device doesn't have enough space for restore..");
                                        // This error code maps to DeviceRestoreLowCapacity in
                                        // RestoreGetError.
                                        _switchRestoreException = new CalneVio.Services.Device.BackupRestore.BackupRestoreException("DeviceRestoreLowCapacity", BackupRestoreErrorCode.CommonOpDeviceNotEnoughSpace);
                                    }
                                }
                            }
                            catch (BackupRestoreException bre)
                            {
                                LogService.Logger.ErrorFormat("Device Switch Restore exception: BackupRestore detail error = {0}, message: {1}", bre.ErrorCode, bre.Message);
                                // Unlike the backup paths, a cancellation here sets
                                // _restoreCancelled, so the result reports the cancellation
                                // instead of listing nothing.
                                if (eventHandler.State != OperationState.CANCEL && bre.ErrorCode != BackupRestoreErrorCode.Cancelled)
                                    _switchRestoreException = bre;
                                else
                                    _restoreCancelled = true;
                            }
                            catch (Exception e)
                            {
                                LogService.Logger.Error("Device Switch Restore exception", e);
                                if (eventHandler.State != OperationState.CANCEL)
                                    _switchRestoreException = e;
                                else
                                    _restoreCancelled = true;
                            }
                            finally
                            {
                                LogService.Logger.Info("Restore - check if the reboot required.");
                                // Cancellation is disabled before any reboot wait, so the user
                                // cannot cancel during the reboot phase or after the restore has
                                // finished.
                                _switchRestoreProgress.CancelEnabled = false;
                                // Waits for the device to reboot with progress shown, then
                                // disposes the service; if the wait fails the failure is only
                                // logged and the restore outcome is unchanged.
                                if (rebootService != null)
                                {
                                    _switchRestoreProgress.ChangeOperation(Operation.REBOOT, true);
                                    LogService.Logger.Info("Restore - reboot in progress.");
                                    if (rebootService.WaitForDeviceReboot(_switchRestoreProgress.HandleDeviceRebootProgress))
                                        LogService.Logger.Info("Restore - reconnect the device.");
                                    else
                                        LogService.Logger.Error("Restore - reboot failed.");

                                    rebootService.Dispose();
                                    rebootService = null;
                                    // Reapplies the name captured before the restore and runs the
                                    // change command, but only after a reboot and only when the
                                    // original name was not empty.
                                    if (!string.IsNullOrEmpty(origFriendlyName))
                                    {
                                        device.FriendlyName = origFriendlyName;
                                        device.FriendlyNameChangedCommand.Execute(null);
                                    }
                                }
                                // The single signal for every path past acquisition, sent last so
                                // the reboot has finished before the waiting caller builds the
                                // result.
                                _eventWork.Set();
                            }
                        }, cts.Token);

            // As in the standard backup, scheduling failures are recorded and returned, not
            // thrown.
            var scheduled = false;
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the Device Switch restore for device ({0}).", _coordinatorModel.DestinationDevice);
                scheduled = _coordinatorModel.DestinationDevice.WorkScheduler.Schedule(workItem);
                if (!scheduled)
                    LogService.Logger.ErrorFormat("Schedule Device Switch restore work for device ({0}) failed.", _coordinatorModel.DestinationDevice);
            }
            else
                LogService.Logger.ErrorFormat("The Device Switch restore work item is not available for device ({0}).", _coordinatorModel.DestinationDevice);

            // The wait is skipped when nothing was scheduled, because no callback would ever
            // signal.
            if (scheduled)
                _eventWork.WaitOne();
            else
                _switchRestoreException = new BackupRestoreException("Restore work item invalid", BackupRestoreErrorCode.CommonOpInvalidParameters);

            // Errors come first, then successes. Union applies Item's default equality, so
            // duplicate items would be dropped only if that type defines value equality.
            return new DeviceSwitchOperationResult(RestoreGetError().Union(RestoreGetSuccessfulMessages()).ToList());
        }

        /// <summary>
        /// Migration onto the destination device. It loads the file from the migration backup,
        /// migrates the backup databases the device also has as plain databases, records the file
        /// on success, waits for any reboot, and reports errors then successes.
        /// </summary>
        internal DeviceSwitchOperationResult DeviceSwitchMigrateDevice()
        {
            // verify the destination device
            if (_coordinatorModel.DestinationDevice == null)
            {
                LogService.Logger.Error("Switch restore destination device is not available");
                _switchRestoreException = new BackupRestoreException("Switch migration source device is not available", BackupRestoreErrorCode.CommonOpInvalidParameters);
                return new DeviceSwitchOperationResult(RestoreGetError().ToList());
            }

            // Resets progress to zero and shows an initializing message before scheduling, since
            // the callback only runs once the device is acquired.
            _switchRestoreProgress.ChangeOperation(Operation.MIGRATION, true);
            _switchRestoreProgress.ProgressValue = 0;
            _switchRestoreProgress.Details = Language.InitializingMigrationProcess;

            var client = new BackupRestoreDeviceClient("BackupRestore - DeviceSwitch", "Data Migration");
            var cts = new CancellationTokenSource();

            // The restore work type and the restore progress view are shared with the standard
            // restore; only the callback body differs.
            var workItem = _coordinatorModel.DestinationDevice.WorkFactory.CreateDeviceOperationWorkItem(
                        client, Language.RestoreDevice, _switchRestoreProgress, TransportType.USB, true, CalneVio.Services.Common.Scheduler.WorkType.DeviceSwitchRestore,
                        (device, token, acquireResult) =>
                        {
                            if (acquireResult != DeviceAcquireResult.Success)
                            {
                                LogService.Logger.ErrorFormat("Schedule DataMigration restore work for device ({0}) failed. result={1}", _coordinatorModel.DestinationDevice, acquireResult.ToString());
                                _switchRestoreException = new BackupRestoreException("Restore work item invalid", BackupRestoreErrorCode.CommonOpInvalidParameters);
                                _eventWork.Set();
                                return;
                            }

                            LogService.Logger.Info("DataMigration restore is starting.");
                            IDeviceRebootService rebootService = null;

                            // Unlike the other paths, the event handler receives the acquired
                            // device here.
                            var eventHandler = new DeviceBackupRestoreEventHandler(device, _switchRestoreProgress, cts.Token);
                            var backupRestoreService = device.GetBackupRestoreService(token, eventHandler);
                            _switchRestoreProgress.BackupRestoreService = backupRestoreService;

                            try
                            {
                                // The early return still reaches finally, which signals, and the
                                // result then shows MigrationCancelled.
                                if (eventHandler.Cancelled)
                                {
                                    LogService.Logger.Info("DataMigration restore is cancelled.");
                                    _restoreCancelled = true;
                                    return;
                                }

                                var deviceDbsList = backupRestoreService.DeviceDatabases();
                                var backupFile = BackupFileLoader.Load(_backupFilename, true);
                                // Remembered so the migration call and MigartionGetError both know
                                // whether the backup holds media card data.
                                _migrationInternalMemory = backupFile.HasMediaCardBackup;

                                // The selection is keyed by each database's Name, not by the
                                // backup dictionary key. Only keys also present on the device are
                                // considered.
                                var databases = new Dictionary<string, IDatabaseInformation>();
                                if ((deviceDbsList.Count > 0) && (backupFile.Databases != null))
                                {
                                    foreach (var db in backupFile.Databases)
                                    {
                                        // A backup database the device does not list is skipped
                                        // silently and is missing from both the success and the
                                        // error lists.
                                        if (!deviceDbsList.ContainsKey(db.Key))
                                            continue;

                                        // only database migration for data migration.
                                        if (deviceDbsList[db.Key].Type != CategoryType.Database)
                                            continue;

                                        // Example: a backup entry that the device lists with type
                                        // Database is kept, while the same key listed as another
                                        // category type is skipped.
                                        databases[db.Value.Name] = db.Value;
                                    }
                                }
                                // When nothing qualifies, MigrateDevice is not called,
                                // _migrationResults stays null and the run counts as unsuccessful.
                                if (databases.Count > 0)
                                {
                                    _migrationResults = backupRestoreService.MigrateDevice(databases, _migrationInternalMemory, _backupFilename, (SecureString)null, ref rebootService);
                                }

                                // A cancellation during migration is seen through the handler
                                // state here, because the service call may return normally instead
                                // of throwing.
                                if (eventHandler.State == OperationState.CANCEL)
                                    _restoreCancelled = true;
                                else if (MigartionIsSuccessful())
                                {
                                    // update last migration date
                                    var viewModel = new BackupRestoreConfigurationViewModel(device);
                                    // The configuration is loaded before LastMigrationBackupFile
                                    // is set, so the file name is written onto the device's
                                    // current settings; this happens only after a successful
                                    // migration.
                                    viewModel.LoadConfiguration();
                                    viewModel.LastMigrationBackupFile = _backupFilename;
                                }
                            }
                            catch (BackupRestoreException bre)
                            {
                                LogService.Logger.ErrorFormat("DataMigration Restore exception: BackupRestore detail error = {0}, message: {1}", bre.ErrorCode, bre.Message);
                                // Same split as the standard restore: a cancellation sets the
                                // flag, and any other failure is recorded for MigartionGetError.
                                if (eventHandler.State != OperationState.CANCEL && bre.ErrorCode != BackupRestoreErrorCode.Cancelled)
                                    _switchRestoreException = bre;
                                else
                                    _restoreCancelled = true;
                            }
                            catch (Exception e)
                            {
                                LogService.Logger.Error("DataMigration Restore exception", e);
                                if (eventHandler.State != OperationState.CANCEL)
                                    _switchRestoreException = e;
                                else
                                    _restoreCancelled = true;
                            }
                            finally
                            {
                                LogService.Logger.Info("Restore - check if the reboot required.");

                                // Runs the same reboot wait and disposal as the standard restore,
                                // but leaves cancellation enabled and does not reapply the
                                // friendly name.
                                if (rebootService != null)
                                {
                                    _switchRestoreProgress.ChangeOperation(Operation.REBOOT, true);
                                    LogService.Logger.Info("Restore - reboot in progress.");
                                    if (rebootService.WaitForDeviceReboot(_switchRestoreProgress.HandleDeviceRebootProgress))
                                        LogService.Logger.Info("Restore - reconnect the device.");
                                    else
                                        LogService.Logger.Error("Restore - reboot failed.");

                                    rebootService.Dispose();
                                    rebootService = null;
                                }
                                // Signaled after the reboot wait so the caller sees the final
                                // migration state.
                                _eventWork.Set();
                            }
                        }, cts.Token);

            // As in the migration backup, a missing or rejected work item is recorded and then
            // thrown instead of returned as a list.
            if (workItem != null)
            {
                LogService.Logger.InfoFormat("Schedule the DataMigration restore for device ({0}).", _coordinatorModel.DestinationDevice);
                if (!_coordinatorModel.DestinationDevice.WorkScheduler.Schedule(workItem))
                {
                    LogService.Logger.ErrorFormat("Schedule DataMigration restore work for device ({0}) failed.", _coordinatorModel.DestinationDevice);
                    _switchRestoreException = new Exception(string.Format("Schedule DataMigration restore work for device ({0}) failed.", _coordinatorModel.DestinationDevice));
                    throw _switchRestoreException;
                }
            }
            else
            {
                LogService.Logger.ErrorFormat("The DataMigration restore work item is not available for device ({0}).", _coordinatorModel.DestinationDevice);
                _switchRestoreException = new Exception(string.Format("The DataMigration restore work item is not available for device ({0}).", _coordinatorModel.DestinationDevice));
                throw _switchRestoreException;
            }
            // Reached only after a successful schedule, so the callback will signal.
            _eventWork.WaitOne();

            // Errors first, then successes. Cancellation or an exception gives one error item, and
            // the success list may still add items if migration results exist.
            return new DeviceSwitchOperationResult(MigartionGetError().Union(MigartionGetSuccessfulMessages()).ToList());
        }

        /// <summary>
        /// Turns each category error into a Warning item with the error text; the operation
        /// argument does not affect the output. Enumerating with null errors throws, so callers
        /// check first, as RestoreGetError does.
        /// </summary>
        public static IEnumerable<DeviceSwitchOperationResult.Item> CreateErrorItems(Operation operation, CategoryErrorList errors)
        {
            foreach (var error in errors.Errors)
            {
                // The Warning type marks these as per-category problems, separate from the Error
                // items that report a failed operation.
                yield return new DeviceSwitchOperationResult.Item { Message = error.Error, Type = DeviceSwitchOperationResult.ItemType.Warning };
            }
        }
    }
}
