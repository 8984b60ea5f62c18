namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Path helpers the media sync engine (Torrora.Media.Sync) calls.
    /// </summary>
    public static class MediaSyncPathExtensions
    {
        /// <summary>The path with the key of the device volume it lies on (DriveMapping).</summary>
        public static IFullPath ToDriveQualifiedPath(this IFilePath filePath, UnifiedVolumeType volume)
        {
            return new FilePath(DriveMapping.AssignLocationKey(filePath.OriginalPath, volume));
        }

        // The media sources (Torrora.Media.Source) name device files by folder, file and the device volume the metadata came from.
        // The name is kept as given, so a case-sensitive device file system finds it as written.
        public static IFilePath CombineFileDriveQualified(this IFolderPath folderPath, string fileName, UnifiedVolumeType volume, bool fIlePathsAreCaseSensitive)
        {
            return new FilePath(DriveMapping.AssignLocationKey(folderPath.Combine<IFilePath>(fileName).OriginalPath, volume));
        }

        public static bool IsPrimaryPath(this IFilePath filePath)
        {
            return DriveMapping.HasLocationKey(filePath.OriginalPath, UnifiedVolumeType.Primary);
        }

        public static string RemovedDriveQualification(this IFilePath filePath)
        {
            return DriveMapping.RemoveLocationKey(filePath.OriginalPath);
        }

        public static string GetJavaUri(this IFullPath fullPath, JavaStringUtilities.JavaUriString requestedStringProperty)
        {
            return JavaStringUtilities.GetJavaUri(fullPath, requestedStringProperty);
        }
    }
}
