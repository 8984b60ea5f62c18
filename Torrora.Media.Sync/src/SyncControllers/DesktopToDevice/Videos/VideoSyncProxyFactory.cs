/*
 * Supplies the proxy factory for video sync: each CreateProxy call builds a new VideoSyncProxy
 * wired to the caller's controller and providers, with its own VideoComparer, a
 * ProgressDataEventManager wrapping the given event manager, and MediaSource.Video.
 */
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Format;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos
{
  internal class VideoSyncProxyFactory : IProxyFactory
  {
    #region IProxyFactory Members

    public SyncControllerProxy CreateProxy(SyncController controller,
      ISyncSourceProvider sourceProvider,
      ISyncDestinationProvider destionationProvider,
      SyncEventManager eventManager)
    {
      return new VideoSyncProxy(controller,
        sourceProvider,
        destionationProvider,
        new VideoComparer(),
        new ProgressDataEventManager(10, 90,
          eventManager),
        MediaSource.Video);
    }

    #endregion
  }
}
