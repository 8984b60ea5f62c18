/*
 * Plain file-system sync controller: it adds nothing to SyncController, so removal candidates pass
 * unchanged through the base reconciliation.
 */
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers
{
  public class FsdsSyncController : SyncController
  {
    internal FsdsSyncController(IProxyFactory proxyFactory, SyncEventManager syncEventManager)
      : base(proxyFactory, syncEventManager)
    {
    }
  }
}
