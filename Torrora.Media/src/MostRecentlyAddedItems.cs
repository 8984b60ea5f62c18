/*
 * Keeps media items keyed by id with the tick count of when each was added, and hands them out
 * newest first, trimmed to a fixed maximum. Add and Remove update a dictionary under one lock.
 * TakeSnapshot sorts the dictionary, stores the result and clears the change flag, and later Add
 * or Remove calls can set the flag again. Enumeration reuses the stored snapshot while the flag is
 * clear and sorts afresh otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;

namespace Torrora.Media
{
    public interface IMostRecentlyAddedItems : IEnumerable<IDiscreteMediaItem>
    {
        void Add(IDiscreteMediaItem item, DateTime dateAdded);
        void Remove(IMediaRef id);
        int Count { get; }
        bool IsChangedSinceSnapshot { get; }
        int MaxSize { get; }

        IList<IDiscreteMediaItem> TakeSnapshot();
        List<RecentlyAddedFile> ToSerializableItems();
    }

    public class MostRecentlyAddedItems : IMostRecentlyAddedItems
    {
        private readonly object _recentItemsLock = new object();
        private readonly int _maxSize;
        /// <summary>
        /// Holds every added item, including ones beyond MaxSize; trimming happens only when items
        /// are sorted.
        /// </summary>
        private readonly IDictionary<IMediaRef, AddedItemWrapper> _recentItems = new Dictionary<IMediaRef, AddedItemWrapper>();
        /// <summary>
        /// Null until the first TakeSnapshot call; while it is null, no Add or Remove marks the
        /// collection changed.
        /// </summary>
        private IList<AddedItemWrapper> _snapshot;
        /// <summary>
        /// Tick count of the oldest entry in the last non-empty snapshot; an empty snapshot leaves
        /// it unchanged.
        /// </summary>
        private long _oldestFromSnapshot;
        private bool _isChanged;

        /// <summary>
        ///     MostRecentlyAddedItem's constructor.
        /// </summary>
        public MostRecentlyAddedItems(int maxSize)
        {
            Validate.ParamGreaterThanZero(maxSize, "size");
            _maxSize = maxSize;
            _snapshot = null;
            _oldestFromSnapshot = DateTime.MinValue.Ticks;
            _isChanged = false;
        }

        /// <summary>
        ///     Adds the specified item to the collection.
        /// </summary>
        public void Add(IDiscreteMediaItem item, DateTime dateAdded)
        {
            long ticksAdded = dateAdded.Ticks;
            lock(_recentItemsLock)
            {
                if (IsChangeFromLastSnapshot(ticksAdded))
                {
                    _isChanged = true;
                }

                // Adding an id already present replaces its entry and date rather than storing a
                // second one.
                _recentItems[item.Id] = new AddedItemWrapper(ticksAdded, item);
            }
        }

        public void Remove(IMediaRef id)
        {
            lock (_recentItemsLock)
            {
                AddedItemWrapper wrapper;
                if (_recentItems.TryGetValue(id, out wrapper))
                {
                    if (IsChangeFromLastSnapshot(wrapper.DateAdded))
                    {
                        _isChanged = true;
                    }

                    _recentItems.Remove(id);
                }
            }
        }

        private bool IsChangeFromLastSnapshot(long dateAdded)
        {
            return _snapshot != null && (dateAdded >= _oldestFromSnapshot || _snapshot.Count <= MaxSize);
        }

        /// <summary>
        ///     Gets the current number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                lock(_recentItemsLock)
                {
                    // Reports the capped size: with 7 stored items and MaxSize 5 it returns 5,
                    // matching how many items enumeration yields.
                    return _recentItems.Count < MaxSize ? _recentItems.Count : MaxSize;
                }
            }
        }

        public IList<IDiscreteMediaItem> TakeSnapshot()
        {
            lock(_recentItemsLock)
            {
                _snapshot = SortRecentItems();

                if (_snapshot.Count > 0)
                {
                    _oldestFromSnapshot = _snapshot[_snapshot.Count - 1].DateAdded; // last one has oldest date
                }

                _isChanged = false;
                // Returns a copy of the items so callers cannot alter the stored snapshot.
                return new List<IDiscreteMediaItem>(_snapshot.Select(wrapper => wrapper.Item));
            }
        }

        public bool IsChangedSinceSnapshot
        {
            get
            {
                lock(_recentItemsLock)
                {
                    return _isChanged;
                }
            }
        }

        public int MaxSize
        {
            get { return _maxSize; }
        }

        /// <summary>
        /// Sorts a copy of all stored items newest first and keeps at most MaxSize of them,
        /// returning the shared empty list when nothing is stored.
        /// </summary>
        private IList<AddedItemWrapper> SortRecentItems()
        {
            if (_recentItems.Count == 0)
            {
                return ReadOnlyList<AddedItemWrapper>.Empty;
            }

            int count = MaxSize;
            lock(_recentItemsLock)
            {
                var recentItems = new List<AddedItemWrapper>(_recentItems.Values);
                recentItems.Sort(new AddedItemWrapperComparer());
                // The counter lets only the first MaxSize items through: with MaxSize 3 and five
                // items it passes at 3, 2 and 1 and rejects from 0 on.
                return recentItems.Where(i => count-- > 0).ToList();
            }
        }

        public List<RecentlyAddedFile> ToSerializableItems()
        {
            // Items that already are RecentlyAddedFile are passed through as they are; others are
            // rebuilt from their id, file path and added tick count.
            return SortRecentItems().Select(wrapper => wrapper.Item is RecentlyAddedFile
                                                           ? wrapper.Item as RecentlyAddedFile
                                                           : new RecentlyAddedFile(wrapper.Item.Id,
                                                                                   wrapper.Item.FilePath,
                                                                                   wrapper.DateAdded)).ToList();
        }

        #region IEnumerable<IDiscreteMediaItem> Members

        /// <summary>
        ///     Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<IDiscreteMediaItem> GetEnumerator()
        {
            lock(_recentItemsLock)
            {
                // An unchanged snapshot is reused instead of sorting again; before any snapshot or
                // after a change, the items are sorted afresh.
                if (_snapshot != null && !_isChanged)
                {
                    return new List<IDiscreteMediaItem>(_snapshot.Select(wrapper => wrapper.Item)).GetEnumerator();
                } 

                // Enumerates a list built inside the lock, so later Add or Remove calls do not
                // disturb an enumeration in progress.
                return SortRecentItems().Select(wrapper => wrapper.Item).GetEnumerator();
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Pairs an item with the tick count of its added DateTime, which is what ordering and
        /// snapshot checks use.
        /// </summary>
        private class AddedItemWrapper
        {
            public AddedItemWrapper(long dateAdded, IDiscreteMediaItem item)
            {
                DateAdded = dateAdded;
                Item = item;
            }

            public long DateAdded { get; private set; }
            public IDiscreteMediaItem Item { get; private set; }
        }

        private class AddedItemWrapperComparer : IComparer<AddedItemWrapper>
        {
            /// <summary>
            /// Compares two AddedItemWrappers by recency of DateAdded.
            /// </summary>
            /// <param name="x">First object to compare.</param>
            /// <param name="y">Second object to compare.</param>
            /// <returns>See System.IComparable.CompareTo(System.Object).</returns>
            public int Compare(AddedItemWrapper x, AddedItemWrapper y)
            {
                // Swapping the arguments sorts descending: for x at 200 ticks and y at 100,
                // 100.CompareTo(200) is negative, so the newer x comes first.
                return y.DateAdded.CompareTo(x.DateAdded);
            }
        }

        #endregion
    }
}
