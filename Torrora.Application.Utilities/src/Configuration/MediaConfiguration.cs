/*
 * Defines the keys of the media settings section as string constants, so callers read and write
 * settings through these names instead of string literals. Because they are const, each value is
 * copied into the calling assemblies at compile time. Changing a value therefore means rebuilding
 * those callers. Settings already stored under the old text are also no longer found under the new
 * key.
 */
namespace Torrora.Application.Utilities.Configuration
{
    /// <summary>
    /// Names of the media settings kept through CalneVio.Common's SimpleConfiguration: the section
    /// they live in and the setting keys (global, user, machine or per device).
    /// </summary>
    public static class MediaConfiguration
    {
        /// <summary>The media section; the same name as the device configuration's media section.</summary>
        public const string MediaSection = "Media";

        /// <summary>
        /// Keys are listed in ordinal order of their names, and each value is exactly the text of
        /// its identifier. The only exception is MediaSection above, whose value is shorter than
        /// its name.
        /// </summary>
        public const string AlbumArtImportedOnFirstRun = "AlbumArtImportedOnFirstRun";
        public const string AutoSyncOnDeviceConnect = "AutoSyncOnDeviceConnect";
        public const string BaselineIncrementalLibraryMd5Hash = "BaselineIncrementalLibraryMd5Hash";
        public const string BlacklistNewDeviceDocuments = "BlacklistNewDeviceDocuments";
        public const string BlacklistNewDeviceMusic = "BlacklistNewDeviceMusic";
        public const string BlacklistNewDevicePictures = "BlacklistNewDevicePictures";
        public const string BlacklistNewDeviceVideo = "BlacklistNewDeviceVideo";
        public const string DefaultRemoteFileSharingFolderAdded = "DefaultRemoteFileSharingFolderAdded";
        public const string DontShowMediaEncryptionWarning = "DontShowMediaEncryptionWarning";
        public const string DontShowMobileLibraryWarning = "DontShowMobileLibraryWarning";
        public const string DontShowTranscodeDisableWarning = "DontShowTranscodeDisableWarning";
        public const string IsMusicCategoryTracksExpanded = "IsMusicCategoryTracksExpanded";
        public const string LastCompleteiTunesAlbumArtImport = "LastCompleteiTunesAlbumArtImport";
        public const string LatestDeviceLibraryMd5Hash = "LatestDeviceLibraryMd5Hash";
        public const string LatestLibraryMd5Hash = "LatestLibraryMd5Hash";
        public const string LaunchiTunesForAlbumArt = "LaunchiTunesForAlbumArt";
        public const string MediaDeleteOnImport = "MediaDeleteOnImport";
        public const string MigratedWmsSettingsToRegistry = "MigratedWmsSettingsToRegistry";
        public const string MusicCategoryVisibilityFlags = "MusicCategoryVisibilityFlags";
        /// <summary>Suffix after the music category's type name; each column's width is its own setting.</summary>
        public const string MusicCategoryWidth = "MusicCategoryWidth";
        public const string MusicSelectionMode = "MusicSelectionMode";
        public const string PicturesTabSelectedIndex = "PicturesTabSelectedIndex";
        public const string RemoteMediaSyncWarnOnExit = "RemoteMediaSyncWarnOnExit";
        public const string RemoveImportOriginalsOnSync = "RemoveImportOriginalsOnSync";
        public const string ScanForThirdPartyTracks = "ScanForThirdPartyTracks";
        public const string ShowFsdsRemoveWarning = "ShowFsdsRemoveWarning";
        public const string ShowPendingSelectionsWarning = "ShowPendingSelectionsWarning";
        public const string UserHasCopiedMedia = "UserHasCopiedMedia";
        public const string VideosTabSelectedIndex = "VideosTabSelectedIndex";
        public const string WifiMusicSyncVersion = "WifiMusicSyncVersion";
    }
}
