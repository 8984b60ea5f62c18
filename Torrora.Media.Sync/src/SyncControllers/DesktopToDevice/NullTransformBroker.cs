/*
 * Implements ITransformBroker as a broker that never requests a transform: every file reports that
 * no transform is required, optimization is always off, and FileTransformer stays null. The video
 * import path uses it, so that files are copied as they are.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Source;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    internal class NullTransformBroker : DisposableBase, ITransformBroker
    {
        internal NullTransformBroker()
        {
            FileTransformer = null;
        }

        /// <summary>
        /// Set to null in the constructor and never assigned again.
        /// </summary>
        public IFileTransformer FileTransformer { get; private set; }

        public TransformRequired IsTransformRequired(IMediaRef itemId, IFilePath filePath, bool fromCacheOnly)
        {
            // The answer ignores the item, the path and the cache flag.
            return TransformRequired.FileDoesNotRequireTransorm;
        }

        public bool UserWantsOptimization()
        {
            return false;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (FileTransformer != null)
                {
                    // Free other state (managed objects).
                    // Dispose-only, i.e. non-finalizable logic
                    if (FileTransformer is IDisposable)
                    {
                        (FileTransformer as IDisposable).Dispose();
                    }
                }
            }
        }        
    }
}
