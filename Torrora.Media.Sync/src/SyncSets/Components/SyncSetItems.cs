using System;
using System.Collections;
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Filter;
using Torrora.Media.Sync.SyncSets.Exceptions;

namespace Torrora.Media.Sync.SyncSets.Components
{
  /// <summary>
  /// An aggregate root that keeps track of all it's own items and their sizes, which can consume different
  /// amounts of on disk space.
  /// </summary>
  public class SyncSetItems<T> : ISyncSetItems<T> where T : IMediaItem
  {
    /// <summary>
    /// This maps each item to the on-disk size it was added with. Removal subtracts that stored
    /// value, so _size stays equal to the sum of the values.
    /// </summary>
    private readonly IDictionary<T, long> _items = new Dictionary<T, long>();
    private readonly object _itemLock = new object();

    private ISizeOnDiskCalculator _calculator;
    private ISyncSetFilter<T> _filter;

    private long _size;

    /// <summary>
    /// Instantiates a new instance of the <see cref="SyncSetItems{T}"/> class with the specified 
    /// <see cref="ISizeOnDiskCalculator"/> and <see cref="ISyncSetFilter{T}"/> object.
    /// </summary>
    /// <param name="calculator">The calculator used to determine how much space an item occupies on the destination.</param>
    /// <param name="filter">The filter used to convert from source paths to destination paths.</param>
    public SyncSetItems(ISizeOnDiskCalculator calculator, ISyncSetFilter<T> filter)
    {
      Validate.ParamNotNull(calculator, "calculator");
      Validate.ParamNotNull(filter, "filter");
      this._calculator = calculator;
      this._filter = filter;
    }

    private SyncSetItems(ISizeOnDiskCalculator calculator, ISyncSetFilter<T> filter, IDictionary<T, long> items, long size)
    {
      Validate.ParamNotNull(calculator, "calculator");
      Validate.ParamNotNull(filter, "filter");
      Validate.ParamNotNull(items, "items");

      this._calculator = calculator;
      this._filter = filter;
      this._items = items;
      this._size = size;
    }

    /// <summary>
    /// Returns the accumulative size of all items.
    /// </summary>
    public long Size
    {
      get
      {
        long size;
        lock (_itemLock)
        {
          size = this._size;
        }
        return size;
      }
    }

    /// <summary>
    /// Returns the size of the specified media item.
    /// </summary>
    /// <param name="item">The media item.</param>
    /// <returns>The size of the media item.</returns>
    public long SizeOf(T item)
    {
      long result;
      lock (_itemLock)
      {
        result = _items[item];
      }
      return result;
    }

    /// <summary>
    /// Tries to get the size of the specified media item.
    /// </summary>
    /// <param name="item">The media item.</param>
    /// <param name="size">The size of the media item.</param>
    /// <returns>True if the size was found. False if the item could not be found and no size exists.</returns>
    public bool TryGetSizeOf(T item, out long size)
    {
      size = 0;

      lock (_itemLock)
      {
        if (this._items.ContainsKey(item))
        {
          size = this._items[item];
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Adds an item to the collection.
    /// </summary>
    /// <param name="item">The item to be added to the collection.</param>
    /// <exception cref="SyncSetInvalidStateException">
    /// When an item with the same key already exists in the collection.
    /// </exception>
    /// <returns>The size of the of the item added to the collection.</returns>
    public long Add(T item)
    {
      long size;

      lock (_itemLock)
      {
        size = 0;
        // The filter can yield zero or more items. The return value is only the size of the last
        // one yielded, but _size gets the sum of all of them.
        foreach (T filteredItem in _filter.ApplyOnAddition(item))
        {
          // A duplicate throws after earlier yielded items have already been added, and the filter
          // has already counted them.
          DetectDuplicateKeyException(filteredItem);

          size = _calculator.SizeOf(filteredItem);
          _items.Add(filteredItem, size);

          _size += size;
        }
      }

      return size;
    }

    /// <summary>
    /// Removes an item from the collection.
    /// </summary>
    /// <param name="item">The item to be removed from the collection.</param>
    /// <exception cref="SyncSetInvalidStateException">
    /// When an item that does not exists in the collection is attempted to be removed.
    /// </exception>
    /// <returns>The size removed of the of the item removed from the collection.</returns>
    public long Remove(T item)
    {
      long size;

      lock (_itemLock)
      {
        size = 0;
        foreach (T filteredItem in _filter.ApplyOnRemoval(item))
        {
          DetectKeyNotFoundException(filteredItem);

          // The stored size is subtracted, not recalculated, so the total stays consistent even if
          // file sizes have changed since.
          size = _items[filteredItem];
          _size -= size;

          _items.Remove(filteredItem);
        }
      }

      return size;
    }

    /// <summary>
    /// Clears all the items from the aggregate root.
    /// </summary>
    public void Clear()
    {
      lock (_itemLock)
      {
        _items.Clear();
        _filter.Reset();
        _size = 0;
      }
    }

    /// <summary>
    /// Returns the number of items in the collection.
    /// </summary>
    public int Count
    {
      get
      {
        lock (_itemLock)
        {
          return _items.Count;
        }
      }
    }

    /// <summary>
    /// Clones the collection.
    /// </summary>
    /// <returns>A new populated copy.</returns>
    public ISyncSetItems<T> Clone()
    {
      lock (_itemLock)
      {
        IDictionary<T, long> itemCloned = new Dictionary<T, long>();
        foreach (var pair in _items)
        {
          itemCloned.Add(pair.Key, pair.Value);
        }

        // The calculator is shared between this set and the clone, while the filter and the
        // dictionary are copied.
        return new SyncSetItems<T>(_calculator, _filter.Clone(), itemCloned, _size);
      }
    }

    /// <summary>
    /// Clones the collection.
    /// </summary>
    /// <returns>A new empty instance.</returns>
    public ISyncSetItems<T> EmptySet()
    {
      lock (_itemLock)
      {
        return new SyncSetItems<T>(_calculator, _filter.GetEmptyCopy());
      }
    }

    /// <summary>
    /// Returns an enumerator that can be used to enumerate the items in the collection.
    /// </summary>
    /// <returns></returns>
    public IEnumerator<T> GetEnumerator()
    {
      IList<T> list;
      lock (_itemLock)
      {
        list = new List<T>(_items.Keys);
      }

      // This enumerates a copy of the keys taken under the lock, so changes made during
      // enumeration do not affect it.
      return list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private void DetectKeyNotFoundException(T filteredItem)
    {
      if (!_items.ContainsKey(filteredItem) )
      {
        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNHANDLED_EXCEPTION, new string[] { "======= SYNCSET - Attempting to remove item that does not exist.." });

        // Every key is logged before the throw, which helps find the mismatch but can produce very
        // long logs for large sets.
        foreach (T i in _items.Keys)
        {
          IMediaItem currentMediaItem = (IMediaItem)i;
          LogItem(currentMediaItem);
        }

        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNHANDLED_EXCEPTION, new string[] { "======= ITEM MISSING..." });
        LogItem(filteredItem);

        throw new SyncSetInvalidStateException(string.Format("Key not found - {0}:{1}", filteredItem.Id, filteredItem.Location));
      }
    }

    private void DetectDuplicateKeyException(T filteredItem)
    {
      if (_items.ContainsKey(filteredItem))
      {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNHANDLED_EXCEPTION, new string[] { "======= SYNCSET - Attempting to add item that already exists..." });

            Torrora.Media.IMediaItem currentFoundMatch = null;

            foreach (T i in _items.Keys)
            {
                IMediaItem currentMediaItem = (IMediaItem)i;
                LogItem(currentMediaItem);

                // The match is looked for through Equals, which is the same equality the
                // dictionary uses.
                if (currentMediaItem.Equals(filteredItem))
                {
                    currentFoundMatch = currentMediaItem;
                }
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNHANDLED_EXCEPTION, new string[] { "======= COLLISION ON..." });
            LogItem(filteredItem);
            LogItem(currentFoundMatch);

            throw new SyncSetInvalidStateException(string.Format("Duplicate key - {0}:{1}", filteredItem.Id, filteredItem.Location));
      }
    }

    private void LogItem(IMediaItem item)
    {
        if (item != null)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNHANDLED_EXCEPTION, new string[] { " Item:", item.Id.AsInt64.ToString(), " Location:", (item.Location != null) ? item.Location.OriginalPath : "null", " Name:", item.Name, " Type:", item.GetType().ToString() });
        }
    }
  }
}
