/*
 * Collects the items involved in one selection change in five lists: selected, deselected,
 * updated, added and removed. Producers fill them through the internal Item methods, each of which
 * rejects null. Consumers read them through the virtual typed accessors, which yield only items
 * whose runtime type fits the requested type. Append merges another instance into this one, so
 * several changes can be combined before they are handed on.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.SyncProviders
{
    public class SelectionChangedEventArgs : EventArgs
    {
        private readonly List<IMediaItem> _selectedItems;
        private readonly List<IMediaItem> _deselectedItems;
        private readonly List<IMediaItem> _updatedItems;
        private readonly List<IMediaItem> _addedItems;
        private readonly List<IMediaItem> _removedItems;

        /// <summary>
        /// Starts as true in the constructor; nothing in this class reads it.
        /// </summary>
        private bool _changeThrottled;

        public bool ChangeThrottled
        {
            get { return _changeThrottled; }
            set { _changeThrottled = value; }
        }

        internal SelectionChangedEventArgs()
        {
            _selectedItems = new List<IMediaItem>();
            _deselectedItems = new List<IMediaItem>();
            _updatedItems = new List<IMediaItem>();
            _addedItems = new List<IMediaItem>();
            _removedItems = new List<IMediaItem>();

            _changeThrottled = true;
        }

        internal bool IsSelectorReinitializationRequired { get; set; }

        internal string LogDiagnostics {
            get {
                // With 3 selected, 1 updated and nothing else, this reads
                // SelectionChanged:S3,D0,U1,A0,R0.
                return string.Format("SelectionChanged:S{0},D{1},U{2},A{3},R{4}",
                                     _selectedItems.Count, _deselectedItems.Count,
                                     _updatedItems.Count, _addedItems.Count,
                                     _removedItems.Count);
            }
        }


        /// <summary>
        /// The sequence itself must not be null, and each item goes through ItemRemoved, which
        /// rejects null items; items before a null one stay recorded. The other plural methods
        /// behave the same way.
        /// </summary>
        internal void ItemsRemoved<T>(IEnumerable<T> items) where T : IMediaItem
        {
            Validate.ParamNotNull(items, "items");
            foreach (T item in items)
            {
                ItemRemoved(item);
            }
        }

        internal void ItemRemoved(IMediaItem item)
        {
            Validate.ParamNotNull(item, "item");
            _removedItems.Add(item);
        }

        internal void ItemsAdded<T>(IEnumerable<T> items) where T : IMediaItem
        {
            Validate.ParamNotNull(items, "items");
            foreach (T item in items)
            {
                ItemAdded(item);
            }
        }

        internal void ItemAdded(IMediaItem item)
        {
            Validate.ParamNotNull(item, "item");
            _addedItems.Add(item);
        }

        internal void ItemsSelected<T>(IEnumerable<T> items) where T : IMediaItem
        {
            Validate.ParamNotNull(items, "items");
            foreach (T item in items)
            {
                ItemSelected(item);
            }
        }

        internal void ItemSelected(IMediaItem item)
        {
            Validate.ParamNotNull(item, "item");
            _selectedItems.Add(item);
        }

        internal void ItemsDeselected<T>(IEnumerable<T> items) where T : IMediaItem
        {
            Validate.ParamNotNull(items, "items");
            foreach (T item in items)
            {
                ItemDeselected(item);
            }
        }

        internal void ItemDeselected(IMediaItem item)
        {
            Validate.ParamNotNull(item, "item");
            _deselectedItems.Add(item);
        }

        internal void ItemUpdated(IMediaItem item)
        {
            Validate.ParamNotNull(item, "item");
            _updatedItems.Add(item);
        }

        /// <summary>
        /// Only added, removed and updated items count, so a change that only selects or deselects
        /// items returns false.
        /// </summary>
        public bool ItemsHaveChanged()
        {
            if (_addedItems.Count > 0 || _removedItems.Count > 0 || _updatedItems.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// These are virtual so a wrapper can filter them; CompatibleSelectionChangedEventArgs does
        /// so for selected, deselected and updated items.
        /// </summary>
        public virtual IEnumerable<T> SelectedItems<T>() where T : class, IMediaItem
        {
            return EnumerateItems<T>(_selectedItems);
        }

        public virtual IEnumerable<T> AddedItems<T>() where T : class, IMediaItem
        {
            return EnumerateItems<T>(_addedItems);
        }

        public virtual IEnumerable<T> RemovedItems<T>() where T : class, IMediaItem
        {
            return EnumerateItems<T>(_removedItems);
        }

        public virtual IEnumerable<T> DeselectedItem<T>() where T : class, IMediaItem
        {
            return EnumerateItems<T>(_deselectedItems);
        }

        public virtual IEnumerable<T> UpdatedItems<T>() where T : class, IMediaItem
        {
            return EnumerateItems<T>(_updatedItems);
        }

        /// <summary>
        /// Items are read through the other instance's virtual accessors as IMediaItem, so a
        /// filtering subclass passes on only what its overrides yield. They are appended after the
        /// items already here, duplicates included. ChangeThrottled and SelectionChangedStatus are
        /// not copied.
        /// </summary>
        public void Append(SelectionChangedEventArgs selectionArgs)
        {
            foreach (var item in selectionArgs.AddedItems<IMediaItem>())
            {
                ItemAdded(item);
            }
            foreach (var item in selectionArgs.RemovedItems<IMediaItem>())
            {
                ItemRemoved(item);
            }
            foreach (var item in selectionArgs.UpdatedItems<IMediaItem>())
            {
                ItemUpdated(item);
            }
            foreach (var item in selectionArgs.SelectedItems<IMediaItem>())
            {
                ItemSelected(item);
            }
            foreach (var item in selectionArgs.DeselectedItem<IMediaItem>())
            {
                ItemDeselected(item);
            }
            // The flags are ORed, so if any merged change needs reinitialization, the combined
            // change does too.
            IsSelectorReinitializationRequired = selectionArgs.IsSelectorReinitializationRequired ||
                                                 IsSelectorReinitializationRequired;
        }

        /// <summary>
        /// Filters by runtime type through IsAssignableFrom, so an item implementing two requested
        /// interfaces appears in both queries. The sequence is lazy and reads the list only when
        /// enumerated, and adding to that list during enumeration makes List&lt;T&gt; throw
        /// InvalidOperationException.
        /// </summary>
        private IEnumerable<T> EnumerateItems<T>(IEnumerable<IMediaItem> itemList) where T : class, IMediaItem
        {
            var type = typeof(T);
            foreach (var addedItem in itemList)
            {
                if (type.IsAssignableFrom(addedItem.GetType()))
                {
                    yield return addedItem as T;
                }
            }
        }

        public SelectionChangedStatus SelectionChangedStatus { get; set; }
    }
}
