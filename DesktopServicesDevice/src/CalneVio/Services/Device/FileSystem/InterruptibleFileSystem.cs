using System;
using System.Collections.Generic;
using System.IO;

using CalneVio.Services.Device.Storage;
using CalneVio.Services.FileSystem;

using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities.Native.FileSystem;


namespace CalneVio.Services.Device.FileSystem
{
    /// <summary>
    /// Abstraction of a file system
    /// </summary>

    internal partial class InterruptibleFileSystem : IInterruptibleFileSystem, IEncryptionSettings
    {
        #region Construction

        /// <summary>
        /// Constructs a file system.
        /// </summary>
        /// <param name="internalFileSystem"></param>
        public InterruptibleFileSystem(IDeviceInternal device, IMassStorageVolume volume, IFileSystem internalFileSystem, MassStorageVolumeAccessMode accessMode, Mode mode)
        {
            // The wrapper starts out available with the given inner file system. Nothing is
            // interrupted until InterputAccess is called.
            _filesystem = internalFileSystem;
            _fileSystemAvailable = true;
            // This lock guards only the availability flag and the encryption lookups. The cookie
            // and the _filesystem swap are not taken under it.
            _lock = new object();
            _interruptMode = mode;
            _accessMode = accessMode;
            _device = device;
            _volume = volume;

            // Device and volume are logged with ToString, so a null device or volume shows up as
            // empty text.
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::InterruptibleFileSystem:{0}] Created InterruptibleFileSystem.  Volume: {1}",
                _device, _volume); 
        }

        /// <summary>
        /// The finalizer passes false, which takes the InternalDispose(false) path.
        /// </summary>
        ~InterruptibleFileSystem()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes resources held by this object
        /// </summary>
        void InternalDispose()
        {
            // The parameterless form always disposes as if called from Dispose().
            this.InternalDispose(true);
        }

        /// <summary>
        /// Disposes resources held by this object
        /// </summary>
        /// <param name="disposing"></param>
        void InternalDispose(bool disposing)
        {
            // Once _filesystem is null, this block is skipped. Repeated disposal therefore
            // disposes the inner file system once and raises Destroyed once.
            if (disposing && null != _filesystem)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::!InterruptibleFileSystem:{0}] Disposing InterruptibleFileSystem.  Volume: {1}",
                    _device, _volume);

                // Access is closed before the inner file system is disposed. Calls arriving
                // meanwhile are then refused with FileSystemNotReadyException instead of reaching
                // a disposed object.
                _fileSystemAvailable = false;
                // The inner file system is disposed only if it implements IDisposable. Otherwise
                // the reference is simply dropped.
                IDisposable disposable = _filesystem as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                // From here on, the encryption properties report false because the cast on null
                // yields null.
                _filesystem = null;

                // Destroyed is raised after the reference is cleared. Handlers that query this
                // object see it as unavailable.
                raise_FileSystemInterrputEvent(this,
                    new InterruptibleFileSystemEventData(
                    InterruptibleFileSystemEventData.InterrputEvent.AccessInvalidated));
            }
        }

        #endregion

        #region IInterruptibleFileSystem

        /// <summary>
        /// Fires when the filesystem becomes interrpted
        /// </summary>
        public virtual event FileSystemInterrputEvent FileSystemInterrputEvent;
        protected virtual void raise_FileSystemInterrputEvent(IInterruptibleFileSystem sender, InterruptibleFileSystemEventData eventData)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot turn the invocation into a null call.
            FileSystemInterrputEvent e = null;
            e = this.FileSystemInterrputEvent;
            if ((e != null))
            {
                // Handlers run synchronously on the thread that caused the event. An exception
                // from a handler propagates to that caller.
                e(sender, eventData);
            }
        }

        /// <summary>
        /// Checks if the file system is available
        /// </summary>
        public virtual bool FileSystemAvailable
        {
            get
            {
                // The flag is read and written under _lock, so a value set on one thread is seen
                // on others.
                lock (_lock)
                {
                    return _fileSystemAvailable;
                }
            }
            set
            {
                lock (_lock)
                {
                    _fileSystemAvailable = value;
                }
            }
        }

        /// <summary>
        /// Returns interrupted access to the file system
        /// </summary>
        /// <param name="cookie"></param>
        public void ReturnAccess(object cookie, IFileSystem fileSystem)
        {
            // The precondition is that InterputAccess succeeded and its cookie has not been
            // returned yet. Calling this twice with the same cookie throws on the second call.
            if (null == _interruptCookie)
            {
                throw new InvalidOperationException("Filesystem not interrupted");
            }

            // The cookie must be the instance handed out by InterputAccess. Any other object,
            // including null, is rejected.
            if (!_interruptCookie.Equals(cookie))
            {
                throw new InvalidOperationException("Invalid interrupt cookie");
            }

            // The caller's file system replaces the inner one before access is reopened. Callers
            // that pass ValidateAccess after the next line therefore reach the new instance and
            // never the old one. The old instance is not disposed here.
            _filesystem = fileSystem;
            // Clearing the cookie ends the interruption, so a later InterputAccess can issue a new
            // one.
            _interruptCookie = null;
            // The file system becomes available only after the swap and the cookie reset are
            // complete.
            FileSystemAvailable = true;
        }

        /// <summary>
        /// Returns a failure to interrupted access to the filesystem
        /// </summary>
        /// <param name="cookie"></param>
        public void ReturnAccessFailed(object cookie)
        {
            // This has the same precondition as ReturnAccess: it needs an outstanding interruption
            // and its own cookie.
            if (null == _interruptCookie)
            {
                throw new InvalidOperationException("Filesystem not interrupted");
            }

            if (!_interruptCookie.Equals(cookie))
            {
                throw new InvalidOperationException("Invalid interrupt cookie");
            }

            // Only the cookie is cleared. FileSystemAvailable stays false and the inner file
            // system is kept, so every pass-through call goes on failing until the file system is
            // disposed or the flag is set again.
            _interruptCookie = null;

            // Subscribers learn that access did not come back. The event is raised on the calling
            // thread.
            raise_FileSystemInterrputEvent(this,
                new InterruptibleFileSystemEventData(
                InterruptibleFileSystemEventData.InterrputEvent.AccessReturnFailed));
        }

        /// <summary>
        /// Interrupts access to the filesystem to complete a device request
        /// </summary>
        /// <param name="cookie"></param>
        public void InterputAccess(out object cookie)
        {
            // Only Interruptible mode may be suspended. An Exclusive file system always throws
            // here and keeps serving desktop requests.
            if (InterruptibleFileSystem.Mode.Interruptible != _interruptMode)
            {
                throw new InvalidOperationException("Filesystem has exclusive access");
            }

            // This check refuses a second interruption while one is still outstanding, because the
            // flag is already false. It also refuses one after disposal. As a result, at most one
            // cookie is live at a time.
            if (!FileSystemAvailable)
            {
                throw new InvalidOperationException("Filesystem not currently available");
            }

            // A fresh object is used as the cookie, so only the exact instance handed out here
            // matches in ReturnAccess and ReturnAccessFailed. Object equality is by reference, so
            // no other value can stand in for it.
            _interruptCookie = new object();
            cookie = _interruptCookie;
            // The flag is cleared last. Calls already past ValidateAccess finish on the inner file
            // system, and later calls are refused.
            FileSystemAvailable = false;
        }

        /// <summary>
        /// Removes cached information about the filesystem state
        /// </summary>
        public void Invalidate()
        {
            // Cached state is dropped only for write-access volumes. For any other access mode
            // this method does nothing.
            if (MassStorageVolumeAccessMode.WriteAccess != _accessMode)
            {
                return;
            }

            // This expects the inner file system to be a DftpFileSystem when the volume has write
            // access.
            DftpFileSystem fs = _filesystem as DftpFileSystem;
            fs.Invalidate();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the filesystem mode
        /// </summary>
        public Mode InterruptMode
        {
            get
            {
                // The mode is fixed at construction and never changes afterwards.
                Mode mode = _interruptMode;
                return (mode);
            }
        }

        /// <summary>
        /// Returns the filesystem volume
        /// </summary>
        public IMassStorageVolume Volume
        {
            get
            {
                IMassStorageVolume volume = _volume;
                return (volume);
            }
        }

        #endregion

        #region IFileSystem

        /// <summary>
        /// Returns the file pattern that matches all contents of a folder.
        /// </summary>
        public virtual string MatchAllPattern
        {
            get
            {
                // Each pass-through checks availability first and throws
                // FileSystemNotReadyException while the file system is interrupted or after
                // disposal.
                ValidateAccess();
                string pattern = _filesystem.MatchAllPattern;
                return (pattern);
            }
        }

        /// <summary>
        /// Returns the file system path limit. The maximum path in the filesystem.
        /// </summary>
        public virtual int MaxPathLimit
        {
            get
            {
                ValidateAccess();
                int limit = _filesystem.MaxPathLimit;
                return (limit);
            }
        }

        /// <summary>
        /// Checks if file or folder exists at the path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool Exists(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::Exists:{0}] Exists.  Path: {1}",
                    _device, path);

            // The availability check and the forwarded call are separate steps. An interruption
            // that starts between them does not stop the call already in flight.
            ValidateAccess();
            bool exists = _filesystem.Exists(path);
            return (exists);
        }

        /// <summary>
        /// Returns the volume associated with a root path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual IFileVolume GetPathVolume(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetPathVolume:{0}] GetPathVolume.  Path: {1}",
                    _device, path);

            ValidateAccess();
            IFileVolume volume = _filesystem.GetPathVolume(path);
            return (volume);
        }

        /// <summary>
        /// Checks if the path refers to a folder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool IsFolder(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::IsFolder:{0}] IsFolder.  Path: {1}",
                    _device, path);

            ValidateAccess();
            bool isFolder = _filesystem.IsFolder(path);
            return (isFolder);
        }

        /// <summary>
        /// Checks if the path refers to a file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool IsFile(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::IsFile:{0}] IsFolder.  Path: {1}",
                    _device, path);

            ValidateAccess();
            bool isFile = _filesystem.IsFile(path);
            return (isFile);
        }

        /// <summary>
        /// Checks if a path refers to an immutable location.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool IsDeletable(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::IsDeletable:{0}] IsDeletable.  Path: {1}",
                    _device, path);

            ValidateAccess();
            bool isDeletable = _filesystem.IsDeletable(path);
            return (isDeletable);
        }

        /// <summary>
        /// Returns a file's attributes.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual FileAttributes GetPathAttributes(string path, FileInfoRefreshPolicy policy)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetPathAttributes:{0}] GetPathAttributes.  Path: {1}",
                    _device, path);

            ValidateAccess();
            FileAttributes attributes = _filesystem.GetPathAttributes(path, policy);
            return (attributes);
        }

        /// <summary>
        /// Adds additional attributes to an existing file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="attributes"></param>
        public virtual void AddPathAttributes(string path, FileAttributes[] attributes)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::AddPathAttributes:{0}] AddPathAttributes. Path: {1}",
                    _device, path);

            ValidateAccess();
            _filesystem.AddPathAttributes(path, attributes);
        }

        /// <summary>
        /// Removes attributes from an existing file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="attributes"></param>
        public virtual void RemovePathAttributes(string path, FileAttributes[] attributes)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::RemovePathAttributes:{0}] RemovePathAttributes. Path: {1}",
                    _device, path);

            ValidateAccess();
            _filesystem.RemovePathAttributes(path, attributes);
        }

        /// <summary>
        /// Creates a new directory. Parent directories must exist.
        /// </summary>
        /// <param name="path"></param>
        /// <throws>DirectoryNotFoundException</throws>
        public virtual void CreateDirectory(string directoryPath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::CreateDirectory:{0}] CreateDirectory. Path: {1}",
                    _device, directoryPath);

            ValidateAccess();
            _filesystem.CreateDirectory(directoryPath);
        }

        /// <summary>
        /// Removes an empty directory.
        /// <remarks>
        /// Does not throw exceptions.
        /// </remarks>
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool TryRemoveFolder(string directoryPath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::TryRemoveFolder:{0}] TryRemoveFolder. Path: {1}",
                    _device, directoryPath);

            // Try methods never throw for unavailability. They report false instead, just as if
            // the operation itself had failed.
            bool removed = TryValidateAccess() ? _filesystem.TryRemoveFolder(directoryPath) : false;
            return (removed);
        }

        /// <summary>
        /// Removes a directory. Recursive
        /// <remarks>
        /// May throw exceptions.
        /// </remarks>
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual void RemoveFolder(string directoryPath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::RemoveFolder:{0}] RemoveFolder. Path: {1}",
                    _device, directoryPath);

            ValidateAccess();
            _filesystem.RemoveFolder(directoryPath);
        }

        /// <summary>
        /// Moves a directory to a new location.
        /// </summary>
        /// <param name="sourceDirectoryPath"></param>
        /// <param name="destinationDirectoryPath"></param>
        public virtual void MoveDirectory(string sourceDirectoryPath, string destinationDirectoryPath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::MoveDirectory:{0}] MoveDirectory. SourcePath: {1} DestinationPath: {2}",
                    _device, sourceDirectoryPath, destinationDirectoryPath);

            ValidateAccess();
            _filesystem.MoveDirectory(sourceDirectoryPath, destinationDirectoryPath);
        }

        /// <summary>
        /// Opens a file or file stream
        /// </summary>
        /// <param name="path"></param>
        /// <param name="mode"></param>
        /// <param name="access"></param>
        /// <param name="share"></param>
        /// <returns></returns>
        public virtual Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::OpenFile:{0}] OpenFile. Path: {1}",
                    _device, path);

            ValidateAccess();
            // The returned stream belongs to the caller. An interruption or disposal later on does
            // not close it, because only calls made through this wrapper are checked.
            Stream stream = _filesystem.OpenFile(path, mode, access, share);
            return (stream);
        }

        /// <summary>
        /// Opens a file or file stream with exclusive access to the file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="mode"></param>
        /// <param name="access"></param>
        /// <returns></returns>
        public virtual Stream OpenFile(string path, FileMode mode, FileAccess access)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::OpenFile:{0}] OpenFile. Path: {1}",
                    _device, path);

            ValidateAccess();
            Stream stream = _filesystem.OpenFile(path, mode, access);
            return (stream);
        }

        /// <summary>
        /// Checks if a folder or file name has any invalid characters
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool HasInvalidCharacters(string fileName)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::HasInvalidCharacters:{0}] HasInvalidCharacters. File/folder name: {1}",
                    _device, fileName);

            ValidateAccess();
            bool invalid = _filesystem.HasInvalidCharacters(fileName);
            return (invalid);
        }

        /// <summary>
        /// Removes a file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual void RemoveFile(string filePath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::RemoveFile:{0}] RemoveFile. Path: {1}",
                    _device, filePath);

            ValidateAccess();
            _filesystem.RemoveFile(filePath);
        }

        /// <summary>
        /// Removes a file without throwing an exception.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual bool TryRemoveFile(string filePath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::TryRemoveFile:{0}] TryRemoveFile. Path: {1}",
                    _device, filePath);

            bool removed = TryValidateAccess() ? _filesystem.TryRemoveFile(filePath) : false;
            return (removed);
        }

        /// <summary>
        /// Moves a file to atomically without throwing exceptions.
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        public virtual bool TryMoveFile(string sourceFilePath, string destinationFilePath,
            MoveFileFlags flags)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::TryMoveFile:{0}] TryMoveFile. SourcePath: {1} DestinationPath: {2}",
                    _device, sourceFilePath, destinationFilePath);

            bool moved = TryValidateAccess() ? _filesystem.TryMoveFile(sourceFilePath, destinationFilePath, flags) : false;
            return (moved);
        }

        /// <summary>
        /// Moves a file to atomically, but may throw an exception.
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        public virtual void MoveFile(string sourceFilePath, string destinationFilePath, MoveFileFlags flags)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::MoveFile:{0}] MoveFile. SourcePath: {1} DestinationPath: {2}",
                    _device, sourceFilePath, destinationFilePath);

            ValidateAccess();
            _filesystem.MoveFile(sourceFilePath, destinationFilePath, flags);
        }

        /// <summary>
        /// Copies a file.
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <param name="destinationFilePath"></param>
        /// <param name="overwrite"></param>
        public virtual void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::CopyFile:{0}] CopyFile. SourcePath: {1} DestinationPath: {2}",
                    _device, sourceFilePath, destinationFilePath);

            ValidateAccess();
            _filesystem.CopyFile(sourceFilePath, destinationFilePath, overwrite);
        }

        /// <summary>
        /// Checks if the directory supports write access
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public virtual bool DirectoryHasWriteAccess(string directoryPath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::DirectoryHasWriteAccess:{0}] DirectoryHasWriteAccess. Path: {1}",
                    _device, directoryPath);

            ValidateAccess();
            bool hasAccess = _filesystem.DirectoryHasWriteAccess(directoryPath);
            return (hasAccess);
        }

        /// <summary>
        /// Returns the parent the path is contained under.
        /// </summary>
        /// <remarks>
        /// Returns empty string if no containing folder is present.
        /// </remarks>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual string GetParentDirectory(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetParentDirectory:{0}] GetParentDirectory. Path: {1}",
                    _device, path);


            ValidateAccess();
            string directory = _filesystem.GetParentDirectory(path);
            return (directory);
        }

        /// <summary>
        /// Gets an enumerator for the directories in a parent directory.
        /// </summary>
        /// <param name="parentPath"></param>
        /// <returns></returns>
        public virtual IEnumerable<string> GetDirectories(string parentDirectory, bool recursiveLookup)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetDirectories:{0}] GetDirectories. Path: {1} Recursive: {2}",
                    _device, parentDirectory, recursiveLookup);

            ValidateAccess();
            // Availability is checked only when the enumerable is requested. Iterating it later
            // goes straight to the inner file system without a further check.
            IEnumerable<string> enumerator = _filesystem.GetDirectories(parentDirectory, recursiveLookup);
            return (enumerator);
        }

        /// <summary>
        /// Gets an enumerator for the directories in a parent directory.
        /// </summary>
        /// <param name="parentPath"></param>
        /// <returns></returns>
        public virtual IEnumerable<string> GetDirectories(string parentDirectory)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetDirectories:{0}] GetDirectories. Path: {1}",
                    _device, parentDirectory);


            ValidateAccess();
            IEnumerable<string> enumerator = _filesystem.GetDirectories(parentDirectory);
            return (enumerator);
        }

        /// <summary>
        /// Gets an enumerator for the files in a parent directory.
        /// </summary>
        /// <param name="parentDirectory"></param>
        /// <param name="recursiveLookup"></param>
        /// <returns></returns>
        public virtual IEnumerable<string> GetFiles(string parentDirectory, bool recursiveLookup)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFiles:{0}] GetFiles. Path: {1} Recursive: {2}",
                    _device, parentDirectory, recursiveLookup);

            ValidateAccess();
            IEnumerable<string> enumerator = _filesystem.GetFiles(parentDirectory, recursiveLookup);
            return (enumerator);
        }

        /// <summary>
        /// Gets an enumerator for the files in a parent directory.
        /// </summary>
        /// <param name="parentDirectory"></param>
        /// <returns></returns>
        public virtual IEnumerable<string> GetFiles(string parentDirectory)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFiles:{0}] GetFiles. Path: {1} ",
                    _device, parentDirectory);


            ValidateAccess();
            IEnumerable<string> enumerator = _filesystem.GetFiles(parentDirectory);
            return (enumerator);
        }

        /// <summary>
        /// Converts a full path to a relative one
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public virtual string GetRelativePath(string basePath, string fullPath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetRelativePath:{0}] GetRelativePath. BasePath: {1} FullPath: {2}",
                    _device, basePath, fullPath);


            ValidateAccess();
            string relativePath = _filesystem.GetRelativePath(basePath, fullPath);
            return (relativePath);
        }

        /// <summary>
        /// Computes the bast path from a full path and a relative one.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public virtual string GetRootPathForRelativePath(string fullPath, string relativePath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetRootPathForRelativePath:{0}] GetRootPathForRelativePath. FullPath: {1} RelativePath: {2}",
                    _device, fullPath, relativePath);


            ValidateAccess();
            string root = _filesystem.GetRootPathForRelativePath(fullPath, relativePath);
            return (root);
        }

        /// <summary>
        /// Returns filesystem info for a path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual IFileSystemInfo GetFileSystemInfo(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFileSystemInfo:{0}] GetFileSystemInfo. Path: {1}",
                    _device, path);


            ValidateAccess();
            IFileSystemInfo info = _filesystem.GetFileSystemInfo(path);
            return (info);
        }

        /// <summary>
        /// Sets a new time stamp for the file, if it exists.
        /// Does not throw exceptions.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="creationTime"></param>
        public virtual bool TrySetLastWriteTimeUtc(string filePath, DateTime creationTime)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::TrySetLastWriteTimeUtc:{0}] TrySetLastWriteTimeUtc. Path: {1}",
                    _device, filePath);
 
            // While the file system is unavailable, this returns false without touching the file.
            bool setLastWriteTime = TryValidateAccess() ? _filesystem.TrySetLastWriteTimeUtc(filePath, creationTime) : false;
            return (setLastWriteTime);
        }

        /// <summary>
        /// Gets a file descriptor for a path in the filesystem.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual FileDescriptor GetFileDescriptor(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFileDescriptor:{0}] GetFileDescriptor. Path: {1}",
                    _device, path);


            ValidateAccess();
            FileDescriptor descriptor = _filesystem.GetFileDescriptor(path);
            return (descriptor);
        }

        /// <summary>
        /// Gets the file size ignoring cache lookups
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="policy"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public virtual bool TryGetFileSizeInBytes(string filePath, FileInfoRefreshPolicy policy, out long size)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::TryGetFileSizeInBytes:{0}] TryGetFileSizeInBytes. Path: {1} CacheLookup: {2}",
                    _device, filePath, policy);


            // The out value is set to 0 first, so the caller always gets a defined size. It stays
            // 0 when access is refused, because the inner call is skipped.
            size = 0;
            // When access is available, the inner call overwrites size, and its result decides the
            // return value.
            bool found = TryValidateAccess() ? _filesystem.TryGetFileSizeInBytes(filePath, policy, out size) : false;
            return (found);
        }

        /// <summary>
        /// Checks if a path is relative
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool IsRelative(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::IsRelative:{0}] IsRelative. Path: {1}",
                    _device, path);


            ValidateAccess();
            bool isRelative = _filesystem.IsRelative(path);
            return (isRelative);
        }

        /// <summary>
        /// Gets the root directory path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual string GetRootPath(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetRootPath:{0}] GetRootPath. Path: {1}",
                    _device, path);


            ValidateAccess();
            string root = _filesystem.GetRootPath(path);
            return (root);
        }

        /// <summary>
        ///  Executes a process in the background with redirected standard streams
        /// </summary>
        /// <param name="path"></param>
        public virtual void StartProcess(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::StartProcess:{0}] StartProcess. Path: {1}",
                    _device, path);


            ValidateAccess();
            _filesystem.StartProcess(path);
        }

        /// <summary>
        /// Gets the native filesystem path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual string GetNativePath(string path)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetNativePath:{0}] GetNativePath.  Path: {1}",
                       _device, path);

            ValidateAccess();
            string nativePath = _filesystem.GetNativePath(path);
            return (nativePath);
        }

        /// <summary>
        /// Combines a relative path with an existing base path to create a full one.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual string GetCombinedPath(string basePath, string relativePath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetCombinedPath:{0}] GetCombinedPath. BasePath: {1} RelativePath: {2}",
                    _device, basePath, relativePath);


            ValidateAccess();
            string combinedPath = _filesystem.GetCombinedPath(basePath, relativePath);
            return (combinedPath);
        }

        /// <summary>
        /// Constructs a file name from its name and extension
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public virtual string GetFileName(string fileName, string extension)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFileName:{0}] GetFileName. Path: {1} Extension: {2}",
                    _device, fileName, extension);


            ValidateAccess();
            string name = _filesystem.GetFileName(fileName, extension);
            return (name);
        }

        /// <summary>
        /// Gets the name of the input file without the directory name
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual string GetFileName(string filePath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFileName:{0}] GetFileName. Path: {1}",
                    _device, filePath);


            ValidateAccess();
            string fileName = _filesystem.GetFileName(filePath);
            return (fileName);
        }

        /// <summary>
        /// Splits a file name into the name and extension
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <param name="fileExtension"></param>
        public virtual void ParseFileName(string filePath, out string fileName, out string fileExtension)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::ParseFileName:{0}] ParseFileName. Path: {1} ",
                    _device, filePath);


            ValidateAccess();
            _filesystem.ParseFileName(filePath, out fileName, out fileExtension);
        }

        /// <summary>
        /// Returns a path's last extension
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual string GetFileExtension(string filePath)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetFileExtension:{0}] GetFileExtension. Path: {1} ",
                    _device, filePath);


            ValidateAccess();
            string fileExtension = _filesystem.GetFileExtension(filePath);
            return (fileExtension); ;
        }

        /// <summary>
        /// Checks if the input path matches a set of patterns.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="patterns"></param>
        /// <returns></returns>
        public virtual bool IsPathMatchesPatterns(string path, IEnumerable<string> patterns)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::IsPathMatchesPatterns:{0}] IsPathMatchesPatterns. Path: {1} ",
                    _device, path);


            ValidateAccess();
            bool matched = _filesystem.IsPathMatchesPatterns(path, patterns);
            return (matched);
        }

        /// <summary>
        /// Returns a single regular expression for matching against an extension.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public virtual string GetExtensionMatchPattern(string extension)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetExtensionMatchPattern:{0}] GetExtensionMatchPattern. Extension: {1} ",
                    _device, extension);


            ValidateAccess();
            string pattern = _filesystem.GetExtensionMatchPattern(extension);
            return (pattern);
        }

        /// <summary>
        /// Converts a Windows file/folder name to a normalized one under the VMFS specification.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual string NormalizePathComponent(string pathComponent)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::NormalizePathComponent:{0}] NormalizePathComponent. Extension: {1} ",
                    _device, pathComponent);


            ValidateAccess();
            string normalizedName = _filesystem.NormalizePathComponent(pathComponent);
            return (normalizedName);
        }

        /// <summary>
        /// Converts extensions to wildcard extensions that match all possible case combinations.
        /// </summary>
        /// <param name="extensions"></param>
        /// <returns></returns>
        public virtual IEnumerable<string> GetWildcardExtensions(IEnumerable<string> extensions)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::GetWildcardExtensions:{0}] GetWildcardExtensions. ",
                    _device);


            ValidateAccess();
            IEnumerable<string> wildcardExtensions = _filesystem.GetWildcardExtensions(extensions);
            return (wildcardExtensions);
        }

        /// <summary>
        /// Creates a streaming enumerator for the contents of a directory, typically for UI presentation.
        /// </summary>
        /// <param name="parentDirectory"></param>
        /// <returns></returns>
        public virtual DirectoryListing ListDirectory(string parentDirectory)
        {
            // do not use the logging API here unless we log somewhere else
            LogFunction("[Torrora::Desktop::Services::Device::FileSystem::InterruptibleFileSystem::ListDirectory:{0}] ListDirectory. Path: {1}",
                    _device, parentDirectory);


            ValidateAccess();
            // The listing is produced by the inner file system. Like the enumerables, it is
            // checked only when it is created.
            DirectoryListing enumerator = _filesystem.ListDirectory(parentDirectory);
            return (enumerator);
        }

        #endregion

        #region IEncryptionSettings

        /// <summary>
        /// Checks if encryption is on.
        /// </summary>
        public virtual bool IsEncryptionOn
        {
            get
            {
                lock (_lock)
                {
                    // This does not check availability. It answers while the file system is
                    // interrupted and returns false once the inner file system is gone or when it
                    // does not implement IEncryptionSettings.
                    IEncryptionSettings settings = _filesystem as IEncryptionSettings;
                    return (null != settings ? settings.IsEncryptionOn : false);
                }
            }
        }

        /// <summary>
        /// Checks if media encryption is on.
        /// </summary>
        public virtual bool IsMediaEncryptionOn
        {
            get
            {
                lock (_lock)
                {
                    // This follows the same rules as IsEncryptionOn: there is no availability
                    // check, and the answer is false without an IEncryptionSettings inner file
                    // system.
                    IEncryptionSettings settings = _filesystem as IEncryptionSettings;
                    return (null != settings ? settings.IsMediaEncryptionOn : false);
                }
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Validates filesystem access
        /// </summary>
        private void ValidateAccess()
        {
            // Both interruption and disposal make this throw. The exception type lets callers tell
            // "not ready" apart from errors of the inner file system.
            if (FileSystemAvailable != true)
            {
                throw new FileSystemNotReadyException("Interruptible Filesystem not available");
            }
        }

        /// <summary>
        /// Validates filesystem access
        /// </summary>
        private bool TryValidateAccess()
        {
            // This is the non-throwing counterpart used by the Try methods. It reads the same
            // locked flag.
            return (FileSystemAvailable == true);
        }

        /// <summary>
        /// Log function calls
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        private void LogFunction(string format, params object[] args)
        {
        }

        #endregion

        /// <summary>
        /// Interruptible is 0, so a default Mode value means interruptible. Only Exclusive blocks
        /// InterputAccess.
        /// </summary>
        public enum Mode
        {
            Exclusive = 1,
            Interruptible = 0
        }

        /// <summary>
        /// Both branches end in InternalDispose(bool). The managed path reaches it through the
        /// parameterless overload.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                InternalDispose();
            }
            else
            {
                InternalDispose(false);
            }
        }

        /// <summary>
        /// Disposal removes the finalizer from the queue, so InternalDispose is not run a second
        /// time by the garbage collector.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // prevent the presence of a finalizer from running the finalizer on objects that
            // have already been disposed.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// This is null only after disposal. ReturnAccess may replace it with the file system
        /// passed by the caller.
        /// </summary>
        private IFileSystem _filesystem;
        private object _lock;
        /// <summary>
        /// While this is false, every pass-through call throws or, for Try methods, returns false.
        /// </summary>
        private bool _fileSystemAvailable;
        private string _currentFileSystemClient;
        private Mode _interruptMode;
        /// <summary>
        /// A non-null value means an interruption is outstanding and is waiting for ReturnAccess or
        /// ReturnAccessFailed.
        /// </summary>
        private object _interruptCookie;
        private IDeviceInternal _device;
        /// <summary>
        /// Invalidate acts only on WriteAccess volumes.
        /// </summary>
        private MassStorageVolumeAccessMode _accessMode;
        private IMassStorageVolume _volume;

    }

}
