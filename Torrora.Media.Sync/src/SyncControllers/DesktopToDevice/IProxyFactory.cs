/*
 * Builds a SyncControllerProxy from a controller, its source and destination providers and the
 * sync event manager.
 */
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
  internal interface IProxyFactory
  {
    SyncControllerProxy CreateProxy( SyncController controller, ISyncSourceProvider sourceProvider, ISyncDestinationProvider destionationProvider, SyncEventManager eventManager );
  }
}
