using System.Linq;

using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    public interface IMediaPaths
    {
        /// <summary>
        /// Root path for the volume where media folders are found.
        /// </summary>
        IFolderPath MediaVolumeRootPath { get; }

        /// <summary>
        /// Root path for the device content. This would return
        /// '\device' on the device and '\%HOMEPATH%\media\%PIN%' on the
        /// desktop.
        /// </summary>
        IFolderPath HomeFolderPath { get; }

        /// <summary>
        /// Root path for the volume where settings are found. This may be different
        /// than the volume that the media is on.
        /// </summary>
        IFolderPath SettingsVolumeRootPath { get; }

        /// <summary>
        /// Root path for the settings files for the media. This is 
        /// usually just the HomeFolderPath.
        /// </summary>
        IFolderPath SettingsPath { get; }

        /// <summary>
        /// Path to the music folder within the HomeFolderPath
        /// </summary>
        IFolderPath MusicFolderPath { get; }

        /// <summary>
        /// Path to the picture folder within the HomeFolderPath
        /// </summary>
        IFolderPath PictureFolderPath { get; }

        /// <summary>
        /// Path to the video folder within the HomeFolderPath
        /// </summary>
        IFolderPath VideoFolderPath { get; }

        /// <summary>
        /// Path to the camera picture folder within the HomeFolderPath
        /// </summary>
        IFolderPath CameraPictureFolderPath { get; }

        /// <summary>
        /// Path to the camera video folder within the HomeFolderPath
        /// </summary>
        IFolderPath CameraVideoFolderPath { get; }

        /// <summary>
        /// Folder path for $%PIN%_META where the BBM thumbsDrive.db lives.
        /// </summary>
        IFolderPath BbThumbsDriveDbFolderPath { get; }

        /// <summary>
        /// Path to the music.settings file.
        /// </summary>
        IFilePath MusicSettingsFile { get; }

        /// <summary>
        /// Path to the document folder within the HomeFolderPath
        /// </summary>
        IFolderPath DocumentsFolderPath { get; }

        /// <summary>
        /// Path to the downloads folder within the HomeFolderPath
        /// </summary>
        IFolderPath DownloadsFolderPath { get; }

        /// <summary>
        /// Path to the sample folder within the HomeFolderPath
        /// </summary>
        IFolderPath SampleFolderPath { get; }

        /// <summary>The computer's import folders for the device's media; null until set.</summary>
        IFolderPath MusicImportPath { get; }

        IFolderPath PictureImportPath { get; }

        IFolderPath VideoImportPath { get; }

        IFolderPath DocumentImportPath { get; }

        /// <summary>The shared folder for files of no media kind; only a network (tablet) volume has one.</summary>
        IFolderPath MiscFolderPath { get; }
        /// <summary>
        /// Ensures all paths exist from MediaVolumeRootPath to HomeFolderPath.
        /// Creates any folders that don't exist, and throws an exception if a
        /// file already exists in place of a folder.
        /// This should be called before other folders are accessed.
        /// </summary>
        void EnsureRootPathsExist();

        /// <summary>
        /// Ensures all folders and volumes exist between those verified by
        /// EnsureRootPathsExist and those each property tracked by these objects.
        /// Should be called at each intial mounting of a drive.
        /// Creates any folders that don't exist, and throws an exception if a
        /// file already exists in place of a folder.
        /// </summary>
        void EnsureDestinationFoldersExist();

        /// <summary>
        /// The settings file can be present but unreadable when the encryption key has changed.
        /// </summary>
        bool IsSettingsFileEncryptedAndInaccessible();

    }

    /// <summary>
    /// The order matters: updateOrAddSetting keeps a device setting unless the new source is at or
    /// before the old one.
    /// </summary>
    public enum LoadLocation
    {
        RUNTIME,
        INTERNAL,
        EXTERNAL,
        PC,
        DEFAULT
    };
}
