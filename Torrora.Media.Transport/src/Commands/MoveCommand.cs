/*
 * Moves one file from a source location to a destination and turns the outcome into a
 * DataTransportStatus instead of letting common filesystem exceptions escape. Execute calls Move
 * with the locations and folder-cleanup flag captured by the constructor, and LocationA and
 * LocationB expose those same two locations as source and destination. Move checks the file
 * against the destination volume's size limit, creates the destination folder, moves with
 * replacement, then optionally removes the emptied source folder.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Transport.Commands
{
    public class MoveCommand : DataCommand
    {
        private readonly FileLocation _destination;
        private readonly FileLocation _source;
        /// <summary>
        /// When true, Move tries afterwards to delete the folder that held the source file, asking
        /// TryDelete to act only if that folder is empty and deletable.
        /// </summary>
        private readonly bool _deleteSourceFolderIfEmpty;

        public MoveCommand(FileLocation source, FileLocation destination, IMediaRef mediaItemId,
            DataTransportConnectionManager connectionManager, bool deleteSourceFolderIfEmpty)
            : base(mediaItemId, connectionManager)
        {
            _source = source;
            _destination = destination;
            _deleteSourceFolderIfEmpty = deleteSourceFolderIfEmpty;
        }

        public override DataTransportStatus Execute()
        {
            return Move(_source, _destination, _deleteSourceFolderIfEmpty);
        }

        public override ILocation LocationA
        {
            get { return _source; }
        }

        public override ILocation LocationB
        {
            get { return _destination; }
        }

        public DataTransportStatus Move(FileLocation sourcePath, FileLocation destinationPath, bool deleteFolderIfEmpty)
        {
            // Stays Ok unless a catch below replaces it; the size check returns its own status
            // directly instead.
            var transportMessage = DataTransportStatus.StatusMessage.Ok;

            try
            {
                // Drive data is refreshed from the volume rather than taken from a cache, and the
                // limit is the destination volume's, for example a source of length 5000 against a
                // MaxFileSize of 4000 returns MaximumFileSizeExceeded.
                var maxFileSize = destinationPath.FilePath.Volume.GetDriveSpace(DriveRefreshPolicy.RefreshFromVolume).MaxFileSize;
                if (sourcePath.StreamBuilder.TotalLength > maxFileSize)
                {
                    return new DataTransportStatus(DataTransportStatus.StatusMessage.MaximumFileSizeExceeded);
                }

                // Runs only after the size check passes, so an oversized file leaves no new
                // folders behind, and the move then has a parent folder to land in.
                destinationPath.FilePath.Parent.EnsureExists();
                // An existing file at the destination is replaced rather than making the move
                // fail.
                sourcePath.FilePath.Move(destinationPath.FilePath, MoveFileFlags.ReplaceExisting);

                // If TryDelete returns false the failure is only logged and the result stays Ok,
                // since the file itself was moved.
                if (deleteFolderIfEmpty && !sourcePath.FilePath.Parent.TryDelete(FolderDeleteOptions.OnlyIfEmptyAndDeletable))
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_SYSTEM_IO_ERROR, string.Format("Failed to removed folder: {0}", sourcePath.FilePath.Parent.OriginalPath));
                }
            }
            catch (FileNotFoundException ex)
            {
                // Reported as the FileMissingWarning warning rather than a failure; this catch and
                // the DirectoryNotFoundException one must stay ahead of the IOException catch
                // because both types derive from IOException.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR, string.Format("Transfer Warning: FileNotFoundException thrown while moving {0}", sourcePath.FilePath.OriginalPath));
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR);

                transportMessage = DataTransportStatus.StatusMessage.FileMissingWarning;
            }
            catch (DirectoryNotFoundException ex)
            {
                // The destination is checked first so a missing destination is handled there. The
                // source is then reported missing only when the exception message names the source
                // path; otherwise the move is reported as failed.
                CommandHelper.VerifyLocationIsValid(destinationPath, ex);

                // The match is a plain case-sensitive substring search on the path's string form,
                // so a message quoting the source in another casing falls to MoveFailed.
                if (ex.Message.IndexOf(sourcePath.FilePath.ToString()) > -1)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_MISSING_ERROR, "Transfer Warning: " + sourcePath + " not found.");
                    transportMessage = DataTransportStatus.StatusMessage.FileMissingWarning;
                }
                else
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_ERROR);
                    transportMessage = DataTransportStatus.StatusMessage.MoveFailed;
                }
            }
            catch (FileInUseException ex)
            {
                // Each remaining catch writes a warning line and then the full exception under the
                // same log id, and maps its exception type to exactly one status.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_ERROR, string.Format("Transfer Warning: FileInUseException thrown while moving {0}", sourcePath.FilePath.OriginalPath));
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_ERROR);

                transportMessage = DataTransportStatus.StatusMessage.FileInUse;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_ERROR, string.Format("Transfer Warning: UnauthorizedAccessException thrown while moving {0}", sourcePath.FilePath.OriginalPath));
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_ERROR);

                transportMessage = DataTransportStatus.StatusMessage.UnauthorizedAccessException;
            }
            catch (InvalidCharacterInPathException ex)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_ERROR, string.Format("Transfer Warning: InvalidCharacterInPathException thrown while moving {0}", sourcePath.FilePath.OriginalPath));
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_ERROR);

                transportMessage = DataTransportStatus.StatusMessage.InvalidCharacterInPath;
            }
            catch (IOException ex)
            {
                // Catches any IOException not matched by an earlier catch and maps it to
                // MoveFailed; exceptions of other types are not caught and reach the caller.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY_ERROR, string.Format("Transfer Warning: IOException thrown while moving {0}", sourcePath.FilePath.OriginalPath));
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_ERROR);

                transportMessage = DataTransportStatus.StatusMessage.MoveFailed;
            }

            // Reached after a successful move or any handled exception; only the size check
            // returns earlier.
            return new DataTransportStatus(transportMessage);
        }
    }
}
