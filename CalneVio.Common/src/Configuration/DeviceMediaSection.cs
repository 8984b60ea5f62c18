/*
 * Holds the key names for the media part of a device's configuration: import folders and sync
 * state come first, followed by flags for transcoding, picture optimization and which pictures and
 * videos are shown.
 */
namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Settings specific for a the media section of a device in the configuration file.
    /// </summary>
    public static class DeviceMediaSection
    {
        /// <summary>
        /// The stored key ends in "Videos" although the constant's name ends in "Video", and
        /// lookups use the string value.
        /// </summary>
        public const string ImportNewPicturesAndVideo = "ImportNewPicturesAndVideos";
        public const string LastSyncTime = "LastSyncTime";
        public const string OneTimeConnection = "OneTimeConnection";
        public const string PictureImportFolder = "PictureImportFolder";
        public const string VideoImportFolder = "VideoImportFolder";
        public const string AutoSyncOnDeviceConnect = "AutoSyncOnDeviceConnect";
        public const string HasMediaEverBeenSynced = "HasMediaEverBeenSynced";

        public const string IsTranscodeEnabled = "IsTranscodeEnabled";
        public const string IsPictureOptimizationOn = "IsPictureOptimizationOn";
        public const string IsPicturesManagedVisible = "IsPicturesManagedVisible";
        public const string IsVideosManagedVisible = "IsVideosManagedVisible";
        public const string IsOnlyCameraPicturesVisible = "IsOnlyCameraPicturesVisible";
        public const string IsOnlyCameraVideosVisible = "IsOnlyCameraVideosVisible";
    }
}
