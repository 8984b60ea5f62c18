/*
 * Chooses what to sync from a library to a destination, including items found only on the
 * destination. At the start, each non-null existing id whose item is missing from the source
 * library is checked against its parent list. If that list is still in the library but marked
 * missing, the id becomes an orphan tied to the list's id; any other non-null id is selected with
 * value 0. When a list is added, its orphans are removed, their selections reset to 0, and the
 * list is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    internal class FsdsSyncSelector : FsdsSelector
    {
        internal FsdsSyncSelector(DataSource source) : base(source) { }

        protected override void InitializeItemAndFolderSelections<T>(IDestinationContent content,
                                                                     IDictionary<IMediaRef, OrphanedFsdsItemData> orphans,
                                                                     IDictionary<IMediaRef, int> selections)
        {
            var syncedItems = content.TransactionData.GetSyncedItems(DataAccessPolicy.IncludeExisting);

            foreach(T id in content.GetExistingMediaIds<T>())
            {
                // Null ids are skipped in both places. Only ids with no item in the source library
                // are checked further.
                if(id != null && ((IMediaItemProvider)Source.Library)[id] == null)
                {
                    ISyncedItem syncedItem;
                    // The path on the device comes from the synced item record, not from the
                    // library.
                    content.TryGetSyncedItem(id, out syncedItem);
                    var pathOnDeviceForMedia = syncedItem.FilePath;

                    var fsdsLibrary = Source.Library as IFsdsLibrary;

                    if (fsdsLibrary == null)
                    {
                        throw new InvalidOperationException("Wrong library type in selector.");
                    }

                    // Count() walks the lists. Orphans are found only if the library has at least
                    // one list.
                    var haveMusic = fsdsLibrary.Lists.Count() > 0;

                    if(haveMusic)
                    {
                        var fsdsList = ((IMediaItemProvider)Source.Library)[syncedItem.ParentId] as IFsdsList;
                        if(fsdsList != null && fsdsList.IsMissing)
                        {
                            // Sizes and signature come from the synced-items map, keyed by the
                            // same id.
                            var newOrphan = syncedItems[id];
                            orphans.Add(id, new OrphanedFsdsItemData(
                                fsdsList.Id,
                                id,
                                pathOnDeviceForMedia,
                                newOrphan.FileSize,
                                newOrphan.CompressedSize,
                                newOrphan.SourceSignature));
                        }
                    }
                }

                // Ids that just became orphans are left out of the selections.
                if(id != null && !(orphans.ContainsKey(id)))
                {
                    selections[id] = 0;
                }
            }
        }

        protected override bool RemoveOrphans(IntegerFsdsListId orphanedListId)
        {
            var wasRemoved = false;
            // The loop runs over a copy so that removing entries from _orphanedItems does not
            // break the enumeration.
            var localoOrphanedItems = new Dictionary<IMediaRef, OrphanedFsdsItemData>(_orphanedItems);
            foreach (var item in localoOrphanedItems)
            {
                if (item.Value.ListId == orphanedListId)
                {
                    _orphanedItems.Remove(item.Key);
                    // A removed orphan goes back into the file selection with value 0.
                    _fileItemSelection[item.Key] = 0;
                    wasRemoved = true;
                }
            }
            return wasRemoved;
        }

        protected override void HandleAddedList(IFsdsList list)
        {
            // The list is selected only if at least one orphan belonged to it.
            if(RemoveOrphans(list.Id))
            {
                SelectItem(list);
            }
        }
    }
}
