/*
 * Contract for a sync controller, which pairs a source provider with destination resources. It
 * exposes a proxy, raises memory and selection events, and can be waited on until the sync is
 * ready. A factory contract builds a controller for a given SyncEventManager.
 */
using System;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers
{
  public interface ISyncController : IDisposable
  {
    SyncControllerProxy Proxy { get; }
    ISyncSourceProvider SourceProvider { get; }
    ISyncDestinationProvider DestinationProvider { get; }
    /// <summary>
    /// Sets both sides in one call; the two methods below set each side alone.
    /// </summary>
    void Initialize( ISyncSourceProvider sourceProvider, IDestinationSyncResources destinationResources );
    void InitializeWithSourceProvider( ISyncSourceProvider sourceProvider );
    void InitializeWithDestinationProvider( IDestinationSyncResources syncResources );
    void WaitForSyncReady();
    event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;
    event EventHandler<SelectionChangedEventArgs> SelectionChanged;
  }

  public interface ISyncControllerFactory
  {
    ISyncController GetSyncController( SyncEventManager syncEventManager );
  }
}
