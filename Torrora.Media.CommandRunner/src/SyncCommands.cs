/*
 * Holds the commands of one sync run in six queues and runs them in a fixed order: cleanup and
 * preparation first (ExecuteRemoveCommands, where a command whose status is not OK throws
 * DataTransportException), then new files, existing files and finish commands
 * (ExecuteTransferCommands), and the cancel queue only after a cancellation. Each Queue method
 * adds to its list and raises the expected total on the shared ProgressDataEventManager, and every
 * command the execution loop reaches is copied into a tracking list. Cancellation is a flag set by
 * SetSyncCancelled: later commands are skipped and a running copy is told to stop.
 * RegisterEventManager must be called before any copy or delete with a file location and media id
 * completes, so its completion can be announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Torrora.Media.Transport.Sorting;

namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// This class tracks the commands to be run for sync.  The caller may add commands before calling 
    /// ExecuteCommands.
    /// </summary>
    public sealed class SyncCommands : DisposableBase, ICancelableTask, ISyncEventClient
    {
        /// <summary>
        /// Run order is cleanup, preparation, new files, existing files, then finish. Cancel
        /// commands run only after a cancellation. The tracking list receives every command the
        /// execution loop reaches, even one that cancellation made ExecuteCommand skip.
        /// </summary>
        private DataTransportCommandList _cleanupCommands;
        private DataTransportCommandList _preparationCommands;
        private DataTransportCommandList _syncCommandsExistingFiles;
        private DataTransportCommandList _syncCommandsNewFiles;
        private DataTransportCommandList _finishCommands;
        private DataTransportCommandList _cancelCommands;
        private DataTransportCommandList _trackedExecutedCommands; 

        private SyncEventManager _syncEventManager;
        private bool _syncCancelled = false;
        /// <summary>
        /// Set once a command has been prepended. After that, every call to the two-argument
        /// QueuePreparationCommand throws until Reset.
        /// </summary>
        private bool _alreadyHighPriorityPrepCommand = false;
        /// <summary>
        /// Changed only through the validated setter, or from drive.FreeSpace at the start of
        /// ExecuteTransferCommands; Reset clears it to 0.
        /// </summary>
        private long _freeSpace;
        private int _commandCount = 0;

        /// <summary>
        /// The command ExecuteCommand last started, so SetSyncCancelled can stop a copy that is in
        /// flight. It is not cleared when a command finishes.
        /// </summary>
        private IDataCommand _currentCommand;

        private ICommandSorter _newCommandSorter;
        private ProgressDataEventManager _progressDataEventManager;

        public event ThreadStart OnCancel;

        /// <summary>
        /// Uses a DefaultSorter to order the new-file queue.
        /// </summary>
        public SyncCommands(ProgressDataEventManager progressDataEventManager) : this(new DefaultSorter(), progressDataEventManager) { }

        public SyncCommands(ICommandSorter newCommandSorter, ProgressDataEventManager progressDataEventManager)
        {
            Validate.ParamNotNull(newCommandSorter, "newCommandSorter");
            _newCommandSorter = newCommandSorter;
            _progressDataEventManager = progressDataEventManager;
            // Reset builds the lists and calls ResetFileTicks, so progressDataEventManager must
            // not be null, even though only the sorter is validated.
            Reset();
        }

        /// <summary>
        /// Recomputed on each read from the five run queues; cancel commands and tracked commands
        /// are not counted. For example, 2 cleanup, 1 preparation and 10 new-file commands give 13.
        /// </summary>
        public int CommandCount
        {
            get
            {
                _commandCount = 0;
                _commandCount += _cleanupCommands.Count;
                _commandCount += _preparationCommands.Count;
                _commandCount += _syncCommandsExistingFiles.Count;
                _commandCount += _syncCommandsNewFiles.Count;
                _commandCount += _finishCommands.Count;

                return _commandCount;
            }
        }

        /// <summary>
        /// Each Queue method adds the command and reports it to the progress manager under its
        /// list's ReportingStatus. Totals therefore follow the mapping in Reset: cleanup, existing
        /// and new files are CopyReporting, finish is PrepReporting, and preparation and cancel are
        /// NonReporting.
        /// </summary>
        public void QueueCleanupCommand(DataCommand command)
        {           
            _cleanupCommands.Add(command);
            _progressDataEventManager.IncrementTotalProgress(_cleanupCommands.ReportingStatus, command);
        }

        public void QueuePreparationCommand(DataCommand command)
        {            
            _preparationCommands.Add(command);
            _progressDataEventManager.IncrementTotalProgress(_preparationCommands.ReportingStatus, command);
        }

        public void QueuePreparationCommand(DataCommand command, bool highestPriority)
        {
            // The check runs before highestPriority is looked at. Once a command has been
            // prepended, even a normal-priority call to this overload throws, while the
            // one-argument overload keeps working.
            if (_alreadyHighPriorityPrepCommand)
                throw new Exception("Highest priority has already been given to another command.");

            if (highestPriority)
            {
                // Placed ahead of the preparation commands queued so far. Later one-argument calls
                // add after it.
                _preparationCommands.Prepend(command);
                _progressDataEventManager.IncrementTotalProgress(_preparationCommands.ReportingStatus, command);
                _alreadyHighPriorityPrepCommand = true;
            }
            else
            {
                QueuePreparationCommand(command);
            }
        }

        public void QueueExistingFileCommand(DataCommand command)
        {            
            _syncCommandsExistingFiles.Add(command);
            _progressDataEventManager.IncrementTotalProgress(_syncCommandsExistingFiles.ReportingStatus, command);
        }

        public void QueueNewFileCommand(DataCommand command)
        {            
            _syncCommandsNewFiles.Add(command);
            _progressDataEventManager.IncrementTotalProgress(_syncCommandsNewFiles.ReportingStatus, command);
        }

        public void QueueFinishCommand(DataCommand command)
        {         
            _finishCommands.Add(command);
            _progressDataEventManager.IncrementTotalProgress(_finishCommands.ReportingStatus, command);
        }

        public void QueueCancelCommand(DataCommand command)
        {
            _cancelCommands.Add(command);
            _progressDataEventManager.IncrementTotalProgress(_cancelCommands.ReportingStatus, command);
        }

        public bool SyncCancelled
        {
            get { return _syncCancelled; }
        }

        public void SetSyncCancelled(SyncCanceledReason reason)
        {
            // The flag is set first so that the execution loop skips every later command, even
            // while OnCancel subscribers and the copy cancellation below are still running.
            _syncCancelled = true;
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            ThreadStart threadStart = OnCancel;

            if (threadStart != null)
                threadStart();

            // Only a running CopyCommand is interrupted: DeviceDisconnected maps to Disconnected
            // and any other reason to Cancelled. Other command types simply finish.
            if (_currentCommand is CopyCommand)
            {
                MediaTransformingStatus status;
                if (reason == SyncCanceledReason.DeviceDisconnected)
                    status = MediaTransformingStatus.Disconnected;
                else
                    status = MediaTransformingStatus.Cancelled;
                
                ((CopyCommand) _currentCommand).Cancel(status);
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_STOP_TRANSFER);
            LogManager.UsageLogger.WriteToLog(LogConstants.LOG_ID_STOP_TRANSFER);
        }

        public long FreeSpace
        {
            get { return _freeSpace; }
            set { Validate.ParamNonNegative(value, "FreeSpace"); _freeSpace = value; }
        }

        /// <summary>
        /// Replaces every list with a new empty one, restores the flags and free space, and zeroes
        /// the file ticks. Only the new-file list is built with the sorter. _currentCommand and the
        /// registered event manager are kept.
        /// </summary>
        internal void Reset()
        {
            _cleanupCommands = new DataTransportCommandList(ReportingStatus.CopyReporting);
            _preparationCommands = new DataTransportCommandList(ReportingStatus.NonReporting);
            _syncCommandsExistingFiles = new DataTransportCommandList(ReportingStatus.CopyReporting);
            _syncCommandsNewFiles = new DataTransportCommandList(_newCommandSorter, ReportingStatus.CopyReporting);
            _finishCommands = new DataTransportCommandList(ReportingStatus.PrepReporting);
            _cancelCommands = new DataTransportCommandList(ReportingStatus.NonReporting);
            _trackedExecutedCommands = new DataTransportCommandList(ReportingStatus.NonReporting);
            _syncCancelled = false;
            _freeSpace = 0;
            _alreadyHighPriorityPrepCommand = false;
            _progressDataEventManager.ResetFileTicks();
        }

        /// <summary>
        /// Cleanup and then preparation run as critical lists, so a failing command throws out of
        /// here. Preparation is skipped when cleanup returned SyncCancelled or the flag is set.
        /// </summary>
        public DataTransportStatus ExecuteRemoveCommands(IDriveInfo drive, SyncResult result)
        {
            DataTransportStatus status = new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);

            if (!_syncCancelled)
                status = ExecuteCommandsFromList(_cleanupCommands, status, result, _cleanupCommands.ReportingStatus, true, DataTransportStatus.StatusMessage.CleanupCompleted);
            if (status.Message != DataTransportStatus.StatusMessage.SyncCancelled && !_syncCancelled)
                status = ExecuteCommandsFromList(_preparationCommands, status, result, _preparationCommands.ReportingStatus, true, DataTransportStatus.StatusMessage.PrepCompleted);

            return status;
        }

        public DataTransportStatus ExecuteTransferCommands(DataTransportStatus status, IDriveInfo drive, SyncResult result)
        {
            // Overwrites any FreeSpace the caller set with the drive's current value before
            // transfers start.
            _freeSpace = drive.FreeSpace;

            DateTime syncStartTime = DateTime.Now;

            // New files run before existing files. Each stage starts only if neither the incoming
            // status nor the flag shows a cancellation. These lists are non-critical, so a failing
            // command does not throw; the failure statuses listed in ExecuteCommandWithReporting
            // are recorded in result instead.
            if (status.Message != DataTransportStatus.StatusMessage.SyncCancelled &&
                !_syncCancelled)
                status = ExecuteCommandsFromList(_syncCommandsNewFiles, status, result, _syncCommandsNewFiles.ReportingStatus, false, DataTransportStatus.StatusMessage.SyncNewFilesCompleted);
            if (status.Message != DataTransportStatus.StatusMessage.SyncCancelled &&
                !_syncCancelled)
                status = ExecuteCommandsFromList(_syncCommandsExistingFiles, status, result, _syncCommandsExistingFiles.ReportingStatus, false, DataTransportStatus.StatusMessage.SyncExistingFilesCompleted);
            if (status.Message != DataTransportStatus.StatusMessage.SyncCancelled &&
                !_syncCancelled)
                status = ExecuteCommandsFromList(_finishCommands, status, result, _finishCommands.ReportingStatus, false, DataTransportStatus.StatusMessage.FinishCompleted);

            // Minutes and Seconds are components, not totals, so a run of 1 h 15 min 30 s is
            // logged as 15 minutes 30 seconds.
            TimeSpan syncTotalTime = DateTime.Now - syncStartTime;

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_COMPLETE, string.Format("Sync duration: {0} minutes {1} seconds", syncTotalTime.Minutes, syncTotalTime.Seconds));
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_COMPLETE);
            LogManager.UsageLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_COMPLETE);
            return status;
        }

        public void ExecuteCancelCommands()
        {
            // Does nothing unless a cancellation was recorded.
            if (!_syncCancelled)
                return;

            // Cancel commands that the main loop already reached are left out. Where is evaluated
            // lazily, so the tracking list is checked as each command comes up.
            var commandsToExecute = _cancelCommands.Where(command => !_trackedExecutedCommands.Contains(command));

            foreach (var cancelCommand in commandsToExecute)
            {
                // isCancelCommand lets these run even though the flag is set.
                ExecuteCommand(cancelCommand, true);
            }
        }

        public DataTransportStatus ExecuteCommands(IDriveInfo drive, SyncResult result)
        {
            // CancelEvents(false) is called before any list runs; the loop calls
            // CancelEvents(true) once the flag is set. A DataTransportException from the first
            // phase propagates from this method, so ResetFileTicks and the cancel commands are not
            // reached in that case.
            _progressDataEventManager.CancelEvents(false);
            DataTransportStatus status = ExecuteRemoveCommands(drive, result);
            status = ExecuteTransferCommands(status, drive, result);
            _progressDataEventManager.ResetFileTicks();

            if (status != null)
                if (status.Message == DataTransportStatus.StatusMessage.SyncCancelled && _syncCancelled)
                    ExecuteCancelCommands();

            return status;
        }

        /// <summary>
        /// Returns the incoming status unchanged if it is already SyncCancelled. Otherwise every
        /// command in the list is visited, even after a cancellation, because ExecuteCommand then
        /// returns SyncCancelled without running it. The result is SyncCancelled when the flag is
        /// set or the last non-reporting command returned SyncCancelled. Otherwise the list's
        /// completion event fires and Ok is returned, even if some commands failed.
        /// </summary>
        private DataTransportStatus ExecuteCommandsFromList(IEnumerable<DataCommand> listOfCommands, DataTransportStatus currentStatus, SyncResult result, ReportingStatus reportingStatus, bool critical, DataTransportStatus.StatusMessage completedMessage)
        {
            // Stays NotYetComplete for reporting lists, whose statuses are handled inside
            // ExecuteCommandWithReporting. Only non-reporting lists overwrite it, so for them only
            // the last command's status is checked after the loop.
            DataTransportStatus status = new DataTransportStatus(DataTransportStatus.StatusMessage.NotYetComplete);

            if (currentStatus.Message == DataTransportStatus.StatusMessage.SyncCancelled)
                return currentStatus;
            
            foreach (IDataCommand command in listOfCommands)
            {
                if (_syncCancelled)
                {
                    // Repeated on every remaining iteration once the flag is set.
                    _progressDataEventManager.CancelEvents(true);
                }
                
                // Tracked before it runs, so a command counts as reached even when cancellation
                // makes ExecuteCommand skip it. ExecuteCancelCommands relies on this list.
                TrackExecutedCommands(command);

                if (reportingStatus == ReportingStatus.CopyReporting || reportingStatus == ReportingStatus.PrepReporting)
                {
                    ExecuteCommandWithReporting(command, reportingStatus, result, critical);
                }
                else
                {
                    if (critical)
                    {
                        status = ExecuteCriticalCommand(command);
                    }
                    else
                    {
                        status = ExecuteCommand(command);
                    }
                }
            }

            if (_syncCancelled || status.Message == DataTransportStatus.StatusMessage.SyncCancelled)
            {
                _progressDataEventManager.CancelEvents(true);
                return new DataTransportStatus(DataTransportStatus.StatusMessage.SyncCancelled); 
            }

            _progressDataEventManager.FireCommandListCompleteEvent(reportingStatus, completedMessage);
            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }

        private void TrackExecutedCommands(params IDataCommand[] commands)
        {
            foreach (var command in commands)
            {
                _trackedExecutedCommands.Add(command as DataCommand);
            }
        }

        /// <summary>
        /// Non-copy operations are announced before the command runs. The resulting status is then
        /// sorted. Space, type, destination and provider errors go to the error list only for
        /// CopyReporting lists. Storage-limit, player-path and filename-length errors go there for
        /// either reporting kind. Device-full, filename-length and cancelled statuses add the
        /// source to the untransferred list with a matching MediaItemStatus.
        /// </summary>
        private void ExecuteCommandWithReporting(IDataCommand command, ReportingStatus reportingStatus, SyncResult result, bool critical)
        {
            DataTransportStatus status;

            FileSyncStatusEventArgs.Operation operation;
            if (_progressDataEventManager.IsNonCopyCommand(out operation, command))
            {
                _progressDataEventManager.FireProcessingNonCopyCommandEvent(reportingStatus, command, operation);
            }

            // When critical is set, a non-OK status throws here and none of the sorting below
            // runs.
            status = critical ? ExecuteCriticalCommand(command) : ExecuteCommand(command);
            
            if (reportingStatus == ReportingStatus.CopyReporting)
            {
                if (status.Message == DataTransportStatus.StatusMessage.CopyInsufficientSpace ||
                    status.Message == DataTransportStatus.StatusMessage.ActionAttemptedOnIncompatibleType ||
                    status.Message == DataTransportStatus.StatusMessage.CopyDestinationError ||
                    status.Message == DataTransportStatus.StatusMessage.DeleteServiceProviderNotFound)
                {
                    AddFileToErrorList(command, result, status);
                }
            }

            if (status.Message == DataTransportStatus.StatusMessage.StorageLimitExceededError ||
                status.Message == DataTransportStatus.StatusMessage.StoragePathUsedByPlayerError ||
                status.Message == DataTransportStatus.StatusMessage.MetadataFilenameExceedsAllowedLength)
            {
                AddFileToErrorList(command, result, status);
            }

            if (status.Message == DataTransportStatus.StatusMessage.UnTransferredFilesDeviceFull)
            {
                AddFileToUnTransferredList(result, command, MediaItemStatus.DeviceFull);
            }

            if (status.Message == DataTransportStatus.StatusMessage.UnTransferredFilesMetadataFilenameExceedsAllowedLength)
            {
                AddFileToUnTransferredList(result, command, MediaItemStatus.MetadataFilenameExceedsAllowedLegth);
            }

            if (status.Message == DataTransportStatus.StatusMessage.SyncCancelled)
            {
                // In a non-critical list, each command skipped after a cancellation ends up here
                // and is listed as NotTransferred.
                AddFileToUnTransferredList(result, command, MediaItemStatus.NotTransferred);
            }
        }
        
        /// <summary>
        /// Used for cleanup and preparation. The thrown DataTransportException carries the failing
        /// status and ends the whole run.
        /// </summary>
        private DataTransportStatus ExecuteCriticalCommand(IDataCommand command)
        {
            DataTransportStatus status = ExecuteCommand(command);
            
            if (!status.IsStatusOk())
                throw new DataTransportException(status);

            return status;
        }

        private DataTransportStatus ExecuteCommand(IDataCommand command, bool isCancelCommand = false)
        {
            // Checked before each command so that nothing but a cancel step starts after a cancel.
            // _currentCommand is left unchanged.
            if (SyncCancelled && !isCancelCommand)
                return new DataTransportStatus(DataTransportStatus.StatusMessage.SyncCancelled);

            // Recorded before Execute so that SetSyncCancelled, if it arrives during a long copy,
            // can reach the running command.
            _currentCommand = command;

            DataTransportStatus status;

            IProgressDefinition progressDefinition = command as IProgressDefinition;
            if(progressDefinition != null)
                _progressDataEventManager.SetProgressDefintion((IProgressDefinition)command);

            status = command.Execute();

            // Completion events are raised only for OK results, but every result is logged. Both
            // casts require command to be a DataCommand.
            if (status.IsStatusOk())
                RaiseCommandCompletionEvent((DataCommand)command);

            CommandLogger.LogCommandExecuteResult((DataCommand)command, status);
           
            return status;
        }

        /// <summary>
        /// Uses LocationB, falling back to LocationA when reading LocationB throws
        /// NotSupportedException. Nothing is raised unless that location is a FileLocation and
        /// MediaItemId is set. Copies and deletes each raise their own event; other command types
        /// raise nothing.
        /// </summary>
        private void RaiseCommandCompletionEvent(DataCommand command)
        {
            FileLocation fileLocation;

            try
            {
                fileLocation = command.LocationB as FileLocation;
            }
            catch (NotSupportedException)
            {
                fileLocation = command.LocationA as FileLocation;
            }

            if (fileLocation == null || command.MediaItemId == null)
                return;

            if (command is CopyCommand)
            {
                // _syncEventManager must have been set through RegisterEventManager by this point.
                _syncEventManager.RaiseItemCopiedOnDestination(command.MediaItemId, fileLocation.FilePath);
                return;
            }
            
            if (command is DeleteCommand)
            {
                _syncEventManager.RaiseItemDeletedFromDestination(command.MediaItemId, fileLocation.FilePath);
            }
        }

        /// <summary>
        /// Both recording helpers use LocationA. A command with no file location there is not
        /// recorded at all.
        /// </summary>
        private void AddFileToUnTransferredList(SyncResult result, IDataCommand command, MediaItemStatus mediaItemStatus)
        {
            IFileLocation fileLocation = command.LocationA as IFileLocation;
            if (fileLocation != null)
                result.UnTransferredFiles.Add(new UnTransferredFile(fileLocation.FriendlyName, fileLocation.FilePath, mediaItemStatus));
        }
        
        private void AddFileToErrorList(IDataCommand command, SyncResult result, DataTransportStatus dataTransportStatus)
        {
            IFileLocation fileLocation = command.LocationA as IFileLocation;
            if (fileLocation != null)
                result.SyncErrorFiles.Add(new SyncErrorFile(fileLocation.FilePath, fileLocation.FriendlyName, dataTransportStatus));
        }

        /// <summary>
        /// Gives the same SyncEventManager to the progress manager so that both report through one
        /// instance.
        /// </summary>
        public void RegisterEventManager(SyncEventManager eventManager)
        {
            _syncEventManager = eventManager;
            _progressDataEventManager.RegisterEventManager(eventManager);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeCommands(_cleanupCommands);
                DisposeCommands(_preparationCommands);
                DisposeCommands(_syncCommandsExistingFiles);
                DisposeCommands(_syncCommandsNewFiles);
                DisposeCommands(_finishCommands);
                DisposeCommands(_cancelCommands);
                // The tracking list holds the same command objects as the queues. The IsDisposed
                // check in DisposeCommands therefore keeps each command from being disposed twice.
                DisposeCommands(_trackedExecutedCommands);
            }

            base.Dispose(disposing);
        }

        private static void DisposeCommands(IEnumerable<DataCommand> commands)
        {
            foreach (DataCommand command in commands)
            {
                if (!command.IsDisposed)
                {
                    command.Dispose();
                }
            }
        }
    }
}
