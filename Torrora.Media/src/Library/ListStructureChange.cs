/*
 * Data carriers for detected library changes: ListStructureChange records what happened to one
 * list, and ItemsStructureChange holds the items removed, added or updated plus new album-art
 * paths by item. ItemsStructureChange.Combine merges a second change set into this one.
 */
#region

using System.Collections.Generic;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Music;

#endregion

namespace Torrora.Media.Library
{
    public class ListStructureChange
    {
        public ListChangeType ChangeType;
        public IntegerMediaId ListId;
        public ListDifference ListDifference { get; set; }
        public IMediaRef OldListId { get; set; }
        public Dictionary<IMediaRef, int> MediaIdRefCountDiff = new Dictionary<IMediaRef, int>();

        /// <summary>The media sources' (Torrora.Media.Source) name for MediaIdRefCountDiff.</summary>
        public Dictionary<IMediaRef, int> MediaItemsRefCountDiff { get { return MediaIdRefCountDiff; } }

        /// <summary>New album art of a list's tracks, by track (the media sources' music change detector, Torrora.Media.Source).</summary>
        public Dictionary<IMediaRef, IFilePath> MediaItemsAlbumArtDiff = new Dictionary<IMediaRef, IFilePath>();

        public ListStructureChange()
        {
            // ListDifference is never null after construction, so callers can fill it without a
            // check.
            ListDifference = new ListDifference();
        }
    }

    public class ItemsStructureChange
    {
        public HashSet<IDiscreteMediaItem> RemovedItems { get; set; }
        public HashSet<IDiscreteMediaItem> AddedItems { get; set; }
        public HashSet<IDiscreteMediaItem> UpdatedItems { get; set; } 

        public Dictionary<IMediaItem, IFilePath> MediaItemsAlbumArtDiff = new Dictionary<IMediaItem, IFilePath>();

        public ItemsStructureChange()
        {
            RemovedItems = new HashSet<IDiscreteMediaItem>();
            AddedItems = new HashSet<IDiscreteMediaItem>();
            UpdatedItems = new HashSet<IDiscreteMediaItem>();
        }

        public int Count
        {
            // Example: 2 removed, 1 added, 0 updated and 3 album-art entries give 6; an item found
            // in two sets is counted twice.
            get { return RemovedItems.Count + AddedItems.Count + UpdatedItems.Count + MediaItemsAlbumArtDiff.Values.Count; }
        }

        /// <summary>
        /// The incoming change must not be null, since its collections are read directly.
        /// </summary>
        public void Combine(ItemsStructureChange change)
        {
            // Set union ignores items already present, so merging the same change twice doesn't
            // grow these sets.
            RemovedItems.UnionWith(change.RemovedItems);
            AddedItems.UnionWith(change.AddedItems);
            UpdatedItems.UnionWith(change.UpdatedItems);

            foreach (var p in change.MediaItemsAlbumArtDiff)
            {
                // First recorded path wins: a key already present keeps its value, and the
                // incoming value for it is dropped.
                if (!MediaItemsAlbumArtDiff.ContainsKey(p.Key))
                {
                    MediaItemsAlbumArtDiff.Add(p.Key, p.Value);
                }
            }
        }
    }
}
