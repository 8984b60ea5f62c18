/*
 * An album that stands for every visual item in a device library, for both a named and a
 * folder-based album. Listing items and leaf items defers to the library itself. Lookups by id
 * search the library's other root albums and each of their flattened child albums. This album is
 * excluded from those searches so that its own lookups never call back into themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Library;

namespace Torrora.Media.Source.Device
{
    internal class AllItemsDeviceAlbum<T> : DeviceAlbum<T>
        where T : IVisualMediaItem
    {
        public AllItemsDeviceAlbum(IMediaRef id, string name, IDeviceLibrary<T> library)
            : base(id, name)
        {
            IsAllMediaList = true;
            Library = library;
        }

        public AllItemsDeviceAlbum(IMediaRef id, IFolderPath albumFolderPath, IDeviceLibrary<T> library)
            : base(id, albumFolderPath)
        {
            IsAllMediaList = true;
            Library = library;
        }

        public IDeviceLibrary<T> Library { get; private set; }

        public override IEnumerable<T> Items
        {
            get
            {
                // The Cast is applied lazily, so an item that is not a T throws
                // InvalidCastException only when that item is reached during enumeration.
                return Library.GetMediaItems<IVisualMediaItem>().Cast<T>();
            }
        }

        public override bool ContainsKey(IMediaRef mediaItemId)
        {
            // Excluding this album avoids endless recursion, because it is itself among the
            // library's root albums.
            return Library.RootAlbums.Values.Except(new[] { this }).Any(
                album => album.ContainsKey(mediaItemId) ||
                         album.FlattenedChildAlbums.Any(list => list.ContainsKey(mediaItemId)));
        }

        public override IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            return Library.GetLeafMediaItems();
        }

        public override IEnumerable<TMediaType> GetMediaItems<TMediaType>()
        {
            return Library.GetMediaItems<TMediaType>();
        }

        public override T this[IMediaRef mediaItemId]
        {
            get
            {
                T result;
                // Search order decides duplicates: the first root album whose own items or child
                // albums hold the id supplies the result.
                foreach (var album in Library.RootAlbums.Values.Except(new[] {this}))
                {
                    if (album.ContainsKey(mediaItemId))
                    {
                        result = album[mediaItemId];
                        return result;
                    }
                    foreach (var list in album.FlattenedChildAlbums)
                    {
                        if (list.ContainsKey(mediaItemId))
                        {
                            result = list[mediaItemId];
                            return result;
                        }
                    }
                }
                // This is reached when no other root album or child album holds the id, including
                // when the library has no other root albums.
                throw new IndexOutOfRangeException(String.Format("Id {0} not found in AllItemsDeviceAlbum", mediaItemId));
            }
        }
    }
}
