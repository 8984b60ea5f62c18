/*
 * Generates sync commands for video and picture sources stored as plain file-system items. Both
 * thumbnail-database hooks are empty. ItemIsTransferrable decides whether a file may be copied:
 * pictures always pass, videos pass when the transform broker needs no transcode, and any other
 * video is probed through the shared transcoder pool and checked against the device.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Transport;
using Videos;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos
{
    internal class VideoCommandGeneratorHelper : CommandGeneratorHelper, IFsdsCommandGeneratorHelper
    {
        internal VideoCommandGeneratorHelper(ITransformBroker transformBroker, IFileTransformer transformer,
            MediaSource mediaSource, ICapability capability)
            : base(transformBroker, transformer)
        {
            // Restricts the helper to the Videos and Pictures sources. Any other value fails the
            // assertion before the fields are set.
            Validate.AssertIsTrue<InvalidOperationException>(mediaSource == MediaSource.Videos || mediaSource == MediaSource.Pictures);
            MediaSource = mediaSource;
            // Becomes null if the capability is null or not a DeviceCapability.
            DeviceCapability = capability as DeviceCapability;
        }

        private MediaSource MediaSource { get; set; }
        private DeviceCapability DeviceCapability { get; set; }


        public void QueueBbThumbDbCommands(BbThumbsHelper bbThumbsHelper,
            IDictionary<IntegerFsdsFileItemId, IFilePath> deselectedPictures,
            SyncCommands syncCommands, DataTransportConnectionManager connectionManager)
        {
            // Picture library thumbnails are not put into thumbs.db on the device. Since thumbs.db is Windows CE only.
        }
        public void QueueBbThumbCommands(BbThumbsHelper bbThumbsHelper,
            SyncCommands syncCommands, DataTransportConnectionManager connectionManager)
        {
            // Picture library thumbnails are not put into thumbs.db on the device. Since thumbs.db is Windows CE only.
        }

        public bool ItemIsTransferrable(IFsdsFileItem fileItem)
        {
            // Pictures skip all video checks.
            if (MediaSource == MediaSource.Pictures)
            {
                return true;
            }

            // Asks the broker without a cache-only restriction, so a broker that does transcoding
            // may consult the transcoder pool here.
            if (TransformBroker.IsTransformRequired(fileItem.Id, fileItem.FilePath, false) == Common.TransformRequired.FileDoesNotRequireTransorm)
            {
                return true;
            }

            DataAccess.Accessors.VideoInfo videoInfo;
            try
            {
                videoInfo = VideoUtilities.GetVideoInfo(VideoTranscoderServicePool.Instance, fileItem.Id,
                    fileItem.FilePath, MediaSource);
            }
            catch (UnauthorizedAccessException)
            {
                // A file the process is not allowed to read counts as transferrable, not rejected.
                return true;
            }

            // Reached only for videos that need a transform. The probed video info decides whether
            // the device can play the file.
            return VideoUtilities.IsVideoSupportedOnDevice(videoInfo);
        }
    }
}
