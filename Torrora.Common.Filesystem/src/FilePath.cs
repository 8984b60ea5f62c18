/*
 * FilePath is the file-specific kind of FullPath. It gets its IFileSystem and validates the path
 * in the base constructor, and every member here then passes OriginalPath to that file system. The
 * object holds no file state of its own, so each call reflects the disk at that moment. The Move
 * overloads always include MoveFileFlags.Transactional. TryMove with explicit flags passes them
 * unchanged, so there Transactional applies only if the caller includes it.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Filesystem
{
    public sealed class FilePath : FullPath, IFilePath
    {
        public FilePath(string path) : base(path)
        {
        }

        public string FileName
        {
            get { return FileSystem.GetFileName(OriginalPath); }
        }

        public string FileNameWithoutExtension
        {
            get
            {
                string fileName, extension;
                FileSystem.ParseFileName(OriginalPath, out fileName, out extension);
                return fileName;
            }
        }

        [NotNull]
        public string FileExtension
        {
            get
            {
                string fileName, extension;
                FileSystem.ParseFileName(OriginalPath, out fileName, out extension);
                // ParseFileName can return a null extension, for example for "readme" with no dot,
                // so it is turned into "" to keep the NotNull promise.
                return extension ?? string.Empty;
            }
        }

        public bool TryGetFileSizeInBytes(out long size)
        {
            // The parameterless overload uses ReloadAlways, so every call asks the file system for
            // the size instead of using cached information.
            return TryGetFileSizeInBytes(FileInfoRefreshPolicy.ReloadAlways, out size);
        }

        public bool TryGetFileSizeInBytes(FileInfoRefreshPolicy policy, out long size)
        {
            return FileSystem.TryGetFileSizeInBytes(OriginalPath, policy, out size);
        }

        public bool TrySetLastWriteTimeUtc(DateTime creationTime)
        {
            // The value is forwarded as the UTC last-write time, and the file system's success
            // flag is returned as is.
            return FileSystem.TrySetLastWriteTimeUtc(OriginalPath, creationTime);
        }

        public void Delete()
        {
            FileSystem.RemoveFile(OriginalPath);
        }

        public bool TryDelete()
        {
            return FileSystem.TryRemoveFile(OriginalPath);
        }

        public void Move(IFullPath destinationPath)
        {
            Validate.ParamNotNull(destinationPath, "destinationPath");

            FileSystem.MoveFile(OriginalPath, destinationPath.OriginalPath, MoveFileFlags.Transactional);
        }

        public void Move(IFullPath destinationPath, MoveFileFlags moveFileFlags)
        {
            Validate.ParamNotNull(destinationPath, "destinationPath");
            // Transactional is ORed in, so callers can add flags but cannot remove it. For
            // example, passing only another flag still results in a transactional move.
            MoveFileFlags flags = MoveFileFlags.Transactional | moveFileFlags;

            FileSystem.MoveFile(OriginalPath, destinationPath.OriginalPath, flags);
        }

        public bool TryMove(IFullPath destinationPath)
        {
            // This default is Transactional alone, which matches what the non-Try Move uses.
            return TryMove(destinationPath, MoveFileFlags.Transactional);
        }

        public bool TryMove(IFullPath destinationPath, MoveFileFlags flags)
        {
            Validate.ParamNotNull(destinationPath, "destinationPath");
            // Unlike Move, these flags are passed through without adding Transactional.
            return FileSystem.TryMoveFile(OriginalPath, destinationPath.OriginalPath, flags);
        }

        public void CopyTo(IFilePath destination)
        {
            // Overwrite defaults to true, so an existing destination file is replaced.
            CopyTo(destination, true);
        }

        public void CopyTo(IFilePath destination, bool overwrite)
        {
            FileSystem.CopyFile(OriginalPath, destination.OriginalPath, overwrite);
        }

        public Stream OpenFile(FileMode fileMode, FileAccess fileAccess)
        {
            return FileSystem.OpenFile(OriginalPath, fileMode, fileAccess);
        }

        public Stream OpenFile(FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            return FileSystem.OpenFile(OriginalPath, fileMode, fileAccess, fileShare);
        }
    }
}
