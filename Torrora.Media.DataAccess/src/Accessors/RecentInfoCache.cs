/*
 * Holds recent-info records in a lock-guarded map keyed by media reference, loaded from and
 * written back to a data-access store. Each record's hit count is optionally aged by Load, aged by
 * LowerHitCounts, raised up to a ceiling by TryGetInfo and reset by Add. A dirty flag lets Save
 * skip unchanged states, and Save rewrites the whole store, leaving out records whose count is
 * zero or less.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.DataAccess.Accessors {
    /// <summary>
    /// A transient in-memory cache of static objects to reduce db access to them.
    /// </summary>
    /// <typeparam name="TKey"> Type of key used by this cache. </typeparam>
    /// <typeparam name="TValue"> Type of value stored in this cache. </typeparam>
    public class RecentInfoCache<TKey, TValue> : IRecentInfoCache
        where TKey : class, IMediaRef
        where TValue : IRecentInfo {

        //------- member fields
        private readonly object _cacheLock = new object();
        private readonly int _hitCountOnNewAddition;
        /// <summary>
        /// Ceiling only for increments made in TryGetInfo; counts set by Add or read in Load are
        /// not capped by it.
        /// </summary>
        private readonly int _hitCountMaximum;

        /// <summary>
        /// Replaced by a new empty map at the start of every Load, discarding unsaved changes.
        /// </summary>
        private IDictionary<IMediaRef, IRecentInfo> _infos;
        private readonly IDataAccessApi<TValue> _storage;
        /// <summary>
        /// Set by every change to the map or its counts except LowerHitCounts; cleared only after
        /// Commit returns in Save.
        /// </summary>
        private bool _isDirty;

        //------- constants
        private const int DefaultHitCountOnNewAddition = 10;
        private const int DefaultHitCountMaximum = 30;

        //------- constructor and initializers

        public RecentInfoCache(IDataAccessApi<TValue> storage)
            : this(storage, DefaultHitCountOnNewAddition, DefaultHitCountMaximum) {
        }

        public RecentInfoCache(IDataAccessApi<TValue> storage, int hitCountOnNewAddition, int hitCountMaximum) {
            _storage = storage;
            _hitCountOnNewAddition = hitCountOnNewAddition;
            _hitCountMaximum = hitCountMaximum;
            _isDirty = false;
            _infos = new Dictionary<IMediaRef, IRecentInfo>();
        }

        public void Load() {
            Load(true);
        }

        public void Load(bool reduceHitCount) {
            IRecentInfo recent;

            lock (_cacheLock) {
                // The old map is swapped out before reading, so if the store throws a
                // DataAccessException the cache keeps only the records read before the failure.
                _infos = new Dictionary<IMediaRef, IRecentInfo>();
                try {
                    //------- PULL INFO FROM DB - our info seems to have a tendency to be out of sync
                    //------- with the actual report info
                    foreach (TValue info in _storage.GetDataObjects(DataAccessPolicy.GuaranteeAccuracyOfData)) {
                        // Aging is not floored at zero here: a stored count of 1 becomes 0, and
                        // that record is left out at the next Save.
                        recent = info;

                        //------- optionally age each entry by one hit on load
                        if (reduceHitCount) recent.HitCount -= 1;

                        // Keys are built by calling TKey's constructor with the record's Id, so
                        // TKey needs a public constructor taking that Id; a duplicate Id makes Add
                        // throw an ArgumentException, which the catch below does not handle.
                        _infos.Add((TKey)Activator.CreateInstance(typeof(TKey), new object[] { recent.Id }), recent);
                    }

                    if (reduceHitCount) _isDirty = true;
                }
                catch (DataAccessException ex) {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                }
            }
        }

        public bool Contains(IMediaRef id) {
            bool ret;
            lock (_cacheLock) {
                ret = _infos.ContainsKey(id);
            }
            return ret;
        }

        public int GetHitCount(IMediaRef id) {
            int hits;
            lock (_cacheLock) {
                // Throws KeyNotFoundException for an id that is not cached; checking Contains
                // first is not atomic with this call, since the lock is released in between.
                hits = _infos[id].HitCount;
            }
            return hits;
        }

        public bool TryGetInfo(IMediaRef id, out IRecentInfo info) {
            return TryGetInfo(id, out info, false, 0);
        }

        public bool TryGetInfo(IMediaRef id, out IRecentInfo info, long consistencyToken) {
            return TryGetInfo(id, out info, true, consistencyToken);
        }

        private bool TryGetInfo(IMediaRef id, out IRecentInfo info, bool checkConsistency, long consistencyToken) {
            IRecentInfo cachedInfo;
            info = default(TValue);
            lock (_cacheLock) {
                if (_infos.TryGetValue(id, out cachedInfo)) {
                    //------- check consistency between image in DB and real image
                    if (checkConsistency && cachedInfo.ConsistencyToken != consistencyToken) {
                        // A token mismatch is treated as a miss: Remove re-enters the lock, which
                        // Monitor allows for the holding thread, drops the record and marks the
                        // cache dirty.
                        Remove(id);
                        return false;
                    }
                    //------- in our cache
                    if (cachedInfo.HitCount < _hitCountMaximum) {
                        // With the defaults a new record starts at 10 and reaches the ceiling of
                        // 30 after 20 hits; at the ceiling a hit neither changes the count nor
                        // dirties the cache.
                        cachedInfo.HitCount += 1;
                        _isDirty = true;
                    }
                    info = cachedInfo;
                    return true;
                }

                //------- not in our cache
                return false;
            }
        }

        public void Add(IMediaRef id, IRecentInfo info) {
            lock (_cacheLock) {
                info.HitCount = _hitCountOnNewAddition;
                _infos[id] = info;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Counts at zero or below are left alone, and the dirty flag is not set, so Save(false)
        /// writes these lower counts only if another change made the cache dirty.
        /// </summary>
        public void LowerHitCounts() {
            lock (_cacheLock) {
                foreach (IRecentInfo info in _infos.Values) {
                    if (info.HitCount > 0)
                        info.HitCount -= 1;
                }
            }
        }

        public bool IsDirty {
            get {
                bool isDirty;
                lock (_cacheLock) {
                    isDirty = _isDirty;
                }
                return isDirty;
            }
        }

        public int Count {
            get {
                int count;
                lock (_cacheLock) {
                    count = _infos.Count;
                }
                return count;
            }
        }

        public void Save() {
            Save(false);
        }

        public void Save(bool force) {
            TValue info;
            lock (_cacheLock) {
                if (_isDirty || force) {
                    // The store is cleared and rebuilt from the whole map rather than updated per
                    // record.
                    _storage.Clear();
                    foreach (IRecentInfo ri in _infos.Values) {
                        info = (TValue)ri;                        
                        if (info.HitCount > 0)
                            _storage.AddDataObject(info);
                    }
                    _storage.Commit();
                    // Reached only if Commit returns normally; an exception leaves the cache dirty
                    // so a later Save writes again.
                    _isDirty = false;
                }
            }
        }

        private void Remove(IMediaRef id) {
            lock (_cacheLock) {
                _infos.Remove(id);
                _isDirty = true;
            }
        }
    }
}
