/*
 * Reacts to finished syncs by restarting or refreshing the service that matches the media source.
 * The constructor subscribes to SyncCompleted on each SyncService in the registry, and disposal
 * removes those handlers. Every handler is detached only if the registry yields the same services
 * both times, and any element that is not a SyncService makes the foreach cast throw.
 */
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;


namespace Torrora.Media.Sync
{
    internal class SyncLoopManager: DisposableBase
    {
        readonly ServiceRegistry _serviceRegistry;

        internal SyncLoopManager(ServiceRegistry serviceRegistry)
        {
            _serviceRegistry = serviceRegistry;
            SubscribeToEvents();
        }

        private void OnSyncCompleted(object sender, SyncResult result)
        {
            // Sources not listed here are ignored. Image and imported-video results restart the
            // import services, while picture and video results refresh the destination provider of
            // the sync service.
            switch (result.SyncMediaSource)
            {
                case MediaSource.Images:
                    _serviceRegistry.GetService<PictureImportService>().Restart();
                    break;

                case MediaSource.Pictures:
                    _serviceRegistry.GetService<PictureSyncService>().RefreshDestinationProvider();
                    break;

                case MediaSource.ImportedVideos:
                    _serviceRegistry.GetService<VideoImportService>().Restart();
                    break;

                case MediaSource.Videos:
                    _serviceRegistry.GetService<VideoSyncService>().RefreshDestinationProvider();
                    break;
            }
        }

        private void SubscribeToEvents()
        {
            foreach (SyncService service in _serviceRegistry)
            {
                service.SyncCompleted += OnSyncCompleted;
            }
        }

        private void UnsubscribeFromEvents()
        {
            foreach (SyncService service in _serviceRegistry)
            {
                service.SyncCompleted -= OnSyncCompleted;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only on explicit disposal, not when called with disposing
            // false.
            if (disposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(disposing);
        }
    }
}
