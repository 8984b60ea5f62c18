/*
 * Shared file operations for the transport commands: deleting a file or folder, deleting by
 * wildcard, opening or truncating a file, deciding whether a copy failure means the device went
 * away, and tracking free space on the destination volume. Failures come back either as a
 * DataTransportStatus holding a message and exception, or as a thrown DataTransportException
 * wrapping a status. The space check keeps a cached free-byte count plus a running total of bytes
 * copied since that count was read, so most calls skip the drive query; ResetSpaceInfoCache forces
 * the next call to re-read it.
 */
using System;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Transport.Commands
{
    using System.IO;

    public class CommandHelper
    {
        /// <summary>
        /// Static, so every instance shares it; each new CommandHelper replaces it with a copier
        /// over a fresh 6 MB buffer.
        /// </summary>
        internal static StreamCopier StreamCopier { get; private set; }

        /// <summary>
        /// Cached free bytes of _lastDriveCheckedForDiskSpace; -1 means unknown and forces a drive
        /// query. It is 0 until ResetSpaceInfoCache runs.
        /// </summary>
        private long FreeSpace { get; set; }
        /// <summary>
        /// Bytes charged against FreeSpace since it was read; freed space is subtracted from it.
        /// </summary>
        private long AllStuffCopiedSinceLastDiskCheck { get; set; }
        private IFileVolume _lastDriveCheckedForDiskSpace = null;

        public event EventHandler<CopyEventArgs> CopyProgress;

        public CommandHelper()
        {
            // A 6MB copy buffer.
            StreamCopier = new StreamCopier(new byte[1024 * 1024 * 6]);
        }

        public void ResetSpaceInfoCache()
        {
            AllStuffCopiedSinceLastDiskCheck = 0;
            FreeSpace = -1;
        }

        internal void OnCopyProgress(object e, CopyEventArgs args)
        {
            Eventer.Raise<CopyEventArgs, CopyEventArgs>(this, CopyProgress, args);
        }

        /// <summary>
        /// Deletes a FileLocation's file or a FolderLocation's folder with all its contents; any
        /// other ILocation is left alone and still reports FileDeleteOk. The caught failures are
        /// returned, not thrown, as a status whose exception carries only the item's FriendlyName.
        /// </summary>
        internal DataTransportStatus Delete(ILocation item)
        {
            var status = new DataTransportStatus(DataTransportStatus.StatusMessage.FileDeleteOk);
            try
            {
                if (item is FileLocation)
                {
                    var fileLocation = (FileLocation)item;
                    fileLocation.FilePath.Delete();
                }
                if (item is FolderLocation)
                {
                    var folderLocation = (FolderLocation)item;
                    folderLocation.Location.Delete(FolderDeleteOptions.AllFilesAndFolders);
                }
            }
            catch (UnauthorizedAccessException)
            {
                status.Message = DataTransportStatus.StatusMessage.UnauthorizedAccessException;
                status.ExecutionException = new UnauthorizedAccessException(item.FriendlyName);
            }
            catch (FileInUseException)
            {
                status.Message = DataTransportStatus.StatusMessage.FileInUse;
                status.ExecutionException = new FileInUseException(item.FriendlyName);
            }
            catch (FileNotFoundException)
            {
                status.Message = DataTransportStatus.StatusMessage.FileMissingWarning;
                status.ExecutionException = new FileNotFoundException(item.FriendlyName);
            }
            catch (DirectoryNotFoundException)
            {
                status.Message = DataTransportStatus.StatusMessage.DirectoryMissingWarning;
                status.ExecutionException = new DirectoryNotFoundException(item.FriendlyName);
            }
            catch (IOException)
            {
                status.Message = DataTransportStatus.StatusMessage.FileDeleteFailed;
                status.ExecutionException = new IOException(item.FriendlyName);
            }
            return status;
        }

        /// <summary>
        /// Deletes the files under the folder that match the pattern, with an attribute filter
        /// built from ~FileAttributes.System. A file that will not delete is logged and the loop
        /// goes on; the status keeps the last failure. A missing folder is reported the same way
        /// rather than thrown.
        /// </summary>
        internal DataTransportStatus DeleteWithWildcard(FolderLocation destinationFolder, string wildCardPattern)
        {
            var status = new DataTransportStatus(DataTransportStatus.StatusMessage.FileDeleteOk);

            if (destinationFolder.Location.Exists)
            {
                foreach (IFilePath fileToDelete in FolderPathExtensions.GetChildFiles(destinationFolder.Location, true, new[] { wildCardPattern }, new[] { ~FileAttributes.System }))
                {
                    var fToDel = (FilePath)fileToDelete;
                    if (!fToDel.TryDelete())
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_DELETE_ERROR);
                        status.Message = DataTransportStatus.StatusMessage.FileDeleteFailed;
                        status.ExecutionException = new IOException(string.Format("Failed to delete {0}", fToDel.OriginalPath));
                    }
                }
            }
            else
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_DELETE_ERROR);
                status.Message = DataTransportStatus.StatusMessage.FileDeleteFailed;
                status.ExecutionException = new DirectoryNotFoundException("The folder " + destinationFolder + " does not exist.");
            }
            return status;
        }

        /// <summary>
        /// On success the caller owns the opened read stream and must dispose it; failures are
        /// thrown as SystemIoError.
        /// </summary>
        internal DataTransportStatus GetFile(FileLocation sourceFilePath, out Stream stream)
        {
            try
            {
                stream = sourceFilePath.FilePath.OpenFile(FileMode.Open, FileAccess.Read);
            }
            catch (IOException e)
            {
                throw new DataTransportException(
                    new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DataTransportException(
                    new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), e);
            }
            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }

        internal DataTransportStatus TruncateFile(IFileLocation sourceFilePath)
        {
            try
            {
                // FileMode.Create cuts an existing file to zero length or creates an empty one;
                // the stream is closed at once since only that effect is wanted.
                var stream = sourceFilePath.FilePath.OpenFile(FileMode.Create, FileAccess.Write);
                stream.Close();
            }
            catch (IOException e)
            {
                throw new DataTransportException(
                    new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DataTransportException(
                    new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError), e);
            }
            return new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);
        }

        /// <summary>
        /// Treats ex as a lost device when the volume's drive-space query fails or ex's message
        /// names the destination path; then it logs and throws DeviceDisconnected wrapping ex.
        /// Otherwise it returns and the caller handles ex.
        /// </summary>
        internal void VerifyLocationIsValid(FileLocation destinationPath, Exception ex)
        {
            var flagDriveNotFoundException = false;
            try
            {
                destinationPath.FilePath.Volume.GetDriveSpace(DriveRefreshPolicy.UseCache);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                flagDriveNotFoundException = true;
            }
            catch (DriveNotReadyException)
            {
                flagDriveNotFoundException = true;
            }
            if (flagDriveNotFoundException || ex.Message.Contains(destinationPath.FilePath.OriginalPath))
            {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_COPY_DISCONNECTED_ERROR);
                    throw new DataTransportException(new DataTransportStatus(DataTransportStatus.StatusMessage.DeviceDisconnected), ex);
            }
        }

        internal bool IsSpaceAvailable(long sourceSize, FileLocation destinationPath, long reservedSpace)
        {
            return IsSpaceAvailable(sourceSize, destinationPath, reservedSpace, 0);
        }

        internal bool IsSpaceAvailable(long sourceSize, FileLocation destinationPath, long reservedSpace, long freedUpSpace)
        {
            var spaceAvailable = true;

            AllStuffCopiedSinceLastDiskCheck += sourceSize; 
            // Re-read the drive when the cache is unknown, when projected free space minus
            // reserved drops under 100 MiB (104857600 bytes), or when the destination is on
            // another volume. E.g. cached 150 MiB, 40 MiB counted, 20 MiB reserved: 150 - 40 - 20
            // = 90 < 100, so the drive is queried.
            if (FreeSpace == -1 ||
                (FreeSpace + freedUpSpace) - AllStuffCopiedSinceLastDiskCheck - reservedSpace < 104857600L ||
                destinationPath.FilePath.Volume != _lastDriveCheckedForDiskSpace)
            {
                var drive = destinationPath.FilePath.Volume.GetDriveSpace(DriveRefreshPolicy.UseCache);
                _lastDriveCheckedForDiskSpace = destinationPath.FilePath.Volume;
                // Fresh free bytes already exclude earlier copies, so only the current file is
                // counted.
                AllStuffCopiedSinceLastDiskCheck = sourceSize;
                if (drive != null)
                    FreeSpace = drive.FreeBytes;
                else
                    FreeSpace = -1;
            }
            // Needs all copied since the last drive check plus 1 MB margin above reserved. E.g. FreeSpace 500 MB, source 50 MB,
            // reserved 400 MB: 500 - 51 = 449 >= 400, so space is available.
            if ((FreeSpace + freedUpSpace) - (AllStuffCopiedSinceLastDiskCheck + 1048576L) < reservedSpace || FreeSpace == -1)
            {
                spaceAvailable = false;
                // Cleared so a refused file is not charged against later checks.
                AllStuffCopiedSinceLastDiskCheck = 0;
            }
            else AllStuffCopiedSinceLastDiskCheck -= freedUpSpace;
            return spaceAvailable;
        }
    }
}
