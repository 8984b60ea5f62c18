/*
 * Declares operations that each take a SyncContext: creating relationships from items, updating
 * one item to an assigned path, refreshing relationships, and listing copiable items, optionally
 * only modified ones. With no access modifier, it is internal.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CalneVio.Common;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.PathResolutions;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncEngine
{
    interface ISyncRelationshipManager
    {
        List<SyncRelationship> AddItemsForSync(SyncContext context, IEnumerable<IMediaItem> items);

        SyncRelationship UpdateSyncdItem(SyncContext context, IMediaItem sourceItem, IFullPath assignedPath);

        void UpdateSyncRelationships(SyncContext context);

        IList<SyncRelationship> GetCopiableItems(SyncContext context, bool onlyModifiedItems);
    }
}
