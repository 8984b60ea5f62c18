/*
 * Describes the changes found when a library provider is replaced by an updated one, and can
 * absorb a later change set through Combine so that several notifications merge into one. List
 * changes and offline recent-item removals are appended, item changes merge by set union, and the
 * recent-items list is replaced only by a change that carries one. After a merge the old provider
 * is cleared and the later change's updated provider is kept.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Common;

#endregion

namespace Torrora.Media.Library
{
    public class LibraryStructureChangeEventArgs : EventArgs, ICombinedEventArgs<LibraryStructureChangeEventArgs>
    {
        public IMediaItemProvider OldProvider;

        public IMediaItemProvider UpdatedProvider;

        public virtual bool ChangesFound()
        {
            // True when any list change exists or the item changes count removed, added, updated
            // and album-art entries above zero.
            return DetectedListChanges.Count > 0 || (DetectedItemsChanges != null && (DetectedItemsChanges.Count) > 0);
        }

        public bool IsForceAddItem { get; set; }

        public bool IsRecentItemsChange { get; set; }

        public bool IsFlush { get; set; }


        #region Combining Changes
        public void Combine(LibraryStructureChangeEventArgs other)
        {
            if (other == null)
            {
                return;
            }

            DetectedListChanges.AddRange(other.DetectedListChanges);
            // Union of the item sets; for album art an entry already held here wins over the
            // incoming one.
            DetectedItemsChanges.Combine(other.DetectedItemsChanges);

            DetectedRecentItemsRemovedOffline.AddRange(other.DetectedRecentItemsRemovedOffline);

            // when we get a new recent items list, we can totally replace the old recent items list
            if (other.IsRecentItemsChange)
            {
                DetectedRecentlyAddedItems = other.DetectedRecentlyAddedItems;
            }

            IsRecentItemsChange = IsRecentItemsChange || other.IsRecentItemsChange;
            IsFlush = IsFlush || other.IsFlush;

            // The merged args span more than one transition, so no single old provider applies;
            // only the newest updated provider is kept.
            OldProvider = null;
            UpdatedProvider = other.UpdatedProvider;
        }

        public bool CombineAndCommit { get; set; }

        public List<ListStructureChange> DetectedListChanges = new List<ListStructureChange>();
        public ItemsStructureChange DetectedItemsChanges = new ItemsStructureChange();
        public IList<IDiscreteMediaItem> DetectedRecentlyAddedItems = new List<IDiscreteMediaItem>();
        public List<IDiscreteMediaItem> DetectedRecentItemsRemovedOffline = new List<IDiscreteMediaItem>();

        public int Count
        {
            // Counts only added items, not removals, updates, album art or list changes.
            get { return DetectedItemsChanges.AddedItems.Count; }
        }
        #endregion

        public LibraryStructureChangeEventArgs()
        {
        }
    }
}
