using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using StreamBuilders = Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    public class DeviceMediaCleaner
    {
        #region fields

        private AccessorCachedTransactionFiles _transactionFileCache;
        // this is a connectionManager shared by all dataCommands run in DeleteDriveContents. 
        // since DeleteDriveContents makes use of many dataCommands serially, sharing the connectionManager
        // allows us to use a single daemon connection throughout the entire DeleteDriveContents function.
        // this will allow us to provide auto transfer information when multiple folders exist. 
        private DataTransportConnectionManager _connectionManager;

        #endregion

        #region Constructors

        public DeviceMediaCleaner(AccessorCachedTransactionFiles transactionFileCache)
        {
            _transactionFileCache = transactionFileCache;
            _connectionManager = new DataTransportConnectionManager();
        }

        #endregion

        /// <summary>
        /// Deletes all data (and the fenreto transaction file, if it exists) for the given drive.
        /// </summary>
        /// <param name="drive">The drive to be cleared of managed media.</param>
        /// <param name="mediaSource">The type of media for which we are wiping out the FENRETO.</param>
        public void ClearManagedMedia(IGallaViaDriveInfo drive, MediaSource mediaSource)
        {
            // turn off refreshes - no need to have them while we're clearing out all this media
            drive.EnableDriveSpaceWatcher(false);

            try
            {
                IFolderPath settingsPath = drive.MediaPaths.SettingsPath;
                // Each .fenreto file is processed on its own. A file that does not match is skipped
                // and never deleted.
                foreach (FilePath file in settingsPath.GetChildFilesWithExtensions("fenreto"))
                {
                    // only delete fenreto files of the same type as that of the specified sync
                    if (!IsFenretoOfType(file, mediaSource))
                        continue;

                    ISyncTransactionDataAccess transactionDataFile =
                        _transactionFileCache.GetDataAccess<SyncTransactionDataAccess>(
                            file, drive.RootFolderPathForMedia);
                    var mediaPaths = transactionDataFile.GetPathsForMediaSource(mediaSource);

                    // The transaction file is deleted only when it listed paths for this source.
                    // Folders are left for CleanupEmptyFolders.
                    if (mediaPaths.Count > 0)
                    {
                        DeleteExistingPaths(mediaPaths, false);
                        if (file.TryDelete())
                        {
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALL_MEDIA_FENRETO_DELETE_COMPLETE, string.Format("Deletion complete: {0}", file));
                        }
                        else
                        {
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DELETE_FILE_ERROR, String.Format("Failed to delete {0}", file.OriginalPath));
                        }
                    }
                }                
                CleanupEmptyFolders(drive);
            }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DRIVE_DELETE_ERROR);
            }
            finally
            {
                // Runs even after an IOException, so the space watcher is always switched back on.
                // Exceptions other than IOException still propagate after this.
                drive.RefreshAfterMediaDeletion();
                drive.EnableDriveSpaceWatcher(true);
            }
        }

        private static bool IsFenretoOfType(IFilePath file, MediaSource mediaSource)
        {
            // Names are expected as an eight-character prefix followed by the integer value of the
            // MediaSource.
            const int PrefixLength = 8; // "appdata."

            try
            {
                var nameOnly = file.FileNameWithoutExtension.Substring(PrefixLength);
                var mediaValue = int.Parse(nameOnly);
                return (int)mediaSource == mediaValue;
            }
            catch (Exception)
            {
                // if we encounter a file pattern different from what we expected, don't delete it
                return false;
            }
        }

        /// <summary>
        /// Deletes all data (and the fenreto transaction file, if it exists) for the given drive.
        /// </summary>
        /// <param name="drive">The drive to be cleared of managed media.</param>
        public void ClearManagedMusic(IGallaViaDriveInfo drive, MediaSource mediaSource, bool preserveFenretoFiles)
        {
            // turn off refreshes - no need to have them while we're clearing out all this media
            drive.EnableDriveSpaceWatcher(false);

            try
            {
                // Delete the Music folder
                IMediaPaths mediaPaths = drive.MediaPaths;

                // Settings .fenreto files are handled only when the music folder existed. Every .fenreto
                // file is affected, whatever the mediaSource.
                if (((IFullPath)mediaPaths.MusicFolderPath).Exists)
                {
                    //delete everything including the music folders themselves.
                    mediaPaths.MusicFolderPath.TryDelete(FolderDeleteOptions.AllFilesAndFolders);

                    foreach (FilePath file in mediaPaths.SettingsPath.GetChildFilesWithExtensions("fenreto"))
                    {
                        if (preserveFenretoFiles)
                        {
                            // minimal way to truncate a file - see http://support.microsoft.com/?scid=kb%3Ben-us%3B947024&x=8&y=12
                            file.TryTruncate();
                        }
                        else
                        {
                            file.TryDelete();
                        }
                        // This is logged whether or not TryDelete or TryTruncate succeeded.
                        string logMsg = string.Format("Deletion complete: {0}", file);
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALL_MEDIA_FENRETO_DELETE_COMPLETE, logMsg);
                    }
                }
                CleanupEmptyFolders(drive);

                Stats.ReportMusicDeleted();
            }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DRIVE_DELETE_ERROR);
            }
            finally
            {
                drive.RefreshAfterMediaDeletion();
                drive.EnableDriveSpaceWatcher(true);
            }
        }

        private void DeleteExistingPaths(IEnumerable<IFullPath> mediaPaths, bool deleteFolders)
        {
            foreach (IFullPath mediaPath in mediaPaths)
            {
                IFilePath file = mediaPath as IFilePath;
                if (file != null)
                {
                    //This content was already on the device
                    //Delete it from the device.
                    file.TryDelete();
                    // This is logged whatever TryDelete returned.
                    string logMsg = string.Format("Deletion complete: {0}", file);
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALL_MEDIA_FILE_DELETE_COMPLETE, logMsg);
                }
                else if (deleteFolders)
                {
                    IFolderPath folder = mediaPath as IFolderPath;
                    if (folder != null)
                    {
                        folder.TryDelete(FolderDeleteOptions.AllFilesAndFolders);
                        string logMsg = string.Format("Deletion complete: {0}", folder);
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALL_MEDIA_FOLDER_DELETE_COMPLETE, logMsg);
                    }
                }
            }
        }

        private void CleanupEmptyFolders(IGallaViaDriveInfo drive)
        {
            IMediaPaths mediaPaths = drive.MediaPaths;
            CleanupCommand cleanupMusicCommand = new CleanupCommand(new StreamBuilders.FolderLocation(mediaPaths.MusicFolderPath), ConstantFileNames.MusicTrashFiles, false, _connectionManager);
            CleanupCommand cleanupPicturesCommand = new CleanupCommand(new StreamBuilders.FolderLocation(mediaPaths.PictureFolderPath), new List<string>(new String[] { "BBThumbs.dat" }), true, _connectionManager);
            CleanupCommand cleanupVideosCommand = new CleanupCommand(new StreamBuilders.FolderLocation(mediaPaths.VideoFolderPath), new List<string>(new String[] { "BBThumbs.dat" }), true, _connectionManager);

            // All three commands are disposed even if an earlier Execute throws. Later commands
            // are then skipped.
            try
            {
                cleanupMusicCommand.Execute();
                cleanupPicturesCommand.Execute();
                cleanupVideosCommand.Execute();
            }
            finally
            {
                cleanupMusicCommand.Dispose();
                cleanupPicturesCommand.Dispose();
                cleanupVideosCommand.Dispose();
            }
        }
    }
}
