using System;
using System.Linq;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Folder path helpers the media device part (Torrora.Media.Device: ShellPathAssigner, FsdsPathAssigner) calls.
    /// </summary>
    public static class MediaDeviceFolderPathExtensions
    {
        /// <summary>
        /// The file with the given name in this folder.
        /// </summary>
        public static IFilePath CombineWithFileName(this IFolderPath folderPath, string fileName)
        {
            return folderPath.CombineWithFileName<IFilePath>(fileName);
        }

        /// <summary>
        /// The folder at the given depth on the way to this folder: level 0 is the folder right
        /// below the root, level 1 the one below that. A folder no deeper than that is returned as is.
        /// </summary>
        public static IFolderPath GetPathAtLevel(this IFolderPath folderPath, int level)
        {
            string[] parts = folderPath.PathRelativeToRoot.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length <= level + 1)
            {
                return folderPath;
            }
            return folderPath.RootFolderPath.Combine<IFolderPath>(parts.Take(level + 1).ToArray());
        }
    }
}
