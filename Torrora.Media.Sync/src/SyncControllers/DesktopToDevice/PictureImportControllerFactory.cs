/*
 * Supplies the picture import controller, together with a transform broker whose only input is the
 * user's optimization setting. PictureImportControllerFactory wires a PictureImportProxyFactory
 * into an FsdsImportController, which then uses that factory to create its proxy.
 */
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Format;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    namespace Pictures
    {
        using Torrora.Common.Filesystem;
        using Torrora.Common.Utilities;
        using Torrora.Media.Source;
        using Torrora.Media.Transport;
        using Torrora.Media.Common;

        /// <summary>
        /// Holds no file transformer or device capability. Every item gets the same answer from the
        /// optimization flag.
        /// </summary>
        internal class PictureTransformBroker : DisposableBase, ITransformBroker
        {
            private readonly bool _userWantsOptimization;

            internal PictureTransformBroker(bool userWantsOptimization)
            {
                _userWantsOptimization = userWantsOptimization;
            }

            public Common.TransformRequired IsTransformRequired(IMediaRef itemId, IFilePath filePath, bool fromCacheOnly)
            {
                if (!UserWantsOptimization())
                {
                    return Common.TransformRequired.FileDoesNotRequireTransorm;
                }
                // When optimization is on, every picture is reported as requiring a transform,
                // whatever its path or format.
                return Common.TransformRequired.FileRequiresTransform;
            }

            public bool UserWantsOptimization()
            {
                return _userWantsOptimization;
            }
        }

        public class PictureImportControllerFactory : ISyncControllerFactory
        {
            public ISyncController GetSyncController(SyncEventManager syncEventManager)
            {
                // A new proxy factory and controller are made on each call. Only the event manager
                // is shared with the caller.
                IProxyFactory proxyFactory = new PictureImportProxyFactory();
                return new FsdsImportController(proxyFactory, syncEventManager);
            }
        }
    }
}
