using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Format;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Pictures
{
    /// <summary>
    /// Holds the logic to create Picture Sync Controllers and it's proxies.
    /// </summary>
    public class PictureSyncControllerFactory : ISyncControllerFactory
    {
        /// <summary>
        /// Gets the <see cref="ISyncController"/> for music SyncProviders.
        /// </summary>
        /// <param name="syncEventManager"><see cref="SyncEventManager"/> object to attach to the <see cref="ISyncController"/>.</param>
        /// <returns><see cref="ISyncController"/></returns>
        public ISyncController GetSyncController(SyncEventManager syncEventManager)
        {
            // Pictures use the file system controller, where the music factory uses the general
            // SyncController.
            return new FsdsSyncController(new PictureSyncProxyFactory(), syncEventManager);
        }
    }
}
