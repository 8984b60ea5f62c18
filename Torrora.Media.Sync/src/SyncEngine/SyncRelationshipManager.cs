/*
 * Keeps an in-memory set of SyncRelationship records, each pairing a desktop media item with a
 * device media item by id and path, and saves that set as JSON to a file. Lookups go through
 * FindSyncRelationship and FindOrCreateSyncRelationship, which pick the desktop or device side of
 * a record from SyncContext.IsSourceDesktop; when nothing is found, they try to match an item on
 * the other node before creating a record. Library change events flow through
 * UpdateSyncRelationships, which collects the affected records, hands adds and removals to derived
 * classes, and finally marks the queued records for copying, while SyncMaskHelper reads and sets
 * the tag, blacklist and syncd flags. The list is guarded by _syncRelationshipsLock and file reads
 * and writes by _serializationLock; the file is read once in the constructor and written by Save,
 * which Dispose also calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Docs;
using Torrora.Media.Library;
using Torrora.Media.Music;
using Torrora.Media.Source;
using LibraryStructureChangeEventArgs = Torrora.Media.Library.LibraryStructureChangeEventArgs;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Derived classes supply the handling of added and removed items, the full refresh passes and
    /// the initial masks for new items; this base class owns the relationship store, the lookups
    /// and persistence.
    /// </summary>
    public abstract class SyncRelationshipManager : DisposableBase, ISyncRelationshipManager
    {
        /// <summary>
        /// Location of the JSON file that Load reads in the constructor, Save overwrites and Delete
        /// removes.
        /// </summary>
        private readonly IFilePath _relationshipFilePath;
        /// <summary>
        /// Every relationship known to this manager; almost all reads and writes happen under
        /// _syncRelationshipsLock.
        /// </summary>
        private readonly SyncRelationshipList _syncRelationships = new SyncRelationshipList();
        private readonly object _syncRelationshipsLock = new object();
        /// <summary>
        /// Serializes use of the shared _formatter and the file stream, so that a Save and a Load
        /// never interleave on the file; it is always taken after any snapshot of the list has been
        /// made under the other lock.
        /// </summary>
        private readonly object _serializationLock = new object();
        /// <summary>
        /// Configured for List&lt;SyncRelationship&gt;, so Save must hand it a List copy and Load
        /// casts the result back to that type.
        /// </summary>
        private readonly DataContractJsonSerializer _formatter = new DataContractJsonSerializer(typeof (List<SyncRelationship>));
        /// <summary>
        /// Set by Delete under the list lock; once true, Save returns early, so a later Dispose
        /// does not recreate the deleted file.
        /// </summary>
        private bool _isDeleted;

        //////////////////////////////////////////////////////////////////////////////////////
        ///                            GENERIC INITIALIZATION
        //////////////////////////////////////////////////////////////////////////////////////

        public SyncRelationshipManager(IFilePath relationshipFilePath)
        {
            // The path must be assigned before Load runs, because Load reads from it; both run
            // inside the base constructor, before any derived constructor body.
            _relationshipFilePath = relationshipFilePath;
            Load();
        }

        //////////////////////////////////////////////////////////////////////////////////////
        ///                                 PUBLIC MANDATES
        //////////////////////////////////////////////////////////////////////////////////////

        public List<SyncRelationship> AddItemsForSync(SyncContext context, IEnumerable<IMediaItem> items)
        {
            // Collects the relationships of the accepted items in input order; an item that
            // appears twice yields the same relationship object twice.
            List<SyncRelationship> syncRelationshipsForItemsBeingAdded = new List<SyncRelationship>();
            foreach (IMediaItem mediaItem in items)
            {
                // Device top-level music lists and the device all-media list are refused here;
                // every desktop item passes.
                if (AllowAddItemForSync(mediaItem, context))
                {
                    SyncRelationship syncRelationship = FindOrCreateSyncRelationship(context, mediaItem);
                    // Clearing any blacklist before tagging means an explicit add overrides an
                    // earlier removal or user blacklist for this item.
                    SyncMaskHelper.UnBlacklist(ref syncRelationship);
                    SyncMaskHelper.Tag(context, ref syncRelationship);
                    // Lists and other non-file items are reconciled with the target right away,
                    // while file items are only marked syncd later by UpdateSyncdItem once the
                    // copy has actually reached the target.
                    if (!(mediaItem is IFileMediaItem))
                    {
                        UpdateSyncRelationshipForItem(context, syncRelationship, mediaItem);
                    }
                    syncRelationshipsForItemsBeingAdded.Add(syncRelationship);
                }
            }
            return syncRelationshipsForItemsBeingAdded;
        }

        /// <summary>
        /// Updates the state to mark an item as syncd and just made it to the target
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="assignedPath"></param>
        /// <returns></returns>
        public virtual SyncRelationship UpdateSyncdItem(SyncContext context, IMediaItem sourceItem, IFullPath assignedPath)
        {
            // Two lookups are made: one by the source item on its own side, and one by the
            // assigned path on the other side (the reverse context), so a record already
            // describing the destination file can be found.
            SyncRelationship syncRelationship = FindSyncRelationship(context, sourceItem);
            SyncRelationship syncRelationshipForTargetItem = FindSyncRelationshipBySourcePath(context.GetReverseContext(), assignedPath);
            // No record for the source: the target's record is reused if one exists, otherwise a
            // new record anchored on the source side is created.
            if (syncRelationship == null) // No matching syncRelationship found for source
            {
                if (syncRelationshipForTargetItem != null) // But there is a syncRelationship already for the target item!
                {
                    syncRelationship = syncRelationshipForTargetItem;
                    SyncMaskHelper.UpdateSourceItem(context, ref syncRelationship, sourceItem);
                }
                else // Nope, new syncRelationship - merge data
                {
                    syncRelationship = CreateSyncRelationship(context, sourceItem);
                }
            }
            else if (syncRelationshipForTargetItem != null && syncRelationshipForTargetItem != syncRelationship) // There are syncRelationships already for both source and target item, but it's
            { // not the same syncRelationship, this indicates that a file within a synced folder has been updated externally,
                // so delete the outdated relationship and transfer data to the correct relationship
                if (context.IsSourceDesktop)
                {
                    // Desktop is the source: the source's record is dropped and the source item is
                    // attached to the target's record instead.
                    RemoveSyncRelationship(syncRelationship);
                    syncRelationship = syncRelationshipForTargetItem;
                    SyncMaskHelper.UpdateSourceItem(context, ref syncRelationship, sourceItem);
                }
                else
                {
                    // Device is the source: the target (desktop) record is dropped after its
                    // desktop id, path, item and mask bits have been copied into the source
                    // record; the mask is OR-ed so no flag from either record is lost.
                    RemoveSyncRelationship(syncRelationshipForTargetItem);
                    syncRelationship.DesktopMediaId = syncRelationshipForTargetItem.DesktopMediaId;
                    syncRelationship.DesktopPath = syncRelationshipForTargetItem.DesktopPath;
                    syncRelationship.DesktopMediaItem = syncRelationshipForTargetItem.DesktopMediaItem;
                    syncRelationship.SyncMask |= syncRelationshipForTargetItem.SyncMask;
                }
            }
            // Whichever record was chosen above gets the current name and assigned target path, so
            // later path lookups find it.
            SyncMaskHelper.UpdateItemName(context, ref syncRelationship, sourceItem);
            SyncMaskHelper.UpdateTargetPath(context, ref syncRelationship, assignedPath);
            // Only file items count as copied here; lists stay unsyncd until a later
            // reconciliation finds matching contents.
            if (sourceItem is IFileMediaItem)
            {
                SyncMaskHelper.MarkSyncd(ref syncRelationship);
            }
            return syncRelationship;
        }

        /// <summary>
        /// Removes the record object under the list lock; a record that is not in the list leaves
        /// it unchanged.
        /// </summary>
        private void RemoveSyncRelationship(SyncRelationship syncRelationship)
        {
            lock (_syncRelationshipsLock)
            {
                _syncRelationships.Remove(syncRelationship);
            }
        }

        /// <summary>
        /// Looks up only existing records; an item with no record is left alone rather than given a
        /// new blacklisted one.
        /// </summary>
        public void BlacklistTargetItem(SyncContext context, IMediaItem sourceItem)
        {
            SyncRelationship relationship = FindSyncRelationship(context, sourceItem);
            if (relationship != null)
            {
                BlacklistRemovedItem(context, relationship);
            }
        }

        /// <summary>
        /// Returns records whose IsCopyPermitted check passes for the context; with
        /// onlyModifiedItems set, records whose ActionRequired is None are also dropped.
        /// </summary>
        public IList<SyncRelationship> GetCopiableItems(SyncContext context, bool onlyModifiedItems = false)
        {
            IList<SyncRelationship> syncRelationshipList;
            // The list is copied under the lock and filtered outside it, so the per-record checks
            // run without holding the lock.
            lock (_syncRelationshipsLock)
            {
                syncRelationshipList = new List<SyncRelationship>(_syncRelationships);
            }
            return syncRelationshipList
                .Where(r => r.IsCopyPermitted(context) && (!onlyModifiedItems || r.ActionRequired != ActionRequired.None))
                .ToList();
        }

        /// <summary>
        /// Splits the given items, plus any supporting items expanded from them, into those that
        /// still need copying (returned) and those already in sync (excludedItems).
        /// </summary>
        public IEnumerable<IMediaItem> FilterItemsNotInSync(SyncContext context, IEnumerable<IMediaItem> items, out IEnumerable<IMediaItem> excludedItems)
        {
            IEnumerable<IMediaItem> itemsToCopy = ExpandSupportingItems(context, items);
            List<IMediaItem> itemNotInSync = new List<IMediaItem>();
            List<IMediaItem> itemsAlreadyInSync = new List<IMediaItem>();

            foreach (IMediaItem item in itemsToCopy)
            {
                // An item without a record is treated as not in sync and goes to the returned
                // list.
                SyncRelationship syncRelationship = FindSyncRelationship(context, item);
                
                if (syncRelationship != null)
                {
                    // Counts as already in sync only when the source side is tagged for this
                    // context and the record does not report IsNotInSync.
                    if (SyncMaskHelper.IsSourceTagged(context, syncRelationship) && !syncRelationship.IsNotInSync(context))
                    {
                        itemsAlreadyInSync.Add(item);
                        continue;
                    }
                }

                itemNotInSync.Add(item);
            }
            excludedItems = itemsAlreadyInSync;
            return itemNotInSync;
        }

        /// <summary>
        /// Lazy iterator: first yields every input item, then the distinct supporting items of
        /// inputs that qualify; a supporting item that is also an input can therefore be yielded
        /// twice.
        /// </summary>
        private static IEnumerable<IMediaItem> ExpandSupportingItems(SyncContext context, IEnumerable<IMediaItem> itemsToCopy)
        {
            foreach (IMediaItem item in itemsToCopy)
            {
                yield return item;
            }

            // Get the distinct set of supporting items that need to be expanded
            IEnumerable<IMediaItem> supportingMediaItemsToExpand = 
                itemsToCopy.OfType<ISupportingItem>().Where(i => CanExpandSupportingItem(context, i)).Select(i => i.SupportingItem).Distinct();
            foreach (IMediaItem item in supportingMediaItemsToExpand)
            {
                yield return item;
            }
        }

        /// <summary>
        /// A supporting item is expanded only when its owner is also an IMediaItem and the owner's
        /// own path has destination status ValidSync in this context.
        /// </summary>
        private static bool CanExpandSupportingItem(SyncContext context, ISupportingItem supportingItem)
        {
            if (supportingItem == null || supportingItem.SupportingItem == null)
            {
                return false;
            }
            IMediaItem mediaItem = supportingItem as IMediaItem;
            if (mediaItem == null)
            {
                return false;
            }
            return context.GetFileDestinationStatus(mediaItem.FullPathOrNull()) ==
                   MediaItemStatusDestination.ValidSync;
        }

        /// <summary>
        /// Deferred: nothing is looked up or created until the result is enumerated, and each
        /// enumeration calls FindOrCreateSyncRelationship again for every item.
        /// </summary>
        public IEnumerable<SyncRelationship> SelectSyncRelationships(SyncContext context, IEnumerable<IMediaItem> allItems)
        {
            return allItems.Select(item => FindOrCreateSyncRelationship(context, item));
        }

        /// <summary>
        /// Processes one library change event in a fixed order: list changes, then added items
        /// (including lists added by list changes), then removals, album art changes and updated
        /// items, and finally queued records are marked for copying.
        /// </summary>
        public void UpdateSyncRelationships(SyncContext context, IDataSource dataSource, LibraryStructureChangeEventArgs changeEventArgs)
        {
            // Computed before any change is applied, and it may create the all-media list's record
            // as a side effect.
            bool isAllMediaListTagged = IsAllMediaListTagged(dataSource, context);

            // Lists added by ApplyListChanges are placed here first so that ApplyAddedItems
            // handles them together with the added items.
            var changedItems = new List<IMediaItem>();
            List<SyncRelationship> relationshipsRequiringAction = new List<SyncRelationship>();

            // Handle list changes
            if (changeEventArgs.DetectedListChanges != null)
            {
                // Also fills relationshipsRequiringAction with records of changed or replaced
                // lists and their newly added members.
                ApplyListChanges(
                    dataSource,
                    context,
                    changeEventArgs.DetectedListChanges,
                    changedItems,
                    ref relationshipsRequiringAction);
            }

            // Handle item differences
            if (changeEventArgs.DetectedItemsChanges != null)
            {
                // Added items are appended after any added lists from the step above.
                changedItems.AddRange(
                    changeEventArgs.DetectedItemsChanges.AddedItems);
            }

            // Handle all added items (from list changes and item changes)
            ApplyAddedItems(context, changedItems, changeEventArgs.IsForceAddItem, isAllMediaListTagged, dataSource, ref relationshipsRequiringAction);

            // Removal, album art and update handling all read DetectedItemsChanges, so they are
            // skipped together when it is null.
            if(changeEventArgs.DetectedItemsChanges != null)
            {
                // Handle removed items
                ApplyRemovedItems(context, dataSource, changeEventArgs.DetectedItemsChanges.RemovedItems);

                // Handle changes to album art of items
                ApplyAlbumArtDiff(context, changeEventArgs.DetectedItemsChanges.MediaItemsAlbumArtDiff, ref relationshipsRequiringAction);

                // Handle modified media items
                ApplyUpdatedItems(context, changeEventArgs, relationshipsRequiringAction);
            }

            // All items that are changed should also be updated in the device list
            foreach (SyncRelationship syncRelationship in relationshipsRequiringAction)
            {
                // Only idle records are promoted to Copy; a record already carrying another action
                // keeps it, and a record queued twice is simply visited twice.
                if (syncRelationship.ActionRequired == ActionRequired.None)
                {
                    syncRelationship.ActionRequired = ActionRequired.Copy;
                }
            }
        }

        /// <summary>
        /// Derived classes decide how removed items change their records, for example by
        /// blacklisting them.
        /// </summary>
        protected abstract void ApplyRemovedItems(SyncContext context, IDataSource dataSource,
            IEnumerable<IDiscreteMediaItem> removedItems);

        /// <summary>
        /// For each updated item that already has a record, reconciles it with the target and
        /// queues it for copying; items without a record are ignored.
        /// </summary>
        protected virtual void ApplyUpdatedItems(SyncContext context, LibraryStructureChangeEventArgs changeEventArgs,
            List<SyncRelationship> relationshipsRequiringAction)
        {
            // The list is passed by reference value, so records added here are seen by the final
            // loop in UpdateSyncRelationships.
            foreach (IDiscreteMediaItem mediaItem in changeEventArgs.DetectedItemsChanges.UpdatedItems)
            {
                SyncRelationship syncRelationship = FindSyncRelationship(context, mediaItem);
                if (syncRelationship != null)
                {
                    UpdateSyncRelationshipForItem(context, syncRelationship, mediaItem);
                    relationshipsRequiringAction.Add(syncRelationship);
                }
            }
        }

        /// <summary>
        /// Derived classes create or update records for added items; isAllMediaTagged comes from
        /// IsAllMediaListTagged.
        /// </summary>
        protected abstract void ApplyAddedItems(SyncContext context, IEnumerable<IMediaItem> addedItems, bool isForceAddItem,
            bool isAllMediaTagged, IDataSource dataSource,
            ref List<SyncRelationship> relationshipsRequiringAction);

        /// <summary>
        /// For each changed item whose record is source-tagged, ensures its supporting item has a
        /// record, tags that record and queues it for copying.
        /// </summary>
        protected void ApplyAlbumArtDiff(SyncContext context, Dictionary<IMediaItem, IFilePath> albumArtDiffs,
            ref List<SyncRelationship> relationshipsRequiringAction)
        {
            foreach (KeyValuePair<IMediaItem, IFilePath> diff in albumArtDiffs)
            {
                // Only items that carry a supporting item are considered; other entries in the
                // dictionary are skipped.
                ISupportingItem supportingMediaItem = diff.Key as ISupportingItem;
                if (supportingMediaItem != null && supportingMediaItem.SupportingItem != null)
                {
                    SyncRelationship relationship = FindSyncRelationship(context, diff.Key);
                    // Items whose record is not tagged on the source side are not synced, so their
                    // art is not queued either.
                    if (relationship != null && SyncMaskHelper.IsSourceTagged(context, relationship))
                    {
                        SyncRelationship supportingRelationship = FindOrCreateSyncRelationship(context, supportingMediaItem.SupportingItem);
                        relationshipsRequiringAction.Add(supportingRelationship);
                        SyncMaskHelper.Tag(context, ref supportingRelationship);
                    }
                }
            }
        }

        /// <summary>
        /// Handles each list change by type: added lists are collected for ApplyAddedItems, removed
        /// lists are blacklisted, and changed or replaced lists have their records refreshed.
        /// </summary>
        private void ApplyListChanges(
            IDataSource dataSource,
            SyncContext context,
            List<ListStructureChange> listChanges,
            List<IMediaItem> addedItems,
            ref List<SyncRelationship> relationshipsRequiringAction)
        {
            foreach (ListStructureChange listChange in listChanges)
            {
                // An added list that can no longer be resolved in the library is skipped.
                if (listChange.ChangeType == ListChangeType.Add)
                {
                    IMediaItem list = dataSource.Library.GetItemOrNull(listChange.ListId);
                    if (list != null)
                    {
                        addedItems.Add(list);

                        // If the added list is LinkDrop list we should blacklist it
                        if (list.Name.Equals("LinkDrop"))
                        {
                            SyncRelationship syncRelationship = FindOrCreateSyncRelationship(context, list);
                            syncRelationship.SyncMask |= SyncMask.BlacklistedDeviceItem;
                        }
                    }
                }
                else if (listChange.ChangeType == ListChangeType.Remove)
                {
                    // List remove will not be called on an empty list or all media list, but might be called when a smart playlist
                    //  is refreshed, so we need to be sure what has been removed is actually a list.
                    SyncRelationship listSyncRelationship = FindSyncRelationshipByMediaId(context, listChange.ListId);
                    if (listSyncRelationship != null)
                    {
                        BlacklistRemovedItem(context, listSyncRelationship);
                    }
                }
                else if ((listChange.ChangeType == ListChangeType.Differences)
                         || (listChange.ChangeType == ListChangeType.Replace &&
                             (listChange.ListDifference.HasDifferences || !listChange.ListId.Equals(listChange.OldListId))))
                {
                    SyncRelationship syncRelationship;
                    IMediaItem existingList = GetExistingList(listChange, dataSource, context, out syncRelationship);
                    // Without a record (for example, a list that was never synced), the change has
                    // no effect on relationships.
                    if (syncRelationship != null)
                    {
                        UpdateSyncRelationshipsForExistingList(
                            context,
                            relationshipsRequiringAction,
                            existingList,
                            syncRelationship,
                            listChange.ListDifference.AddedItems);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the list from the library by its current id and finds its record; the returned
        /// list can be non-null while syncRelationship is null.
        /// </summary>
        protected IMediaItem GetExistingList(ListStructureChange listChange, IDataSource dataSource, SyncContext context, out SyncRelationship syncRelationship)
        {
            IMediaItem list = dataSource.Library.GetItemOrNull(listChange.ListId);
            if (list == null)
            {
                syncRelationship = null;
                return list;
            }

            syncRelationship = FindSyncRelationship(context, list);
            if (syncRelationship == null && listChange.ListDifference != null)
            {
                // Falls back to the old id, which finds the record of a list whose id changed in a
                // Replace; this is tried only when a ListDifference is present.
                syncRelationship = FindSyncRelationshipByMediaId(context, (IntegerMediaId)listChange.OldListId);
            }
            return list;
        }

        /// <summary>
        /// Queues the list's record and reconciles it, then queues the record of each listed item
        /// that already has one; expandable items also get a record for their supporting item.
        /// </summary>
        protected void UpdateSyncRelationshipsForExistingList(SyncContext context, List<SyncRelationship> relationshipsRequiringAction, IMediaItem list, SyncRelationship syncRelationship, IEnumerable<IMediaItem> listItems)
        {
            relationshipsRequiringAction.Add(syncRelationship);
            UpdateSyncRelationship(context, syncRelationship, list);
            foreach (IMediaItem listItem in listItems)
            {
                // Items without a record are skipped; this method does not create records for new
                // list members.
                SyncRelationship itemSyncRelationship = FindSyncRelationship(context, listItem);
                if (itemSyncRelationship != null)
                {
                    relationshipsRequiringAction.Add(itemSyncRelationship);
                    if (itemSyncRelationship.IsExpandableItem)
                    {
                        IMediaItem expandedItem = GetExpandedItem(listItem);
                        if (expandedItem != null)
                        {
                            // The supporting item's record is created even when the item is not
                            // tagged, but it is tagged and queued only when the item's own record
                            // is tagged.
                            SyncRelationship expandedItemSyncRelationship = FindOrCreateSyncRelationship(context, expandedItem);
                            if (SyncMaskHelper.IsTagged(itemSyncRelationship))
                            {
                                SyncMaskHelper.Tag(context, ref expandedItemSyncRelationship); // Tag the expanded item if the source is tagged
                                relationshipsRequiringAction.Add(expandedItemSyncRelationship);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the supporting item, or null when the item has none or is not an
        /// ISupportingItem.
        /// </summary>
        private static IMediaItem GetExpandedItem(IMediaItem mediaItem)
        {
            ISupportingItem supportingItem = mediaItem as ISupportingItem;
            if (supportingItem != null && supportingItem.SupportingItem != null)
            {
                return supportingItem.SupportingItem;
            }
            return null;
        }

        /// <summary>
        /// True only when the library has an all-media list whose record is tagged on the source
        /// side and not blacklisted; it creates that record if it is missing.
        /// </summary>
        private bool IsAllMediaListTagged(IDataSource dataSource, SyncContext context)
        {
            var allMediaItem = dataSource.Library.GetAllMediaItemList();
            if (allMediaItem == null)
            {
                return false;
            }
            var syncRelationship = FindOrCreateSyncRelationship(context, allMediaItem);
            return SyncMaskHelper.IsSourceTagged(context, syncRelationship) && !SyncMaskHelper.IsBlacklisted(syncRelationship);
        }

        /// <summary>
        /// Reconciles a source-tagged record with its target; returns true only when the source
        /// item is resolved, a matching target exists and AreMediaItemsAlreadyInSync confirms they
        /// match, in which case the record is marked syncd.
        /// </summary>
        protected bool UpdateSyncRelationshipForItem(SyncContext context, SyncRelationship syncRelationship, IMediaItem sourceMediaItem = null)
        {
            if (SyncMaskHelper.IsSourceTagged(context, syncRelationship))
            {
                // With no item given, the source item is recovered from the ids and path stored in
                // the record; UpdateSyncRelationship relies on this for its reverse-context pass.
                if (sourceMediaItem == null) // If the source item is missing, check if we can recover it
                {
                    var sourceLibrary = context.SourceNode.GetDataSource<IDataSource>(context.SourceMediaSource);
                    if (sourceLibrary == null || sourceLibrary.Library == null)
                    {
                        return false;
                    }
                    IntegerMediaId sourceMediaId = SyncMaskHelper.GetSourceMediaId(context, syncRelationship);
                    IFullPath sourcePath = SyncMaskHelper.GetSourcePath(context, syncRelationship);
                    if (!UpdateSourceMediaItem(context, sourceMediaId, sourcePath, sourceLibrary.Library, syncRelationship, out sourceMediaItem))
                    {
                        // UpdateSourceMediaItem has already blacklisted the record when the item
                        // could not be found at a stored path or id.
                        return false; // Not yet (or ever)
                    }
                }

                // Attaches the resolved item to the source side of the record before any target
                // matching.
                SyncMaskHelper.UpdateSourceItem(context, ref syncRelationship, sourceMediaItem);

                // Tag the underlying files of a playlist too
                if (sourceMediaItem is IMediaItemProvider && !SyncMaskHelper.IsBlacklisted(syncRelationship))
                {
                    IMediaItemProvider playlist = (IMediaItemProvider)sourceMediaItem;
                    foreach (IFileMediaItem playlistMediaItem in playlist.GetMediaItems<IFileMediaItem>())
                    {
                        SyncRelationship playlistSyncRelationship = FindOrCreateSyncRelationship(context, playlistMediaItem);
                        SyncMaskHelper.Tag(context, ref playlistSyncRelationship);
                    }
                }

                // The target search tries the record's stored target path first and then a fuzzy
                // match against the source item.
                IMediaItem targetMediaItem = FindMatchingTargetMediaItem(sourceMediaItem, context, SyncMaskHelper.GetTargetPath(context, syncRelationship));
                if (targetMediaItem != null)
                {
                    SyncMaskHelper.UpdateDevicePlaylistPath(context, syncRelationship, targetMediaItem, sourceMediaItem);

                    SyncMaskHelper.UpdateTargetItem(context, ref syncRelationship, targetMediaItem);
                    // Tagging through the reverse context marks the target side as tagged as well,
                    // so the pairing is kept from both directions.
                    SyncMaskHelper.Tag(context.GetReverseContext(), ref syncRelationship);
                    // A matched but differing target leaves the record unsyncd and returns false.
                    if (AreMediaItemsAlreadyInSync(sourceMediaItem, targetMediaItem))
                    {
                        SyncMaskHelper.MarkSyncd(ref syncRelationship);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the library id first and then a path lookup on the source node; with both id and
        /// path missing, it fails without blacklisting.
        /// </summary>
        protected virtual bool UpdateSourceMediaItem(SyncContext context, IntegerMediaId sourceMediaId, IFullPath sourceMediaPath,
            IMediaLibrary library, SyncRelationship syncRelationship, out IMediaItem sourceMediaItem)
        {
            if (sourceMediaId == null && sourceMediaPath == null)
            {
                sourceMediaItem = null;
                return false;
            }
            
            sourceMediaItem = library.GetItemOrNull(sourceMediaId);
            if (sourceMediaItem == null)
            {
                // No item is passed, so FindMatchingMediaItem can only match by path here and
                // never falls back to a fuzzy search.
                sourceMediaItem = FindMatchingMediaItem(null, context.SourceNode, context.SourceMediaSource, sourceMediaPath);
            }
            if (sourceMediaItem == null)
            {
                // An item that can no longer be found is treated as removed from the source, and
                // its record is blacklisted.
                BlacklistRemovedItem(context, syncRelationship, sourceMediaPath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks a record as removed on its source and blacklists the target's descendants; the
        /// stored source path is used when none is given.
        /// </summary>
        protected void BlacklistRemovedItem(SyncContext context, SyncRelationship syncRelationship, IFullPath sourcePath = null)
        {
            if(sourcePath == null)
            {
                sourcePath = SyncMaskHelper.GetSourcePath(context, syncRelationship);
            }
            // A removed desktop folder (entire camera import folder) is left to the more specific callbacks for its leaf items
            if (!(sourcePath is IFolderPath) || !context.IsSourceDesktop)
            {
                SyncMaskHelper.BlacklistRemovedItem(context, ref syncRelationship);
                var mediaItem = SyncMaskHelper.GetTargetMediaItem(context, syncRelationship);
                // Runs in the reverse context because the descendants belong to the target node; a
                // target that is not a list is passed as null, which BlacklistDescendants ignores.
                BlacklistDescendants(context.GetReverseContext(), mediaItem as IMediaItemList, true);
            }
            // Reset in every case, including the skipped desktop-folder case;
            // DateTime.MinValue.Ticks is zero.
            syncRelationship.LastSyncTimeTicks = DateTime.MinValue.Ticks;
        }

        /// <summary>
        /// Only existing records are blacklisted; no record is created for an unknown item.
        /// </summary>
        public void BlacklistSourceItem(SyncContext context, IMediaItem mediaItem)
        {
            SyncRelationship relationship = FindSyncRelationship(context, mediaItem);
            if (relationship != null)
            {
                SyncMaskHelper.Blacklist(context, ref relationship);
            }
        }

        /// <summary>
        /// Blacklists every leaf item (and its supporting item) and every child list below the
        /// given list, recursing through child lists to the bottom of the tree.
        /// </summary>
        public void BlacklistDescendants(SyncContext context, IMediaItemList mediaList, bool blacklistLeafItems = true)
        {
            if (mediaList == null)
            {
                return;
            }
            // Music playlists other than the all-media list are left out entirely: neither their
            // items nor any child lists are touched.
            if (!mediaList.IsAllMediaList && mediaList is IMusicPlaylist)
            {
                return;
            }
            if (blacklistLeafItems)
            {
                foreach (IMediaItem mediaItem in mediaList.GetMediaItems<IMediaItem>())
                {
                    BlacklistSourceItem(context, mediaItem);
                    ISupportingItem supporting = mediaItem as ISupportingItem;
                    if (supporting != null && supporting.SupportingItem != null)
                    {
                        BlacklistSourceItem(context, supporting.SupportingItem);
                    }
                }
            }
            IMediaListTreeNode list = mediaList as IMediaListTreeNode;
            if (list != null)
            {
                // Each child list's own record is blacklisted before the recursion handles that
                // child's contents.
                foreach (IMediaListTreeNode childList in list.ChildLists)
                {
                    BlacklistSourceItem(context, childList);
                    BlacklistDescendants(context, childList as IMediaItemList, blacklistLeafItems);
                }
            }
        }

        /// <summary>
        /// Full refresh: derived classes first update all existing records with desktop as source,
        /// then every device item is processed with device as source.
        /// </summary>
        public void UpdateSyncRelationships(SyncContext context)
        {
            // Normalizes the context so that, inside this method, the source is always the desktop
            // and the target the device.
            if (!context.IsSourceDesktop)
            {
                context = context.GetReverseContext();
            }

            // A snapshot array is passed on, so the derived pass works on a fixed set even if it
            // adds records.
            var syncRelationshipsToHandle = _syncRelationships.ToArray();
            UpdateAllSyncRelationships(context, syncRelationshipsToHandle);
            var targetLibrary = context.TargetNode.GetDataSource<IDataSource>(context.TargetMediaSource);
            // Without a device library, the device-item pass and the flag reset are skipped.
            if (targetLibrary == null || targetLibrary.Library == null)
            {
                return;
            }

            // One-shot flag: it applies only to a linked device, and it is cleared below after a
            // single pass so later refreshes do not blacklist device media again.
            bool blacklistNewMediaFlag = context.TargetNode.IsLinked && context.TargetNode.ShouldBlacklistNewDeviceMedia(context.TargetMediaSource);
            SyncContext reverse = context.GetReverseContext();
            var targetRelationships = targetLibrary.Library.GetMediaItems<IMediaItem>();
            UpdateSyncStateForAllDeviceItems(reverse, targetRelationships, blacklistNewMediaFlag);
            if (blacklistNewMediaFlag)
            {
                context.TargetNode.SetBlacklistNewDeviceMedia(context.TargetMediaSource, false);
            }
        }

        /// <summary>
        /// Compares source and target by kind: playlists track by track, music tracks by file size
        /// and metadata, documents by size and last-modified time, and any other discrete items by
        /// file size alone; any other pairing returns false.
        /// </summary>
        private static bool AreMediaItemsAlreadyInSync(IMediaItem sourceMediaItem, IMediaItem targetMediaItem)
        {
            var sourcePlaylist = sourceMediaItem as IMusicPlaylist;
            var targetPlaylist = targetMediaItem as IMusicPlaylist;
            if (sourcePlaylist != null && targetPlaylist != null)
            {
                // Example: source and target each hold three tracks; if the second pair does not
                // match, the loop returns false at j = 1, while lists of different length fail
                // before any track is compared.
                if (sourcePlaylist.Count != targetPlaylist.Count)
                {
                    return false;
                }
                for (int j = 0; j < targetPlaylist.Count; j++)
                {
                    if (!sourcePlaylist.Tracks[j].Matches(targetPlaylist.Tracks[j]))
                    {
                        return false;
                    }
                }
                return true;
            }
            // For a music track, the target is cast to IMusicTrack directly rather than tested
            // with as.
            if (sourceMediaItem is IMusicTrack)
            {
                IMusicTrack sourceTrack = (IMusicTrack)sourceMediaItem;
                IMusicTrack targetTrack = (IMusicTrack)targetMediaItem;
                return sourceTrack.FileSize == targetTrack.FileSize && sourceTrack.HasMatchingMetaData(targetTrack);
            }

            var doc = sourceMediaItem as IDocument;
            if (doc != null)
            {
                var targetDoc = targetMediaItem as IDocument;
                return targetDoc != null && targetDoc.FileSize == doc.FileSize && doc.LastModified == targetDoc.LastModified;
            }

            // Fallback for remaining item kinds: both must be discrete items of equal file size,
            // so a playlist paired with a non-playlist ends here.
            IDiscreteMediaItem sourceDiscreteMediaItem = sourceMediaItem as IDiscreteMediaItem;
            IDiscreteMediaItem targetDiscreteMediaItem = targetMediaItem as IDiscreteMediaItem;
            return sourceDiscreteMediaItem != null && targetDiscreteMediaItem != null &&
                sourceDiscreteMediaItem.FileSize == targetDiscreteMediaItem.FileSize;
        }

        /// <summary>
        /// Matches source and target items against each other and updates the SyncRelationship
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="sourceItem"></param>
        protected void UpdateSyncRelationship(SyncContext context, SyncRelationship syncRelationship, IMediaItem sourceItem = null)
        {
            // When reconciling from this side does not confirm a sync, the reverse direction is
            // tried, with the item recovered from the record's stored id and path.
            if (!UpdateSyncRelationshipForItem(context, syncRelationship, sourceItem))
            {
                UpdateSyncRelationshipForItem(context.GetReverseContext(), syncRelationship);
            }
        }

        /// <summary>
        /// Thin internal wrapper that exposes find-or-create to other types in the assembly.
        /// </summary>
        internal SyncRelationship GetSyncRelationship(SyncContext syncContext, IMediaItem mediaItem)
        {
            return FindOrCreateSyncRelationship(syncContext, mediaItem);
        }

        /// <summary>
        /// Applies or clears the user blacklist on the records of the given items; items with no
        /// record are skipped and left out of the returned list.
        /// </summary>
        internal void SetUserBlacklistState(SyncContext syncContext, IEnumerable<IMediaItem> mediaItems, bool isUserBlacklisted, out IList<SyncRelationship> syncRelationships)
        {
            syncRelationships = new List<SyncRelationship>();
            foreach (var mediaItem in mediaItems)
            {
                var syncRelationship = FindSyncRelationship(syncContext, mediaItem);
                if (syncRelationship != null)
                {
                    syncRelationships.Add(syncRelationship);
                    if (isUserBlacklisted)
                    {
                        SyncMaskHelper.MarkUserBlacklisted(syncRelationship);
                        // Blacklisting a list cascades to its items and child lists;
                        // unblacklisting below does not cascade.
                        BlacklistDescendants(syncContext, mediaItem as IMediaItemList, true);
                    }
                    else
                    {
                        SyncMaskHelper.UnBlacklist(ref syncRelationship);
                    }
                }
            }
        }

        /// <summary>
        /// Overload for callers that do not need to know whether a new record was created.
        /// </summary>
        internal SyncRelationship FindOrCreateSyncRelationship(SyncContext context, IMediaItem mediaItem)
        {
            bool createdNew;
            return FindOrCreateSyncRelationship(context, mediaItem, out createdNew);
        }

        /// <summary>
        /// Looks up the item's own record; failing that, reuses or creates a record anchored on a
        /// matching item of the other node, and only creates a record on the item's own side when
        /// nothing matches.
        /// </summary>
        internal SyncRelationship FindOrCreateSyncRelationship(SyncContext context, IMediaItem mediaItem, out bool createdNew)
        {
            SyncRelationship syncRelationship;
            // The whole find-match-create sequence runs under one lock so two callers cannot both
            // create a record for the same item; the nested locks taken by the helpers are
            // reentrant for the same thread.
            lock (_syncRelationshipsLock)
            {
                createdNew = false;
                syncRelationship = FindSyncRelationship(context, mediaItem);
                if (syncRelationship == null)
                {
                    // Path is not given here, so the target match falls back to a fuzzy library
                    // search on the item itself.
                    IMediaItem targetMediaItem = FindMatchingTargetMediaItem(mediaItem, context);
                    if (targetMediaItem != null)
                    {
                        // The target may already have a record created from the other direction;
                        // looking it up through the reverse context avoids creating a second
                        // record for the same pair.
                        syncRelationship = FindSyncRelationship(context.GetReverseContext(), targetMediaItem);
                        if (syncRelationship == null)
                        {
                            syncRelationship = CreateSyncRelationship(context.GetReverseContext(), targetMediaItem);
                            createdNew = true;
                        }

                        // Attaches the source item to the shared record, and marks it syncd only
                        // when the two items already match by AreMediaItemsAlreadyInSync.
                        SyncMaskHelper.UpdateSourceItem(context, ref syncRelationship, mediaItem);
                        if (AreMediaItemsAlreadyInSync(mediaItem, targetMediaItem))
                        {
                            SyncMaskHelper.MarkSyncd(ref syncRelationship);
                        }
                    }
                    else
                    {
                        // createdNew is set only on the two creation paths; finding an existing
                        // record by either route leaves it false.
                        syncRelationship = CreateSyncRelationship(context, mediaItem);
                        createdNew = true;
                    }
                }
            }
            return syncRelationship;
        }

        /// <summary>
        /// Create a SyncRelationship for a given mediaItem (used when it is added or discovered otherwise)
        /// </summary>
        /// <param name="context">The sync context in which the creation is taking place</param>
        /// <param name="mediaItem">The mediaItem of which a relationship should be created</param>
        /// <returns></returns>
        private SyncRelationship CreateSyncRelationship(SyncContext context, IMediaItem mediaItem)
        {
            // Background info defined within SyncRelationship.cs instance variables
            SyncRelationship syncRelationship;
            if (context.IsSourceDesktop)
            {
                // Special case for desktop "album" playlists -- since they are actually synced on the device as "artist" playlists,
                // store the name for comparison when matching playlists
                string desktopPlaylistName = SyncMaskHelper.GetDesktopPlaylistName(mediaItem);

                syncRelationship = CreateSyncRelationship((IntegerMediaId)mediaItem.Id, mediaItem.FullPathOrNull(), null, null, desktopPlaylistName);
                syncRelationship.DesktopMediaItem = mediaItem;
            }
            else
            {
                syncRelationship = CreateSyncRelationship(null, null, (IntegerMediaId)mediaItem.Id, mediaItem.FullPathOrNull(), null);
                syncRelationship.DeviceMediaItem = mediaItem;
            }
            return syncRelationship;
        }

        /// <summary>
        /// Looks up a matching item in the given node's library: an exact path match first, then a
        /// fuzzy match on mediaItem if that fails and mediaItem is not null; returns null when the
        /// node has no data source or library.
        /// </summary>
        private static IMediaItem FindMatchingMediaItem(IMediaItem mediaItem, Torrora.Media.Sync.SyncNodes.INode nodeToCheck, MediaSource mediaSourceToCheck, IFullPath possibleNodePath = null)
        {
            var dataSource = nodeToCheck.GetDataSource<IDataSource>(mediaSourceToCheck);
            if (dataSource == null)
            {
                return null;
            }
            var library = dataSource.Library;
            if (library == null)
            {
                return null;
            }

            IMediaItem mediaMatch = null;

            if (possibleNodePath != null) // First try path match - since exact searching is fast this is a good fast path the majority of the time
            {
                library.TryGetMediaItemByPath(possibleNodePath, out mediaMatch);
            }

            if (mediaMatch == null && mediaItem != null) // If no media matches path, resort to a fuzzy search
            {
                mediaMatch = library.FindMatchingMediaItem(mediaItem);
            }

            return mediaMatch;
        }

        /// <summary>
        /// Applies FindMatchingMediaItem to the context's target node and media source.
        /// </summary>
        private static IMediaItem FindMatchingTargetMediaItem(IMediaItem mediaItem, SyncContext context, IFullPath targetAssignedPath = null)
        {
            return FindMatchingMediaItem(mediaItem, context.TargetNode, context.TargetMediaSource, targetAssignedPath);
        }

        /// <summary>
        /// Initializes a SyncRelationship to store path and mediaIds -- unspecified values will default to null
        /// </summary>
        /// <param name="desktopId"></param>
        /// <param name="desktopPath"></param>
        /// <param name="deviceId"></param>
        /// <param name="devicePath"></param>
        /// <param name="desktopPlaylistName"></param>
        /// <returns></returns>
        private SyncRelationship CreateSyncRelationship(IntegerMediaId desktopId, IFullPath desktopPath, IntegerMediaId deviceId, IFullPath devicePath, string desktopPlaylistName)
        {
            // Unspecified ids and paths stay null, so a record with only desktop fields matches
            // lookups only on the desktop side.
            SyncRelationship syncRelationship = new SyncRelationship
            {
                DesktopMediaId = desktopId,
                DesktopPath = desktopPath,
                DeviceMediaId = deviceId,
                DevicePath = devicePath,
                DesktopPlaylistName = desktopPlaylistName
            };
            lock (_syncRelationshipsLock)
            {
                _syncRelationships.Add(syncRelationship);
            }
            return syncRelationship;
        }

        /// <summary>
        /// Finds the relationship object that matches the item passed, but does not create a new relationship object like
        /// FindOrCreateSyncRelationship() does.
        /// </summary>
        /// <param name="context">The active sync context</param>
        /// <param name="mediaItem">An item to search for in the sync relationships</param>
        /// <returns>A pointer to the sync relationship object (this object is heap allocated) or null if not found</returns>
        protected SyncRelationship FindSyncRelationship(SyncContext context, IMediaItem mediaItem)
        {
            SyncRelationship foundRelationship;
            if (context.IsSourceDesktop)
            {
                lock (_syncRelationshipsLock)
                {
                    // Desktop-side lookup by id and path.
                    foundRelationship = _syncRelationships.FindMatch((IntegerMediaId)mediaItem.Id, mediaItem.FullPathOrNull());
                }
                if (foundRelationship != null)
                {
                    foundRelationship.DesktopMediaItem = mediaItem;
                }
            }
            else
            {
                lock (_syncRelationshipsLock)
                {
                    // Device-side lookup: the two leading null arguments leave the desktop-side
                    // positions empty, and the item's id and path fill the third and fourth
                    // positions, the same order CreateSyncRelationship uses for its fields.
                    foundRelationship = _syncRelationships.FindMatch(null, null, (IntegerMediaId)mediaItem.Id, mediaItem.FullPathOrNull());
                }
                if (foundRelationship != null)
                {
                    foundRelationship.DeviceMediaItem = mediaItem;
                }
            }
            return foundRelationship;
        }

        /// <summary>
        /// Same side selection as the item overload, but it takes a raw id and path and does not
        /// cache an item on the record; SplitTaggedRelationship uses it after clearing a record's
        /// desktop fields.
        /// </summary>
        protected SyncRelationship FindSyncRelationship(SyncContext context, IntegerMediaId mediaItemId, IFullPath mediaItemPath)
        {
            SyncRelationship foundRelationship;
            if (context.IsSourceDesktop)
            {
                lock (_syncRelationshipsLock)
                {
                    foundRelationship = _syncRelationships.FindMatch(mediaItemId, mediaItemPath);
                }
            }
            else
            {
                lock (_syncRelationshipsLock)
                {
                    foundRelationship = _syncRelationships.FindMatch(null, null, mediaItemId, mediaItemPath);
                }
            }
            return foundRelationship;
        }

        /// <summary>
        /// Matches on the id alone for the source side, so a list can be found after it has left
        /// the library, as in list removal handling.
        /// </summary>
        protected SyncRelationship FindSyncRelationshipByMediaId(SyncContext context, IntegerMediaId mediaId)
        {
            SyncRelationship foundRelationship;
            lock (_syncRelationshipsLock)
            {
                foundRelationship = context.IsSourceDesktop ? _syncRelationships.FindMatch(mediaId) : _syncRelationships.FindMatch(null, null, mediaId);
            }
            return foundRelationship;
        }

        /// <summary>
        /// Matches on the path alone; UpdateSyncdItem calls it through the reverse context to find
        /// the record that already describes an assigned target path.
        /// </summary>
        protected SyncRelationship FindSyncRelationshipBySourcePath(SyncContext context, IFullPath path)
        {
            SyncRelationship foundRelationship;
            lock (_syncRelationshipsLock)
            {
                foundRelationship = context.IsSourceDesktop ? _syncRelationships.FindMatch(null, path) : _syncRelationships.FindMatch(null, null, null, path);
            }
            return foundRelationship;
        }

        /// <summary>
        /// Desktop items are always accepted; device top-level music lists and the device all-media
        /// list are refused so they never get relationships through an add.
        /// </summary>
        private static bool AllowAddItemForSync(IMediaItem mediaItem, SyncContext context)
        {
            if (!context.IsSourceDesktop) // Special cases for target (device) items
            {
                // Do not match media that have belonged to top level device playlists
                if (mediaItem is ITopLevelMusicList)
                {
                    return false;
                }
                IMediaItemList list = mediaItem as IMediaItemList;
                if (list != null && list.IsAllMediaList)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the relationships to the relationship file
        /// </summary>
        public void Save()
        {
            // Any failure, including I/O or serialization errors, is logged and swallowed, so a
            // failed save leaves the previous file contents and the in-memory list unchanged.
            try
            {
                List<SyncRelationship> syncRelationships;
                // The copy is taken under the list lock, which is released before the slower
                // serialization, so other threads can keep using the list while the file is
                // written.
                lock (_syncRelationshipsLock)
                {
                    if (_isDeleted)
                    {
                        return;
                    }
                    syncRelationships = new List<SyncRelationship>(_syncRelationships);
                }
                // Creates the parent folder if needed, because Create would otherwise have no
                // folder to write into.
                _relationshipFilePath.Parent.EnsureExists();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    string serialized;
                    lock (_serializationLock)
                    {
                        _formatter.WriteObject(memoryStream, syncRelationships);
                        serialized = Encoding.UTF8.GetString(memoryStream.ToArray());
                        // The file is written while _serializationLock is still held, so a
                        // concurrent Load cannot read a partly written file produced by this
                        // method.
                        using (Stream fileStream = _relationshipFilePath.Create())
                        {
                            byte[] serializedBytes = Encoding.UTF8.GetBytes(serialized);
                            fileStream.Write(serializedBytes, 0, serializedBytes.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
        }

        /// <summary>
        /// Internal method to read the relationship
        /// </summary>
        private void Load()
        {
            // A missing file leaves the list empty; any read or parse failure is logged and the
            // list keeps whatever it held before.
            try
            {
                if (!_relationshipFilePath.Exists)
                {
                    return;
                }

                object relationships;
                lock (_serializationLock)
                {
                    // Reading happens under _serializationLock only; the list lock is taken
                    // afterwards, just for the swap.
                    using (Stream fileStream = _relationshipFilePath.OpenRead())
                    {
                        relationships = _formatter.ReadObject(fileStream);
                    }
                }
                // The cast fails with an exception, which the catch logs, if the file holds
                // something other than a list of relationships.
                List<SyncRelationship> syncRelationshipsRead = (List<SyncRelationship>) relationships;
                lock (_syncRelationshipsLock)
                {
                    // Replaces the whole contents in one locked step, so readers never see a
                    // half-loaded list.
                    _syncRelationships.Clear();
                    _syncRelationships.AddRange(syncRelationshipsRead);
                }
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
        }

        /// <summary>
        /// Saves on explicit disposal only; after Delete the save is a no-op because _isDeleted is
        /// set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Save();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Derived classes supply the initial mask for a newly seen desktop item.
        /// </summary>
        abstract internal SyncMask GetSyncMaskForNewDesktopItem(SyncContext context, IMediaItem mediaItem, bool isAllMediaTagged, IDataSource dataSource);

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later changes made by this
        /// manager.
        /// </summary>
        internal IList<SyncRelationship> GetAllSyncRelationships()
        {
            return _syncRelationships;
        }

        /// <summary>
        /// Derived classes refresh every given record; UpdateSyncRelationships passes a snapshot
        /// array with the desktop as source.
        /// </summary>
        abstract protected void UpdateAllSyncRelationships(SyncContext context, IEnumerable<SyncRelationship> syncRelationships);
        /// <summary>
        /// Derived classes process every device item; doInitialBlacklist carries the one-shot
        /// blacklist flag.
        /// </summary>
        abstract protected void UpdateSyncStateForAllDeviceItems(SyncContext deviceToDesktopContext, IEnumerable<IMediaItem> allMediaItems, bool doInitialBlacklist);

        /// <summary>
        /// Derived classes supply the initial mask for a newly seen device item, which may be
        /// blacklisted when doInitialBlacklist is set.
        /// </summary>
        abstract internal SyncMask GetSyncMaskForNewDeviceItem(SyncContext context, IMediaItem mediaItem, bool doInitialBlacklist);

        /// <summary>
        /// Derived classes choose where an item should go on the target.
        /// </summary>
        public abstract IFolderPath GetPreferredParentFolder(SyncContext syncContext, SyncRelationship relationship, IMediaItem mediaItem);

        /// <summary>
        /// Rewrites desktop paths after a folder move; the three checks are exclusive and tried in
        /// order, and Save always runs at the end, even when no record changed.
        /// </summary>
        public void UpdateSyncPaths(IFolderPath oldPath, IFolderPath newPath, SyncRelationshipUpdateFilter filter = null)
        {
            if (oldPath == null || newPath == null)
            {
                return;
            }

            int numUpdated = 0;
            lock (_syncRelationshipsLock)
            {
                // A null filter selects every record.
                foreach (SyncRelationship syncRelationship in _syncRelationships.Where(relationship => filter == null || filter(relationship)))
                {
                    // Records related to newPath by FolderPath.IsAncestor lose their whole desktop
                    // side (path, id and item), leaving only the device side.
                    if (FolderPath.IsAncestor(syncRelationship.DesktopPath, newPath)) // The desktop path must be from a different MPS library name scope, and be a parent of the new source path
                    {
                        // Clear the desktop references of the invalid relationships instead of removing them,
                        // as removing them now would modify the collection being enumerated
                        syncRelationship.DesktopPath = null;
                        syncRelationship.DesktopMediaId = null;
                        syncRelationship.DesktopMediaItem = null;
                        numUpdated++;
                    }
                    // *** Then check if old path is ancestor, update ‘descendants’ to new path
                    else if (FolderPath.IsAncestor(syncRelationship.DesktopPath, oldPath))
                    {
                        // Example: with oldPath C:\A and a desktop path C:\A\x\song.mp3, if
                        // GetRelativePath yields x\song.mp3 and newPath is D:\B, the record's path
                        // becomes the file path D:\B\x\song.mp3.
                        string relativePath = oldPath.GetRelativePath(syncRelationship.DesktopPath);
                        string newPathFull = Path.Combine(newPath.OriginalPath, relativePath);
                        // The rebuilt path keeps the original's kind, folder or file; a path that
                        // is neither keeps its old value while its id is still cleared.
                        if (syncRelationship.DesktopPath is IFolderPath)
                        {
                            syncRelationship.DesktopPath = new FolderPath(newPathFull);
                        }
                        else if (syncRelationship.DesktopPath is IFilePath)
                        {
                            syncRelationship.DesktopPath = new FilePath(newPathFull);
                        }
                        // The old id is dropped, so the record is matched by the new path from now
                        // on.
                        syncRelationship.DesktopMediaId = null;
                        numUpdated++;
                    }

                    // *** Finally, check if path equals the old path: update to ‘new path’
                    else if (syncRelationship.DesktopPath.Equals(oldPath))
                    {
                        // The record for the moved folder itself takes the new path object
                        // directly.
                        syncRelationship.DesktopPath = newPath;
                        syncRelationship.DesktopMediaId = null;
                        numUpdated++;
                    }
                }
            }
            LogManager.Logger.DebugFormat("Updated {0} sync paths from '{1}' to '{2}'", numUpdated, oldPath.OriginalPath, newPath.OriginalPath);
            Save();
        }

        /// <summary>
        /// Does nothing by default; derived classes that handle camera import folders override it.
        /// </summary>
        internal virtual void UpdateCameraImportFolder(MediaSource mediaSource, FolderPath newBaseImportPath, SyncContext context)
        {
        }

        /// <summary>
        /// Clears the list and removes the file under the list lock and sets _isDeleted, so a later
        /// Save, including the one in Dispose, writes nothing.
        /// </summary>
        public void Delete()
        {
            lock (_syncRelationshipsLock)
            {
                _isDeleted = true;

                _syncRelationships.Clear();
                _relationshipFilePath.TryDelete();
            }
        }

        /// <summary>
        /// Splits the relationship so that the tagging does not affect other item states that use the same file
        /// </summary>
        public SyncRelationship SplitTaggedRelationship(SyncContext syncContext, SyncRelationship syncRelationship)
        {
            // Splits one record into a device-only record and a desktop-only record, so tagging
            // one side no longer changes the state of the other item that shares the file.
            lock (_syncRelationshipsLock)
            {
                IntegerMediaId desktopId = syncRelationship.DesktopMediaId;
                IMediaItem desktopMediaItem = syncRelationship.DesktopMediaItem;
                IFullPath desktopPath = syncRelationship.DesktopPath;
                syncRelationship.HasDeviceDateTakenChanged = false;
                // A record without desktop id or path has nothing to split and is returned as is,
                // with only HasDeviceDateTakenChanged reset.
                if (desktopId == null && desktopPath == null) // This is a tagged target item
                {
                    return syncRelationship;
                }
                string desktopPlaylistName = syncRelationship.DesktopPlaylistName;

                // Remove the desktop references and tag the target item
                syncRelationship.DesktopMediaId = null;
                syncRelationship.DesktopPath = null;
                syncRelationship.DesktopMediaItem = null;
                syncRelationship.DesktopPlaylistName = null;
                syncRelationship.SyncMask = SyncMask.TaggedDeviceItem;
                syncRelationship.LastSyncTimeTicks = 0;

                // Create a new syncRelationship for the desktop item
                SyncRelationship targetSyncRelationship = null;
                bool isSourceDesktop = syncContext.IsSourceDesktop;
                // The desktop context is needed so the lookup below compares against desktop ids
                // and paths; the original record no longer matches because its desktop fields were
                // just cleared.
                SyncContext desktopContext = isSourceDesktop ? syncContext : syncContext.GetReverseContext();
                SyncRelationship desktopSyncRelationship = FindSyncRelationship(desktopContext, desktopId, desktopPath);
                // Another record already covers the desktop item, so no new one is made: null is
                // returned when desktop is the source, otherwise the device record.
                if (desktopSyncRelationship != null)
                {
                    if (isSourceDesktop)
                    {
                        return null;
                    }
                    return syncRelationship;
                }
                // The new desktop-only record carries over the cleared id, path, item and playlist
                // name and is tagged as a desktop item.
                targetSyncRelationship = CreateSyncRelationship(desktopId, desktopPath, null, null, desktopPlaylistName);
                targetSyncRelationship.DesktopMediaItem = desktopMediaItem;
                targetSyncRelationship.SyncMask = SyncMask.TaggedDesktopItem;
                // The caller receives the record for its source side: the new desktop record when
                // desktop is the source, otherwise the device record.
                if (isSourceDesktop)
                {
                    return targetSyncRelationship;
                }
                return syncRelationship;
            }
        }

        /// <summary>
        /// Removes the records of the given items as seen from this context; items without a record
        /// are skipped.
        /// </summary>
        public void DeleteSyncRelationship(SyncContext syncContext, IList<IMediaItem> mediaItems)
        {
            foreach (IMediaItem item in mediaItems)
            {
                SyncRelationship syncRelationship = FindSyncRelationship(syncContext, item);
                if (syncRelationship != null)
                {
                    _syncRelationships.Remove(syncRelationship);
                }
            }
        }
    }
}
