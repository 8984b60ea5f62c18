/*
 * Mutable sync set with a total size; adding returns a size summary, and removing returns a long.
 */
using System;

namespace Torrora.Media.Sync.SyncSets
{
  public interface ISyncSet : IReadOnlySyncSet, IDisposable
  {
    long TotalSyncSize { get; }
    ISyncSetSizeSummary AddItem( IMediaItem item );
    long RemoveItem( IMediaItem item );
    void Reset();
  }

  /// <summary>
  /// Splits one addition into file, folder and metadata sizes, plus the total increase.
  /// </summary>
  public interface ISyncSetSizeSummary
  {
    long TotalSizeIncrease { get; }

    long FileSize { get; set; }
    long FolderSize { get; set; }
    long MetaDataSize { get; set; }
  }
}
