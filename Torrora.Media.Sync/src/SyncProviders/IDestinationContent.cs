/*
 * Contract for what already exists on a destination: orphaned media items, existing media ids and
 * their paths, synced-item lookup, transaction data and drive info. Refresh reloads this state,
 * and a source selector is supplied at initialization.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IDestinationContent : IDisposable
  {
    void InitializeWithSourceSelector( IMediaSelector selector );

    HashSet<IMediaItem> OrphanedMediaItems { get; }
    IDriveInfo DriveInfo { get; }

    void ClearOrphanedMediaItems();

    IEnumerable<T> GetExistingMediaIds<T>() where T : class, IMediaRef;

    bool IsMediaItemPresent( IMediaRef mediaId );
    void Refresh();

    ISyncTransactionDataAccess TransactionData { get; }
    IFullPath GetExistingPathForMedia( IMediaRef id );

    bool TryGetSyncedItem( IMediaRef id, out ISyncedItem syncedItem );
  }
}
