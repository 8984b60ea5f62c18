/*
 * Computes the media, settings and import folder locations of one storage volume from its root,
 * following the volume's layout type. Each constructor picks a layout and fills the properties
 * through InitializeFolderPaths. SD card and internal volumes place everything under a home
 * folder. A network volume takes separate media and settings folders. A desktop import folder maps
 * pictures and videos straight to that folder. Paths are fixed after construction, and properties
 * a layout doesn't set stay null. EnsureRootPathsExist and EnsureDestinationFoldersExist create
 * the needed folders on disk, and IsSettingsFileEncryptedAndInaccessible inspects the settings
 * file.
 */
using System;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Device
{
    public class MediaPaths : IMediaPaths
    {
        public MediaPaths(IFolderPath rootFolder, MediaDestinationType volumeType)
        {
            // Network volumes must come through the two-folder constructor, because their settings
            // folder is passed separately. An unknown type passes this check and throws
            // NotSupportedException in InitializeFolderPaths.
            Validate.AssertIsFalse<InvalidOperationException>(volumeType == MediaDestinationType.DeviceNetwork);
            _volumeType = volumeType;
            InitializeFolderPaths(rootFolder, null, volumeType);
        }

        public MediaPaths(IFolderPath mediaFolder, IFolderPath settingsFolder, MediaDestinationType volumeType)
        {
            Validate.AssertIsTrue<InvalidOperationException>(volumeType == MediaDestinationType.DeviceNetwork);
            InitializeFolderPaths(mediaFolder, settingsFolder, volumeType);
        }

        /// <summary>
        /// The media folders of a device reached as one folder (the node-based engine's device node), laid out as on
        /// a network volume, with the device's import folders.
        /// </summary>
        public MediaPaths(IFolderPath unifiedFolder, Torrora.Media.Import.ImportPaths importPaths)
            : this(unifiedFolder, unifiedFolder, MediaDestinationType.DeviceNetwork)
        {
            // Only this constructor sets the four import paths; every other constructor leaves
            // them null.
            MusicImportPath = importPaths.MusicImportPath.FolderPath;
            PictureImportPath = importPaths.PictureImportPath.FolderPath;
            VideoImportPath = importPaths.VideoImportPath.FolderPath;
            DocumentImportPath = importPaths.DocsImportPath.FolderPath;
        }

        public MediaPaths(IFolderPath importFolder)
            : this(importFolder, MediaDestinationType.Desktop)
        {
            // Only the import folder itself is set to throw on network timeout, not its ancestors.
            // The network layout, by contrast, also covers ancestors.
            EnsureAccessWillThrowOnTimeout(importFolder, false);
        }

        private void InitializeFolderPaths(IFolderPath rootFolder, IFolderPath settingsFolder, MediaDestinationType volumeType)
        {
            switch (volumeType)
            {
                case MediaDestinationType.DeviceSdCard:
                    // E.g. a root of E:\ gives home E:\GallaVia, settings E:\GallaVia\system\Media
                    // Sync and pictures E:\GallaVia\pictures.
                    HomeFolderPath = rootFolder.Combine<IFolderPath>(new[] { "GallaVia" });
                    SettingsPath = HomeFolderPath.Combine<IFolderPath>(new[] { "system", "Media Sync" });
                    PictureFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"pictures"});
                    // On SD cards all media sits under the GallaVia folder.
                    BbThumbsDriveDbFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] { MediaSyncConstantFolders.DeviceBbThumbsDbFolderNameSdCard });
                    CameraPictureFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"camera"});
                    // Camera pictures and camera videos share one folder on this layout, as on the
                    // internal one.
                    CameraVideoFolderPath = CameraPictureFolderPath;
                    DocumentsFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"documents"});
                    break;
                case MediaDestinationType.DeviceInternal:
                    HomeFolderPath = rootFolder.Combine<IFolderPath>(new[] {"home\\user"});
                    SettingsPath = HomeFolderPath.Combine<IFolderPath>(new[] { "system", "Media Sync" });
                    PictureFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] { "pictures" });
                    BbThumbsDriveDbFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] { "appdata\\torrora\\media" });
                    CameraPictureFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"camera"});
                    CameraVideoFolderPath = CameraPictureFolderPath;
                    DocumentsFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"documents"});
                    // The samples folder is the only path built from the root rather than the home
                    // folder, and only this layout sets it.
                    SampleFolderPath = rootFolder.Combine<IFolderPath>(new[] 
                    {
                        MediaSyncConstantFolders.DeviceSamplesFolderName
                    });
                    break;
                case MediaDestinationType.DeviceNetwork:
                    HomeFolderPath = rootFolder;
                    PictureFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"Photos"});
                    CameraPictureFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"Camera"});
                    CameraVideoFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"Camera"});
                    DocumentsFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"documents"});
                    // Only this layout sets DownloadsFolderPath and MiscFolderPath, so both are
                    // null on SD card, internal and desktop volumes.
                    DownloadsFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"Downloads"});
                    MiscFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"misc"});
                    // Settings live under the separately given settings folder. The unified-folder
                    // constructor makes that folder the same as the media folder.
                    SettingsPath = settingsFolder.Combine<IFolderPath>(new[] { "Media Sync" });
                    // Both the home and settings folders, along with their ancestors, are set to
                    // throw when network access times out.
                    EnsureAccessWillThrowOnTimeout(HomeFolderPath, true);
                    EnsureAccessWillThrowOnTimeout(SettingsPath, true);
                    break;
                case MediaDestinationType.Desktop:
                    HomeFolderPath = rootFolder;
                    PictureFolderPath = rootFolder;
                    VideoFolderPath = rootFolder;
                    // Desktop settings go to the application data folder, not under the import
                    // folder.
                    SettingsPath = MediaSyncConstantFolders.ApplicationData;
                    MediaVolumeRootPath = HomeFolderPath.RootFolderPath;
                    SettingsVolumeRootPath = SettingsPath.RootFolderPath;
                    // Returning early skips the shared tail, so a desktop layout has no
                    // MusicFolderPath or MusicSettingsFile. The methods below test for Desktop
                    // before touching them.
                    return;
                default:
                    throw new NotSupportedException();
            }
            // Shared by the SD card, internal and network layouts. The media and settings volume
            // roots differ when settings sit on another volume.
            MusicFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] { "music\\Media Sync" });
            VideoFolderPath = HomeFolderPath.Combine<IFolderPath>(new[] {"videos"});
            MusicSettingsFile = SettingsPath.Combine<IFilePath>(new[] {"bbMusicSync.settings"});
            MediaVolumeRootPath = HomeFolderPath.RootFolderPath;
            SettingsVolumeRootPath = SettingsPath.RootFolderPath;
        }

        public IFolderPath MediaVolumeRootPath { get; private set; }

        public IFolderPath HomeFolderPath { get; private set; }

        public IFolderPath SettingsVolumeRootPath { get; private set; }

        public IFolderPath SettingsPath { get; private set; }

        public IFolderPath MusicFolderPath { get; private set; }

        public IFolderPath PictureFolderPath { get; private set; }

        public IFolderPath VideoFolderPath { get; private set; }

        public IFolderPath CameraPictureFolderPath { get; private set; }

        public IFolderPath CameraVideoFolderPath { get; private set; }

        public IFolderPath BbThumbsDriveDbFolderPath { get; private set; }

        public IFilePath MusicSettingsFile { get; private set; }

        public IFolderPath DocumentsFolderPath { get; private set; }

        public IFolderPath SampleFolderPath { get; private set; }

        public IFolderPath DownloadsFolderPath { get; private set; }

        public IFolderPath MusicImportPath { get; private set; }

        public IFolderPath PictureImportPath { get; private set; }

        public IFolderPath VideoImportPath { get; private set; }

        public IFolderPath DocumentImportPath { get; private set; }

        public IFolderPath MiscFolderPath { get; private set; }

        public void EnsureRootPathsExist()
        {
            if (_volumeType != MediaDestinationType.Desktop)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Ensuring Media Paths Exist (" + MediaVolumeRootPath + ").");
                try
                {
                    // A file sitting where the settings or music folder belongs is deleted first,
                    // since no folder can be created at a path a file occupies. An IOException
                    // during removal is ignored, and EnsureExists runs either way.
                    if (SettingsPath.IsFileExists)
                    {
                        IFilePath filePath = new FilePath(SettingsPath.NativePath);
                        filePath.TryDelete();
                    }
                }
                catch (System.IO.IOException)
                {
                }
                try
                {
                    if (MusicFolderPath.IsFileExists)
                    {
                        IFilePath musicFolderFile = new FilePath(MusicFolderPath.NativePath);
                        musicFolderFile.TryDelete();
                    }
                }
                catch (System.IO.IOException)
                {
                }
                // Settings and music folders are created with no extra file attributes.
                SettingsPath.EnsureExists(new System.IO.FileAttributes[0]);
                MusicFolderPath.EnsureExists(new System.IO.FileAttributes[0]);
            }
        }

        public void EnsureDestinationFoldersExist()
        {
            if (_volumeType != MediaDestinationType.Desktop)
            {
                // Desktop volumes have no music folder, so only other volumes create one.
                MusicFolderPath.EnsureExists(new System.IO.FileAttributes[0]);
            }
        }

        /// <summary>
        /// True when an encrypted copy of the settings file exists and a fenreto.rem file is in the
        /// settings folder; without the fenreto.rem file the encrypted copy is deleted and false
        /// returned.
        /// </summary>
        public bool IsSettingsFileEncryptedAndInaccessible()
        {
            // Desktop volumes are never reported, and neither are settings files whose path type
            // is already Secure.
            if (_volumeType != MediaDestinationType.Desktop && MusicSettingsFile.PathType != PathType.Secure)
            {
                IFilePath encryptedSettingsFile = MusicSettingsFile.DeviceEncryptedFilePath();
                if (encryptedSettingsFile.Exists)
                {
                    int remFileCount = SettingsPath.GetChildFilesWithExtensions(new string[]
                    {
                        "fenreto.rem"
                    }).Count<IFilePath>();
                    if (remFileCount > 0)
                    {
                        return true;
                    }
                    encryptedSettingsFile.TryDelete();
                }
            }
            return false;
        }

        private void EnsureAccessWillThrowOnTimeout(IFolderPath path, bool includeAncestors)
        {

            // Only paths on a network volume get the throw-on-timeout setting; for any other
            // volume this does nothing.
            NetworkFileVolume networkFileVolume = path.Volume as NetworkFileVolume;
            if (networkFileVolume != null)
            {
                networkFileVolume.SetNetworkTimeoutToThrow(path, includeAncestors);
            }
        }

        private MediaDestinationType _volumeType;
    }
}
