/*
 * Holds what is already on a sync destination: a map from media reference to synced item, read
 * from the sync transaction store, plus a set of items to free. Refresh empties the map and calls
 * the overridable LoadMediaInformation, which replaces the map with a read-only fetch; the query
 * methods read that map. The orphan set is seeded from a selector's deselected items and is handed
 * out as the live set.
 */
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders
{
    public abstract class MediaContent : DisposableBase, IDestinationContent
    {
        protected IDictionary<IMediaRef, ISyncedItem> _syncedItems = new Dictionary<IMediaRef, ISyncedItem>();
        protected HashSet<IMediaItem> _toBeFreed = new HashSet<IMediaItem>();

        internal MediaContent(ISyncTransactionDataAccess transactionDataAccess, IDriveInfo driveInfo)
        {
            _syncTransactionDataAccess = transactionDataAccess;
            _driveInfo = driveInfo;
        }
        #region Implementation
        private ISyncTransactionDataAccess _syncTransactionDataAccess;
        private readonly IDriveInfo _driveInfo;

        public ISyncTransactionDataAccess TransactionData
        {
            get { return _syncTransactionDataAccess; }
        }

        #region orphan management

        /// <summary>initialize the internal record of orphaned media items with those that are deselected
        /// </summary>
        public virtual void InitializeWithSourceSelector(IMediaSelector selector)
        {
            Validate.NotDisposed(this);

            // Replaces the set rather than adding to it; membership uses the items' default
            // equality.
            _toBeFreed = new HashSet<IMediaItem>(selector.GetDeSelectedMediaItems<IMediaItem>());
        }

        public virtual HashSet<IMediaItem> OrphanedMediaItems
        {
            get
            {
                Validate.NotDisposed(this);

                // Returns the live set, so changes made by callers affect it directly.
                return _toBeFreed;
            }
        }

        public virtual void ClearOrphanedMediaItems()
        {
            Validate.NotDisposed(this);

            _toBeFreed.Clear();
        }
        #endregion

        #region File Management
        /// <summary>
        /// Stores the <see cref="DriveInfo"/>
        /// </summary>
        public IDriveInfo DriveInfo
        {
            get { return _driveInfo; }
        }

        public virtual IEnumerable<T> GetExistingMediaIds<T>()
            where T: class, IMediaRef
        {
            Validate.NotDisposed(this);

            foreach (var id in _syncedItems.Keys)
            {
                // Filters by the runtime type of each key; e.g. asking for IntegerTrackId yields
                // only keys of that type or a type derived from it.
                if (typeof(T).IsAssignableFrom(id.GetType()))
                {
                    yield return id as T;
                }
            }
        }

        public virtual void Refresh()
        {
            Validate.NotDisposed(this);

            // Because the map is cleared first, it is left empty if LoadMediaInformation throws.
            _syncedItems.Clear();
            LoadMediaInformation();
        }

        protected virtual void LoadMediaInformation()
        {
            // Assigns a new dictionary rather than filling the old one.
            _syncedItems = _syncTransactionDataAccess.GetSyncedItems(DataAccessPolicy.ReadOnly);
        }

        public virtual bool IsMediaItemPresent(IMediaRef mediaId)
        {
            Validate.NotDisposed(this);

            return _syncedItems.ContainsKey(mediaId);
        }

        public virtual IFullPath GetExistingPathForMedia(IMediaRef mediaId)
        {
            Validate.NotDisposed(this);

            ISyncedItem item;
            _syncedItems.TryGetValue(mediaId, out item);
            // Null when the id is absent or its entry is null.
            return item != null ? item.FilePath : null;
        }

        /// <summary>
        /// Exposes the current dictionary's key view; after a Refresh replaces the map, a view
        /// taken earlier still belongs to the old dictionary.
        /// </summary>
        public ICollection<IMediaRef> ExistingMediaIds { get { return _syncedItems.Keys; } }

        #endregion

        #region synced items wrapper to externalize d/b implementation

        public virtual bool TryGetSyncedItem(IMediaRef id, out ISyncedItem syncedItem)
        {
            Validate.NotDisposed(this);

            return _syncedItems.TryGetValue(id, out syncedItem);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After disposal, TransactionData returns null.
                _syncTransactionDataAccess = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
