using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.DataAccess.Storage.Url.Tools;
using Torrora.Media.Sync.SyncCommandGeneration.DeviceDrive;
using Torrora.Media.Sync.SyncCommandGeneration.Source;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.CommandRunner.SyncEvents.Args;
using Torrora.Media.Device;
using Torrora.Media.Device.SizeProvider;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Sorting;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    /// <summary>
    /// Controls the syncronizing process.
    /// </summary>
    internal abstract class Synchronizer : DisposableBase, ISynchronizer, ISyncEventClient
    {
        /// <summary>
        /// Gets the media selector.
        /// </summary>
        /// <value>The media selector.</value>
        protected abstract IMediaSelector Selector { get; }

        /// <summary>
        /// The destination provider
        /// </summary>
        protected readonly ISyncDestinationProvider _destinationProvider;

        /// <summary>
        /// The source provider
        /// </summary>
        protected readonly ISyncSourceProvider _sourceProvider;

        /// <summary>
        /// The command generator
        /// </summary>
        protected CommandGenerator _commandGenerator;

        /// <summary>
        /// Indicates whether the synchronier has been prepared
        /// </summary>
        protected bool _isPrepared;

        /// <summary>
        /// The sync totals
        /// </summary>
        private SyncTotals _syncTotals;

        /// <summary>
        /// The EventManager being used for handling sync EventingObjects
        /// </summary>
        private SyncEventManager _syncEventManager;

        /// <summary>
        /// Flag indicating to use total import for SyncTotals
        /// </summary>
        protected bool _import;

        /// <summary>Constructs a new media synchronizer.</summary>
        /// <param name="sourceProvider">The object that provides the source media selection.</param>
        /// <param name="destinationProvider">The object that provides a destination URL from which to listen and respond to incoming sync requests.</param>
        protected Synchronizer(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider)
        {
            // Both providers are required up front because every later step reads the drive,
            // selector and command set through them.
            Validate.ParamNotNull(sourceProvider, "sourceProvider");
            Validate.ParamNotNull(destinationProvider, "destinationProvider");

            this._sourceProvider = sourceProvider;
            this._destinationProvider = destinationProvider;
            // A new synchronizer starts unprepared; SyncIt refuses to run until PrepareForSync has
            // set this flag.
            this._isPrepared = false;

            // Totals start at zero and are filled only by the copy and delete event handlers, so a
            // cancelled sync still reports a valid, empty set.
            this._syncTotals = new SyncTotals();
        }

        /// <summary>
        /// Gets the destination drive.
        /// </summary>
        /// <value>The drive.</value>
        protected IDriveInfo Drive
        {
            get { return this._destinationProvider.Drive; }
        }

        /// <summary>
        /// Gets the device information if a device is being used.
        /// </summary>
        /// <value>The device.</value>
        protected IGallaViaInfo Device
        {
            // This cast assumes the destination is always the device destination provider; any
            // other provider type throws InvalidCastException here and in every caller that logs
            // with Device.
            get { return ((SyncProviders.Device.Destination.DestinationProvider)this._destinationProvider).Device; }
        }

        /// <summary>
        /// First, fetch the source selections. Then fetch the destination content ids. Next, group sync commands together by generating a differential value. Finally, Exectute the commands.
        /// This method is similar to Sync() but provides the ability to split the SyncTolal procedures in MultiSyncing tasks. It Performes Generate Commands task.
        /// </summary>
        /// <param name="info">SyncProviders information.</param>
        /// <param name="result">The intended result of the sync</param>
        public void PrepareTasksForMultiSync(SyncInfo info, SyncResult result)
        {
            // This is the staged alternative to Sync: it runs preparation now and only queues the
            // Remove, Transfer and Finalize operations on the task group, without executing them.
            Validate.NotDisposed(this);

            if (!this.IsCancelled)
            {
                this.RaiseInitializingSyncMessage();

                //Performs PrepareForSync task.
                this.PrepareForSync(info, result);

                // When preparation fails, no Remove or Transfer work is queued, but Finalize is
                // still added below so the drive watcher and totals are restored.
                if (this._isPrepared)
                {
                    //Performs Remove Task and Transfer Task of the Group        
                    this.PrepareSynchronizationTasks(info, result);
                }
                else
                {
                    result.Status = SyncResultStatus.Interrupted;
                }
            }
            else
            {
                // UI does not checks the following property anymore, but it is good to have it to be more flexible for remote clients...
                // if someone needs to examine why sync was cancelled
                result.SyncErrorFiles = new List<SyncErrorFile>();
                result.Status = SyncResultStatus.Canceled;
            }

            MultiSyncTaskGroup multiSyncTaskGroup = info.MultiSyncTaskGroup;
            // This reads _commandGenerator even when cancelled or unprepared, so the derived class
            // must have created the generator in its constructor before this point.
            multiSyncTaskGroup.ProgressTallyForGroup = this._commandGenerator.ProgressDataEventManager.TotalProgressTicks;

            // Finalize runs as a deferred group operation, so totals are copied into the result
            // only after the Remove and Transfer tasks have updated it.
            multiSyncTaskGroup.Finalize.AddOperation(() =>
            {
                //Performs Finalize Task.
                this.FinalizeSync();

                this.UpdateResultWithSyncTotals(result);

                multiSyncTaskGroup.Finalize.Result = result;
            });
        }

        /// <summary>
        /// First, fetch the source selections. Then fetch the destination content ids. Next, group sync commands together by generating a differential value. Finally, Exectute the commands.
        /// </summary>
        /// <param name="info">SyncProviders information.</param>
        /// <param name="result">The intended result of the sync</param>
        /// <returns>SyncResult containing results of the sync operation</returns>
        public SyncResult Sync(SyncInfo info, SyncResult result)
        {
            Validate.NotDisposed(this);

            // The path is resolved before the cancel check; a library with no id throws
            // DriveNotReadyException here even if the sync was already cancelled.
            IFilePath syncActiveFilePath = this.GetSyncActiveFilePath(this._destinationProvider.Drive.MediaPaths.SettingsPath);

            if (!this.IsCancelled)
            {
                this.RaiseInitializingSyncMessage();

                this.PrepareForSync(info, result);

                if (this._isPrepared)
                {
                    try
                    {
                        // An empty marker file exists on the settings folder for the whole command
                        // run and is deleted in the finally block, so it is left behind only if
                        // the process dies mid-sync.
                        syncActiveFilePath.OpenWrite().Close();
                    }
                    catch (IOException ex)
                    {
                        // Failing to create the marker is logged and ignored; the sync itself
                        // still runs.
                        Torrora.Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ex, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_FULLPATH_OPEN_WRITE);
                    }

                    try
                    {
                        this.SyncIt(info, result);
                    }
                    finally
                    {
                        syncActiveFilePath.TryDelete();
                    }
                }
                else
                {
                    result.Status = SyncResultStatus.Interrupted;
                }
            }
            else
            {
                // UI does not checks the following property anymore, but it is good to have it to be more flexible for remote clients...
                // if someone needs to examine why sync was cancelled
                result.SyncErrorFiles = new List<SyncErrorFile>();
                result.Status = SyncResultStatus.Canceled;
            }

            // Finalize and the totals update run on every path: cancelled, unprepared, failed or
            // successful.
            this.FinalizeSync();
            this.UpdateResultWithSyncTotals(result);
            return result;
        }

        /// <summary>
        /// Value indicating whether syncing has been cancelled
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                // Before a generator exists nothing can have been cancelled, so this reports false
                // rather than throwing.
                if (this._commandGenerator == null)
                {
                    return false;
                }

                return this._commandGenerator.Commands.SyncCancelled;
            }
        }

        /// <summary>
        /// This method raises the initialising sync message
        /// </summary>
        private void RaiseInitializingSyncMessage()
        {
            var fileSyncStatusArgs = new FileSyncStatusEventArgs { DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.InitializingSync) }; //[tl003] "Initializing sync"
            this._syncEventManager.RaiseTransferStatusUpdated(fileSyncStatusArgs);
        }

        /// <summary>
        /// Prepares the sync.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="result">The result of the most recent execution of this syncer.</param>
        private void PrepareForSync(SyncInfo info, SyncResult result)
        {
            Validate.NotDisposed(this);
            // The flag is cleared first so that any early return or caught exception below leaves
            // the synchronizer unprepared.
            this._isPrepared = false;

            bool selectedMediaFits;
            IDriveInfo driveInfo = this.Drive;

            try
            {
                // [operation] prepare drive to sync [object dependency] drive
                //      - prepare empty directory for data (device drive only)
                //      - delete and flag the drive space watcher
                this._destinationProvider.PrepareForSync();
                // The space watcher is switched off for the duration of the sync;
                // FsdsSynchronizer.FinalizeSync turns it back on.
                driveInfo.EnableDriveSpaceWatcher(false);
                this.EnsureDriveIsReadyForSync();
                this.DeleteTemporaryFiles();

                IMemoryInformation memoryInformation = this._destinationProvider.SizeProvider.GetMemoryInformation();

                // An empty selection counts as fitting, so autofill and command generation are not
                // blocked when nothing is selected.
                if (memoryInformation.SelectedSize > 0)
                {
                    selectedMediaFits = memoryInformation.SelectionFitsAvailableSpace;
                }
                else
                {
                    selectedMediaFits = true;
                }

                // In import mode, autofill that does not fit returns without generating commands,
                // leaving _isPrepared false; otherwise commands are always generated as though the
                // selection fits.
                if (info.Mode == SyncMode.Import)
                {
                    if (info.Autofill)
                    {
                        if (!selectedMediaFits)
                        {
                            //not enough memory to perform autofill, sync not prepared necessarily
                            return;
                        }

                        this.PrepareAutofill(driveInfo, memoryInformation, info, true);
                    }

                    this._commandGenerator.GenerateCommands(info, result, true, memoryInformation, this._destinationProvider.ActiveSyncSet.GetCopy());
                }
                else
                {
                    // Outside import mode, commands are generated even when the selection does not
                    // fit; the fit flag is passed so the generator can decide what to do.
                    this.PrepareAutofill(driveInfo, memoryInformation, info, selectedMediaFits);
                    this._commandGenerator.GenerateCommands(info, result, selectedMediaFits, memoryInformation, this._destinationProvider.ActiveSyncSet.GetCopy());
                }

                SyncProviders.Desktop.Source.DesktopSyncLogger.PerformAllPreSynchronizationLogging(info, ((SyncProviders.Device.Destination.DestinationProvider)this._destinationProvider).Device, this.Selector, selectedMediaFits);
                // This is set only after commands are generated and logged, so a
                // DataTransportException anywhere above leaves the sync unprepared.
                this._isPrepared = true;
            }
            catch (DataTransportException dex)
            {
                // The status message is kept on the result so callers can show why preparation
                // stopped.
                result.ErrorSyncInterruptedMsg = dex.Status.Message;
                SyncProviders.Desktop.Source.DesktopSyncLogger.LogDataTransportException(dex);
            }
        }

        /// <summary>
        /// The autofill choice is saved to the device drive settings on every sync, even when
        /// autofill is off, but the playlist is built only when autofill is on and the selection
        /// fits.
        /// </summary>
        private void PrepareAutofill(IDriveInfo driveInfo, IMemoryInformation memInfo, SyncInfo info, bool selectedMediaFits)
        {
            IGallaViaDriveInfo gallaviaDriveInfo = driveInfo as IGallaViaDriveInfo;

            if (gallaviaDriveInfo != null)
            {
                gallaviaDriveInfo.Settings.Autofill = info.Autofill;
                gallaviaDriveInfo.Settings.SaveSettings();
            }

            if (info.Autofill)
            {
                if (selectedMediaFits)
                {
                    this.CreateAutofillPlaylist(memInfo);
                    this._syncEventManager.RaiseAutofillPreparationCompleted();
                }
            }
        }

        /// <summary>
        /// Prepares the synchronization Task and Task of the group <see cref="MultiSyncTask"/>.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="result">The result of the most recent execution of this syncer.</param>
        private void PrepareSynchronizationTasks(SyncInfo info, SyncResult result)
        {
            Validate.NotDisposed(this);

            // This local is shared by both queued closures: the Remove status is passed on to
            // ExecuteTransferCommands.
            DataTransportStatus status = null;
            IDriveInfo driveInfo = this._destinationProvider.Drive;

            // UI does not checks the following property anymore, but it is good to have it to be more flexible for remote clients...
            // if someone needs to examine what files were not transfered, and why.
            result.SyncErrorFiles = new List<SyncErrorFile>();

            MultiSyncTask removeMultiSyncTask = info.MultiSyncTaskGroup.Remove;

            // Nothing runs here; the operation executes later when the group runs the Remove task.
            removeMultiSyncTask.AddOperation(() =>
            {
                try
                {
                    // [operation] perform the clean-up of destination files [object dependency] command_set
                    try
                    {
                        status = this._commandGenerator.Commands.ExecuteRemoveCommands(driveInfo, result);

                        if (this.IsCancelled)
                        {
                            this._commandGenerator.Commands.ExecuteCancelCommands();
                            result.Status = SyncResultStatus.Canceled;
                        }
                    }
                    catch (DataTransportException dtex)
                    {
                        this.HandleDataTransportException(dtex, result);
                        SyncProviders.Desktop.Source.DesktopSyncLogger.PerformAllPostSynchronizationLogging(info, result, this.Device, this.Selector, dtex.Status);
                    }
                }
                finally
                {
                    // The result is published even on failure so the Transfer dependency below can
                    // see it and skip.
                    removeMultiSyncTask.Result = result;
                }
            });

            // Remove runs only after the group's Prepare task has produced a Success result; a
            // missing result also blocks it.
            removeMultiSyncTask.DependsOn(() =>
            {
                SyncResult resultOfPrepareTask = info.MultiSyncTaskGroup.Prepare.Result;
                return resultOfPrepareTask != null && resultOfPrepareTask.Status == SyncResultStatus.Success;
            });

            MultiSyncTask transferMultiSyncTask = info.MultiSyncTaskGroup.Transfer;

            transferMultiSyncTask.AddOperation(() =>
            {
                try
                {
                    // [operation] file transfer [object dependency] drive
                    // Actually do the file transfer (computer -> device)
                    try
                    {
                        status = this._commandGenerator.Commands.ExecuteTransferCommands(status, driveInfo, result);
                    }
                    catch (DataTransportException dtex)
                    {
                        SyncProviders.Desktop.Source.DesktopSyncLogger.LogDataTransportException(dtex);

                        result.Status = SyncResultStatus.Error;
                        status = dtex.Status;
                    }
                }
                finally
                {
                    SyncProviders.Desktop.Source.DesktopSyncLogger.PerformAllPostSynchronizationLogging(info, result, this.Device, this.Selector, status);
                    transferMultiSyncTask.Result = result;
                }
            });

            // Transfer runs only if Remove reported Success, so a cancel or error during removal
            // stops the copy stage.
            transferMultiSyncTask.DependsOn(() =>
            {
                SyncResult resultOfRemoveTask = removeMultiSyncTask.Result;
                return resultOfRemoveTask != null && resultOfRemoveTask.Status == SyncResultStatus.Success;
            });
        }

        /// <summary>
        /// Execute the sync commands
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="result">The result of the most recent execution of this syncer.</param>
        private void SyncIt(SyncInfo info, SyncResult result)
        {
            Validate.NotDisposed(this);

            // This guards against direct calls; Sync only reaches this method when preparation
            // succeeded.
            if (!this._isPrepared)
            {
                throw new InvalidOperationException("Cannot perform sync without preparation");
            }

            DataTransportStatus status = null;

            try
            {
                // UI does not checks the following property anymore, but it is good to have it to be more flexible for remote clients...
                // if someone needs to examine what files were not transfered, and why.
                result.SyncErrorFiles = new List<SyncErrorFile>();

                if (this.IsCancelled)
                {
                    // if we are canceled, set result to canceled and return
                    result.Status = SyncResultStatus.Canceled;
                    return;
                }

                status = this._commandGenerator.Commands.ExecuteCommands(this._destinationProvider.Drive, result);

                // Cancellation is checked again after execution because it can be set by the
                // SyncCancelled event while commands are running.
                if (this.IsCancelled)
                {
                    result.Status = SyncResultStatus.Canceled;
                }
            }
            catch (DataTransportException dtex)
            {
                status = this.HandleDataTransportException(dtex, result);
            }
            finally
            {
                SyncProviders.Desktop.Source.DesktopSyncLogger.PerformAllPostSynchronizationLogging(info, result, this.Device, this.Selector, status);
            }
        }

        /// <summary>
        /// Handles the data transport exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="result">The result.</param>
        /// <returns>final <see cref="DataTransportStatus"/></returns>
        private DataTransportStatus HandleDataTransportException(DataTransportException exception, SyncResult result)
        {
            // Cancel commands may themselves throw; their status then replaces the original one,
            // but the original message is still logged and stored in the result.
            DataTransportStatus status = null;
            try
            {
                // [operation] We've caught a DataTransportException exception. Execute the commands mandatory for this event.
                this._commandGenerator.Commands.ExecuteCancelCommands();
                status = exception.Status;
            }
            catch (DataTransportException exceptionException)
            {
                status = exceptionException.Status;
            }
            finally
            {
                SyncProviders.Desktop.Source.DesktopSyncLogger.LogDataTransportException(exception);
                result.SetSyncErrorStatus(exception.Status.Message);
            }
            return status;
        }

        /// <summary>Gets the path to the ACTIVE file corresponding to the master local selector.</summary>
        /// <param name="settingsPath">The settings folder path.</param>
        /// <returns>A file path to an active file corresponding to the master local selector.</returns>
        private IFilePath GetSyncActiveFilePath(IFolderPath settingsPath)
        {
            // A null library id is treated as the drive not being ready, because the marker file
            // name is built from that id.
            if (this._sourceProvider.Selector.Source.Library.Id == null)
            {
                throw new DriveNotReadyException();
            }

            // The marker file is named from the library id with the extension "active".
            return settingsPath.ChildFileWithExtension(((IntegerLibraryId)this._sourceProvider.Selector.Source.Library.Id).ToFileNameString(), "active");
        }

        /// <summary>
        /// Finalizes the sync.
        /// </summary>
        protected virtual void FinalizeSync()
        {
            // The device PIN is used as the key that records that this device has been synced at
            // least once.
            CalneVio.Common.Configuration.SimpleConfiguration.CommitDeviceSetting<bool>(BBMusicSyncAPI.Resolver, Torrora.Application.Utilities.Configuration.MediaConfiguration.MediaSection, this.Device.Pin.ToString(), "HasMediaEverBeenSynced", true);
        }

        /// <summary>
        /// Ensures the drive is ready for sync.
        /// </summary>
        private void EnsureDriveIsReadyForSync()
        {
            this.EnsureDriveIsAccessible();
            this.EnsureMediaFolderExists();
        }

        /// <summary>
        /// This method ensures the drive is accessible and ready for sync
        /// </summary>
        private void EnsureDriveIsAccessible()
        {
            if (!this.Drive.IsReady)
            {
                this.HandleGenericSyncError(DataTransportStatus.StatusMessage.Device, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_SYNCH_NODRIVE_ERROR, Torrora.Application.Utilities.Constants.LogConstants.LOG_MSG_SYNC_INTERRUPTED_ERROR + " could not obtain device or drive");
                // This is thrown inside PrepareForSync's try block, so it ends preparation with
                // the message stored in the result rather than escaping.
                throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.Device), null);
            }
        }

        /// <summary>
        /// This method ensures that the Media Folder exsists
        /// <exception cref="DataTransportException">Thrown when a <see cref="IOException"/> is caught, indicating an IO error has occured</exception>
        /// </summary> 
        private void EnsureMediaFolderExists()
        {
            try
            {
                this.Drive.MediaPaths.EnsureDestinationFoldersExist();
            }
            catch (IOException ioex)
            {
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ioex, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_SYNCH_DEVICE_IO_ERROR);
                this.HandleGenericSyncError(DataTransportStatus.StatusMessage.IOTransport, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_SYNCH_DEVICE_IO_ERROR, Torrora.Application.Utilities.Constants.LogConstants.LOG_MSG_SYNC_INTERRUPTED_ERROR + " unable to create music folder path");
                // An IOException is wrapped so that PrepareForSync's handler deals with folder
                // creation failures like any other transport failure.
                throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.IOTransport), ioex);
            }
        }

        /// <summary>
        /// Standard post log of a synchronization fail.
        /// </summary>
        /// <param name="transportStatus">Status message</param>
        /// <param name="logCode">Log code to log</param>
        /// <param name="logMessage">Log message to log</param>
        protected void HandleGenericSyncError(DataTransportStatus.StatusMessage transportStatus, int logCode, string logMessage)
        {
            Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(logCode, logMessage);
        }

        /// <summary>
        /// To be overridden by derived classes that wish to delete temporary files before syncing 
        /// </summary>
        protected virtual void DeleteTemporaryFiles()
        {
            // Does nothing in the base class
        }

        /// <summary>
        /// Create autofill playlist.
        /// </summary>
        protected virtual void CreateAutofillPlaylist(IMemoryInformation memInfo)
        {
            // It does nothing in the base class, was implemented in derived classes 
        }

        /// <summary>
        /// This method is invoked via. event managers in order to cancel the sync
        /// </summary>
        /// <param name="sender">The object that sends the event (not used)</param>
        /// <param name="e">The event args, containing the reason for cancellation</param>
        private void OnSyncCancelled(object sender, SyncCanceledEventArgs e)
        {
            this._commandGenerator.Commands.SetSyncCancelled(e.Reason);
        }

        /// <summary>
        /// Updates the result with the sync totals from this syncer
        /// </summary>
        /// <param name="result">The result to update</param>
        private void UpdateResultWithSyncTotals(SyncResult result)
        {
            result.SyncTotalsForCurrentMediaSource = this._syncTotals;
        }

        /// <summary>
        /// Used for logging item deletions
        /// </summary>
        /// <param name="sender">sending object (this)</param>
        /// <param name="args">The args containing the item id deleted</param>
        private void OnItemDeleted(object sender, MediaItemSyncEventArgs args)
        {
            // Counts are grouped by the runtime type of the item id, so each media kind is tallied
            // separately.
            this._syncTotals.DeletedOne(args.ItemId.GetType());
        }

        /// <summary>
        /// Used for logging item copies to the device
        /// </summary>
        /// <param name="sender">sending object (this)</param>
        /// <param name="args">the args containing the item id</param>
        private void OnItemCopied(object sender, MediaItemSyncEventArgs args)
        {
            // The same copy event counts as an import or as a copy depending on the _import flag
            // set by the derived class.
            if (this._import)
            {
                this._syncTotals.ImportedOne(args.ItemId.GetType());
            }
            else
            {
                this._syncTotals.CopiedOne(args.ItemId.GetType());
            }
        }

        /// <summary>
        /// Registers the event manager
        /// </summary>
        /// <param name="eventManager">the event manager to use when handling event objects</param>
        public void RegisterEventManager(SyncEventManager eventManager)
        {
            this._syncEventManager = eventManager;

            this._syncEventManager.SyncCancelled += this.OnSyncCancelled;
            this._syncEventManager.ItemCopiedOnDestination += this.OnItemCopied;
            this._syncEventManager.ItemDeletedFromDestination += this.OnItemDeleted;
            // _commandGenerator must already exist here; derived constructors create it, so
            // registration is only valid after construction.
            this._commandGenerator.RegisterEventManager(eventManager);
        }

        /// <summary>
        /// Disposes the resources for this Synchronizer, such as the command generator
        /// </summary>
        /// <param name="disposing">Specifies the source of the dispose call</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached so the event manager, which may outlive this synchronizer, no
            // longer keeps it alive or calls into it after disposal.
            base.Dispose(disposing);

            if (disposing)
            {
                if (this._syncEventManager != null)
                {
                    this._syncEventManager.SyncCancelled -= this.OnSyncCancelled;
                    this._syncEventManager.ItemCopiedOnDestination -= this.OnItemCopied;
                    this._syncEventManager.ItemDeletedFromDestination -= this.OnItemDeleted;
                }

                if (this._commandGenerator != null)
                {
                    this._commandGenerator.Dispose();
                }
            }
        }
    }
}
