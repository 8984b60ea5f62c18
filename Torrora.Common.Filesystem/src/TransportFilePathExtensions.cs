using System.IO;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// File path steps of the media transport's copy (Torrora.Media.Transport CopyCommandEx, FolderExistenceCache): temporary
    /// copy names, the destination reservation and the volume queries. These paths have one volume each.
    /// </summary>
    public static class TransportFilePathExtensions
    {
        private const string TempExtension = ".tmp";

        /// <summary>
        /// The temporary file a copy is written to before it is moved over the destination: the same
        /// folder, the name with ".tmp" added, and a leading dot when dotPrefix is set.
        /// </summary>
        public static IFilePath ToTempFilePath(this IFilePath filePath, bool dotPrefix)
        {
            string name = (dotPrefix ? "." : string.Empty) + filePath.FileName + TempExtension;
            return filePath.Parent.Combine<IFilePath>(name);
        }

        /// <summary>
        /// The destination a temporary file (ToTempFilePath) stands for; any other path is returned as is.
        /// </summary>
        public static IFilePath ConvertFromTempFilePath(this IFilePath filePath)
        {
            string name = filePath.FileName;
            if (!name.EndsWith(TempExtension, System.StringComparison.OrdinalIgnoreCase))
            {
                return filePath;
            }
            name = name.Substring(0, name.Length - TempExtension.Length);
            if (name.StartsWith(".", System.StringComparison.Ordinal))
            {
                name = name.Substring(1);
            }
            return filePath.Parent.Combine<IFilePath>(name);
        }

        /// <summary>
        /// Tells the file system that size bytes are about to be copied to the path. A path on one
        /// volume has no volume to choose, so there is nothing to prepare.
        /// </summary>
        public static void AddPrepareForCopyHint(this IFilePath filePath, long size = 0, HintDirective directive = 0)
        {
        }

        /// <summary>
        /// The native path to write the copy to; when the reservation is disposed with RollBack set,
        /// the partly written file is deleted.
        /// </summary>
        public static NativePathEx ReserveNativePathEx(this IFilePath filePath)
        {
            return new NativePathEx(filePath.NativePath, rollBack =>
            {
                if (rollBack)
                {
                    filePath.TryDelete();
                }
            });
        }

        /// <summary>
        /// Puts the content of source in place of this file, and removes source.
        /// </summary>
        public static void ReplaceWith(this IFilePath filePath, IFilePath source)
        {
            source.CopyTo(filePath, true);
            source.TryDelete();
        }

        /// <summary>
        /// Whether access to the path's volume is suspended (a device that is locked or busy). Access
        /// to these paths is never suspended.
        /// </summary>
        public static bool IsAccessSuspended(this IFilePath filePath)
        {
            return false;
        }

        public static void CreateDirectory(this IFolderPath folderPath)
        {
            folderPath.EnsureExists();
        }

        public static IFileSystemDriveSpace GetDriveSpace(this IFileVolume volume)
        {
            return volume.GetDriveSpace(DriveRefreshPolicy.Reload);
        }
    }
}
