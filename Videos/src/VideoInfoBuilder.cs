/*
 * Builds one VideoInfo in stages: the constructor fills the id, path, size and initial support
 * state, SetProperties overwrites the fields from the worker's VideoProperties and decides
 * support, and ApplyMpeg4Attributes adds the H.264 profile and a DRM check for MPEG-4 extensions.
 * GetVideoInfo hands back the same object the builder keeps changing, so later calls still alter
 * what an earlier caller received. ApplyMpeg4Attributes run after SetProperties can still mark a
 * supported video as DRM-protected, while SetProperties run afterwards would replace that DRM
 * reason.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Format;
using Torrora.Media.Videos.Interface;

namespace Videos
{
    /// <summary>
    /// Gathers what is known of one video into a VideoInfo: the worker's VideoProperties (VideoTranscoder.GetVideoInfo)
    /// and the H.264 profile and DRM flag read from an MPEG-4 file. A video stays unsupported with the reason given
    /// to the constructor until properties are set.
    /// </summary>
    internal class VideoInfoBuilder
    {
        private readonly VideoInfo _info;

        public VideoInfoBuilder(IntegerFsdsFileItemId videoId, IFilePath filePath, uint height, uint width, bool supported, string unsupportedReason)
        {
            // The other constructor values are zeros, nulls and false, so a VideoInfo that never
            // gets properties keeps them.
            _info = new VideoInfo(videoId, filePath, height, width, 0, 0, 0, null, supported, 0, null, false, unsupportedReason, 0, 0, 0, false);
        }

        public void SetProperties(VideoProperties properties)
        {
            _info.Height = properties.Height;
            _info.Width = properties.Width;
            _info.FramesPerSecond = (float)properties.FrameRate;
            _info.AudioSampleRate = properties.AudioSampleRate;
            _info.AverageBitrate = properties.VideoBitRate;
            _info.AverageAudioBitrate = properties.AudioBitRate;
            _info.NumberOfAudioChannels = properties.AudioChannelCount;
            _info.LengthOfVideoInSeconds = properties.DurationInSeconds;
            _info.FourCC = properties.FourCc;
            // Only a FourCC that is present and found in BB10VideoProfile's list counts as
            // supported; a null or empty one is unsupported without calling IsFourCCCodeSupported.
            _info.HasSupportedFourCC = !string.IsNullOrEmpty(properties.FourCc)
                && VideoUtilities.IsFourCCCodeSupported(properties.FourCc, BB10VideoProfile.VideoSettings.SupportedFourCcCodes);
            _info.HasAC3Audio = VideoUtilities.IsAudioAC3(properties.AudioSubType);

            if (properties.Thumbnail != null)
            {
                using (var stream = new MemoryStream())
                {
                    // The bitmap is stored re-encoded as JPEG bytes; with no thumbnail the earlier
                    // value is kept.
                    properties.Thumbnail.Save(stream, ImageFormat.Jpeg);
                    _info.Thumbnail = stream.ToArray();
                }
            }

            // Checks run in priority order and the first failing one sets the reason: a failed
            // video stream comes before a failed audio stream, which comes before an invalid audio
            // decoder, so a video with both rendering failures reports VideoStreamUnsupported.
            if (properties.VideoRenderingFailed)
            {
                SetUnsupported(VideoUnsupportedReasons.VideoStreamUnsupported);
            }
            else if (properties.AudioRenderingFailed)
            {
                SetUnsupported(VideoUnsupportedReasons.NoAudioChannel);
            }
            else if (!VideoUtilities.IsValidAudioDecoder(properties))
            {
                SetUnsupported(VideoUnsupportedReasons.InvalidAudioDecoder);
            }
            else
            {
                // Passing all three checks marks the video supported even if the constructor
                // marked it unsupported.
                _info.Supported = true;
                _info.UnsupportedReason = VideoUnsupportedReasons.None;
            }
        }

        /// <summary>
        /// MPEG-4 files (mp4, m4v, mov, 3gp) get their H.264 profile; a protected one is unsupported. A file that
        /// cannot be read keeps what the worker reported.
        /// </summary>
        public void ApplyMpeg4Attributes(IMediaFileInfoBuilder mediaFileInfoBuilder)
        {
            // Compared lowercased, so "MOV" matches "mov".
            string extension = _info.FilePath.FileExtension.ToLowerInvariant();
            if (extension != "mp4" && extension != "m4v" && extension != "mov" && extension != "3gp")
            {
                return;
            }

            MediaFileInfo mediaFileInfo;
            try
            {
                mediaFileInfo = mediaFileInfoBuilder.Build(_info.FilePath, false);
            }
            catch (Exception)
            {
                // A failed read leaves H264ProfileType and the support state as they were.
                return;
            }

            _info.H264ProfileType = (int)mediaFileInfo.H264ProfileType;
            // DRM makes the video unsupported; a file without DRM keeps whatever support state it
            // had.
            if (mediaFileInfo.HasDRM)
            {
                SetUnsupported(VideoUnsupportedReasons.DrmVideo);
            }
        }

        public VideoInfo GetVideoInfo()
        {
            return _info;
        }

        private void SetUnsupported(string reason)
        {
            _info.Supported = false;
            _info.UnsupportedReason = reason;
        }
    }
}
