using System;
using System.Collections.Generic;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Represents an interface for service that implement the methods and properties that are 
    /// shared between all file system based services.
    /// </summary>
    public interface IFsdsService : ISyncService
    {
        /// <summary>
        /// This action will fire when a file system item has been updated
        /// </summary>
        event EventHandler<FileItemInfoUpdatedEventArgs> FileItemInfoUpdated;
        /// <summary>
        /// The video service returns UnsupportedForOriginalDevice for a video that needs transcoding
        /// while optimisation is off.
        /// </summary>
        MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem);
        /// <summary>
        /// Removes the item from the device.
        /// </summary>
        void DeleteMediaItem(IFsdsFileItem item);
        IList<IFsdsList> GetLists();
    }
}
