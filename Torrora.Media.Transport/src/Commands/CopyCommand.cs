using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using System.Collections.Generic;
using System.Security;
using Torrora.Common.Utilities;
using Torrora.Media.Transport.ConnectionCommands;

namespace Torrora.Media.Transport.Commands
{
    /// <summary>
    /// Copies one source stream to one destination file through a temporary file, then renames it
    /// into place, so an interrupted copy never leaves a partial file under the final name.
    /// </summary>
    public class CopyCommand : DataCommand, ICopyCommand
    {
        #region Member Variables
        /// <summary>
        /// Static, so all copy commands in the process run one at a time, whichever connection
        /// manager they use.
        /// </summary>
        private static readonly object __usbTransactionLock = new object();

        // Constant value representing 5MB. This is the minimum amount of space allowed to be used during the copy command.
        private const int MinimumDriveSpace = 5000000;

        /// <summary>
        /// Set by CancelCopy from another thread while Copy runs; checked before renaming the temp
        /// file and again at the end to report TransferCancelled.
        /// </summary>
        private bool _isCancelled;

        protected DataTransportConnectionManager _dataTransportConnectionManager;

        protected readonly DataTransport.CopyCommandPolicy _policy;

        protected readonly StreamLocation _source;
        protected readonly FileLocation _destination;
        protected long _reservedSpace;

        private readonly IDestinationProfile _destinationProfile;
        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Copy File Command
        /// </summary>
        /// <param name="source">Source file.</param>
        /// <param name="destination">Full path to the destination.</param>
        /// <param name="mediaItemId">Identifier of the MediaItem who owns the file.</param>
        /// <param name="connectionManager">The current data transport connection manager.</param>
        public CopyCommand(StreamLocation source, FileLocation destination, IMediaRef mediaItemId, 
            DataTransportConnectionManager connectionManager)
            : this(source, destination, mediaItemId, connectionManager, 0, 
                   DataTransport.CopyCommandPolicy.NonCritical)
        {
        }

        /// <summary>
        /// Copy File Command
        /// </summary>
        /// <param name="source">Source file.</param>
        /// <param name="destination">Full path to the destination.</param>
        /// <param name="mediaItemId">Identifier of the MediaItem who owns the file.</param>
        /// <param name="connectionManager">The current data transport connection manager.</param>
        /// <param name="copyType">The file copy type.</param>
        public CopyCommand(StreamLocation source, FileLocation destination, IMediaRef mediaItemId,
                          DataTransportConnectionManager connectionManager, CopyEventArgs.CopyType copyType)
            : this(source, destination, mediaItemId, connectionManager, 0,
                   DataTransport.CopyCommandPolicy.NonCritical)
        {
                // Assigned after the chained constructor runs, so it overrides whatever that
                // constructor left in place.
                ProgressType = copyType;
        }

        /// <summary>
        /// CopyFile command constructor with progress type
        /// </summary>
        /// <param name="source">Source file.</param>
        /// <param name="destination">Full path to the destination.</param>
        /// <param name="mediaItemId">Identifier of the MediaItem who owns the file.</param>
        /// <param name="connectionManager">The current data transport connection manager.</param>
        /// <param name="reservedSpace">The amount of space in bytes to be preserved on the destination if
        /// enough space to copy the file currently exists.</param>
        /// <param name="policy">The policy to use when handling file copy errors.</param>
        /// <param name="copyType">The file copy type.</param>
        public CopyCommand(StreamLocation source, FileLocation destination, IMediaRef mediaItemId,
                          DataTransportConnectionManager connectionManager, long reservedSpace,
                          DataTransport.CopyCommandPolicy policy, CopyEventArgs.CopyType copyType)
            : this(source, destination, mediaItemId, connectionManager, reservedSpace,
                   policy)
        {
                ProgressType = copyType;
        }

        /// <summary>
        /// CopyFile command constructor with no progress type
        /// </summary>
        /// <param name="source">Source file.</param>
        /// <param name="destination">Full path to the destination.</param>
        /// <param name="mediaItemId">Identifier of the MediaItem who owns the file.</param>
        /// <param name="connectionManager">The current data transport connection manager.</param>
        /// <param name="reservedSpace">The amount of space in bytes to be preserved on the destination if
        /// enough space to copy the file currently exists.</param>
        /// <param name="policy">The policy to use when handling file copy errors.</param>
        public CopyCommand(StreamLocation source, FileLocation destination, IMediaRef mediaItemId,
                          DataTransportConnectionManager connectionManager, long reservedSpace,
                          DataTransport.CopyCommandPolicy policy)
            : base(mediaItemId, connectionManager)
        {
            _source = source;
            _destination = destination;
            _reservedSpace = reservedSpace;
            _policy = policy;
            _dataTransportConnectionManager = connectionManager;
            _destinationProfile = new DefaultDestinationProfile();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The progress event type.
        /// </summary>
        public CopyEventArgs.CopyType ProgressType { get; set; }

        /// <inheritdoc />
        public int ProgressTicks { get; set; }

        /// <inheritdoc />
        public int TransformTicks { get; set; }

        /// <inheritdoc />
        public override ILocation LocationA
        {
            get { return _source; }
        }

        /// <inheritdoc />
        public override ILocation LocationB
        {
            get { return _destination; }
        }

        /// <inheritdoc />
        public long ReservedSpace
        {
            get { return _reservedSpace; }
        }

        /// <inheritdoc />
        public DataTransport.CopyCommandPolicy Policy
        {
            get { return _policy; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Cancels current media transform and file copy
        /// </summary>
        /// <param name="status">Media transforming status to be cancelled.</param>
        public void Cancel(MediaTransformingStatus status)
        {
            // Only a source that is still transforming needs its transform stopped; the stream
            // copy is cancelled separately below.
            if (_source.IsTransforming)
            {
                _source.CancelTransform(status);
            }

            if (_dataTransportConnectionManager.CommandHelper != null)
            {
                CancelCopy();
            }
        }

        /// <summary>
        ///   Executes DataCommand.
        /// </summary>
        /// <returns>DataTransportStatus instance.</returns>
        public override DataTransportStatus Execute()
        {
            return Copy(_source, _destination, _reservedSpace, _policy, false);
        }

        /// <summary>
        /// Cancels the current file copy.
        /// </summary>
        public void CancelCopy()
        {
            _isCancelled = true;

            // Only signals the copier; the Copy method still finishes its current step and then
            // finds the flag.
            if (CommandHelper.StreamCopier != null)
            {
                CommandHelper.StreamCopier.Cancel();
            }
        }

        /// <summary>
        /// Copies a file from one location to another.
        /// </summary>
        /// <param name="sourceStreamLocation">Source file information.</param>
        /// <param name="destinationPath">Destination file information.</param>
        /// <param name="reservedSpace">The amount of space in bytes to be preserved on the destination if
        /// enough space to copy the file currently exists.</param>
        /// <param name="policy">How to behave when source file can't be found.</param>
        /// <param name="isOnDeviceCopy">Whether it's a on-device copy.</param>
        /// <returns></returns>
        protected DataTransportStatus Copy(StreamLocation sourceStreamLocation, FileLocation destinationPath,
                                           long reservedSpace, DataTransport.CopyCommandPolicy policy, bool isOnDeviceCopy)
        {
            try
            {
                // The temp name is built from the destination name, which can push the path past
                // the limit; that case comes back as PathExceedsMaxLength instead of throwing.
                IFilePath tempFilePath = GetTempFilePath(destinationPath.FilePath);
                var tempDestinationPath = new FileLocation(tempFilePath);
                return Copy(sourceStreamLocation, destinationPath, tempDestinationPath, reservedSpace, policy, isOnDeviceCopy);
            }
            catch (PathTooLongException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_PATHTOOLONG_ERROR, new[] { ("Transfer Warning: " + destinationPath.FriendlyName + " will exceed max path.") });
                return new DataTransportStatus(DataTransportStatus.StatusMessage.PathExceedsMaxLength);
            }
        }

        private DataTransportStatus Copy(StreamLocation sourceStreamLocation, FileLocation destinationPath,
                                         FileLocation tempDestinationPath, long reservedSpace, DataTransport.CopyCommandPolicy policy, bool isOnDeviceCopy)
        {
            DataTransportStatus.StatusMessage statusMessage = DataTransportStatus.StatusMessage.Ok;
            // The whole check-copy-rename sequence runs under the static lock, so two commands
            // can't race on the same temp file or on the free space figure.
            lock (__usbTransactionLock)
            {
                try
                {
                    // Clears any cancel left over from an earlier command, because the copier and
                    // the flag are reused.
                    ResetCancel();

                    // Check if either the source is null or doesn't exist
                    if (sourceStreamLocation.StreamBuilder.HasSizeError)
                    {
                        // Raised here so the FileNotFoundException handler below applies the
                        // source-missing policy.
                        throw new FileNotFoundException(sourceStreamLocation.FriendlyName);
                    }
                    var transformingStatus = sourceStreamLocation.TransformMedia();
                    switch (transformingStatus)
                    {
                        case MediaTransformingStatus.Cancelled:
                            return new DataTransportStatus(DataTransportStatus.StatusMessage.TransferCancelled);
                        case MediaTransformingStatus.DeviceRemoved:
                            throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected), new FileNotFoundException());
                    }
                    // Get size of file being copied
                    // Get MaxFileSize for target
                    var maxFileSize = destinationPath.FilePath.Volume.GetDriveSpace().MaxFileSize;
                    // Checked before any space check or write, so an oversize file returns a
                    // status without touching the destination.
                    if (sourceStreamLocation.StreamBuilder.TotalLength > maxFileSize)
                    {
                        return new DataTransportStatus(DataTransportStatus.StatusMessage.MaximumFileSizeExceeded);
                    }

                    // Perform actual file copy
                    if (!destinationPath.FilePath.Exists)
                    {
                        // No file exists yet to be replaced, so freed-up space is 0.
                        CheckForAvailableSpace(sourceStreamLocation.StreamBuilder.TotalLength, destinationPath, reservedSpace, 0);

                        destinationPath.FilePath.Parent.EnsureExists();

                        if (isOnDeviceCopy)
                        {
                            // Fire off a notify for the copy before.
                            var copyState = new CopyEventArgs
                                {
                                    CopyState = CopyEventArgs.CopyType.OnDeviceCopy,
                                    FilePath = sourceStreamLocation.FilePath.OriginalPath,
                                    TotalLength = sourceStreamLocation.StreamBuilder.TotalLength
                                };
                            CommandHelper.OnCopyProgress(this, copyState);
                            // An on-device copy goes straight to the final path with overwrite on;
                            // the temp file is never created on this path.
                            sourceStreamLocation.FilePath.CopyTo(destinationPath.FilePath, true);
                        }
                        else
                        {
                            using (var fileWriter = tempDestinationPath.GetOutputStream())
                            {
                                using (var streamBuilder = sourceStreamLocation.StreamBuilder)
                                {
                                    streamBuilder.StreamBuilderCopyProgress += CommandHelper.OnCopyProgress;
                                    CommandHelper.StreamCopier.Copy(streamBuilder, fileWriter);
                                    fileWriter.Flush();
                                    fileWriter.Close();
                                    streamBuilder.StreamBuilderCopyProgress -= CommandHelper.OnCopyProgress;
                                }
                            }
                        }

                        //Ensure that the file copy wasn't cancelled before moving the file temporary file to its final name.
                        if (!_isCancelled)
                        {
                            // Attributes are set only on this new-file path; the overwrite path
                            // below leaves them as they are.
                            tempDestinationPath.FilePath.TryMove(destinationPath.FilePath);
                            destinationPath.SetFileAttributes();
                        }
                    }
                    else
                    {
                        // Copy it anyways if the files differ.
                        if (!sourceStreamLocation.IsIdentical(destinationPath))
                        {
                            // Get the file size of the complete destination file.  A partial file could exist from another copy command
                            // run on a different thread.  The partial file would obviously different in size than the destination.
                            long fileSizeInBytes;
                            // A size read fresh from the device counts as space that deleting the
                            // old file will free, e.g. a 4 MB old file for a 10 MB new one needs 6
                            // MB more. If the read fails the value stays 0 and the check is
                            // stricter.
                            destinationPath.FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.FromHardware, out fileSizeInBytes);

                            // Perform the available space check only when files don't exist or sizes differ
                            CheckForAvailableSpace(sourceStreamLocation.StreamBuilder.TotalLength, destinationPath, reservedSpace, fileSizeInBytes);

                            // The old file is deleted before the copy, so a copy that fails or is
                            // cancelled leaves no file at this path.
                            destinationPath.FilePath.Delete();

                            using (var fileWriter = tempDestinationPath.GetOutputStream())
                            {
                                using (var streamBuilder = sourceStreamLocation.StreamBuilder)
                                {
                                    streamBuilder.StreamBuilderCopyProgress += CommandHelper.OnCopyProgress;
                                    CommandHelper.StreamCopier.Copy(streamBuilder, fileWriter);
                                    fileWriter.Flush();
                                    fileWriter.Close();
                                    streamBuilder.StreamBuilderCopyProgress -= CommandHelper.OnCopyProgress;
                                }
                            }
                            //Ensure that the file copy wasn't cancelled before moving the file temporary file to its final name.
                            if (!_isCancelled)
                            {
                                tempDestinationPath.FilePath.TryMove(destinationPath.FilePath);
                            }

                        }
                        else
                        {
                            // Files that match are skipped; IsStatusOk treats this status as
                            // success.
                            statusMessage = DataTransportStatus.StatusMessage.FileAlreadyExists;
                        }
                    }

                    // Update last modified time, since the generic Copy() method doesn't update last modified time.
                    if (_destinationProfile.IsUpdateLastModifiedTimeRequired(destinationPath.FilePath)
                        && sourceStreamLocation.FilePath != null)
                    {
                        if (destinationPath.FilePath.Exists)
                        {
                            // Runs for new, replaced and skipped files alike, as long as the
                            // destination exists after the copy.
                            SetLastModifiedTime(sourceStreamLocation.FilePath, destinationPath);
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    // Called first, so a missing destination is handled before the source is
                    // blamed.
                    CommandHelper.VerifyLocationIsValid(destinationPath, ex);

                    if (sourceStreamLocation.FilePath != null)
                    {
                        // The source counts as missing when the message names it or its volume is
                        // no longer ready; otherwise the status stays Ok.
                        if (ex.Message.Contains(sourceStreamLocation.FriendlyName) || !sourceStreamLocation.FilePath.Volume.IsReady())
                        {
                            CommandHelper.Delete(tempDestinationPath);
                            switch (policy)
                            {
                                case DataTransport.CopyCommandPolicy.NonCritical:
                                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR, new[] { "Transfer Warning: " + sourceStreamLocation.FilePath + " not found." });
                                    statusMessage = DataTransportStatus.StatusMessage.FileMissingWarning;
                                    break;
                                case DataTransport.CopyCommandPolicy.Critical:
                                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR, new[] { "Transfer Error: " + sourceStreamLocation.FilePath + " not found." });
                                    throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.SourceUnavailable), ex);
                                default:
                                    statusMessage = DataTransportStatus.StatusMessage.FileMissingWarning;
                                    break;
                            }
                        }
                    }
                }
                catch (DirectoryNotFoundException ex)
                {
                    CommandHelper.VerifyLocationIsValid(destinationPath, ex);

                    // Unlike the FileNotFound branch, this leaves the temp file in place and
                    // ignores the policy.
                    if (ex.Message.IndexOf(sourceStreamLocation.FriendlyName) > -1 || !sourceStreamLocation.FilePath.Volume.IsReady())
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR, new[] { "Transfer Warning: " + sourceStreamLocation.FilePath + " not found." });

                        statusMessage = DataTransportStatus.StatusMessage.FileMissingWarning;
                    }
                }
                catch (FileTransformException ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNSUPPORTED_IMAGE_FORMAT);
                    statusMessage = DataTransportStatus.StatusMessage.TransformError;
                }
                catch (DriveNotReadyException ex)
                {
                    // A drive that isn't ready stops the sync as a disconnect instead of returning
                    // a per-file status.
                    throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected), ex);
                }
                catch (UnauthorizedAccessException)
                {
                    CommandHelper.Delete(tempDestinationPath);
                    statusMessage = DataTransportStatus.StatusMessage.UnauthorizedAccessException;
                }
                catch (FileInUseException)
                {
                    CommandHelper.Delete(tempDestinationPath);
                    statusMessage = DataTransportStatus.StatusMessage.FileInUse;
                }
                catch (IOException ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_SYSTEM_IO_ERROR);
                    
                    long freeDiskSpace;
                    try
                    {
                        // The cached free-space figure is enough here; failing to read it means
                        // the destination or device is gone.
                        freeDiskSpace = destinationPath.FilePath.Volume.GetDriveSpace(DriveRefreshPolicy.FromCache).FreeBytes;
                    }
                    catch (Win32Exception)
                    {
                        throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DestinationUnavailable), ex);
                    }
                    catch (DriveNotReadyException driveNotReadyEx)
                    {
                        throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected), driveNotReadyEx);
                    }
                    
                    // This is a workaround for INT-608.  I haven't been able to reproduce on neither device or file system and attempts to guard against it in FileStream
                    //  hasn't worked out.  We don't want to throw a reserved space exception if we are cluttering it sometimes so lets just make sure we have 5MB free.
                    if (freeDiskSpace < MinimumDriveSpace)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_NOSPACE_ERROR);
                        throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DriveOutOfSpace), ex);
                    }

                    // Check to see if this was a write to the destination
                    if (ex.Message.Contains(destinationPath.FilePath.OriginalPath) || ex.Message.Contains("Stream write failed"))
                    {
                        // If we fail to write to file, which passed the identity check, it means the target is gone
                        // so throw the exception.
                        throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DestinationUnavailable), ex);
                    }

                    // Assume remove device if the copy command failed before any write attempts to the destination
                    CommandHelper.Delete(tempDestinationPath);
                    // The temp file is deleted first; after that only NonCritical turns this
                    // into a per-file status, and every other policy stops the sync.
                    switch (policy)
                    { 
                        case DataTransport.CopyCommandPolicy.NonCritical:
                            statusMessage = DataTransportStatus.StatusMessage.SourceUnavailable;
                            break;
                        default:
                            throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), ex);
                    }
                }
                catch (DataTransportException ex)
                {
                    // Any exceptions from streams are changed to copy exceptions with drive full messages.	
                    if (ex.Status.Message == DataTransportStatus.StatusMessage.DriveOutOfSpace)
                    {
                        statusMessage = DataTransportStatus.StatusMessage.DriveOutOfSpace;
                    }
                    else
                    {
                        throw;
                    }
                }

                // Check if the file copy wasn't cancelled before being set to the correct final destination value.
                if (_isCancelled)
                {
                    // Runs after every handled outcome, so a cancel always wins over the status
                    // set earlier and removes the temp file.
                    tempDestinationPath.FilePath.TryDelete();
                    statusMessage = DataTransportStatus.StatusMessage.TransferCancelled;
                }

                return new DataTransportStatus(statusMessage);
            }
        }

        /// <summary>
        /// Builds "name.ext.$$" next to the destination, or ".name.ext.$$" where the profile asks
        /// for a dot prefix.
        /// </summary>
        private IFilePath GetTempFilePath(IFilePath filePath)
        {
            // Build temp file name
            var builder = new StringBuilder(filePath.FileName).Append(".$$");

            // Set the file path for download only. 
            if (_destinationProfile.IsDotTemporaryFileNameRequired(filePath))
            {
                builder.Insert(0, ".");
            }

            return filePath.Parent.Combine<IFilePath>(builder.ToString());
        }

        private void ResetCancel()
        {
            CommandHelper.StreamCopier.ClearCancel();
            _isCancelled = false;
        }

        /// <summary>
        /// freedUpSpace is the size of the file this copy will replace; it is 0 when there is none.
        /// </summary>
        private void CheckForAvailableSpace(long sourceSize, FileLocation destinationPath, long reservedSpace, long freedUpSpace)
        {
            // Get MaxFileSize for target
            if (!CommandHelper.IsSpaceAvailable(sourceSize, destinationPath, reservedSpace, freedUpSpace))
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_NOSPACE_ERROR);
                throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DriveOutOfSpace), new IOException("There is not enough available space to continue copying. The reserved space would be overridden."));
            }
        }

        private static void SetLastModifiedTime(IFilePath sourcePath, FileLocation destinationLocation)
        {
            try
            {
                var sourceFileCreationTime = sourcePath.FileSystemInfo.LastWriteTimeUtc;
                // Shifts the time back one hour whenever the computer is on daylight saving time
                // now, whatever the season of the file's own timestamp.
                if (DateTime.Now.IsDaylightSavingTime())
                {
                    sourceFileCreationTime = sourceFileCreationTime.AddHours(-1);
                }

                // Rebuilds the time to whole seconds, e.g. 10:15:42.734 becomes 10:15:42, so the
                // value is the same on file systems with coarser timestamps.
                destinationLocation.FilePath.TrySetLastWriteTimeUtc(new DateTime(sourceFileCreationTime.Year,
                                                                 sourceFileCreationTime.Month,
                                                                 sourceFileCreationTime.Day,
                                                                 sourceFileCreationTime.Hour,
                                                                 sourceFileCreationTime.Minute,
                                                                 sourceFileCreationTime.Second,
                                                                 DateTimeKind.Utc));
            }
            catch (PathTooLongException)
            {
                // ignore path too long exception
            }
        }

        /// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The command owns both locations and disposes of them with itself.
				_source.Dispose();
                ((DisposableBase)_destination).Dispose();
			}
			
            base.Dispose(disposing);
		}

        #endregion
    }
}
