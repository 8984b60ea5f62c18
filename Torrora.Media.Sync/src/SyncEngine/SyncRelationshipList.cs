/*
 * Keeps SyncRelationship objects in a list guarded by one lock, with four dictionaries that map a
 * desktop id, a device id, a desktop path or a device path to the item's position in that list.
 * Add records each non-null key, and RemoveAt deletes the removed position's keys and shifts every
 * later position down by one, so the dictionaries stay aligned with list order. While an item is
 * in the list, its four change events are handled here: the entry moves from the old key to the
 * new one, and the item is dropped once it has no keys left. IndexOf and FindMatch try the keys in
 * a fixed order, and only IndexOf then falls back to scanning the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media.Sync.SyncEngine
{
    // This class could be generified more, but it only has one non-trivial method...
    public class SyncRelationshipList : IList<SyncRelationship> 
    {
        #region IList<SyncRelationship> Members

        /// <summary>
        /// Records the item under each of its non-null keys at the position it takes, which is the
        /// count before appending. For example, the first item added gets 0. Dictionary.Add throws
        /// ArgumentException for a key that is already indexed, and AddRange checks for that first.
        /// </summary>
        public void Add(SyncRelationship item)
        {
            int oldCount;
            lock (_relationshipsLock)
            {
                oldCount = Count;
                _relationships.Add(item);
                if (item.DesktopMediaId != null)
                {
                    _byDesktopId.Add(item.DesktopMediaId, oldCount);
                }
                if (item.DeviceMediaId != null)
                {
                    _byDeviceId.Add(item.DeviceMediaId, oldCount);
                }
                if (item.DesktopPath != null)
                {
                    _byDesktopPath.Add(item.DesktopPath, oldCount);
                }
                if (item.DevicePath != null)
                {
                    _byDevicePath.Add(item.DevicePath, oldCount);
                }
                // Subscribing means that later changes to this item's ids or paths reach this list
                // and keep the dictionaries pointing at its position.
                SubscribeToEvents(item);
            }
        }

        public void Clear()
        {
            lock(_relationshipsLock)
            {
                // Every relationship is unsubscribed before emptying, so cleared items no longer
                // call back into this list when their keys change.
                foreach (SyncRelationship relationship in _relationships)
                {
                    UnsubscribeFromEvents(relationship);
                }
                _relationships.Clear();
                _byDesktopId.Clear();
                _byDeviceId.Clear();
                _byDesktopPath.Clear();
                _byDevicePath.Clear();
            }
        }

        public void CopyTo(SyncRelationship[] array, int arrayIndex)
        {
            lock (_relationshipsLock)
            {
                _relationships.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(SyncRelationship item)
        {
            lock (_relationshipsLock)
            {
                // IndexOf matches by key, so a different object that shares a key with a stored
                // relationship resolves to the stored one's position, and the stored one is
                // removed.
                int index = IndexOf(item);
                if (index == -1)
                {
                    return false;
                }
                RemoveAt(index);
                return true;
            }
        }

        public int Count
        {
            get
            {
                int count;
                lock (_relationshipsLock)
                {
                    count = _relationships.Count;
                }
                return count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The shared lock is held for the whole check, so the dictionaries and the list are read
        /// in one consistent state.
        /// </summary>
        public bool Contains(SyncRelationship item)
        {
            lock (_relationshipsLock)      
            {
                IntegerMediaId desktopId = item.DesktopMediaId;
                if (desktopId != null && _byDesktopId.ContainsKey(desktopId))
                {
                    int index = _byDesktopId[desktopId] as int? ?? -1;
                    if (index.Equals(item))
                    {
                        return true;
                    }
                }

                IntegerMediaId deviceId = item.DeviceMediaId;
                if (deviceId != null && _byDeviceId.ContainsKey(deviceId))
                {
                    int index = _byDeviceId[deviceId] as int? ?? -1;
                    if (index.Equals(item))
                    {
                        return true;
                    }
                }

                IFullPath desktopPath = item.DesktopPath;
                if (desktopPath != null && _byDesktopPath.ContainsKey(desktopPath))
                {
                    int index = _byDesktopPath[desktopPath] as int? ?? -1;
                    if (index.Equals(item))
                    {
                        return true;
                    }
                }

                IFullPath devicePath = item.DevicePath;
                if (devicePath != null && _byDevicePath.ContainsKey(devicePath))
                {
                    int index = _byDevicePath[devicePath] as int? ?? -1;
                    if (index.Equals(item))
                    {
                        return true;
                    }
                }

                return _relationships.Contains(item);
            }
        }

        /// <summary>
        /// Returns the position stored for the first of the item's keys found, checked as desktop
        /// id, device id, desktop path, then device path. A key match counts even when the stored
        /// relationship is another object. Only when none of its keys is indexed does it scan the
        /// list, and it returns -1 if the item is absent. UpdateIndexAfterChange relies on this to
        /// place an item whose changed key had no old value.
        /// </summary>
        public int IndexOf(SyncRelationship item)
        {
            lock (_relationshipsLock)
            {
                IntegerMediaId desktopId = item.DesktopMediaId;
                if (desktopId != null && _byDesktopId.ContainsKey(desktopId))
                {
                    return _byDesktopId[desktopId] as int? ?? -1;
                }

                IntegerMediaId deviceId = item.DeviceMediaId;
                if (deviceId != null && _byDeviceId.ContainsKey(deviceId))
                {
                    return _byDeviceId[deviceId] as int? ?? -1;
                }

                IFullPath desktopPath = item.DesktopPath;
                if (desktopPath != null && _byDesktopPath.ContainsKey(desktopPath))
                {
                    return _byDesktopPath[desktopPath] as int? ?? -1;
                }

                IFullPath devicePath = item.DevicePath;
                if (devicePath != null && _byDevicePath.ContainsKey(devicePath))
                {
                    return _byDevicePath[devicePath] as int? ?? -1;
                }

                return _relationships.IndexOf(item);
            }
        }

        public void Insert(int index, SyncRelationship item)
        {
            // Items are only appended through Add or AddRange, and the index setter also ends
            // here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Out-of-range positions are ignored rather than throwing. The dictionaries are renumbered
        /// before the list shrinks. For example, removing position 1 of three items deletes that
        /// item's keys and turns entries that stored 2 into 1.
        /// </summary>
        public void RemoveAt(int index)
        {
            lock (_relationshipsLock)
            {
                // Count takes the same lock again, which Monitor allows for the thread that
                // already holds it.
                if (index < 0 || index >= Count)
                {
                    return;
                }
                RemoveIndexFromDictionary(index, _byDesktopId);
                RemoveIndexFromDictionary(index, _byDesktopPath);
                RemoveIndexFromDictionary(index, _byDevicePath);
                RemoveIndexFromDictionary(index, _byDeviceId);
                SyncRelationship item = _relationships[index];
                // Unsubscribing stops the removed item's later key changes from re-keying
                // positions it no longer owns.
                UnsubscribeFromEvents(item);
                _relationships.RemoveAt(index);
            }
        }

        public SyncRelationship this[int index]
        {
            get
            {
                lock (_relationshipsLock)
                {
                    return _relationships[index];
                }
            }
            set
            {
                // Assigning by index always throws NotSupportedException, because it goes through
                // Insert.
                Insert(index, value);
            }
        }

        #endregion

        #region Explicit IEnumerable Implementation

        /// <summary>
        /// Enumerates a snapshot copied under the lock, so callers may add or remove items while
        /// iterating, and no lock is held during the loop.
        /// </summary>
        public IEnumerator<SyncRelationship> GetEnumerator()
        {
            IList<SyncRelationship> enumerable;
            lock (_relationshipsLock)
            {
                enumerable = new List<SyncRelationship>(_relationships);
            }
            return enumerable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The lock is held across the whole batch. Items with any key already indexed are logged
        /// and skipped instead of reaching Dictionary.Add. Because each accepted item is indexed
        /// before the next one is checked, duplicates within the same batch are caught too, and the
        /// first one wins.
        /// </summary>
        public void AddRange(IEnumerable<SyncRelationship> items)
        {
            lock (_relationshipsLock)
            {
                foreach (SyncRelationship item in items)
                {
                    // Check that some of the defining properties aren't already set.  Adding one of these will overwrite!
                    if ((item.DesktopMediaId != null && _byDesktopId.ContainsKey(item.DesktopMediaId)) ||
                        (item.DeviceMediaId != null && _byDeviceId.ContainsKey(item.DeviceMediaId)) ||
                        (item.DevicePath != null && _byDevicePath.ContainsKey(item.DevicePath)) ||
                        (item.DesktopPath != null && _byDesktopPath.ContainsKey(item.DesktopPath)))
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DUPLICATE_DISCOVER, string.Format("SR Duplicate found.  Not adding! DesktopPath {0}, DevicePath {1}", item.DesktopPath, item.DevicePath));
                    }
                    else
                    {
                        // Add re-enters the lock this thread already holds.
                        Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the relationship for the first supplied key that is indexed, in the order
        /// desktop id, device id, desktop path, device path, or null if none is. Unlike IndexOf, it
        /// never scans the list, so an item with none of these keys indexed is not found.
        /// </summary>
        public SyncRelationship FindMatch(IntegerMediaId desktopId, IFullPath desktopPath = null, IntegerMediaId deviceId = null, IFullPath devicePath = null)
        {
            lock (_relationshipsLock)
            {
                if (desktopId != null && _byDesktopId.ContainsKey(desktopId))
                {
                    return _relationships[_byDesktopId[desktopId] as int? ?? -1];
                }
                if (deviceId != null && _byDeviceId.ContainsKey(deviceId))
                {
                    return _relationships[_byDeviceId[deviceId] as int? ?? -1];
                }
                if (desktopPath != null && _byDesktopPath.ContainsKey(desktopPath))
                {
                    return _relationships[_byDesktopPath[desktopPath] as int? ?? -1];
                }
                if (devicePath != null && _byDevicePath.ContainsKey(devicePath))
                {
                    return _relationships[_byDevicePath[devicePath] as int? ?? -1];
                }
            }
            return null;
        }

        public SyncRelationship[] ToArray()
        {
            SyncRelationship[] array;
            // The shared lock is taken here, so this copy is serialized with the other members.
            lock (_relationshipsLock)
            {
                array = _relationships.ToArray();
            }
            return array;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Moves one dictionary entry after a relationship's key changed from oldValue to newValue.
        /// The relationship's setter stores the new value before raising its event, so the
        /// relationship's own properties already show the change when this runs.
        /// </summary>
        private void UpdateIndexAfterChange<T>(T oldValue, T newValue, IDictionary<T, int> indexDictionary, SyncRelationship relationship)
            where T : class
        {
            int index;
            lock (_relationshipsLock)
            {
                // With no previous key, there is no entry to take the position from. The position
                // is found through IndexOf, using the item's other keys or a list scan, and an
                // item not in the list is left alone.
                if (oldValue == null)
                {
                    index = IndexOf(relationship);
                    if (index == -1)
                    {
                        return;
                    }
                }
                else if (indexDictionary.TryGetValue(oldValue, out index))
                    indexDictionary.Remove(oldValue);
                if (newValue != null)
                {
                    // If another relationship already owns the new key, both are logged, and the
                    // entry is then overwritten to point at this relationship's position.
                    if (indexDictionary.ContainsKey(newValue))
                    {
                        // Dup check before adding.
                        SyncRelationship existing = _relationships[indexDictionary[newValue]];
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DUPLICATE_DISCOVER, string.Format("Relationship: {0}, {1}, {2}, {3}", relationship.DesktopPath, relationship.DevicePath, existing.DesktopPath, existing.DevicePath));
                    }

                    indexDictionary[newValue] = index;
                }
                // Once the change leaves the item with no id or path at all, it can no longer be
                // found by key, so it is removed from the list, which also unsubscribes it. The
                // path setters raise their event even when null is set over null, so this check
                // also runs in that case.
                if (newValue == null && relationship.DesktopPath == null && relationship.DevicePath == null && relationship.DesktopMediaId == null && relationship.DeviceMediaId == null)
                {
                    // Last one is out the door.
                    Remove(relationship);
                }
            }
        }

        // These event handlers respond to the fact that something significant has happened to the source.
        // These don't simply call Contains to figure out where we are in the list.  Instead, we precalculate
        // the index so that we can access the items on the object heap much more quickly.  This is fairly
        // brittle code...
        private void OnDevicePathChanged(object sender, SyncRelationshipChangedEventArgs<IFullPath> e)
        {
            // The sender is the relationship that raised the event, and each handler passes the
            // dictionary for its own key.
            UpdateIndexAfterChange(e.OldValue, e.NewValue, _byDevicePath, sender as SyncRelationship);
        }

        private void OnDesktopPathChanged(object sender, SyncRelationshipChangedEventArgs<IFullPath> e)
        {
            UpdateIndexAfterChange(e.OldValue, e.NewValue, _byDesktopPath, sender as SyncRelationship);
        }

        private void OnDeviceMediaIdChanged(object sender, SyncRelationshipChangedEventArgs<IntegerMediaId> e)
        {
            UpdateIndexAfterChange(e.OldValue, e.NewValue, _byDeviceId, sender as SyncRelationship);
        }

        private void OnDesktopMediaIdChanged(object sender, SyncRelationshipChangedEventArgs<IntegerMediaId> e)
        {
            UpdateIndexAfterChange(e.OldValue, e.NewValue, _byDesktopId, sender as SyncRelationship);
        }
        
        /// <summary>
        /// Iterates over a copy, because changing a Dictionary while enumerating it throws
        /// InvalidOperationException. Entries at the removed position are dropped and later
        /// positions move down by one. For example, values 0, 1 and 2 with index 1 leave 0 and 1,
        /// where the new 1 is the old 2.
        /// </summary>
        private static void RemoveIndexFromDictionary<T>(int index, IDictionary<T, int> dictionary)
        {
            foreach (KeyValuePair<T,int> pair in new Dictionary<T,int>(dictionary))
            {
                if (pair.Value == index)
                {
                    dictionary.Remove(pair.Key);
                }
                else if (pair.Value > index)
                {
                    dictionary[pair.Key] = pair.Value - 1;
                }
            }
        }

        /// <summary>
        /// Called by Add after the item is indexed. UnsubscribeFromEvents detaches the same four
        /// handlers on RemoveAt and Clear.
        /// </summary>
        private void SubscribeToEvents(SyncRelationship item)
        {
            item.DesktopMediaIdChanged += OnDesktopMediaIdChanged;
            item.DeviceMediaIdChanged += OnDeviceMediaIdChanged;
            item.DesktopPathChanged += OnDesktopPathChanged;
            item.DevicePathChanged += OnDevicePathChanged;
        }

        private void UnsubscribeFromEvents(SyncRelationship item)
        {
            item.DesktopMediaIdChanged -= OnDesktopMediaIdChanged;
            item.DeviceMediaIdChanged -= OnDeviceMediaIdChanged;
            item.DesktopPathChanged -= OnDesktopPathChanged;
            item.DevicePathChanged -= OnDevicePathChanged;
        }

        #endregion

        // Mapping of desktop media ids to list index...
        private readonly IDictionary<IntegerMediaId, int> _byDesktopId = new Dictionary<IntegerMediaId, int>();
        // Mapping of desktop file paths to list index...
        private readonly IDictionary<IFullPath, int> _byDesktopPath = new Dictionary<IFullPath, int>();
        /// <summary>
        /// Mapping of device media ids to list index, kept in step by Add, RemoveAt and
        /// OnDeviceMediaIdChanged.
        /// </summary>
        private readonly IDictionary<IntegerMediaId, int> _byDeviceId = new Dictionary<IntegerMediaId, int>();
        // Not a big fan of the weak matching on IFullPath, but an Orphan might not have a non-weak file path..
        private readonly IDictionary<IFullPath, int> _byDevicePath = new Dictionary<IFullPath, int>();

        /// <summary>
        /// Holds the relationships in insertion order. The dictionary values are positions in this
        /// list, so the list must only change together with them.
        /// </summary>
        private readonly List<SyncRelationship> _relationships = new List<SyncRelationship>();
        /// <summary>
        /// Single lock guarding the list and all four dictionaries. The members that read or write
        /// them take it, and nested calls such as Remove to RemoveAt re-enter it.
        /// </summary>
        private readonly Object _relationshipsLock = new object();
    }
}
