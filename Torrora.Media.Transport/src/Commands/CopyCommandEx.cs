/*
 * Copies one source location to one destination file as a cancellable data command.
 * InternalExecute runs the outer Copy inside a BlockableAction. The outer Copy first turns the
 * source into a local file path (_sourceFileLocation, _sourceSize), and that must happen before
 * the inner Copy runs. The inner Copy checks the source, the destination volume and any existing
 * target, then writes either straight to the destination or to a temporary file that is moved into
 * place. Each reserved native path is written by Win32 CopyFileEx on a task, and CopyFileProgress
 * feeds ProgressPercentage and EstimatedTimeToCompletion. Failures become DataTransportStatus
 * results or DataTransportExceptions, and InstrumentationNotification events mark the start and
 * end of each phase.
 */
namespace Torrora.Media.Transport.Commands
{
    #region

    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading.Tasks;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.Native;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Common.Utilities;
    using Torrora.Common.Utilities.Events;
    using Torrora.Common.Utilities.Notification;
    using Torrora.Common.Utilities.Tasks;
    using Torrora.Common.Utilities.Validation;
    using CalneVio.Common.Extensions;
    using CalneVio.Services.Common.Scheduler;
    using Torrora.Media.Music;
    using Torrora.Media.Transport.ConnectionCommands;

    #endregion

    /// <summary>
    /// Single-file copy command that also reports when its work is blocked and which volume was
    /// selected for writing.
    /// </summary>
    public class CopyCommandEx : DataCommand, ICopyCommand, IBlockingWork
    {
        #region Constants and Fields

        /// <summary>
        /// Free-byte floor checked only after an IOException: a destination with fewer free bytes
        /// than this makes the failure DriveOutOfSpace.
        /// </summary>
        private const int MinimumDriveSpace = 5000000;

        /// <summary>
        /// Re-raised from the BlockableAction's Blocked event by OnCopyActionBlocked.
        /// </summary>
        public event EventHandler<WorkBlockedEventArgs> Blocked;

        /// <summary>
        /// Raised during CopyFile when the native path reservation selected a volume, with the
        /// target path converted back from its temporary form.
        /// </summary>
        public event EventHandler<VolumeSelectedEventArgs> VolumeSelected;

        protected DataTransportConnectionManager _dataTransportConnectionManager;

        /// <summary>
        /// Used to create the parent folder of each reserved path before its copy starts.
        /// </summary>
        private readonly FolderExistenceCache _existenceCache;

        protected readonly ILocation _source;

        protected readonly FileLocation _destination;

        /// <summary>
        /// The file actually read by CopyFileEx. It is _source itself for file sources, or a
        /// temporary file filled from the stream for StreamLocation sources. It is set by
        /// PrepareSourceFileLocation, and for stream sources it is deleted in the outer Copy's
        /// finally block.
        /// </summary>
        private FileLocation _sourceFileLocation;

        /// <summary>
        /// Byte length of _sourceFileLocation. It drives the max-size check, the same-size
        /// existing-file test, the direct-copy decision and the copy hint.
        /// </summary>
        private long _sourceSize;

        private readonly IDestinationProfile _destinationProfile;

        /// <summary>
        /// Last position reported by CopyFileProgress, read by the EstimatedTimeToCompletion
        /// getter.
        /// </summary>
        private long _currentPosition;

        /// <summary>
        /// Progress sink handed to CopyFileEx; Cancel calls its Cancel before the base
        /// cancellation.
        /// </summary>
        private readonly CopyFileProgress _copyFileProgress;

        private long _smallFileCopyThreshold;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Subscribes OnCopyProgress, which Dispose unsubscribes again. It sets the direct-copy
        /// threshold through the property, so the non-negative check applies, and takes
        /// ProgressWeight from the item's file size when the item is discrete.
        /// </summary>
        public CopyCommandEx(
            ILocation source,
            FileLocation destination,
            IMediaItem sourceMediaItem,
            DataTransportConnectionManager connectionManager,
            FolderExistenceCache existenceCache,
            IDestinationProfile destinationProfile,
            IMediaItem targetMediaItem = null)
            :
                base(sourceMediaItem, connectionManager)
        {
            this.TargetMediaItem = targetMediaItem;
            _source = source;
            _destination = destination;
            _dataTransportConnectionManager = connectionManager;
            _existenceCache = existenceCache;
            _destinationProfile = destinationProfile;
            _copyFileProgress = new CopyFileProgress(_destination.FriendlyName);
            _copyFileProgress.CopyProgress += OnCopyProgress;
            this.SmallFileCopyThreshold = 5242880;
            SetProgressWeight();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Optional. It is only stored here and is null when the caller omits it.
        /// </summary>
        public IMediaItem TargetMediaItem { get; private set; }

        /// <summary>
        /// Set only when an existing destination file is overwritten: the size the replaced file
        /// had before the copy.
        /// </summary>
        public long OriginalSize { get; protected set; }
        #endregion

        /// <summary>
        /// Raised in Started/Finished pairs around each phase (command, source and target checks,
        /// folder creation, copy, move) so callers can time them.
        /// </summary>
        public event EventHandler<InstrumentationNotificationEventArgs> InstrumentationNotification;

        /// <summary>
        /// The lambda assigns returnStatus. If it never assigns it, the initial None status is
        /// returned. IsDeviceFailure is the predicate the action uses to judge an exception, and
        /// the command's cancel token is shared with it.
        /// </summary>
        internal override DataTransportStatus InternalExecute()
        {
            Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CommandStarted));
            try
            {
                DataTransportStatus returnStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.None);

                var action = new BlockableAction(
                    () => { returnStatus = this.Copy(_source, _destination); },
                    exception => this.IsDeviceFailure(exception),
                    this.CancelTokenSource);

                action.Blocked += OnCopyActionBlocked;

                action.Invoke();

                return returnStatus;
            }
            finally
            {
                // In finally, so CommandFinished pairs with CommandStarted even when Copy throws.
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CommandFinished));
            }
        }

        /// <summary>
        /// The getter reads the original _source stream builder, not _sourceFileLocation. It
        /// returns 0 once that builder is a disposed DisposableBase, so no length is read from a
        /// disposed stream.
        /// </summary>
        public override long EstimatedTimeToCompletion
        {
            get
            {
                DisposableBase disposableStream = _source.StreamBuilder as DisposableBase;
                if (disposableStream != null && disposableStream.IsDisposed)
                {
                    return 0;
                }

                // Recomputed on every read from the recent write-time history, the last reported
                // position and the source total length. The setter's stored value is overwritten
                // here.
                _estimatedTimeToCompletion = CopyEventArgs.RecentWriteTimes.GetRemainingFileWriteTime(
                    _currentPosition,
                    _source.StreamBuilder.TotalLength);

                return _estimatedTimeToCompletion;
            }
            // OnCopyProgress sets this, so every progress callback raises PropertyChanged for the
            // estimate.
            set
            {
                _estimatedTimeToCompletion = value;
                OnPropertyChanged("EstimatedTimeToCompletion");
            }
        }

        /// <summary>
        /// Only discrete media items give a file size. For any other item, ProgressWeight is left
        /// as the base class set it.
        /// </summary>
        private void SetProgressWeight()
        {
            var fileMediaItem = SourceMediaItem as IDiscreteMediaItem;
            if (fileMediaItem != null)
            {
                ProgressWeight = fileMediaItem.FileSize;
            }
        }

        #region Properties

        public override ILocation LocationA
        {
            get
            {
                return _source;
            }
        }

        public override ILocation  LocationB
        {
            get
            {
                return _destination;
            }
        }

        public long ReservedSpace
        {
            get { return 0;}
        }

        /// <summary>
        /// Negative values are ignored and the previous threshold is kept, so the threshold never
        /// goes below zero.
        /// </summary>
        public long SmallFileCopyThreshold
        {
            get { return _smallFileCopyThreshold; }
            set
            {
                if (value >= 0)
                {
                    _smallFileCopyThreshold = value;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Order matters: the source is made into a file first, because the temporary destination
        /// path and the inner Copy both rely on _sourceFileLocation and _sourceSize. A
        /// PathTooLongException raises a notification, logs and returns PathExceedsMaxLength. A
        /// DirectoryNotFoundException reaching this level, mainly from preparation, becomes
        /// DirectoryMissingWarning.
        /// </summary>
        protected DataTransportStatus Copy(ILocation sourceLocation, FileLocation destinationPath)
        {
            try
            {
                PrepareSourceFileLocation();

                IFilePath tempDestinationFilePath = this.GetTempFilePath(destinationPath.FilePath);

                return this.Copy(destinationPath, new FileLocation(tempDestinationFilePath));
            }
            catch (PathTooLongException)
            {
                var notification = this.BuildNotification(NotificationId.DestinationPathTooLongAlert);

                Notify(notification, true);

                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_FILE_COPY_PATHTOOLONG_ERROR,
                    new[] { "Transfer Warning: " + destinationPath.FriendlyName + " will exceed max path." });

                return new DataTransportStatus(DataTransportStatus.StatusMessage.PathExceedsMaxLength);
            }
            catch (DirectoryNotFoundException)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_FILE_COPY_SYSTEM_IO_ERROR,
                    new[] { "Transfer Warning: " + destinationPath.FriendlyName + " directory doesn't exist." });

                return new DataTransportStatus(DataTransportStatus.StatusMessage.DirectoryMissingWarning);
            }
            finally
            {
                // Only a StreamLocation source gets a temporary file, so only that is deleted. A
                // file source is never touched.
                if (_source is StreamLocation && _sourceFileLocation != null)
                {
                    _sourceFileLocation.FilePath.TryDelete();
                }
            }
        }

        /// <summary>
        /// CopyFileEx needs a path, so a stream source is copied in full into a new temporary file
        /// first. A FileLocation source is used as is. Any other location type yields null and
        /// throws ApplicationException.
        /// </summary>
        private void PrepareSourceFileLocation()
        {
            if (_source is StreamLocation)
            {
                var tempSourceFilePath = new FilePath(Path.GetTempFileName());
                // Transfer buffer of 6,291,456 bytes. The copier also takes CancelTokenSource, so
                // this pre-copy can be cancelled.
                byte[] buffer = new byte[6291456];
                var streamCopier = new StreamCopier(buffer, CancelTokenSource);

                using (Stream s = tempSourceFilePath.Create())
                {
                    streamCopier.Copy(_source.StreamBuilder, s);
                }

                _sourceFileLocation = new FileLocation(tempSourceFilePath);
            }
            else
            {
                _sourceFileLocation = _source as FileLocation;
            }

            if (_sourceFileLocation == null)
            {
                throw new ApplicationException("Unable to convert stream location to FileLocation");
            }

            // Read only after _sourceFileLocation is known to be non-null.
            _sourceSize = _sourceFileLocation.StreamBuilder.TotalLength;
        }

        /// <summary>
        /// Checks run in this order: the source exists, the removable destination is ready, the
        /// source fits the volume's max file size, and then a new-file or overwrite copy runs. Most
        /// exceptions are mapped to a status here. Cancellation at the end overrides whatever
        /// result was reached.
        /// </summary>
        private DataTransportStatus Copy(FileLocation destinationPath, FileLocation tempDestinationPath)
        {
            DataTransportStatus.StatusMessage sResult = DataTransportStatus.StatusMessage.Ok;

            try
            {
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CheckSourceStarted));
                bool sourceExists = _sourceFileLocation.FilePath.Exists;
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CheckSourceFinished));

                if (sourceExists == false)
                {
                    throw new FileNotFoundException(_sourceFileLocation.FriendlyName);
                }

                // Share paths skip this test. Fixed volumes pass even when they report not ready.
                if (destinationPath.FilePath.Volume.IsReady() == false && destinationPath.FilePath.Volume.IsFixed() == false && destinationPath.FilePath.PathType != PathType.Share)
                {
                    // Windows ready api is unable to determine if network paths are available.
                    return new DataTransportStatus(DataTransportStatus.StatusMessage.RemovableDestinationUnavailable);
                }

                // Example: a source larger than the destination's MaxFileSize returns
                // MaximumFileSizeExceeded before anything is written.
                long maxFileSize = destinationPath.FilePath.Volume.GetDriveSpace().MaxFileSize;
                if (_sourceSize > maxFileSize)
                {
                    return new DataTransportStatus(DataTransportStatus.StatusMessage.MaximumFileSizeExceeded);
                }
                
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CheckTargetStarted));
                bool destinationFileExists = destinationPath.FilePath.Exists;
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CheckTargetFinished));

                if (destinationFileExists == false)
                {
                    CopyNewFile(destinationPath, tempDestinationPath);
                }
                else
                {
                    // There is a file by the same name in the folder on the target.
                    long origSize;
                    // The result of TryGetFileSizeInBytes is not checked; only the out value is
                    // compared.
                    destinationPath.FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Default, out origSize);

                    // A same-size file is treated as already copied, and nothing is written. Only
                    // sizes are compared, so an equal-size file with different content is kept.
                    if (origSize == _sourceSize)
                    {
                        sResult = DataTransportStatus.StatusMessage.FileAlreadyExists;
                    }
                    else
                    {
                        CopyOverExistingFile(destinationPath, tempDestinationPath);
                    }
                }
            }
            catch (FileNotFoundException fnfe)
            {
                // Validates the destination first. The exception counts as a missing source only
                // when its message names the source or the source volume is not ready. Any other
                // FileNotFoundException leaves sResult as it was.
                CommandHelper.VerifyLocationIsValid(destinationPath, fnfe);

                if (_sourceFileLocation.FilePath != null)
                {
                    if (fnfe.Message.Contains(_sourceFileLocation.FriendlyName) || _sourceFileLocation.FilePath.Volume.IsReady() == false)
                    {
                        CommandHelper.Delete(tempDestinationPath);

                        // Missing album art is reported as a Warning; any other missing item is
                        // Critical.
                        Torrora.Common.Utilities.Notification.NotificationSeverity notificationSeverity =
                            _sourceMediaItem is IMusicAlbumArt ?
                                NotificationSeverity.Warning :
                                NotificationSeverity.Critical;

                        var notification = this.BuildNotification(NotificationId.FailedToCopyFileAlert, notificationSeverity);

                        Notify(notification, true);

                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR,
                            new[] { "Transfer Warning: " + _sourceFileLocation.FilePath + " not found." });

                        sResult = DataTransportStatus.StatusMessage.FileMissingWarning;
                    }
                }
            }
            catch (DirectoryNotFoundException dnf)
            {
                CommandHelper.VerifyLocationIsValid(destinationPath, dnf);

                // Same missing-source test as above, but it only logs: no notification is sent and
                // the temporary file is not deleted.
                if (dnf.Message.IndexOf(_sourceFileLocation.FriendlyName) > -1 || _sourceFileLocation.FilePath.Volume.IsReady() == false)
                {
                    LogManager.FENRETOLogger.WriteToLog(
                        LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR,
                        new[] { "Transfer Warning: " + _sourceFileLocation.FilePath + " not found." });

                    sResult = DataTransportStatus.StatusMessage.FileMissingWarning;
                }
            }
            catch (DriveNotReadyException dnre)
            {
                // Becomes DeviceDisconnected, the one status IsDeviceFailure looks for.
                throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected), dnre);
            }
            catch (UnauthorizedAccessException)
            {
                CommandHelper.Delete(tempDestinationPath);
                sResult = DataTransportStatus.StatusMessage.UnauthorizedAccessException;
            }
            catch (FileInUseException)
            {
                CommandHelper.Delete(tempDestinationPath);
                sResult = DataTransportStatus.StatusMessage.FileInUse;
            }
            catch (IOException ex)
            {
                // Tests run in order: the volume cannot be read gives DestinationUnavailable, or
                // DeviceDisconnected if the drive is not ready. Fewer than MinimumDriveSpace free
                // bytes gives DriveOutOfSpace. A message naming the destination path or "Stream
                // write failed" gives DestinationUnavailable. Anything else deletes the temporary
                // file and reports SourceUnavailable. Example: 4,000,000 free bytes is below
                // 5,000,000, so DriveOutOfSpace is thrown.
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_SYSTEM_IO_ERROR);

                long drivecap;

                try
                {
                    // Uses the cached drive figures (DriveRefreshPolicy.Never) instead of querying
                    // the volume again.
                    drivecap = destinationPath.FilePath.Volume.GetDriveSpace(DriveRefreshPolicy.Never).FreeBytes;
                }
                catch (Win32Exception)
                {
                    // Assume the destination umounted since we can't access the volume.
                    throw new DataTransportException(
                        new DataTransportStatus(DataTransportStatus.StatusMessage.DestinationUnavailable),
                        ex);
                }
                catch (DriveNotReadyException dnre)
                {
                    throw new DataTransportException(
                        new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected),
                        dnre);
                }

                if (drivecap < MinimumDriveSpace)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_NOSPACE_ERROR);

                    // Thrown from a catch block, so the sibling DataTransportException handler
                    // below does not see it. DriveOutOfSpace found here leaves as an exception,
                    // not as a status.
                    throw new DataTransportException(
                        new DataTransportStatus(DataTransportStatus.StatusMessage.DriveOutOfSpace),
                        ex);
                }

                if (ex.Message.Contains(destinationPath.FilePath.OriginalPath) || ex.Message.Contains("Stream write failed"))
                {
                    throw new DataTransportException(
                        new DataTransportStatus(DataTransportStatus.StatusMessage.DestinationUnavailable),
                        ex);
                }

                CommandHelper.Delete(tempDestinationPath);

                if (_sourceFileLocation.FilePath != null)
                {
                    sResult = DataTransportStatus.StatusMessage.SourceUnavailable;
                }
            }
            catch (DataTransportException dataTransportException)
            {
                // Reached for exceptions thrown inside the try, such as CheckForAvailableSpace's
                // DriveOutOfSpace, which becomes a normal status. All other statuses propagate
                // unchanged.
                if (dataTransportException.Status.Message == DataTransportStatus.StatusMessage.DriveOutOfSpace)
                {
                    sResult = DataTransportStatus.StatusMessage.DriveOutOfSpace;
                }
                else
                {
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // Nothing to do here. The information will tell us we have been cancelled.
            }

            // Overrides any result set above, including Ok and FileAlreadyExists.
            if (CancelTokenSource.IsCancellationRequested)
            {                
                sResult = DataTransportStatus.StatusMessage.TransferCancelled;
            }

            return new DataTransportStatus(sResult);
        }

        /// <summary>
        /// Re-reads the target size with a forced refresh and passes it to the space check as freed
        /// space, because the old file will be replaced. Overwrites always go through the temporary
        /// file, never a direct copy. Parent folders are ensured only for multi-volume profiles.
        /// OriginalSize is recorded only after CopyFile returns without throwing.
        /// </summary>
        private void CopyOverExistingFile(FileLocation destinationPath, FileLocation tempDestinationPath)
        {
            long targetSize;
            Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.GetTargetSizeStarted));
            destinationPath.FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ForceRefresh, out targetSize);
            Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.GetTargetSizeFinished));
            CheckForAvailableSpace(_sourceSize, destinationPath, 0, targetSize);

            CopyFile(destinationPath, tempDestinationPath, false, _destinationProfile.IsMultiVolume, true);

            OriginalSize = targetSize;
        }

        /// <summary>
        /// A direct copy writes straight to destinationPath. Otherwise the data goes to the
        /// temporary path and is moved into place afterwards, unless the copy was cancelled.
        /// </summary>
        private void CopyFile(FileLocation destinationPath, FileLocation tempDestinationPath, bool isDirectCopy, bool ensureParentFolderExists, bool destinationPathExists)
        {
            FileLocation fileLocation = isDirectCopy ? destinationPath : tempDestinationPath;

            // Passes the expected size and a sequential-scan directive for the file about to be
            // written.
            fileLocation.FilePath.AddPrepareForCopyHint(_sourceSize, HintDirective.SequentialScan);

            // Disposal ends the reservation. CopyNativePathEx sets RollBack on it when a copy does
            // not complete.
            using (NativePathEx destinationReservation =
                fileLocation.FilePath.ReserveNativePathEx())
            {

                // Raise Event with info about the volume that was Selected.
                if (destinationReservation.IsVolumeSelected)
                {
                    var info = new VolumeSelectedEventArgs() { TargetPath = destinationReservation.DriveQualifiedPath.ConvertFromTempFilePath() };
                    Eventer.Raise(this, VolumeSelected, info);
                }

                // The reservation can yield several paths, and each one gets a full copy of the
                // source.
                foreach (string reservedPath in destinationReservation)
                {
                    CopyNativePathEx(destinationReservation, reservedPath, ensureParentFolderExists);
                }
            }

            // Skipped after cancellation, so a partial temporary file is never moved over the
            // destination.
            if (CancelTokenSource.IsCancellationRequested == false && isDirectCopy == false)
            {
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.MoveFileStarted));
                // .m3u's don't support the DEBI stuff that allows background thread copying
                // so we need just copy it directly.
                if (destinationPath.FilePath.FileExtension.EqualIgnoreCaseAndCulture("m3u"))
                {
                    tempDestinationPath.FilePath.CopyTo(destinationPath.FilePath);

                    tempDestinationPath.FilePath.TryDelete();
                }
                else if (destinationPath.FilePath.PathType == PathType.Share && destinationPathExists == true)
                {
                    // On a share with an existing destination, the old file is replaced in one
                    // step instead of moved over.
                    destinationPath.FilePath.ReplaceWith(tempDestinationPath.FilePath);
                }
                else
                {
                    // Replaces any existing file and writes through. The return value of TryMove
                    // is not checked.
                    tempDestinationPath.FilePath.TryMove(destinationPath.FilePath, MoveFileFlags.MovefileReplaceExisting | MoveFileFlags.MovefileWriteThrough);
                }
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.MoveFileFinished));
            }
        }

        /// <summary>
        /// Parent folders are created on the calling thread before the copy task starts. The copy
        /// then runs on a task that is awaited with the cancel token. RollBack is set on the
        /// reservation unless the task completes.
        /// </summary>
        private void CopyNativePathEx(
            NativePathEx destinationReservation,
            string reservedPath,
            bool ensureParentFolderExists)
        {
            bool rollback = true;

            // Created but not started, so folder creation always happens before any data is
            // written.
            var copyTask = new Task(() =>
            {
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CopyTaskStarted));
                InnerCopyFile(_sourceFileLocation, reservedPath);
            });

            if (ensureParentFolderExists)
            {
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CreateFoldersStarted));
                var destinationParentPath = new FilePath(reservedPath);
                _existenceCache.EnsureExists(destinationParentPath.Parent);
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CreateFoldersFinished));
            }

            try
            {
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CopyTaskCreated));
                copyTask.Start();
                // When the token is cancelled, this wait throws OperationCanceledException without
                // stopping the task itself.
                copyTask.Wait(CancelTokenSource.Token);

                // Reached only when the task finished without throwing and the wait was not
                // cancelled.
                rollback = false;
            }
            catch (OperationCanceledException)
            {                
            }
            catch (AggregateException ex)
            {
                // This is what aggregate exceptions are meant to do with just one async copy.
                if (ex.InnerExceptions.Count > 0)
                {
                    throw ex.InnerExceptions[0];
                }

                throw;
            }
            finally
            {
                if (rollback)
                {
                    destinationReservation.RollBack = true;
                }
            }
        }

        private void OnCopyActionBlocked(object sender, WorkBlockedEventArgs e)
        {
            Eventer.Raise(this, Blocked, e);
        }

        /// <summary>
        /// CopyFileEx receives _copyFileProgress, which drives OnCopyProgress. Two error types are
        /// retried through RetryCopy. Any other exception is swallowed while cancelling or
        /// disposing, and rethrown otherwise.
        /// </summary>
        private void InnerCopyFile(FileLocation sourcePath, string destinationPath, int attempt = 1)
        {
            try
            {
                LogManager.UsageLogger.WriteLogMessageWithId(LogLevel.Debug, LogConstants.LOG_ID_UBER_DEBUG, "Copying file to " + destinationPath);
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CopyStarted));
                Win32FileSystem.CopyFileEx(sourcePath.FilePath.NativePath, destinationPath, true, _copyFileProgress);
                Eventer.Raise(this, InstrumentationNotification, new InstrumentationNotificationEventArgs(CopyInstrumentationNotifications.CopyFinished));
            }
            catch (NoErrorCodeIoException noErrorCodeIoException)
            {
                RetryCopy(noErrorCodeIoException, sourcePath, destinationPath, ref attempt);
            }
            catch (NetworkNameNotAvailableException networkNameNotAvailableException)
            {
                RetryCopy(networkNameNotAvailableException, sourcePath, destinationPath, ref attempt);
            }
            catch (Exception)
            {
                if (!IsCancelOrDispose())
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Allows three attempts in total. Example: attempt 1 fails, so attempt becomes 2, the copy
        /// waits 10 seconds, deletes the partial file and tries again. After the third failure
        /// attempt is 4, and the exception is thrown. When cancelling or disposing, or when Pause
        /// returns false, it returns without retrying or throwing.
        /// </summary>
        private void RetryCopy(Exception ex, FileLocation sourcePath, string destinationPath, ref int attempt)
        {
            if (!IsCancelOrDispose())
            {
                attempt++;
                if (attempt > 3)
                {
                    throw ex;
                }

                if (!TaskThread.Pause(TimeSpan.FromSeconds(10), CancelTokenSource.Token))
                {
                    return;
                }

                IFilePath incompleteFile = new FilePath(destinationPath);
                incompleteFile.TryDelete();
                InnerCopyFile(sourcePath, destinationPath, attempt);
            }
        }

        /// <summary>
        /// Predicate for BlockableAction. It is true only for a DeviceDisconnected
        /// DataTransportException outside cancellation or disposal, and only while the destination
        /// or source path reports suspended access.
        /// </summary>
        private bool IsDeviceFailure(Exception exception)
        {
            if (exception is DataTransportException &&
                IsCancelOrDispose() == false &&
                ((DataTransportException)exception).Status.Message == DataTransportStatus.StatusMessage.DeviceDisconnected)
            {
                return _destination.FilePath.IsAccessSuspended()
                               || _sourceFileLocation.FilePath.IsAccessSuspended();
            }

            return false;
        }

        public override void Cancel(object sender)
        {
            _copyFileProgress.Cancel();
            base.Cancel(sender);
        }

        /// <summary>
        /// The space check uses the source stream's total length with nothing reserved or freed.
        /// Parent folders are always ensured for new files. Example: with the default threshold of
        /// 5,242,880, a 1,000,000-byte file is written straight to its final path. A 6,000,000-byte
        /// file goes through a temporary file and a move.
        /// </summary>
        private void CopyNewFile(FileLocation destinationPath, FileLocation tempDestinationPath)
        {
            CheckForAvailableSpace(
                _sourceFileLocation.StreamBuilder.TotalLength,
                destinationPath,
                reservedSpace: 0,
                freedUpSpace: 0);

            // If source files are less than the SmallFileCopyThreshold, we're better off just copying them directly
            // with File.Copy, rather than the tempfile jiggery pokery that we need for larger files for interruption resume.
            bool isDirectCopy = _sourceSize <= this.SmallFileCopyThreshold;

            CopyFile(destinationPath, tempDestinationPath, isDirectCopy, true, false);
        }

        /// <summary>
        /// Progress is a fraction from 0 to 1. A TotalLength of 0 leaves it at 0 and avoids
        /// dividing by zero. Example: 250 of 1000 gives 0.25.
        /// </summary>
        private void OnCopyProgress(object e, CopyEventArgs args)
        {
            var progress = 0.0;
            if (args.TotalLength > 0)
            {
                progress = (double)args.CurrentPosition / (double)args.TotalLength;
            }
            this.ProgressPercentage = progress;
            _currentPosition = args.CurrentPosition;

            EstimatedTimeToCompletion = args.EstimatedRemainingWriteTime;
        }

        /// <summary>
        /// The destination profile decides whether the temporary name needs the dot form for this
        /// path.
        /// </summary>
        private IFilePath GetTempFilePath(IFilePath filePath)
        {
            var tempFilePath = filePath.ToTempFilePath(_destinationProfile.IsDotTemporaryFileNameRequired(filePath));

            return tempFilePath;
        }
        #endregion
        #region Error Checking Methods

        /// <summary>
        /// The thrown DataTransportException carries DriveOutOfSpace. When raised inside the inner
        /// Copy's try, it is turned into a DriveOutOfSpace status there.
        /// </summary>
        private void CheckForAvailableSpace(long sourceSize, FileLocation destinationPath, long reservedSpace, long freedUpSpace)
        {
            if (CommandHelper.IsSpaceAvailable(sourceSize, destinationPath, reservedSpace, freedUpSpace) == false)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_NOSPACE_ERROR);
                throw new DataTransportException(
                    new DataTransportStatus(DataTransportStatus.StatusMessage.DriveOutOfSpace),
                    new IOException(
                        "There is not enough available space to continue copying. The reserved space would be overridden."));
            }
        }

        /// <summary>
        /// True once disposal has been requested or the cancel token is set. It is used to tell
        /// expected shutdown failures from real ones.
        /// </summary>
        private bool IsCancelOrDispose()
        {
            return IsDisposeRequested || CancelTokenSource.IsCancellationRequested;
        }
        #endregion
        #region Dispose Pattern

        /// <summary>
        /// Cancels first so a running copy stops before the source and destination it uses are
        /// disposed. The progress handler is unsubscribed. The source is disposed only if it
        /// implements IDisposable, while the destination is always disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CancelTokenSource.Cancel();
                _copyFileProgress.CopyProgress -= OnCopyProgress;

                var sourceDisposable = _source as IDisposable;
                if (sourceDisposable != null)
                {
                    sourceDisposable.Dispose();
                }

                _destination.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
