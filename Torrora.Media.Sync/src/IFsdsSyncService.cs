using System;
using System.Collections.Generic;
using Torrora.Media.Common;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Represents an interface for service that implement the methods and properties that are common between
    /// services that sync file system based data stores.
    /// </summary>
    public interface IFsdsSyncService : IFsdsService
    {
        /// <summary>
        /// Triggers when AddListToSync operation has finished
        /// </summary>
        event EventHandler<FsdsAddFolderResult> AddListFinished;
        /// <summary>
        /// Start and finish events bracket the asynchronous list operations.
        /// </summary>
        event EventHandler AddListStarted;
        event EventHandler RemoveListStarted;
        event EventHandler RemoveListFinished;
        /// <summary>
        /// Event is fired when a root folder has been successfully added or removed
        /// </summary>
        event EventHandler ListSharingChanged;

        /// <summary>
        /// Async operation that adds a root folder to the sync list
        /// </summary>
        bool InitiateAddListToDesktopLibrary(ILibraryFolder libraryFolder, bool allRemovableMedia);


        /// <summary>
        /// Synchronous operation that checks to see if the library folder is valid to add.  This signature
        /// would be used in cases where the data source contained the validation logic within its core.
        /// </summary>
        FsdsAddFolderResult ValidateLibraryFolder(ILibraryFolder libraryFolder, bool allowRemoveableMedia);


        /// <summary>
        /// Async operation that removes a root folder from the sync list
        /// </summary>
        void InitiateRemoveListFromDesktopLibrary(IFsdsList list);

        /// <summary>
        /// Async operation that updates a root folder
        /// </summary>
        /// <param name="libraryFolder">The object containing the path to update</param>
        void UpdateListInDesktopLibrary(ILibraryFolder libraryFolder);

        /// <summary>
        /// Synchronous version of the add and the remove counter parts
        /// </summary>
        /// <param name="list">The list to remove from the library</param>
        void RemoveListFromDesktopLibrary(IFsdsList list);
        /// <summary>
        /// Currently selected file items across all lists.
        /// </summary>
        IList<IFsdsFileItem> GetSelectedItems();
        IList<IFsdsList> GetSelectedLists();
        IList<IFsdsFileItem> GetSelectedFileItemsInList(IFsdsList list);
        IList<IFsdsFileItem> GetFileItems(IFsdsList list);

        /// <summary>
        /// For videos, a set is persisted per device.
        /// </summary>
        bool IsOptimizationOn { get; set; }
        /// <summary>
        /// Says whether the item must be transformed before it can be copied to the device.
        /// </summary>
        TransformRequired IsTransformRequired(IFsdsFileItem fileItem);
        FileInfoStatus GetFileInfoStatus();
    }
}
