/*
 * Copies a library's cached album art files into an "AlbumArt" folder under the device's settings
 * path. It then removes device art files for albums no longer listed. Copying and cleanup both go
 * through AlbumDirectoryHelper, so device file names match the cache.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using CalneVio.Services.Tasks;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.MobileAlbumArt
{
    internal class AlbumArtSynchronizer
    {
        private readonly IFolderPath _artCacheDirectory;
        private IFolderPath _artPath;
        private DataTransportConnectionManager _connectionManager;

        public IGallaViaDriveInfo GallaViaDrive { get; set; }

        public AlbumArtSynchronizer(IGallaViaDriveInfo gallaViaDrive, IFolderPath artCacheDirectory)
        {
            _artCacheDirectory = artCacheDirectory;
            GallaViaDrive = gallaViaDrive;
            _artPath = GallaViaDrive.MediaPaths.SettingsPath.Combine("AlbumArt");
            _connectionManager = new DataTransportConnectionManager();
        }

        /// <summary>
        /// Every cached ".art" file is copied, not only those in albumsWithArt. The map only
        /// decides which device files survive cleanup. Cancellation returns before cleanup.
        /// </summary>
        public void SyncArtFiles(IDictionary<IntegerAlbumId, int> albumsWithArt, ICancelable task)
        {
            _artPath.EnsureExists();

            foreach (var filePath in AlbumDirectoryHelper.GetAlbumArtFiles(_artCacheDirectory))
            {
                if (task.IsCancelRequested)
                {
                    return;
                }

                SyncArtFileToDevice(filePath);
            }

            AlbumDirectoryHelper.DeleteOrphanedAlbumArtFiles(albumsWithArt, _artPath);
        }

        private void SyncArtFileToDevice(IFilePath filePath)
        {
            var deviceFilePath = _artPath.Combine<IFilePath>(filePath.FileName);
            // Overwrites any device file with the same name.
            filePath.CopyTo(deviceFilePath, true);
        }
    }
}
