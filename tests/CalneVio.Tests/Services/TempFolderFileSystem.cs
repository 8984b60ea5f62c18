/*
 * CreateFolder registers an instance of this class with Win32FileSystemFactory for the temp path,
 * then creates a uniquely named folder there, so the FilePath and FolderPath objects the tests
 * build under that folder use these overrides. Each override maps one file-system call onto File,
 * Directory, FileInfo or FileStream.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;

namespace CalneVio.Tests.Services
{
    /// <summary>
    /// Win32FileSystem does its file calls through kernel32, which Mono on Linux does not have. For
    /// paths under the temp folder the tests put System.IO behind the few calls their jobs make.
    /// </summary>
    internal class TempFolderFileSystem : Win32FileSystem
    {
        public static string CreateFolder()
        {
            Win32FileSystemFactory.Instance.Register(new TempFolderFileSystem(), Path.GetTempPath());
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        public override bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public override bool TryRemoveFile(string filePath)
        {
            // File.Delete does not throw for a missing file, so this returns true even when
            // nothing was there.
            File.Delete(filePath);
            return true;
        }

        public override bool TryMoveFile(string sourceFilePath, string destinationFilePath, MoveFileFlags flags)
        {
            // False when the source is missing, or when the destination exists and ReplaceExisting
            // is not in the flags; otherwise the destination is deleted first, because File.Move
            // throws if the destination exists.
            if (!File.Exists(sourceFilePath) || (File.Exists(destinationFilePath) && (flags & MoveFileFlags.ReplaceExisting) == 0))
                return false;
            File.Delete(destinationFilePath);
            File.Move(sourceFilePath, destinationFilePath);
            return true;
        }

        public override void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite)
        {
            File.Copy(sourceFilePath, destinationFilePath, overwrite);
        }

        public override PathType GetPathType(string path)
        {
            // A reparse point, such as a symbolic link or junction, counts as a virtual path;
            // anything else is a fixed path.
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0 ? PathType.VirtualPath : PathType.FixedPath;
        }

        public override FileAttributes GetPathAttributes(string path, FileInfoRefreshPolicy refreshPolicy)
        {
            // The refresh policy is not used; the attributes are read from disk on every call.
            return File.GetAttributes(path);
        }

        public override bool TryGetFileSizeInBytes(string filePath, FileInfoRefreshPolicy policy, out long size)
        {
            var info = new FileInfo(filePath);
            // A missing file gives size 0 and a false result.
            size = info.Exists ? info.Length : 0;
            return info.Exists;
        }

        public override DirectoryListing ListDirectory(string parentDirectory)
        {
            var listing = new DirectoryListing();
            // Directory.GetDirectories and GetFiles return each entry combined with
            // parentDirectory, so the listing holds full paths.
            foreach (string folder in Directory.GetDirectories(parentDirectory)) listing.Folders.Add(folder);
            foreach (string file in Directory.GetFiles(parentDirectory)) listing.Files.Add(file);
            return listing;
        }

        public override Stream OpenFile(string path, FileMode mode, FileAccess access)
        {
            // Without a share argument, other handles may read the file while it is open, but not
            // write to it.
            return new FileStream(path, mode, access, FileShare.Read);
        }

        public override Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }
    }
}
