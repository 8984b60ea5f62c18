using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// Renames a device folder by copying its tree under the new name, moving each file and
    /// removing the emptied source folders, instead of one rename call.
    /// </summary>
    public class DftpRenameFolderHelper
    {
        internal static bool TryWorkaroundRename(string sourceDirectoryPath, string destinationDirectoryPath, IFileSystem fileSystem)
        {
            Validate.ParamNotNullOrEmpty(sourceDirectoryPath, "sourceDirectoryPath");
            Validate.ParamNotNullOrEmpty(destinationDirectoryPath, "destinationDirectoryPath");
            Validate.ParamNotNull(fileSystem, "fileSystem");

            bool success = true;

            try
            {
                // Refuses to proceed when the destination already exists or the source is
                // read-only, so files are never merged into an existing folder.
                if (
                    fileSystem.Exists(destinationDirectoryPath) ||
                    (fileSystem.GetPathAttributes(sourceDirectoryPath, default(FileInfoRefreshPolicy)) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    throw new IOException(String.Format("Move failed: {0}, {1}",
                                                        sourceDirectoryPath,
                                                        destinationDirectoryPath));
                }

                //Create the directory that we are to move to.
                //Create all the directories below the directory we are to move to.
                //To avoid recreating already created directories, we will find the sub directories
                //from the directory we are about to move and append those paths to
                //the destination directory, then recreate those directory paths.
                success &= TryCreateNewDirectoriesForRename(sourceDirectoryPath, destinationDirectoryPath, fileSystem);

                //Move all the files from the current directory and all the files
                //in the sub directories of the current directory.
                //To avoid moving files already moved, we will find the files
                //from the directory we are about to move and append those paths
                //to the destination directory, then move the files to those
                //paths.
                if (success)
                {
                    // Runs only if every destination folder was created, since each moved file
                    // needs its parent folder to exist first.
                    success &= TryMoveFilesForRename(sourceDirectoryPath, destinationDirectoryPath, fileSystem);
                }

                //Search in the current directory and all sub directories for
                //empty folders and delete them to clean up the old directory.
                if (success)
                {
                    // The result is ignored: once every file has moved, leftover old folders do
                    // not make the rename fail.
                    TryDeleteEmptyFoldersForRename(sourceDirectoryPath, fileSystem);
                }
            }
            catch (Exception)
            {
                //If something went wrong during the move process ensure that we
                //indicate there was a failure with the return value.
                return false;
            }

            return success;
        }

        private static bool TryCreateNewDirectoriesForRename(string sourceDirectoryPath, string destinationDirectoryPath, IFileSystem fileSystem)
        {
            try
            {
                fileSystem.CreateDirectory(destinationDirectoryPath);

                var directories = fileSystem.GetDirectories(sourceDirectoryPath, true);

                foreach (var directory in directories)
                {
                    // Replace swaps every occurrence of the source path, not only the prefix, so a
                    // subfolder path that repeats the source text gets rewritten more than once.
                    var newDirectory = directory.Replace(sourceDirectoryPath, destinationDirectoryPath);

                    fileSystem.CreateDirectory(newDirectory);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        private static bool TryMoveFilesForRename(string sourceDirectoryPath, string destinationDirectoryPath, IFileSystem fileSystem)
        {
            bool success = true;

            try
            {
                List<string> hiddenFilesToDelete = new List<string>();

                var files = fileSystem.GetFiles(sourceDirectoryPath, true);

                foreach (var file in files)
                {
                    // Thumbnail cache files are deleted rather than moved. They are collected and
                    // removed after the loop, not while the file listing is being walked.
                    if (file.Contains("BBThumbs.dat"))
                    {
                        hiddenFilesToDelete.Add(file);
                        continue;
                    }

                    var destinationFilePath = file.Replace(sourceDirectoryPath, destinationDirectoryPath);

                    // One failed move does not stop the loop; the rest are still tried, and the
                    // method returns false at the end.
                    success &= fileSystem.TryMoveFile(file, destinationFilePath, MoveFileFlags.WriteThrough);
                }

                foreach (var hiddenFile in hiddenFilesToDelete)
                {
                    // Failures to delete cache files do not affect the result.
                    fileSystem.TryRemoveFile(hiddenFile);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return success;
        }
        /// <summary>
        /// Depth-first: children are emptied and removed before the parent's own file count is
        /// checked.
        /// </summary>
        private static bool TryDeleteEmptyFoldersForRename(string sourceDirectoryPath, IFileSystem fileSystem)
        {
            bool success = true;

            try
            {
                var directories = fileSystem.GetDirectories(sourceDirectoryPath);

                foreach (var directory in directories)
                {
                    success &= TryDeleteEmptyFoldersForRename(directory, fileSystem);
                }

                var fileCount = fileSystem.GetFiles(sourceDirectoryPath).Count();

                if (fileCount == 0)
                {
                    success &= fileSystem.TryRemoveFolder(sourceDirectoryPath);
                }

                else
                {
                    // A folder that still holds files is kept, and the failure is reported up
                    // through every parent call.
                    success = false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return success;
        }
    }
}
