/*
 * Creates a new FsdsSyncController backed by a VideoSyncProxyFactory, sharing only the given event
 * manager.
 */
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    namespace Videos
    {
        public class VideoSyncControllerFactory : ISyncControllerFactory
        {
            public ISyncController GetSyncController(SyncEventManager syncEventManager)
            {
                return new FsdsSyncController(new VideoSyncProxyFactory(), syncEventManager);
            }
        }
    }
}
