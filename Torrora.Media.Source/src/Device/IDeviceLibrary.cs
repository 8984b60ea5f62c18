/*
 * Declares the contracts for a device's media library: an updater that forces items in, out or
 * across to a new destination and reports structure changes through LibraryUpdated, and a library
 * of visual items grouped into albums that can be created, or found by folder path or by
 * reference.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Library;
using Torrora.Media.Source;

namespace Torrora.Media.Source.Device
{
    public interface IDeviceLibraryUpdater
    {
        event EventHandler<LibraryStructureChangeEventArgs> LibraryUpdated;

        void ForceAddItem(IMediaItem mediaItem, IFullPath destinationPath);
        bool ForceRemoveItem(IMediaItem mediaItem);
        void ForceUpdateItem(IMediaItem oldMediaItem, IMediaItem newMediaItem, IFullPath destinationPath);
    }

    public interface IDeviceLibrary<T> : IMediaLibrary where T : IVisualMediaItem
    {
        DeviceAlbum<T> CreateAlbum(IFolderPath albumFolderPath);
        bool TryGetAlbum(IFolderPath albumFolder, out DeviceAlbum<T> album);
        bool TryGetAlbum(IMediaRef albumId, out DeviceAlbum<T> album);

        void Add(T mediaItem);
        void Remove(T mediaItem);

        IDictionary<IMediaRef, DeviceAlbum<T>> RootAlbums { get; }
        DateTime MostRecentCreationTime { get; }
    }
}
