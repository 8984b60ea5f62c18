/*
 * Bundle of per-destination services: device, media source, compatibility, drive, size provider,
 * assigned paths, sync set, transaction data and content.
 */
using System;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IDestinationSyncResources : IDisposable
  {
    /// <summary>
    /// Takes the library id and a delegate that gives the files to remove from the destination for
    /// a set of deleted entries.
    /// </summary>
    void InitializeDestinationResources( IntegerLibraryId id, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue );
    IGallaViaInfo Device { get; }
    MediaSource MediaSource { get; }
    IContentCompatibility Compatibility { get; }
    IDriveInfo DriveInfo { get; }
    IDestinationSizeProvider SizeProvider { get; }
    IDestinationAssignedPaths DestinationAssignedPaths { get; }
    ISyncSet SyncSet { get; }
    ISyncTransactionDataAccess TransactionDataAccess { get; }
    IDestinationContent DestinationContent { get; }
  }
}
