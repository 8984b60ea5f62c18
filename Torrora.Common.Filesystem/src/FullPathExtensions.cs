/*
 * Extension helpers on IFullPath that defer to the path's file system when the path also
 * implements IFileSystemObject, and return an empty or negative result otherwise. Other helpers
 * read path attributes to tell files from folders. AsFolderPathExists and ToFileOrFolderPath
 * together turn a generic path into a FolderPath, a FilePath or null.
 */
using System.Collections.Generic;
using System.IO;

using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    public static class FullPathExtensions
    {
        /// <summary>
        /// An iterator, so the cast and the file-system call run only when the result is
        /// enumerated; a path without a file system yields nothing.
        /// </summary>
        public static IEnumerable<string> GetWildcardExtensions(this IFullPath fullPath, IEnumerable<string> extensions)
        {
            var fileSystemObj = fullPath as IFileSystemObject;
            if (fileSystemObj != null)
            {
                foreach (var ext in fileSystemObj.FileSystem.GetWildcardExtensions(extensions))
                {
                    yield return ext;
                }
            }
        }

        public static IFolderPath GetRootForRelativePath(this IFullPath fullPath, string relativePath)
        {
            var fileSystemObj = fullPath as IFileSystemObject;
            if (fileSystemObj != null)
            {
                return new FolderPath(fileSystemObj.FileSystem.GetRootPathForRelativePath(fullPath.OriginalPath, relativePath));
            }

            return null;
        }

        public static bool IsHidden(this IFullPath fullPath)
        {
            var attributes = fullPath.GetPathAttributes();
            return (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
        }

        /// <summary>
        /// isFile is true only when the attributes were read and lack the Directory bit; a null
        /// path, or an IOException while reading attributes, gives null with isFile false.
        /// </summary>
        public static IFolderPath AsFolderPathExists(this IFullPath fullPath, out bool isFile)
        {
            isFile = false;
            if (fullPath != null)
            {
                try
                {
                    var attrs = fullPath.GetPathAttributes();
                    if (BitField.AnyBitsIn((long)FileAttributes.Directory, (long)attrs))
                    {
                        return new FolderPath(fullPath.OriginalPath);
                    }
                    isFile = true;
                }
                catch (IOException)
                {
                }
            }

            return null;
        }

        public static IFullPath ToFileOrFolderPath(this IFullPath fullPath)
        {
            bool isFile;
            var folderPath = fullPath.AsFolderPathExists(out isFile);
            if (folderPath != null)
                return folderPath;

            // Null means the path was null or its attributes could not be read.
            if (isFile)
                return new FilePath(fullPath.OriginalPath);

            return null;
        }

        public static string GetFileName(this FullPath fullPath)
        {
            var fileSystemObj = fullPath as IFileSystemObject;
            return fileSystemObj != null ? fileSystemObj.FileSystem.GetFileName(fullPath.OriginalPath) : "";
        }

        /// <summary>
        /// Leaves reservedLength characters free: with a MaxPathLimit of 260 and a reservedLength
        /// of 12, a 249-character native path exceeds the limit; paths without a file system never
        /// exceed it.
        /// </summary>
        public static bool ExceedsMaxPathLimit(this IFullPath path, int reservedLength)
        {
            var fileSystemObj = path as IFileSystemObject;
            return fileSystemObj != null && path.NativePath.Length > (fileSystemObj.FileSystem.MaxPathLimit - reservedLength);
        }
    }
}
