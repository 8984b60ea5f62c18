/*
 * Device-side view for a sync: content, compatibility, size provider, assigned paths, device,
 * drive and the active sync set, exposed read-only. It listens to source selection changes and
 * raises memory events. PrepareForSync readies it for a sync.
 */
using System;
using System.Runtime.CompilerServices;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncSets;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface ISyncDestinationProvider : ISyncSelectionListener, IDisposable
  {
    IDestinationContent Content { get; }
    IContentCompatibility Compatibility { get; }
    IDestinationSizeProvider SizeProvider { get; }
    IDestinationAssignedPaths AssignedPaths { get; }
    IGallaViaInfo Device { get; }
    IDriveInfo Drive { get; }
    IReadOnlySyncSet ActiveSyncSet { get; }

    event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;
    
    void PrepareForSync();

    void InitializeDestinationResources( IntegerLibraryId id, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue );
  }
}
