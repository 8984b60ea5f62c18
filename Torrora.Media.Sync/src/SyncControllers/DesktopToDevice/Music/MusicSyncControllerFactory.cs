using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Music
{
    /// <summary>
    /// Holds the logic to create Music Sync Controllers and it's proxies.
    /// </summary>
    public class MusicSyncControllerFactory : ISyncControllerFactory
    {
        /// <summary>
        /// Gets the <see cref="ISyncController"/> for music SyncProviders.
        /// </summary>
        /// <param name="syncEventManager"><see cref="SyncEventManager"/> object to attach to the <see cref="ISyncController"/>.</param>
        /// <returns><see cref="ISyncController"/></returns>
        public ISyncController GetSyncController(SyncEventManager syncEventManager)
        {
            // A new controller is built on each call and shares the given event manager with the
            // proxies it creates.
            return new SyncController(new MusicSyncProxyFactory(), syncEventManager);
        }
    }

    /// <summary>
    /// Creates the <see cref="SyncControllerProxy"/> for Music SyncProviders.
    /// </summary>
    internal class MusicSyncProxyFactory : IProxyFactory
    {
        /// <summary>
        /// Creates the proxy.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="sourceProvider">The source provider.</param>
        /// <param name="destionationProvider">Destination information.</param>
        /// <param name="syncEventManager">Handles the sync event Listeners and dispatching of events</param>
        /// <returns><see cref="SyncControllerProxy"/></returns>
        public SyncControllerProxy CreateProxy(SyncController controller, ISyncSourceProvider sourceProvider, ISyncDestinationProvider destionationProvider, SyncEventManager syncEventManager)
        {
            // Music progress uses 5 and 0 for the progress manager, where the picture factories
            // use 3 and 0.
            return new MusicSyncProxy(controller, sourceProvider, destionationProvider, syncEventManager, new ProgressDataEventManager(5, 0, syncEventManager));
        }
    }
}
