using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// Edits are collected per category and take effect only when ApplyChanges runs as a single
    /// transaction.
    /// </summary>
    public interface IRemoteFileAccessConfiguration
    {
        /// <summary>
        /// Get the list of shared folders for a specific category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The list of shared folders.</returns>
        IEnumerable<IFolderPath> GetSharedFolders(RemoteFileAccessCategory category);

        /// <summary>
        /// Add a shared folder with default properties (default read/write permission, not hidden).
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>True if the shared folder did not already exist and was added.</returns>
        bool AddSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath);

        /// <summary>
        /// Get the list of shared folders with all their properties.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The list of shared folders and their properties.</returns>
        IEnumerable<RemoteSharedFolderProperties> GetSharedFoldersWithProperties(RemoteFileAccessCategory category);

        /// <summary>
        /// Add a shared folder with specific properties.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="folderProperties">The folder path and properties.</param>
        /// <returns>True if the shared folder did not already exist and was added.</returns>
        bool AddSharedFolder(RemoteFileAccessCategory category, RemoteSharedFolderProperties folderProperties);

        /// <summary>
        /// Remove a shared folder.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>True if the shared folder exists and is removed.</returns>
        bool RemoveSharedFolder(RemoteFileAccessCategory category, IFolderPath folderPath);

        /// <summary>
        /// Remove all the shared folders for a specific category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>True if any folder was removed.</returns>
        bool RemoveSharedFolders(RemoteFileAccessCategory category);

        /// <summary>
        /// Apply all the changes in a transaction.
        /// </summary>
        /// <returns>True if the changes are applied.</returns>
        bool ApplyChanges();
        
        /// <summary>
        /// Raised when the configuration changed by adding or removing shared folders.
        /// </summary>
        event EventHandler ConfigurationChanged;
    }
}
