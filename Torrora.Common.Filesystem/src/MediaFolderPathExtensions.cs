using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Folder path helpers the media hub (Torrora.Media: FsdsLibrary, FsdsList, ImportPath, LibraryIdVersionManager) calls.
    /// </summary>
    public static class MediaFolderPathExtensions
    {
        /// <summary>
        /// Child files matching the patterns, with no attribute filter.
        /// </summary>
        public static IEnumerable<IFilePath> GetChildFiles(this IFolderPath folderPath, bool recursiveSearch, IEnumerable<string> patterns)
        {
            return folderPath.GetChildFiles(recursiveSearch, patterns, new FileAttributes[0]);
        }

        /// <summary>
        /// True when possibleAncestor is a strict ancestor of path (see FolderPath.IsAncestor).
        /// </summary>
        public static bool IsAncestor(this IFullPath path, IFullPath possibleAncestor)
        {
            return FolderPath.IsAncestor(path, possibleAncestor);
        }

        /// <summary>
        /// Creates the folder (and missing ancestors) unless it exists; the existence check reads
        /// the file system each time, whatever the policy.
        /// </summary>
        public static void EnsureExists(this IFolderPath folderPath, FileInfoRefreshPolicy refreshPolicy)
        {
            folderPath.EnsureExists();
        }

        /// <summary>
        /// The child folder of this folder with the given name.
        /// </summary>
        public static IFolderPath CombineFolder(this IFolderPath folderPath, string folderName)
        {
            return folderPath.Combine<IFolderPath>(folderName);
        }

        /// <summary>
        /// The child folders and the child files with one of the extensions; system and hidden
        /// files are left out (as GetChildFilesWithExtensionsFilterSystemFiles does).
        /// </summary>
        public static IEnumerable<IFullPath> GetChildrenFilterSystemMatchFileExtension(this IFolderPath folderPath,
            bool includeSubfolders, IEnumerable<string> extensions)
        {
            IEnumerable<IFullPath> folders = folderPath.GetChildren<IFolderPath>(includeSubfolders);
            IEnumerable<IFullPath> files = folderPath.GetChildFilesWithExtensionsFilterSystemFiles(includeSubfolders, extensions);
            return folders.Concat(files);
        }
    }
}
