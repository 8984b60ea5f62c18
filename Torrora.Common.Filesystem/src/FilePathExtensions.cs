/*
 * These extension helpers work on any IFilePath. They turn common open modes into
 * FileMode/FileAccess pairs, check attributes and names, set up watchers, and derive related paths
 * through Parent and Combine. Helpers that need the underlying IFileSystem cast the path to
 * IFileSystemObject, which FullPath implements. They throw InvalidOperationException when the
 * instance does not provide it.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Native.FileSystem;

namespace Torrora.Common.Filesystem
{
    public static class FilePathExtensions
    {
        public static Stream Create(this IFilePath filePath)
        {
            // FileMode.Create empties an existing file or creates a new one.
            return filePath.OpenFile(FileMode.Create, FileAccess.Write);
        }

        public static Stream OpenRead(this IFilePath filePath)
        {
            return filePath.OpenFile(FileMode.Open, FileAccess.Read);
        }
        
        public static Stream OpenReadShared(this IFilePath filePath)
        {
            // FileShare.ReadWrite lets other handles keep the file open for reading and writing
            // while this stream reads it.
            return filePath.OpenFile(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public static Stream OpenWrite(this IFilePath filePath)
        {
            // OpenOrCreate does not truncate. Writes start at offset 0, overwrite existing bytes,
            // and leave any older content beyond the last byte written.
            return filePath.OpenFile(FileMode.OpenOrCreate, FileAccess.Write);
        }

        public static Stream OpenAppend(this IFilePath filePath)
        {
            return filePath.OpenFile(FileMode.Append, FileAccess.Write);
        }

        public static bool IsEncrypted(this IFilePath filePath)
        {
            // On a FullPath, GetPathAttributes reads with the Cached policy, so a recent
            // encryption change may not be seen yet.
            return (filePath.GetPathAttributes() & FileAttributes.Encrypted) == FileAttributes.Encrypted;
        }

        public static string NormalizeExtension(this string fileType)
        {
            // Null and "" both give "", so callers never get null back.
            if (string.IsNullOrEmpty(fileType))
            {
                return string.Empty;
            }

            // Only one leading dot is removed before lower-casing. For example, ".TXT" becomes
            // "txt" and "..gz" becomes ".gz".
            return fileType[0] == '.' ? fileType.Substring(1).ToLowerInvariant() : fileType.ToLowerInvariant();
        }

        public static bool FileNamesAreSame(this IFilePath firstFilePath, IFilePath secondFilePath)
        {
            Validate.ParamNotNull(secondFilePath, "secondFilePath");

            return string.Compare(firstFilePath.FileName, secondFilePath.FileName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Grabs the validation attributes associated with a given file.
        /// </summary>
        /// <param name="filePath">The file to get the attributes from.</param>
        /// <returns>The file's attributes.</returns>
        public static FileDescriptor GetFileDescriptor(this IFilePath filePath)
        {
            // The file system is not part of IFilePath, so it is reached through the
            // IFileSystemObject interface.
            IFileSystemObject systemObject = filePath as IFileSystemObject;
            if (systemObject == null)
            {
                throw new InvalidOperationException();
            }
        
            return systemObject.FileSystem.GetFileDescriptor(filePath.OriginalPath);
        }

        /// <summary>
        /// Watches a file for changes.
        /// </summary>
        /// <param name="filePath">The file to watch.</param>
        /// <returns>The system-appopriate FileSystemWatcher object.</returns>
        public static FileSystemWatcher WatchFile(this IFilePath filePath)
        {
            IFolderPath parentPath = filePath.Parent;
            if (parentPath != null)
            {
                // The watcher is created on the parent folder, with this file's name passed along
                // so it targets this file.
                return parentPath.WatchFolder(false, filePath.FileName);
            }

            // There is no parent, for example for a root path, so callers must handle a null
            // watcher.
            return null;
        }

        /// <summary>
        /// Determines whether the given path can be watched by a filesystem watcher.
        /// </summary>
        /// <param name="fullPath">The path to be considered.</param>
        /// <returns>Whether the object can be watched with a filesystem watcher.</returns>
        public static bool IsWatchablePath(this IFullPath fullPath)
        {
            PathType pathType = fullPath.PathType;
            // Every path type except network, device and virtual paths counts as watchable.
            return pathType != PathType.NetworkPath && 
                   pathType != PathType.Device && 
                   pathType != PathType.VirtualPath;
        }

        public static void StartProcess(this IFilePath filePath)
        {
            IFileSystemObject systemObject = filePath as IFileSystemObject;
            if (systemObject == null)
            {
                throw new InvalidOperationException();
            }

            systemObject.FileSystem.StartProcess(filePath.OriginalPath);
        }

        public static IFilePath DeviceEncryptedFilePath(this IFilePath filePath)
        {
            // The suffix is appended to the full file name in the same folder. For example,
            // "a.txt" becomes "a.txt.rem".
            return filePath.Parent.Combine<IFilePath>(filePath.FileName + ".rem");
        }

        public static IFilePath RenameAncestor(this IFilePath filePath, IFolderPath ancenstor, string newName)
        {
            // If the direct parent is the ancestor, a folder named newName is combined onto the
            // grandparent. Otherwise the parent's own RenameAncestor rebuilds the folder part. For
            // example, with C:\a\f.txt, ancestor C:\a and newName "z", the result is C:\z\f.txt.
            var newAncestorSameLevel = filePath.Parent.Equals(ancenstor)
                                   ? filePath.Parent.Parent.Combine<IFolderPath>(newName)
                                   : filePath.Parent.RenameAncestor(ancenstor, newName);
            return newAncestorSameLevel.Combine<IFilePath>(filePath.FileName);
        }

        public static bool TryTruncate(this IFilePath filePath)
        {
            try
            {
                using (Stream stream = filePath.OpenFile(FileMode.Create, FileAccess.Read))
                {
                    stream.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception while opening or closing turns into false, so no error details
                // reach the caller.
                return false;
            }
        }
    }
}
