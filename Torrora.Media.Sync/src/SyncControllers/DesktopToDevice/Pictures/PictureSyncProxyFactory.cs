using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Format;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Pictures
{
    /// <summary>
    /// Creates the <see cref="SyncControllerProxy"/> for Picture SyncProviders.
    /// </summary>
    internal class PictureSyncProxyFactory : IProxyFactory
    {
        /// <summary>
        /// Creates the proxy.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="sourceProvider">The source provider.</param>
        /// <param name="destionationProvider">Destination information.</param>
        /// <param name="eventManager">Handles the sync event Listeners and dispatching of events</param>
        /// <returns><see cref="SyncControllerProxy"/></returns>
        public SyncControllerProxy CreateProxy(SyncController controller, ISyncSourceProvider sourceProvider, ISyncDestinationProvider destionationProvider, SyncEventManager eventManager)
        {
            // Picture sync passes no command generator helper here, unlike the picture import
            // factory.
            return new FsdsSyncProxy(controller, sourceProvider, destionationProvider, new PictureComparer(), new ProgressDataEventManager(3, 0, eventManager), MediaSource.PictureSync);
        }
    }
}
