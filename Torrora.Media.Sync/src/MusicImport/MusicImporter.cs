/*
 * Base importer that either starts an import right away or holds the request until the media
 * application is ready. ImportTracks checks CanImport. When it is true, a background task is
 * launched. When it is false, the folders and playlists are appended to shared queues under _lock,
 * and ImportTracksWhenReady is called so a subclass can arrange a later call to
 * StartImportTracksTask, which drains the queues. The task expands each folder into its child
 * files and hands them to the subclass's ImportTracks.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Extensions;
using Torrora.Media.Music;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.MusicImport
{
    public abstract class MusicImporter : DisposableBase, IMusicImporter
    {
        /// <summary>
        /// Pending requests, read and written only under _lock.
        /// </summary>
        protected List<IFolderPath> _folderPaths = new List<IFolderPath>();
        protected List<DeviceImportedPlaylist> _playlists = new List<DeviceImportedPlaylist>();
        protected readonly object _lock = new object();

        public MusicImportResult ImportTracks(IEnumerable<IFolderPath> folderPaths, List<DeviceImportedPlaylist> playlists)
        {
            if (CanImport)
            {
                StartImportTracksTask(new List<IFolderPath>(folderPaths), playlists);
                return MusicImportResult.ImportInitiated;
            }
            else
            {
                lock (_lock)
                {
                    _folderPaths.AddRange(folderPaths);
                    _playlists.AddRange(playlists);
                }
                ImportTracksWhenReady();
                return MusicImportResult.ImportQueued;
            }
        }

        public abstract bool IsMediaApplicationRunning { get; }

        /// <summary>
        /// Copies and clears both queues inside the lock, so requests queued after this point wait
        /// for the next drain. With empty queues the subclass is still called with two empty lists.
        /// </summary>
        protected void StartImportTracksTask()
        {
            List<IFolderPath> localFolderPaths;
            List<DeviceImportedPlaylist> localPlaylists;
            lock (_lock)
            {
                localFolderPaths = new List<IFolderPath>(_folderPaths);
                localPlaylists = new List<DeviceImportedPlaylist>(_playlists);
                _folderPaths.Clear();
                _playlists.Clear();
            }
            StartImportTracksTask(localFolderPaths, localPlaylists);
        }

        protected void StartImportTracksTask(List<IFolderPath> folderPaths, List<DeviceImportedPlaylist> playlists)
        {
            // Runs in the background; any exception from listing folders or importing is logged
            // and ends this import only.
            TaskWithLogging.StartNew(() =>
                {
                    try
                    {
                        var files = new List<IFilePath>();
                        foreach (var folder in folderPaths)
                        {
                            files.AddRange(folder.GetChildren<IFilePath>(false));
                        }
                        ImportTracks(files, playlists);
                    }
                    catch (Exception ex)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UBER_DEBUG);
                    }
                }, string.Format("Importing tracks"));
        }
        protected abstract void ImportTracks(IList<IFilePath> files, List<DeviceImportedPlaylist> playlists);

        protected abstract void ImportTracksWhenReady();

        public abstract bool CanImport { get; }
    }
}
