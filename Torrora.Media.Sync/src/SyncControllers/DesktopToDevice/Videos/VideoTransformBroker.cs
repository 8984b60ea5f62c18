/*
 * Decides per video whether transcoding is needed, based on the user's optimization choice and the
 * device capability given at construction. When optimization is off, every file passes through
 * unchanged. Otherwise VideoUtilities makes the decision.
 */
using Torrora.Common.Utilities;
using Torrora.Media.Source;
using Torrora.Media.Transport;
using Videos;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos
{
    using Torrora.Common.Filesystem;
    using Torrora.Media.Common;

    internal class VideoTransformBroker : DisposableBase, ITransformBroker
    {
        private readonly DeviceCapability _capability;
        private readonly bool _userWantsOptimization;

        internal VideoTransformBroker(DeviceCapability capability, bool userWantsOptimization)
        {
            _capability = capability;
            _userWantsOptimization = userWantsOptimization;
        }

        public bool UserWantsOptimization()
        {
            return _userWantsOptimization;
        }

        #region ITransformBroker Members

        public TransformRequired IsTransformRequired(IMediaRef itemId, IFilePath filePath, bool fromCacheOnly)
        {
            if (!UserWantsOptimization())
            {
                return TransformRequired.FileDoesNotRequireTransorm;
            }

            // In cache-only mode, a null pool is passed in place of the shared transcoder pool
            // instance.
            IVideoTranscoderServicePool pool = fromCacheOnly ? null : VideoTranscoderServicePool.Instance;
            return VideoUtilities.DoesVideoRequireTranscoding(itemId, filePath, _capability, pool);
        }

        #endregion
    }
}
