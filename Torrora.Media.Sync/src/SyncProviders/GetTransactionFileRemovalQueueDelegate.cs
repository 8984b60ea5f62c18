using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncProviders
{
  /// <summary>
  /// This method returns a list of the files that need to be removed from the destination
  /// based on what we know about the physical file structure and the transaction files.
  ///
  /// This does not include the transaction files themselves.
  /// </summary>
  public delegate IList<IMediaRef> GetTransactionFileRemovalQueueDelegate( IEnumerable<IMediaRef> entriesDeletedFromDestination );
}
