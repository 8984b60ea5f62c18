/*
 * Read-only view of a sync set: BbThumbs folders, extra metadata items, and full or empty copies.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncSets
{
  public interface IReadOnlySyncSet
  {
    IEnumerable<IFolderPath> GetBbThumbsFolders();
    IEnumerable<T> GetAdditionalMetaDataItems<T>() where T : IMediaItem;

    ISyncSet GetCopy();
    ISyncSet GetEmptySet();
  }
}
