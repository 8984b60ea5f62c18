/*
 * Tracks a checked or unchecked state for media items, keyed by each item's Id. CheckItem and
 * UncheckItem create a CheckableMediaItem wrapper the first time an Id is seen and afterwards only
 * change its state, all under one lock. CheckedItems and UncheckedItems return copied lists of the
 * wrapped items in either state. An item counts as neither checked nor unchecked until one of the
 * two calls has been made for it.
 */
using System.Collections.Generic;
using System.Linq;
using Torrora.Media.CommandRunner;
namespace Torrora.Media.Sync
{
    public class CheckableItemStateRepository
    {
        readonly object _collectionLock = new object();
        /// <summary>
        /// Keys compare by IMediaRef equality, so two item objects with equal Ids share one entry.
        /// </summary>
        readonly Dictionary<IMediaRef, ICheckableMediaItem> _items;
        public CheckableItemStateRepository()
        {
            _items = new Dictionary<IMediaRef, ICheckableMediaItem>();
        }
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }
        /// <summary>
        /// Looks up by item.Id; for an item that was never checked or unchecked, or was removed,
        /// the dictionary throws KeyNotFoundException.
        /// </summary>
        public ICheckableMediaItem this[IMediaItem item]
        {
            get
            {
                return _items[item.Id];
            }
        }
        public IEnumerable<IMediaItem> CheckedItems
        {
            get
            {
                // Copies the matching items under the lock, so the caller iterates a snapshot
                // that later changes do not affect.
                lock (_collectionLock)
                {
                    return _items.Values
                        .Where(i => i.CurrentState == CheckedState.Checked)
                        .Select(i => i.WrappedItem)
                        .ToList();
                }
            }
        }
        /// <summary>
        /// When an entry already exists, the wrapper keeps the item instance it was first created
        /// with. The item passed here only supplies the Id and, for a new entry, the wrapped
        /// object.
        /// </summary>
        public void CheckItem(IMediaItem item)
        {
            ICheckableMediaItem checkableItem;
            lock (_collectionLock)
            {
                _items.TryGetValue(item.Id, out checkableItem);
                if (checkableItem == null)
                {
                    _items[item.Id] = new CheckableMediaItem(item, CheckedState.Checked);
                }
                else
                {
                    checkableItem.Check();
                }
            }
        }
        /// <summary>
        /// Mirror of CheckItem: a first call records the item as Unchecked, and later calls move an
        /// existing entry to Unchecked.
        /// </summary>
        public void UncheckItem(IMediaItem item)
        {
            ICheckableMediaItem checkableItem;
            lock (_collectionLock)
            {
                _items.TryGetValue(item.Id, out checkableItem);
                if (checkableItem == null)
                {
                    _items[item.Id] = new CheckableMediaItem(item, CheckedState.Unchecked);
                }
                else
                {
                    checkableItem.Uncheck();
                }
            }
        }
        /// <summary>
        /// Removes all entries from the dictionary.
        /// </summary>
        public void Clear()
        {
            lock (_collectionLock)
            {
                _items.Clear();
            }
        }
        /// <summary>
        /// Removes an item from the dictionary
        /// </summary>
        /// <param name="id"></param>
        public void RemoveItem(IMediaRef id)
        {
            lock (_collectionLock)
            {
                // Removing an Id that is not present does nothing rather than raising an error.
                if (_items.Keys.Contains(id))
                {
                    _items.Remove(id);
                }
            }
        }
        public IEnumerable<IMediaItem> UncheckedItems
        {
            get
            {
                // Same locked snapshot as CheckedItems.
                lock (_collectionLock)
                {
                    return _items.Values
                        .Where(i => i.CurrentState == CheckedState.Unchecked)
                        .Select(i => i.WrappedItem)
                        .ToList();
                }
            }
        }
    }
    /// <summary>
    /// Pairs a media item with a mutable CheckedState. Id and WrappedItem read through to the item
    /// given at construction, which cannot be swapped afterwards.
    /// </summary>
    public class CheckableMediaItem : ICheckableMediaItem
    {
        readonly IMediaItem _itemToWrap;
        public CheckableMediaItem(IMediaItem itemToWrap, CheckedState currentState)
        {
            _itemToWrap = itemToWrap;
            CurrentState = currentState;
        }
        public IMediaRef Id
        {
            get
            {
                return _itemToWrap.Id;
            }
        }
        public CheckedState CurrentState
        {
            get;
            set;
        }
        public IMediaItem WrappedItem
        {
            get
            {
                return _itemToWrap;
            }
        }
        public void Check()
        {
            CurrentState = CheckedState.Checked;
        }
        public void Uncheck()
        {
            CurrentState = CheckedState.Unchecked;
        }
    }
}
