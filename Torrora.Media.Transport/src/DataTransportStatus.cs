using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Transport
{
    public class DataTransportStatus : IDataTransportStatus
    {
        public enum StatusMessage
        {
            Ok,
            CleanupOk,
            AttemptCopy,
            CompletedCopy,
            DeviceDisconnected,
            SourceUnavailable,
            DestinationUnavailable,
            FileAlreadyExists,
            FileMissingWarning,
            DirectoryMissingWarning,
            PathExceedsMaxLength,
            DriveOutOfSpace,
            SystemIoError,
            InitializingSync,
            TransferCancelled,
            None,
            ThumbsOk,
            FileDeleteOk,
            InitializingFileDeletion,
            InitializingThumbCopy,
            InitializingCleanup,
            InitializingFolderCreation,
            RestoreTracks,
            FileDeleteFailed,
            CompletedPlaylistDelete,
            CompletedTrackDelete,
            CompletedCleanup,
            CompletedPlaylistCopy,
            CompletedOther,
            CompletedUpdates,
            CompletedMove,
            CompletedFileCopy,
            CompletedTrackCopy,
            CompletedThumbs,
            TransformError,
            UnauthorizedAccessException,
            MaximumFileSizeExceeded,
            MoveFailed,
            FileInUse,
            InvalidCharacterInPath,
            // Names the command runner and the sync engine (Torrora.Media.CommandRunner, Torrora.Media.Sync) use: aliases where they
            // mean a status above, new values otherwise.
            Success = Ok,
            // Names the media feature module (CalneVio.Media) uses.
            AccessDenied = UnauthorizedAccessException, FileMissing = FileMissingWarning,
            DeleteComplete = FileDeleteOk,
            CleanupComplete = CleanupOk,
            Cancel = TransferCancelled,
            CopyCanceled = TransferCancelled,
            SyncCancelled = TransferCancelled,
            CopyInsufficientSpace = DriveOutOfSpace,
            FileSpaceFull = DriveOutOfSpace,
            RemovableDestinationUnavailable = InvalidCharacterInPath + 1,
            Unset,
            NotYetComplete,
            CleanupCompleted,
            PrepCompleted,
            SyncNewFilesCompleted,
            SyncExistingFilesCompleted,
            FinishCompleted,
            ProcessingNonCopyCommand,
            ActionAttemptedOnIncompatibleType,
            CopyDestinationError,
            DeleteServiceProviderNotFound,
            StorageLimitExceededError,
            StoragePathUsedByPlayerError,
            MetadataFilenameExceedsAllowedLength,
            UnTransferredFilesDeviceFull,
            UnTransferredFilesMetadataFilenameExceedsAllowedLength,
            SourceIOError,
            AlbumArtImport,
            CommandConfirmedDuplicateOnDevice,
            Device,
            FailedDeviceIOError,
            FatalError,
            IOTransport,
            SomeDataCopyFailed,
            WriteFailure,
            // Names the Documents feature (CalneVio.Documents) uses. A delete of a file that is gone reports
            // FileMissingWarning, of a folder that is gone DirectoryMissingWarning (CommandHelper).
            UnknownMessage = Unset,
            OperationCancelled = TransferCancelled,
            UnallowableRenameCharacterError = InvalidCharacterInPath,
            ExceedsMaxPathLimit = PathExceedsMaxLength,
            FileInUseError = FileInUse,
            AccessDeniedError = UnauthorizedAccessException,
            SourceFileMissing = FileMissingWarning,
            TargetFileMissing = DirectoryMissingWarning,
            FILE_IN_USE = FileInUse,
            FILE_MISSING = FileMissingWarning,
            MAX_PATH_LIMIT_EXCEEDED = PathExceedsMaxLength,
            SOURCE_UNAVAILABLE = SourceUnavailable,
            TRANSFORM_ERROR = TransformError,
            MOVE_FAILED = MoveFailed,
            ACCESS_DENIED = UnauthorizedAccessException
        }

        private Exception _executionException;
        private StatusMessage _message;

        public DataTransportStatus(StatusMessage message, Exception executionException)
        {
            _message = message;
            _executionException = executionException;
        }

        public DataTransportStatus(StatusMessage message)
            : this(message, null)
        {
        }

        /// <summary>An Ok status (the media sync engine's thumbnail commands end with one).</summary>
        public DataTransportStatus()
            : this(StatusMessage.Ok)
        {
        }

        /// <summary>
        /// Exception encountered while executing the command.
        /// </summary>
        public Exception ExecutionException
        {
            get { return _executionException; }
            set { _executionException = value; }
        }

        public StatusMessage Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>Whether the transfer was cancelled (the media sync engine's work items).</summary>
        public bool IsStatusCancelled
        {
            get { return Message == StatusMessage.TransferCancelled; }
        }

        /// <summary>
        /// Convenience method to get an IDataTransportStatus check for an ok status outside of the DataCommand class.
        /// (ie, not as an if-then check after DataCommandStatus.Execute())
        /// </summary>
        /// <returns>Whether or not Message is a status we treat as execute commands that we received as "OK".</returns>
        public bool IsStatusOk()
        {
            // Counts a skipped identical file, a completed delete and a completed cleanup as
            // success along with Ok; every other status, TransferCancelled included, is not OK.
            return Message == StatusMessage.Ok || Message == StatusMessage.FileAlreadyExists
                   || Message == StatusMessage.FileDeleteOk || Message == StatusMessage.CleanupOk;
        }

        /// <summary>
        /// Considering a media source, retrieves the proper DataTransportStatus.StatusMessage to to describe why the device was disconnected.
        /// </summary>
        /// <param name="mediaSource">Where is the media located on the disconnected device.</param>
        /// <returns>DataTransportStatus.StatusMessage.None if we could not construct device disconnect status from the given media source.</returns>
        public static DataTransportStatus.StatusMessage GetDeviceDisconnectStatus(MediaSource mediaSource)
        {
            DataTransportStatus.StatusMessage statusMessage = DataTransportStatus.StatusMessage.None;

            // Media on an Other source means the destination went away; media on a Playbook source
            // means the source went away. Any other source gives None.
            if (mediaSource == MediaSource.OtherPrimary || mediaSource == MediaSource.OtherSecondary
                || mediaSource == MediaSource.OtherUser)
                statusMessage = DataTransportStatus.StatusMessage.DestinationUnavailable;
            else if (mediaSource == MediaSource.PlaybookPrimary || mediaSource == MediaSource.PlaybookSecondary)
                statusMessage = DataTransportStatus.StatusMessage.SourceUnavailable;

            return statusMessage;
        }
    }
}
