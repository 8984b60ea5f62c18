/*
 * Supplies the video import controller. VideoImportControllerFactory wires a
 * VideoImportProxyFactory into an FsdsImportController, and that factory later builds the
 * FsdsImportProxy with a video comparer, a command helper and a progress manager.
 */
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    namespace Videos
    {
        public class VideoImportControllerFactory : ISyncControllerFactory
        {
            public ISyncController GetSyncController(SyncEventManager syncEventManager)
            {
                IProxyFactory proxyFactory = new VideoImportProxyFactory();
                return new FsdsImportController(proxyFactory, syncEventManager);
            }
        }

        internal class VideoImportProxyFactory : IProxyFactory
        {
            public SyncControllerProxy CreateProxy(SyncController controller, SyncProviders.ISyncSourceProvider sourceProvider,
                SyncProviders.ISyncDestinationProvider destionationProvider, CommandRunner.SyncEvents.SyncEventManager eventManager)
            {
                // The helper receives a NullTransformBroker, no transformer, no capability and
                // MediaSource.Pictures. With those values, its ItemIsTransferrable returns true
                // for every item without probing the file.
                return new FsdsImportProxy(controller, sourceProvider, destionationProvider,
                    new VideoComparer(),
                    new VideoCommandGeneratorHelper(
                         new NullTransformBroker(), null, MediaSource.Pictures, null),
                    new ProgressDataEventManager(10, 0, eventManager), MediaSource.Pictures);
            }
        }
    }
}
