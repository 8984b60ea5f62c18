using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// Helper class to cache basic information for use by the DftpFileSystem.
    /// </summary>
    internal class DftpFileSystemCache
    {
        #region Instance methods and properties

        /// <summary>
        /// Initialize as applicable for the given file system.
        /// </summary>
        /// <param name="fileSystem">the instance of the containing file system</param>
        public DftpFileSystemCache(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Create new or get existing path information for the given path.
        /// </summary>
        /// <typeparam name="T">the data type of the information to be created or returned</typeparam>
        /// <param name="originalPath">the original source path for which to get or create the information</param>
        /// <returns>the path cache information for the given path, or <c>null</c></returns>
        public T CreateOrGetInformation<T>(string originalPath) where T : CachedPathInformation, new()
        {
            // The same dictionary holds files and folders, so a path cached as one type and
            // requested as the other makes TryGetInformation throw InvalidCastException rather
            // than create a new entry.
            T cachedStatement;

            // If no cached statement yet exists, create it
            if (!TryGetInformation<T>(originalPath, out cachedStatement))
            {
                cachedStatement = new T();
                // The new entry stays in the cache and is returned by reference, so callers fill
                // in its fields in place.
                _pathInformation[originalPath] = cachedStatement;
            }

            return cachedStatement;
        }

        /// <summary>
        /// Update the source path information in the cache with the device file information given.
        /// </summary>
        /// <param name="originalPath">the original source path of the path to be updated in the cache</param>
        /// <param name="info">the updated device file information</param>
        public void UpdateInformation(string originalPath, IDeviceFileInfo info)
        {
            // The attributes decide whether the path is cached as a folder or a file, so a path
            // already cached as the other type throws on the cast in TryGetInformation.
            DfaAttributes attributes = (DfaAttributes)info.Attributes;
            CachedPathInformation cachedInfo = CreateOrGetPathInformation(attributes, originalPath);
            cachedInfo.DeviceFileInfo = info;
        }

        /// <summary>
        /// Update the source path information in the cache with the encryption information given.
        /// </summary>
        /// <param name="filePath">the original source path whose encryption information is to be udpated in the file cache</param>
        /// <param name="isEncrypted">boolean indicating whether or not the file is encrypted</param>
        public void UpdateEncryptionFlag(string filePath, bool isEncrypted)
        {
            // Always force the cached information to be a file, since encrypted is a file-only property
            CachedFileInformation cachedInfo = CreateOrGetInformation<CachedFileInformation>(filePath);
            // Setting true or false replaces the null that means the encryption state is unknown.
            cachedInfo.IsEncrypted = isEncrypted;
        }

        /// <summary>
        /// Remove source path information from the cache corresponding with the path and type given.
        /// </summary>
        /// <param name="originalPath">the original source path of the file or folder to be removed</param>
        /// <param name="isFile">boolean indicating whether the path to be cached is a file or folder</param>
        public void Remove(string originalPath, bool isFile)
        {
            // Remove information from cache
            if (_pathInformation.ContainsKey(originalPath))
            {
                // Only this path's own entry is removed; entries for paths below a removed folder
                // stay in the cache.
                _pathInformation.Remove(originalPath);
            }

            // Update parent cache
            string parent = _fileSystem.GetParentDirectory(originalPath);
            // A null parent is ignored by TryRemovePathAsChild, so removing a root path only drops
            // its own entry.
            TryRemovePathAsChild(parent, originalPath, isFile);
        }

        /// <summary>
        /// Remove source path information from the cache corresponding with the type given,
        /// moving any existing file information to the new source path.
        /// </summary>
        /// <param name="source">the original source source path of the file or folder to be moved</param>
        /// <param name="destination">the original destination source path of the file or folder to be moved</param>
        /// <param name="isFile">boolean indicating whether the path to be cached as a file or folder</param>
        public void Move(string source, string destination, bool isFile)
        {
            // Move information, copying information if the destination path already exists
            if (_pathInformation.ContainsKey(source))
            {
                // The destination and the source briefly share one information object; the source
                // key is dropped by Remove at the end, so the object is moved rather than copied.
                _pathInformation[destination] = _pathInformation[source];
            }

            // Update parent cache
            string parent = _fileSystem.GetParentDirectory(destination);
            // The child is only listed if the parent's listing is already loaded; an unloaded
            // listing picks the new path up when it is next read.
            TryAddPathAsChild(parent, destination, isFile);

            // Clear child information if the path is a folder
            if (!isFile)
            {
                // Any old listing under the destination describes paths that no longer match, so
                // it is marked as needing a reload.
                TryClearChildInformation(destination);
            }

            // Remove now-old source path information
            Remove(source, isFile);
        }

        /// <summary>
        /// Retrieve information from the cache for the given source path, if one exists.
        /// </summary>
        /// <typeparam name="T">the data type of the information to be created or returned</typeparam>
        /// <param name="originalPath">the original source path for which to get the information</param>
        /// <param name="information">the output information corresponding to the given path</param>
        /// <returns>boolean indicating whether path information existed in the cache for the given path</returns>
        public bool TryGetInformation<T>(string originalPath, out T information) where T : CachedPathInformation
        {
            // The out value is null both when the path is missing and when the entry is null, so
            // the return value is false in both cases.
            information = null;

            CachedPathInformation cachedStatement;
            if (_pathInformation.TryGetValue(originalPath, out cachedStatement))
            {
                // A direct cast, not "as": an entry of the other type throws InvalidCastException
                // instead of returning false.
                information = (T)cachedStatement;
            }

            return (information != null);
        }

        /// <summary>
        /// Try to retrieve cached folder listing information for the given directory, if it exists in the cache.
        /// </summary>
        /// <param name="directory">the directory for which to retrieve the foldering listing information from the cache</param>
        /// <param name="cachedDirectoryListing">the cached directory listing, if the information is cached</param>
        /// <returns>boolean indicating whether or not the folder listing information was cached</returns>
        public bool TryGetListDirectory(string directory, out DirectoryListing cachedDirectoryListing)
        {
            // No cached information by default
            cachedDirectoryListing = null;

            // Try to get cached information
            CachedFolderInformation directoryInformation;
            // A folder entry created only to hold device info has IsChildrenDataLoaded false, so
            // it counts as not cached here.
            if (TryGetInformation(directory, out directoryInformation) && directoryInformation.IsChildrenDataLoaded)
            {
                // The live listing object is returned, not a copy, so later cache updates show
                // through it and changes to it change the cache.
                cachedDirectoryListing = directoryInformation.Children;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Try to clear child information for the given folder path, and indicate in the cache that child information needs to be reloaded.
        /// </summary>
        /// <param name="folder">the original source path of the folder to be cleared from the information cache</param>
        /// <returns>boolean indicating whether or not the child information for the given folder was cleared from the cache</returns>
        public bool TryClearChildInformation(string folder)
        {
            // Clear all child path information as applicable for the parent folder
            if (folder != null && _pathInformation.ContainsKey(folder))
            {
                // Uses "as", so a path cached as a file is skipped and reported as not cleared
                // rather than throwing.
                CachedFolderInformation folderToClear = _pathInformation[folder] as CachedFolderInformation;
                if (folderToClear != null)
                {
                    // Clear all child paths from the folder
                    folderToClear.Children.Files.Clear();
                    folderToClear.Children.Folders.Clear();

                    // Indicate that folder information needs to be reloaded
                    folderToClear.IsChildrenDataLoaded = false;
                    // Returns true even when the listing was already empty or unloaded.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Try to add a child path reference to the given parent folder path.
        /// </summary>
        /// <param name="parentFolder">the original source path of the parent folder where the child should be added</param>
        /// <param name="childPath">the original source path of the child path to be added</param>
        /// <param name="isFile">boolean indicating whether the child path is a folder or file</param>
        /// <returns>boolean indicating whether or not the child path was added to the parent in the cache</returns>
        public bool TryAddPathAsChild(string parentFolder, string childPath, bool isFile)
        {
            if (parentFolder != null && _pathInformation.ContainsKey(parentFolder))
            {
                // A direct cast: if the parent path is cached as a file this throws
                // InvalidCastException.
                CachedFolderInformation parent = (CachedFolderInformation)_pathInformation[parentFolder];
                if (parent.IsChildrenDataLoaded)
                {
                    if (isFile)
                    {
                        // The Contains checks keep each child listed at most once when a move or
                        // add repeats.
                        if (!parent.Children.Files.Contains(childPath))
                        {
                            parent.Children.Files.Add(childPath);
                        }
                    }
                    else if (!parent.Children.Folders.Contains(childPath))
                    {
                        parent.Children.Folders.Add(childPath);
                    }
                    // True means the loaded listing now holds the child, whether or not it was
                    // already there.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Try to remove a child path reference to the given parent folder path.
        /// </summary>
        /// <param name="parentPath">the original source path of the source path which should contain the child being removed</param>
        /// <param name="childPath">the original source path of the child path to be removed</param>
        /// <param name="isFile">boolean indicating whether the child path is a folder or file</param>
        /// <returns>boolean indicating whether or not the child path was removed from the parent in the cache</returns>
        public bool TryRemovePathAsChild(string parentPath, string childPath, bool isFile)
        {
            if (parentPath != null && _pathInformation.ContainsKey(parentPath))
            {
                // A direct cast, as in TryAddPathAsChild; a parent cached as a file throws.
                CachedFolderInformation parent = (CachedFolderInformation)_pathInformation[parentPath];
                if (parent.IsChildrenDataLoaded)
                {
                    // When isFile is true but the path is not among the files, the folders list is
                    // still searched.
                    if (isFile && parent.Children.Files.Contains(childPath))
                    {
                        parent.Children.Files.Remove(childPath);
                    }
                    else if (parent.Children.Folders.Contains(childPath))
                    {
                        parent.Children.Folders.Remove(childPath);
                    }
                    // True means the loaded listing no longer holds the child, even if it was
                    // never listed.
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Private methods and properties

        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Keys are compared with the default ordinal, case-sensitive string comparison, so paths
        /// that differ only in case get separate entries.
        /// </summary>
        private readonly Dictionary<string, CachedPathInformation> _pathInformation = new Dictionary<string, CachedPathInformation>();

        /// <summary>
        /// Create new or get existing path information for the given path.
        /// </summary>
        /// <param name="attributes">the attributes of the path for which the information is to be created or returned</param>
        /// <param name="originalPath">the original source path for which to create or get the information</param>
        /// <returns>the path cache information for the given path, or <c>null</c></returns>
        private CachedPathInformation CreateOrGetPathInformation(DfaAttributes attributes, string originalPath)
        {
            // The attribute flags alone decide the cached type; the existing entry's type is not
            // consulted.
            if (DftpFileSystem.IsFolder(attributes))
            {
                return CreateOrGetInformation<CachedFolderInformation>(originalPath);
            }
            return CreateOrGetInformation<CachedFileInformation>(originalPath);
        }

        #endregion
    }

    /// <summary>
    /// Abstract base class for cached path information.
    /// </summary>
    internal abstract class CachedPathInformation
    {
        /// <summary>
        /// The device file info associated with this path information in the cache.
        /// </summary>
        public IDeviceFileInfo DeviceFileInfo;
    }

    /// <summary>
    /// Cached path information for cache files.
    /// </summary>
    internal class CachedFileInformation : CachedPathInformation
    {
        /// <summary>
        /// Boolean indicating whether the file is encrypted, if the value of this property is known.
        /// </summary>
        public bool? IsEncrypted;
    }

    /// <summary>
    /// Cached path information for cached folders.
    /// </summary>
    internal class CachedFolderInformation : CachedPathInformation
    {
        /// <summary>
        /// The child information of the cached path information in this object.
        /// </summary>
        public DirectoryListing Children = new DirectoryListing();

        /// <summary>
        /// Boolean indicating whether the child information of the cached path information has been loaded.
        /// </summary>
        public bool IsChildrenDataLoaded { get; set; }
    }
}
