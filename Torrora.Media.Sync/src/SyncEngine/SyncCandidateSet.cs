/*
 * Decides which media items a sync should act on. It starts from the items the user dragged and,
 * unless UserDraggedItemsOnlyMode is set, adds the source items of every relationship the
 * SyncRelationshipManager reports as copiable. Each group is split by FilterItemsNotInSync into
 * copiable (out of sync) and excluded (in sync) lists, computed lazily and cached for the object's
 * lifetime. GroupItemsForQueuing then looks up the sync relationships for all of these items and
 * splits them by sync direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism;
using Torrora.Media.Device.MediaDatabaseTypes;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Packages up a set of items to be synced, after organizing them into in-sync and out-of-sync sets.
    /// </summary>

    public class SyncCandidateSet
    {
        /// <summary>
        /// Every set operation here goes through this comparer, so two item instances it treats as
        /// equal count as one item.
        /// </summary>
        readonly MediaItemEqualityComparer _mediaItemEqualityComparer;
        readonly SyncContext _syncContext;
        readonly SyncRelationshipManager _syncRelationshipManager;

        // will contain all draggeditems, even ones not in source datasource
        // will contain ALL of these items, as passed in; whether copiable, in-sync, or excluded
        readonly HashSet<IMediaItem> _userDraggedItems;

        /// <summary>
        /// The copiable and excluded caches for a group are filled together by one
        /// FilterItemsNotInSync call, so whichever getter of the pair runs first fills both; they
        /// are never reset.
        /// </summary>
        IList<IMediaItem> _copiableUserDraggedItemsCache;
        
        /// <summary>
        /// Source items of every relationship the manager considers copiable, built on first use of
        /// EngineItems.
        /// </summary>
        IList<IMediaItem> _engineItems;
        IList<IMediaItem> _excludedEngineItemsCache;
        
        IList<IMediaItem> _excludedUserDraggedItemsCache;
        IList<IMediaItem> _copiableEngineItemsCache;
        
        /// <summary>
        /// Dragged items are de-duplicated on entry with the media item comparer, so repeated drops
        /// of the same item collapse to one entry.
        /// </summary>
        public SyncCandidateSet(
            SyncContext syncContext,
            SyncRelationshipManager syncRelationshipManager,
            IEnumerable<IMediaItem> userDraggedItems
            )
        {
            _syncContext = syncContext;
            _syncRelationshipManager = syncRelationshipManager;
            _mediaItemEqualityComparer = new MediaItemEqualityComparer();
            _userDraggedItems = new HashSet<IMediaItem>(userDraggedItems, _mediaItemEqualityComparer);
        }

        /// <summary>
        /// Copiable and excluded items for the current mode, merged with the media item comparer so
        /// an item in both lists appears once.
        /// </summary>
        public IEnumerable<IMediaItem> AllItems
        {
            get { return CopiableItems.Union(ExcludedItems, _mediaItemEqualityComparer); }
        }

        public IEnumerable<IMediaItem> CopiableItems
        {
            get
            {
                // The mode is read on every access, so changing it later switches which cached
                // lists are combined without recomputing them.
                if (UserDraggedItemsOnlyMode)
                {
                    return CopiableDraggedItems;
                }
                // Union here uses default equality; the Distinct pass afterwards applies the media
                // item comparer.
                return CopiableDraggedItems.Union(CopiableEngineItems).Distinct(_mediaItemEqualityComparer);
            }
        }

        public IEnumerable<IMediaItem> ExcludedItems
        {
            get
            {
                if (UserDraggedItemsOnlyMode)
                {
                    return ExcludedDraggedItems;
                }
                return ExcludedDraggedItems.Union(ExcludedEngineItems).Distinct(_mediaItemEqualityComparer);
            }
        }

        #region private getters for engine and dragged copiable and excluded items
        private IEnumerable<IMediaItem> CopiableEngineItems
        {
            get
            {
                if (_copiableEngineItemsCache == null)
                {
                    IEnumerable<IMediaItem> excludedItems;

                    // The out parameter receives the in-sync items, which are cached at the same
                    // time as the excluded engine list.
                    _copiableEngineItemsCache =
                        _syncRelationshipManager.FilterItemsNotInSync(_syncContext, this.EngineItems, out excludedItems).ToList();

                    _excludedEngineItemsCache = excludedItems.ToList();
                }
                return _copiableEngineItemsCache;
            }
        }

        private IEnumerable<IMediaItem> ExcludedEngineItems
        {
            get
            {
                if (_excludedEngineItemsCache == null)
                {
                    IEnumerable<IMediaItem> excludedItems;

                    _copiableEngineItemsCache =
                        _syncRelationshipManager.FilterItemsNotInSync(_syncContext, this.EngineItems, out excludedItems).ToList();

                    _excludedEngineItemsCache = excludedItems.ToList();
                }
                return _excludedEngineItemsCache;
            }
        }

        private IEnumerable<IMediaItem> EngineItems
        {
            get
            {
                if (_engineItems == null)
                {
                    // Each relationship is mapped to its item on the source side of the sync
                    // context, considering all copiable relationships and not only modified ones.
                    _engineItems = _syncRelationshipManager.GetCopiableItems(_syncContext, onlyModifiedItems: false)
                                                           .Select(relationship => SyncMaskHelper.GetSourceMediaItem(_syncContext, relationship)).ToList();
                }

                return _engineItems;
            }
        }

        private IEnumerable<IMediaItem> CopiableDraggedItems
        {
            get
            {
                if (_copiableUserDraggedItemsCache == null)
                {
                    IEnumerable<IMediaItem> excludedItems;

                    _copiableUserDraggedItemsCache =
                        _syncRelationshipManager.FilterItemsNotInSync(_syncContext, this.DraggedItems, out excludedItems).ToList();

                    _excludedUserDraggedItemsCache = excludedItems.ToList();
                }
                return _copiableUserDraggedItemsCache;
            }
        }

        private IEnumerable<IMediaItem> DraggedItems
        {
            get
            {
                return _userDraggedItems;
            }
        }

        private IEnumerable<IMediaItem> ExcludedDraggedItems
        {
            get
            {
                if (_excludedUserDraggedItemsCache == null)
                {
                    IEnumerable<IMediaItem> excludedItems;

                    _copiableUserDraggedItemsCache =
                        _syncRelationshipManager.FilterItemsNotInSync(_syncContext, this.DraggedItems, out excludedItems).ToList();

                    _excludedUserDraggedItemsCache = excludedItems.ToList();
                }
                return _excludedUserDraggedItemsCache;
            }
        }
        #endregion

        /// <summary>
        /// Indicates whether to sync the dragged and dropped items ONLY, regardless of other dropped items.
        /// </summary>
        public bool UserDraggedItemsOnlyMode { get; set; }

        public WorkOrigin GetItemWorkOrigin(IMediaItem mediaItem)
        {
            // Membership uses the media item comparer, so an engine item equal to a dragged item
            // is reported as user initiated.
            return _userDraggedItems.Contains(mediaItem) ? WorkOrigin.UserInitiated : WorkOrigin.SyncEngine;
        }

        /// <summary>
        /// Relationships that are out of sync in the reverse direction go to the source list; all
        /// others, including in-sync ones, go to the target list.
        /// </summary>
        public void GroupItemsForQueuing(out List<SyncRelationship> relationshipsToQueueToSource, out List<SyncRelationship> relationshipsToQueueToTarget)
        {
            var copiableItems = this.AllItems;

            relationshipsToQueueToSource = new List<SyncRelationship>();
            relationshipsToQueueToTarget = new List<SyncRelationship>();

            var relationshipsForCopiableItems = _syncRelationshipManager.SelectSyncRelationships(_syncContext, copiableItems);
            // The reverse context swaps source and target, so IsNotInSync on it checks whether the
            // target side has changes the source lacks.
            var reverseContext = _syncContext.GetReverseContext();

            foreach (var relationship in relationshipsForCopiableItems)
            {
                if (relationship.IsNotInSync(reverseContext))
                {
                    relationshipsToQueueToSource.Add(relationship);
                }
                else
                {
                    relationshipsToQueueToTarget.Add(relationship);
                }
            }
        }
    }
}
