/*
 * Adapts a device file system, reached through IDftpFileSystemInternal, to a Win32-style file
 * system API that takes "original" backslash paths. Each call converts the original path to the
 * device's native slash form with _nativePathConverter, calls the device, and keeps a
 * DftpFileSystemCache, keyed by original path, in step with the result. Every access to that cache
 * is made under _cacheLock. Reads check cached stat data before asking the device, and writes call
 * the device first and then update, move or remove cache entries, or drop a parent's child list.
 * Attributes are mapped between the device's DfaAttributes and FileAttributes, and only Hidden and
 * ReadOnly can be written back. A second class turns a rooted original path into the
 * Win32-compatible form used by the base class, and back again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Native.FileSystem;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// Pairs a device path root with a cache of stat results, directory listings and encryption
    /// flags. Callers pass original paths, and native paths exist only between a conversion and the
    /// device call.
    /// </summary>
    public class DftpFileSystem : Torrora.Common.Filesystem.FileSystem, IFileSystem, IDisposable, IEncryptionSettings
    {
        /// <summary>
        /// The base class gets Win32 path operations and the original-to-Win32 converter, so
        /// base-class path logic works on the Win32-compatible form. This class converts to native
        /// paths on its own.
        /// </summary>
        public DftpFileSystem(IDftpFileSystemInternal dftpFileSystemInternal)
            : base(new Win32PathOperations(), new DftpOriginalToWin32Converter())
        {
            _internalFileSystem = dftpFileSystemInternal;

            _cache = new DftpFileSystemCache(this);

            _nativePathConverter = new DftpOriginalToNativeConverter();
            // Only ListDirectory uses this converter, to map native child names back to original
            // paths, because device names of encrypted files end with EncryptionExtension.
            _nativeEncryptedPathConverter = new DftpOriginalToNativeEncryptedConverter();

            // The device reports its root in native form, and RootPath holds it in original form
            // for callers.
            RootPath = _nativePathConverter.ConvertBack(_internalFileSystem.RootPath);
        }

        public string RootPath { get; private set; }

        public int MaxPathLimit
        {
            get { return DftpFileSystemMaxPathLength; }
        }

        /// <summary>
        /// Throws an IOException with no message when the device refuses the move.
        /// </summary>
        public void MoveFile(string originalPath, string destinationPath, MoveFileFlags moveFileFlags)
        {
            if (!TryMoveFile(originalPath, destinationPath, moveFileFlags))
            {
                throw new IOException();
            }
        }

        public bool IsEncryptionOn
        {
            get { return _internalFileSystem.IsEncryptionOn; }
        }

        public bool IsMediaEncryptionOn
        {
            get { return _internalFileSystem.IsMediaEncryptionOn; }
        }

        public void Invalidate()
        {
            _internalFileSystem.Invalidate();
        }

        /// <summary>
        /// Existence means only that stat data can be had, so folders count as existing too. The
        /// size is thrown away. RefreshOnDemand skips the direct cache read in
        /// TryGetFileSizeInBytes, but GetDeviceFileInfo still returns a cached entry if one is
        /// present.
        /// </summary>
        public bool Exists(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            long size;
            return TryGetFileSizeInBytes(path, FileInfoRefreshPolicy.RefreshOnDemand, out size);
        }

        /// <summary>
        /// ValidatePath comes from the base class. Every path it accepts as DFTP is reported as
        /// Win32, and any other result throws NotSupportedException.
        /// </summary>
        public PathType GetPathType(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            if (ValidatePath(path) != PathValidationResult.DFTP)
            {
                throw new NotSupportedException();
            }

            return PathType.Win32;
        }

        /// <summary>
        /// Passes checkVolumeRoot as true, so the device root is stat-ed through GetRootInformation
        /// instead of the cache, and DeviceRootFlag then counts as a folder. Any IOException while
        /// reading attributes gives false.
        /// </summary>
        public bool IsFolder(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            DfaAttributes attributes;
            return TryGetDfaAttributes(path, out attributes, true) && IsFolder(attributes);
        }

        /// <summary>
        /// Unlike IsFolder, passes checkVolumeRoot as false, so even the root path goes through the
        /// normal cache and stat route. Only the Regular bit makes a path a file.
        /// </summary>
        public bool IsFile(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            DfaAttributes attributes;
            bool result = TryGetDfaAttributes(path, out attributes, false) &&
                          ((attributes & DfaAttributes.Regular) ==
                           DfaAttributes.Regular);

            return result;
        }

        /// <summary>
        /// Paths that fail DFTP validation are never deletable. A valid path whose attributes can't
        /// be read counts as deletable. If any bit of NonDeletableAttributes is set, the path is
        /// not deletable: a ReadOnly file gives false, and a plain regular file gives true.
        /// </summary>
        public bool IsDeletable(string path)
        {
            if (ValidatePath(path) != PathValidationResult.DFTP)
            {
                return false;
            }

            DfaAttributes attributes;
            return !TryGetDfaAttributes(path, out attributes, true) ||
                   !BitField.AnyBitsIn((int)attributes, (int)NonDeletableAttributes);
        }

        /// <summary>
        /// The policy decides whether cached stat data may be used. For a regular file the mapping
        /// can list the parent folder to learn the encryption flag, as IsEncrypted does.
        /// </summary>
        public FileAttributes GetPathAttributes(string path, FileInfoRefreshPolicy refreshPolicy)
        {
            return GetFileAttributes(path,
                GetDfaAttributes(path, true, refreshPolicy));
        }

        /// <summary>
        /// Reads the current bits with NoRefresh, so cached data is used when present. It ORs in
        /// the new bits, writes them, then reads them back. For example, a ReadOnly file with
        /// Hidden added is written as ReadOnly|Hidden. Any attribute other than Hidden or ReadOnly
        /// makes GetDfaAttributesFromFileAttributes throw before the device is touched.
        /// </summary>
        public void AddPathAttributes(string path, params FileAttributes[] attributes)
        {
            FileAttributes? combinedAttribute = Torrora.Common.Filesystem.FileSystem.GetCombinedAttribute(attributes);
            // Nothing to add when the combined value is empty, so the device and cache are left
            // alone.
            if (!combinedAttribute.HasValue)
            {
                return;
            }

            DfaAttributes attributesToAdd =
                GetDfaAttributesFromFileAttributes(combinedAttribute.Value);
            DfaAttributes allPathAttributes = GetDfaAttributes(path, true, FileInfoRefreshPolicy.NoRefresh);

            uint newAttributes = (uint)(allPathAttributes | attributesToAdd);

            string nativePath = _nativePathConverter.ConvertTo(path);

            _internalFileSystem.SetPathAttributes(nativePath, newAttributes);

            // Stat-ing again after the write caches what the device actually stored, not the value
            // computed here.
            IDeviceFileInfo newInfo = _internalFileSystem.GetFileStat(nativePath);

            lock (_cacheLock)
            {
                _cache.UpdateInformation(path, newInfo);
            }
        }

        /// <summary>
        /// Same flow as AddPathAttributes, but clears bits with AND NOT. Removing ReadOnly from
        /// Hidden|ReadOnly writes Hidden.
        /// </summary>
        public override void RemovePathAttributes(string path, params FileAttributes[] attributes)
        {
            FileAttributes? combinedAttribute = Torrora.Common.Filesystem.FileSystem.GetCombinedAttribute(attributes);
            if (!combinedAttribute.HasValue)
            {
                return;
            }

            DfaAttributes attributesToRemove =
                GetDfaAttributesFromFileAttributes(combinedAttribute.Value);
            DfaAttributes allPathAttributes = GetDfaAttributes(path, true, FileInfoRefreshPolicy.NoRefresh);

            uint newAttributes = (uint) allPathAttributes & ~(uint) attributesToRemove;

            string nativePath = _nativePathConverter.ConvertTo(path);

            _internalFileSystem.SetPathAttributes(nativePath, newAttributes);

            IDeviceFileInfo newInfo = _internalFileSystem.GetFileStat(nativePath);

            lock (_cacheLock)
            {
                _cache.UpdateInformation(path, newInfo);
            }
        }

        /// <summary>
        /// The parent's cached child list is dropped before the device call, so the next
        /// ListDirectory of the parent reads the device again and sees the new folder.
        /// </summary>
        public void CreateDirectory(string directoryPath)
        {
            Validate.ParamNotNullOrEmpty(directoryPath, "path");

            string nativePath = _nativePathConverter.ConvertTo(directoryPath);

            lock (_cacheLock)
            {
                _cache.TryClearChildInformation(GetParentDirectory(directoryPath));
            }

            _internalFileSystem.CreateDirectory(nativePath);
        }

        public void RemoveFolder(string directoryPath)
        {
            if (!TryRemoveFolder(directoryPath))
            {
                throw new IOException();
            }
        }

        /// <summary>
        /// On device failure the result says whether the path is no longer a folder. A folder that
        /// is already gone gives true, and one that is still there gives false. The cache entry is
        /// removed only after a real removal.
        /// </summary>
        public bool TryRemoveFolder(string directoryPath)
        {
            Validate.ParamNotNullOrEmpty(directoryPath, "path");

            string nativePath = _nativePathConverter.ConvertTo(directoryPath);

            bool status = _internalFileSystem.TryRemovePath(nativePath);

            if (!status)
            {
                return IsFolder(directoryPath) == false;
            }

            lock (_cacheLock)
            {
                _cache.Remove(directoryPath, false);
            }

            return true;
        }

        /// <summary>
        /// The device move gets native folder paths ending in '/'. If that move fails,
        /// DftpRenameFolderHelper is tried with the original paths. Only when both fail does it
        /// throw. The cache entries are moved only after one of them succeeds.
        /// </summary>
        public void MoveDirectory(string sourceDirectoryPath, string destinationDirectoryPath)
        {
            Validate.ParamNotNullOrEmpty(sourceDirectoryPath, "sourceDirectoryPath");
            Validate.ParamNotNullOrEmpty(destinationDirectoryPath, "destinationDirectoryPath");

            string sourcePath =
                NormalizeDftpFolderPath(_nativePathConverter.ConvertTo(sourceDirectoryPath));
            string destinationPath =
                NormalizeDftpFolderPath(_nativePathConverter.ConvertTo(destinationDirectoryPath));

            if (!_internalFileSystem.TryMovePath(sourcePath, destinationPath) &&
                !DftpRenameFolderHelper.TryWorkaroundRename(sourceDirectoryPath, destinationDirectoryPath, this))
            {
                throw new IOException("Dtfp Rename Workaround Failed.");
            }

            lock (_cacheLock)
            {
                _cache.Move(sourceDirectoryPath, destinationDirectoryPath, false);
            }
        }

        /// <summary>
        /// Read access needs FileMode.Open, or else an ArgumentException is thrown. Write access
        /// goes through PutFile, and ReadWrite or any other access throws NotSupportedException.
        /// </summary>
        public Stream OpenFile(string path, FileMode mode, FileAccess access)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            string nativePath = _nativePathConverter.ConvertTo(path);

            if (access == FileAccess.Read)
            {
                Validate.AssertIsTrue<ArgumentException>(FileMode.Open == mode);

                return _internalFileSystem.GetFile(nativePath);
            }
            if (access == FileAccess.Write)
            {
                // Stays true for Create and CreateNew, which the switch doesn't list. Those modes
                // ask the device for a new file without checking whether one exists.
                bool createNewFile = true;

                switch (mode)
                {
                    case FileMode.Open:
                    case FileMode.Truncate:
                        {
                            // Open and Truncate require the file to exist. Open reuses the existing
                            // file, while Truncate asks the device for a new one to clear it.
                            ValidateFileExists(path);
                            createNewFile = mode == FileMode.Truncate;
                            break;
                        }
                    // The file may be created here, so the parent's cached child list is dropped,
                    // just as CreateDirectory does.
                    case FileMode.OpenOrCreate:
                        {
                            lock (_cacheLock)
                            {
                                _cache.TryClearChildInformation(GetParentDirectory(path));
                            }
                            createNewFile = false;
                            break;
                        }
                    case FileMode.Append:
                        {
                            createNewFile = false;
                            break;
                        }
                }

                Stream fileStream = _internalFileSystem.PutFile(nativePath, createNewFile);

                if (mode == FileMode.Append)
                {
                    // PutFile with createNewFile false keeps the existing content, and seeking to
                    // the end makes writes append after it.
                    fileStream.Seek(0, SeekOrigin.End);
                }

                return fileStream;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The share mode is not passed on, and the call behaves exactly like the three-argument
        /// overload.
        /// </summary>
        public Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return OpenFile(path, mode, access);
        }

        public void RemoveFile(string filePath)
        {
            if (!TryRemoveFile(filePath))
            {
                throw new IOException();
            }
        }

        /// <summary>
        /// Clears ReadOnly and Hidden first, so the file can be removed. If either step fails, the
        /// result reports whether the path is no longer a file. For example, deleting a file that
        /// is already missing returns true, because IsFile is false.
        /// </summary>
        public bool TryRemoveFile(string filePath)
        {
            Validate.ParamNotNullOrEmpty(filePath, "filePath");

            if (
                !TryRemovePathAttributes(filePath,
                    FileAttributes.ReadOnly,
                    FileAttributes.Hidden))
            {
                return IsFile(filePath) == false;
            }

            string nativePath = _nativePathConverter.ConvertTo(filePath);

            bool removed = _internalFileSystem.TryRemovePath(nativePath);

            if (!removed)
            {
                return IsFile(filePath) == false;
            }

            lock (_cacheLock)
            {
                _cache.Remove(filePath, true);
            }

            return true;
        }

        /// <summary>
        /// Returns false without touching the cache when the device move fails. The flags are not
        /// passed to the device.
        /// </summary>
        public bool TryMoveFile(string sourceFilePath, string destinationFilePath, MoveFileFlags flags)
        {
            Validate.ParamNotNullOrEmpty(sourceFilePath, "sourceFilePath");
            Validate.ParamNotNullOrEmpty(destinationFilePath, "destinationFilePath");

            string sourcePath = _nativePathConverter.ConvertTo(sourceFilePath);
            string destinationPath = _nativePathConverter.ConvertTo(destinationFilePath);

            if (!_internalFileSystem.TryMovePath(sourcePath, destinationPath))
            {
                return false;
            }

            lock (_cacheLock)
            {
                _cache.Move(sourceFilePath, destinationFilePath, true);
            }

            return true;
        }

        /// <summary>
        /// The destination is deleted first only when overwrite is set and both paths are files. If
        /// the destination is a folder, it is left in place and the device copy handles it.
        /// </summary>
        public void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite)
        {
            Validate.ParamNotNullOrEmpty(sourceFilePath, "sourceDirectoryPath");
            Validate.ParamNotNullOrEmpty(destinationFilePath, "destinationDirectoryPath");

            string sourcePath = _nativePathConverter.ConvertTo(sourceFilePath);
            string destinationPath = _nativePathConverter.ConvertTo(destinationFilePath);

            // - The Original File System's behavior with overwrite differs from its
            //   behavior with regard to directories. If overwrite is required, we will
            //   have to *manually* delete the destination file ourselves.
            if (overwrite && IsFile(destinationFilePath) && IsFile(sourceFilePath))
            {
                if (!_internalFileSystem.TryRemovePath(destinationPath))
                {
                    throw new IOException(string.Format("Cannot overwrite file: {0}", destinationFilePath));
                }
            }

            // The parent of the destination loses its cached child list, so a later listing reads
            // the device again and shows the copied file.
            lock (_cacheLock)
            {
                _cache.TryClearChildInformation(GetParentDirectory(destinationFilePath));
            }
            _internalFileSystem.CopyFile(sourcePath, destinationPath);
        }

        /// <summary>
        /// Uses cached attributes with NoRefresh. The device root maps to ReadOnly through
        /// DeviceRootFlag, so the root reports no write access.
        /// </summary>
        public bool DirectoryHasWriteAccess(string directoryPath)
        {
            Validate.ParamNotNullOrEmpty(directoryPath, "directoryPath");

            if (IsFile(directoryPath))
            {
                throw new InvalidOperationException("directoryPath cannot be a file");
            }

            FileAttributes folderAttributes =
                GetPathAttributes(directoryPath, FileInfoRefreshPolicy.NoRefresh);
            bool hasWriteAccess =
                (folderAttributes & FileAttributes.ReadOnly) !=
                FileAttributes.ReadOnly;

            return hasWriteAccess;
        }

        /// <summary>
        /// Wraps the root folder in a DeviceFileVolume, and a null root is rejected.
        /// </summary>
        protected override IFileVolume CreateFileVolume(IFolderPath rootPath)
        {
            Validate.ParamNotNull(rootPath, "rootPath");

            return new DeviceFileVolume(rootPath);
        }

        /// <summary>
        /// Passes checkVolumeRoot as true, so the root gets live root information. Errors from the
        /// stat are not caught.
        /// </summary>
        public IFileSystemInfo GetFileSystemInfo(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            IDeviceFileInfo fileInfo = GetDeviceFileInfo(path, true);
            return new DftpFileSystemInfo(fileInfo);
        }

        public bool TrySetLastWriteTimeUtc(string filePath, DateTime creationTime)
        {
            // set-time is currently not supported
            return false;
        }

        /// <summary>
        /// Folders are rejected, but a missing path is not a folder and gets through. If stat data
        /// can't be read, the descriptor comes back with default values and no flags.
        /// </summary>
        public FileDescriptor GetFileDescriptor(string path)
        {
            Validate.AssertIsFalse<ArgumentException>(string.IsNullOrEmpty(path));

            FileDescriptor descriptor = new FileDescriptor();

            if (IsFolder(path))
            {
                throw new InvalidOperationException("path must correspond to a file");
            }

            IDeviceFileInfo info;
            if (TryGetDeviceFileInfo(path, out info, false))
            {
                descriptor.FileName = path;
                // The 64-bit values are split into high and low 32-bit halves. A size of
                // 0x100000005 gives FileSizeHigh 1 and FileSizeLow 5.
                descriptor.LastWriteTime.dwHighDateTime = (int)(info.Modified64 >> 32);
                descriptor.LastWriteTime.dwLowDateTime = (int)(info.Modified64 & 0xFFFFFFFF);
                descriptor.FileSizeHigh = (uint)(info.Size >> 32);
                descriptor.FileSizeLow = (uint)(info.Size & 0xFFFFFFFF);
                descriptor.Flags = FileDescriptorFlags.WriteTimePresent | FileDescriptorFlags.SizePresent;
            }

            return descriptor;
        }

        /// <summary>
        /// On failure size stays 0. NoRefresh and AllowCacheRead answer from the cache when it
        /// holds stat data. Any other policy, or a cache miss, goes to TryGetDeviceFileInfo, which
        /// also checks the root.
        /// </summary>
        public bool TryGetFileSizeInBytes(string path, FileInfoRefreshPolicy policy, out long size)
        {
            size = 0;
            if (policy == FileInfoRefreshPolicy.NoRefresh ||
                policy == FileInfoRefreshPolicy.AllowCacheRead)
            {
                CachedPathInformation cachedPathInformation;
                lock (_cacheLock)
                {
                    if (_cache.TryGetInformation(path, out cachedPathInformation) &&
                        cachedPathInformation.DeviceFileInfo != null)
                    {
                        size = (long)cachedPathInformation.DeviceFileInfo.Size;

                        return true;
                    }
                }
            }

            IDeviceFileInfo fileInfo;
            if (TryGetDeviceFileInfo(path, out fileInfo, true))
            {
                // In a checked context, a size too large for long throws OverflowException instead
                // of wrapping to a negative value.
                size = checked((long)fileInfo.Size);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches three backslashes, "device", a backslash and then at least one word character,
        /// as in @"\\\device\Media". Null gives false.
        /// </summary>
        public static bool IsRootedOriginalPath(string path)
        {
            if (path == null)
            {
                return false;
            }

            return __regExOriginalPathRoot.IsMatch(path);
        }

        /// <summary>
        /// Matches "/" followed by at least one word character, as in "/Media". Null gives false.
        /// </summary>
        public static bool IsRootedDftpNativePath(string path)
        {
            if (path == null)
            {
                return false;
            }

            return __regExDftpNativeRoot.IsMatch(path);
        }

        /// <summary>
        /// Matches two backslashes followed by at least one word character, as in
        /// @"\\device\Media", which is the original form with one leading backslash removed. Null
        /// gives false.
        /// </summary>
        public static bool IsRootedWin32CompatiblePath(string path)
        {
            if (path == null)
            {
                return false;
            }

            return __regExWin32VolumeRoot.IsMatch(path);
        }

        /// <summary>
        /// The device root counts as a folder even when its Folder bit is not set.
        /// </summary>
        public static bool IsFolder(DfaAttributes attributes)
        {
            return
                (attributes & DfaAttributes.DeviceRootFlag) == DfaAttributes.DeviceRootFlag
                ||
                (attributes & DfaAttributes.Folder) == DfaAttributes.Folder;
        }

        public static bool IsFile(DfaAttributes attributes)
        {
            return ((attributes & DfaAttributes.Regular) == DfaAttributes.Regular);
        }

        /// <summary>
        /// The whole lookup, including the device readdir, runs under _cacheLock. Exists takes the
        /// same lock again, which works because Monitor locks can be re-entered by the same thread.
        /// A path that doesn't exist gives an empty listing and nothing is cached for it.
        /// </summary>
        public override DirectoryListing ListDirectory(string parentDirectory)
        {
            Validate.AssertIsFalse<ArgumentException>(string.IsNullOrEmpty(parentDirectory));

            DirectoryListing directoryListing;

            lock (_cacheLock)
            {
                if (_cache.TryGetListDirectory(parentDirectory, out directoryListing))
                {
                    // On a cache hit the device is not asked again.
                    return new DirectoryListing(directoryListing);
                }
                directoryListing = new DirectoryListing();

                if (Exists(parentDirectory))
                {
                    CachedFolderInformation parentDestinationFolder =
                        _cache.CreateOrGetInformation<CachedFolderInformation>(parentDirectory);
                    string dftpNativeSourcePath = _nativePathConverter.ConvertTo(parentDirectory);

                    foreach (KeyValuePair<string, IDeviceFileInfo> fileInfo
                        in _internalFileSystem.ListDirectory(dftpNativeSourcePath))
                    {
                        // Each child's stat data is cached under its original path, so later
                        // attribute or size queries for these children need no further stat.
                        string dftpNativeChildPath = fileInfo.Key;
                        IDeviceFileInfo deviceFileInfo = fileInfo.Value;

                        string convertedPath =
                            _nativeEncryptedPathConverter.ConvertBack(dftpNativeChildPath);

                        _cache.UpdateInformation(convertedPath, deviceFileInfo);

                        // Anything without the Regular bit goes into Folders. Only files get an
                        // encryption flag, taken from whether the native name ends with
                        // EncryptionExtension.
                        if (IsFile((DfaAttributes)deviceFileInfo.Attributes))
                        {
                            bool isFileEncrypted = dftpNativeChildPath.EndsWith(EncryptionExtension);
                            _cache.UpdateEncryptionFlag(convertedPath, isFileEncrypted);
                            parentDestinationFolder.Children.Files.Add(convertedPath);
                            directoryListing.Files.Add(convertedPath);
                        }
                        else
                        {
                            parentDestinationFolder.Children.Folders.Add(convertedPath);
                            directoryListing.Folders.Add(convertedPath);
                        }
                    }
                    // Set after every child has been added, so the folder is marked loaded only
                    // once its child list is complete.
                    parentDestinationFolder.IsChildrenDataLoaded = true;
                }
            }

            return directoryListing;
        }

        /// <summary>
        /// Checks if the given file is encrypted. There is no way to get the encrypted status
        /// for a file.
        /// </summary>
        /// <remarks>This method requires a DTFP file path (original path)</remarks>
        private bool IsEncrypted(string filePath)
        {
            // The flag is only known after the parent folder has been listed. A cached value is
            // returned at once, and on a miss the parent is listed once to fill the flags for all
            // of its files.
            Validate.AssertIsFalse<ArgumentException>(string.IsNullOrEmpty(filePath));

            CachedFileInformation fileInformation;
            lock (_cacheLock)
            {
                fileInformation = _cache.CreateOrGetInformation<CachedFileInformation>(filePath);
                if (fileInformation.IsEncrypted.HasValue)
                {
                    return fileInformation.IsEncrypted.Value;
                }
            }

            string parentFolder = GetParentDirectory(filePath);
            Validate.AssertIsFalse<InvalidOperationException>(string.IsNullOrEmpty(parentFolder));

            // This directory listing will trigger a readdir and build up the encrypted flag
            // cache for all files in the directory.
            GetFiles(parentFolder);

            lock (_cacheLock)
            {
                // Reads the same cache entry object fetched earlier. If the listing set no flag
                // for it, for example because the file was not in the listing, the result is
                // false.
                return fileInformation.IsEncrypted ?? false;
            }
        }

        /// <summary>
        /// An exact, case-sensitive comparison with the device's native root, so a form that
        /// differs, such as one with a trailing '/', is not treated as the root.
        /// </summary>
        private bool IsVolumeRoot(string dftpPath)
        {
            return dftpPath.Equals(_internalFileSystem.RootPath, StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Root information is never cached. Both a null result and an IOException from the device
        /// become DriveNotReadyException.
        /// </summary>
        private IDeviceFileInfo GetRootInformation()
        {
            IDeviceFileInfo fileInfo = null;
            try
            {
                _internalFileSystem.GetRootInformation(ref fileInfo);
                if (fileInfo != null)
                {
                    return fileInfo;
                }
            }
            catch (IOException)
            {
            }
            throw new DriveNotReadyException();
        }

        /// <summary>
        /// Exists is also true for folders, so this check alone does not prove the path is a file.
        /// </summary>
        private void ValidateFileExists(string path)
        {
            if (!Exists(path))
            {
                throw new FileNotFoundException(string.Format("Unable to locate file: {0}", path));
            }
        }

        #region Private member functions

        /// <summary>
        /// Gets the stat() for @originalPath and gets the file attributes
        /// </summary>
        private bool TryGetDeviceFileInfo(string originalPath,
            out IDeviceFileInfo info,
            bool checkVolumeRoot)
        {
            // Turns IOException into false. A null result from GetDeviceFileInfo also gives false.
            info = null;
            try
            {
                info = GetDeviceFileInfo(originalPath, checkVolumeRoot);
                return info != null;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the DeviceFileInfo
        /// </summary>
        private IDeviceFileInfo GetDeviceFileInfo(string originalPath, bool checkVolumeRoot)
        {
            // The device root skips the cache when checkVolumeRoot is set. Other paths use cached
            // stat data if present, or else stat the device and store the result, so a second call
            // for the same path needs no device access.
            IDeviceFileInfo info = null;

            string nativePath = _nativePathConverter.ConvertTo(originalPath);
            if (checkVolumeRoot && IsVolumeRoot(nativePath))
            {
                info = GetRootInformation();
            }
            else
                {
                    CachedPathInformation cachedPathInformation;
                    lock (_cacheLock)
                {
                    _cache.TryGetInformation(originalPath, out cachedPathInformation);
                }
                if (cachedPathInformation != null)
                {
                    info = cachedPathInformation.DeviceFileInfo;
                }

                if (info == null)
                {
                    info = _internalFileSystem.GetFileStat(nativePath);

                    lock (_cacheLock)
                    {
                        _cache.UpdateInformation(originalPath, info);
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Gets the file attributes
        /// </summary>
        private bool TryGetDfaAttributes(string originalPath, out DfaAttributes attributes, bool checkVolumeRoot)
        {
            attributes = 0;
            try
            {
                attributes = GetDfaAttributes(originalPath, checkVolumeRoot, FileInfoRefreshPolicy.NoRefresh);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the file attributes
        /// </summary>
        private DfaAttributes GetDfaAttributes(string originalPath, bool checkVolumeRoot, FileInfoRefreshPolicy refreshPolicy)
        {
            // RefreshOnDemand skips the direct cache read here, but GetDeviceFileInfo still uses
            // any cached stat data. Only the root, when checkVolumeRoot is set, is always read
            // from the device.
            CachedPathInformation cachedPathInformation = null;
            IDeviceFileInfo currentDeviceFileInfo;
            lock (_cacheLock)
            {
                if (refreshPolicy != FileInfoRefreshPolicy.RefreshOnDemand)
                {
                    _cache.TryGetInformation(originalPath, out cachedPathInformation);
                }

                if (cachedPathInformation != null && cachedPathInformation.DeviceFileInfo != null)
                {
                    return (DfaAttributes)cachedPathInformation.DeviceFileInfo.Attributes;
                }
            }

            currentDeviceFileInfo = GetDeviceFileInfo(originalPath, checkVolumeRoot);

            return (DfaAttributes)currentDeviceFileInfo.Attributes;
        }

        private FileAttributes GetFileAttributes(string path, DfaAttributes attributes)
        {
            // Maps each known device bit on its own. A regular, hidden, encrypted file gives
            // Encrypted|Hidden, and the device root always gives Directory|ReadOnly.
            FileAttributes fileAttr = (FileAttributes)0;

            if ((attributes & DfaAttributes.Folder) == DfaAttributes.Folder)
            {
                fileAttr |= FileAttributes.Directory;
            }

            // Encryption is only checked for regular files, because IsEncrypted may list the
            // parent folder.
            if (((attributes & DfaAttributes.Regular) == DfaAttributes.Regular)
                && IsEncrypted(path))
            {
                fileAttr |= FileAttributes.Encrypted;
            }

            if ((attributes & DfaAttributes.Hidden) == DfaAttributes.Hidden)
            {
                fileAttr |= FileAttributes.Hidden;
            }

            if ((attributes & DfaAttributes.Normal) == DfaAttributes.Normal)
            {
                fileAttr |= FileAttributes.Normal;
            }

            if ((attributes & DfaAttributes.ReadOnly) == DfaAttributes.ReadOnly)
            {
                fileAttr |= FileAttributes.ReadOnly;
            }

            if ((attributes & DfaAttributes.DeviceRootFlag) == DfaAttributes.DeviceRootFlag)
            {
                fileAttr |= FileAttributes.Directory;
                fileAttr |= FileAttributes.ReadOnly;
            }

            return fileAttr;
        }

        /// <summary>
        /// Returns the Dfa attributes from the file attributes.
        /// </summary>
        /// <param name="attributes">The file attributes</param>
        private static DfaAttributes GetDfaAttributesFromFileAttributes(FileAttributes attributes)
        {
            // Only Hidden and ReadOnly can be mapped. Hidden|Archive, for example, throws
            // InvalidOperationException instead of dropping Archive.
            if ((attributes & ~(FileAttributes.Hidden | FileAttributes.ReadOnly)) !=
                0)
            {
                throw new InvalidOperationException();
            }

            DfaAttributes dfaAttributes = 0;

            if ((attributes & FileAttributes.Hidden) ==
                FileAttributes.Hidden)
            {
                dfaAttributes |= DfaAttributes.Hidden;
            }

            if ((attributes & FileAttributes.ReadOnly) ==
                FileAttributes.ReadOnly)
            {
                dfaAttributes |= DfaAttributes.ReadOnly;
            }
            return dfaAttributes;
        }

        private string NormalizeDftpFolderPath(string folderPath)
        {
            // Appends DftpNativeSeperatorChar when the path doesn't end with one, so the device
            // move always gets folder paths in the same form.
            if (folderPath[folderPath.Length - 1] != DftpNativeSeperatorChar)
            {
                return folderPath + DftpNativeSeperatorChar;
            }

            return folderPath;
        }

        public void StartProcess(string originalPath)
        {
            throw new DftpNotImplementedException();
        }

        #endregion

        #region Dispose
        /// <summary>
        /// When disposing, invalidates the device file system first and then lets the base class
        /// finish disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Invalidate();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Fields

        public const char OriginalPathSeperatorChar = '\\';
        public const char DftpNativeSeperatorChar = '/';

        public const string OriginalPathRootPrefix = @"\\\device\";
        public const string DftpNativePathRootPrefix = @"/";

        /// <summary>
        /// Native names of encrypted files end with this extension, and ListDirectory sets the
        /// cached encryption flag from it.
        /// </summary>
        public const string EncryptionExtension = ".rem";

        public const int DftpFileSystemMaxPathLength = 256;

        /// <summary>
        /// IsDeletable refuses a path with any of these bits set.
        /// </summary>
        public static readonly DfaAttributes NonDeletableAttributes =
            DfaAttributes.Hidden | DfaAttributes.ReadOnly |
            DfaAttributes.DeviceRootFlag;

        private const string OriginalPathRootPattern = @"^\\\\\\device\\(\w)+";
        private const string DftpNativeRootPattern = @"^/(\w)+";
        private const string Win32VolumeRootPattern = @"^\\\\(\w)+";
        private static readonly Regex __regExOriginalPathRoot =
            new Regex(OriginalPathRootPattern, RegexOptions.Compiled);
        private static readonly Regex __regExDftpNativeRoot =
            new Regex(DftpNativeRootPattern, RegexOptions.Compiled);
        private static readonly Regex __regExWin32VolumeRoot =
            new Regex(Win32VolumeRootPattern, RegexOptions.Compiled);

        /// <summary>
        /// Guards every read and write of _cache in this class. Device calls mostly run outside it,
        /// except in ListDirectory.
        /// </summary>
        private readonly object _cacheLock = new object();

        private readonly IDftpFileSystemInternal _internalFileSystem;
        private readonly IPathFormatConverter _nativePathConverter, _nativeEncryptedPathConverter;

        private readonly DftpFileSystemCache _cache;
        #endregion
    }

    /// <summary>
    /// Moves between the rooted original form and the Win32-compatible form used by the base class.
    /// Paths that don't match a rooted pattern pass through unchanged in both directions.
    /// </summary>
    public class DftpOriginalToWin32Converter : IPathFormatConverter
    {
        public string ConvertTo(string path)
        {
            if (!DftpFileSystem.IsRootedOriginalPath(path))
            {
                return path;
            }

            // Drops the first backslash: @"\\\device\Media\a" becomes @"\\device\Media\a".
            return path.Substring(1);
        }

        public string ConvertBack(string path)
        {
            if (!DftpFileSystem.IsRootedWin32CompatiblePath(path))
            {
                return path;
            }

            // Puts back the backslash that ConvertTo removed: @"\\device\Media" becomes
            // @"\\\device\Media".
            StringBuilder builder = new StringBuilder();
            builder.Append('\\');
            builder.Append(path);

            return builder.ToString();
        }
    }
}
