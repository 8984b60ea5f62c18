/*
 * Transcodes a video file to fit the limits of BB10VideoProfile, using a VideoTranscoder built
 * from a transcoder service pool. Transcode reads the source's properties and decides which
 * conversion stages can be skipped. It also chooses the bitrate, frame rate and audio channel
 * count to target, then builds a TranscodeProfile and runs it. Any exception is logged and
 * swallowed, and the method returns normally. The helper owns the transcoder and disposes it with
 * itself.
 */
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Videos.Interface;
using Videos;

namespace Torrora.Media.Sync
{
    public class VideoTranscodeHelper : DisposableBase

    {
        private readonly VideoTranscoder _transcoder;

        public VideoTranscodeHelper(IVideoTranscoderServicePool videoTranscoderServicePool)
        {
            _transcoder = new VideoTranscoder(videoTranscoderServicePool);
        }

        public void Transcode(IFilePath sourceFilePath, IFilePath outputFilePath)
        {
            try
            {
                // The output width and height are always these profile screen dimensions; only
                // whether the scaler runs depends on the source size.
                uint maxHeight = (uint) BB10VideoProfile.ScreenDimensions.Height;
                uint maxWidth = (uint) BB10VideoProfile.ScreenDimensions.Width;
                uint targetVideoBitrate = GetVideoBitrate();
                uint audioBitRate = 0;
                uint sourceVideoBitrate = 0;
                string preferredEncoder = BB10VideoProfile.VideoSettings.PreferredEncoder;
                float maxFps = BB10VideoProfile.VideoSettings.MaxFps;
                float sourceFps = 0;
                uint maxAudioChannels = (uint) BB10VideoProfile.AudioSettings.NumberOfAudioChannels;
                bool excludeImageScaler = false;
                bool excludeVideoBitrateConverter = false;
                bool excludeFrameRateConverter = false;
                int videoChannels = 0;
                bool excludeAudioConvertor = false;

                _transcoder.TranscodeProgressUpdated += OnTranscodeProgressUpdated;
                VideoProperties videoProperties = VideoUtilities.GetVideoProperties(sourceFilePath);
                sourceFps = (float) videoProperties.FrameRate;
                // The scaler is skipped only when both the height and the width are within the
                // limits; a source that is too large in either one keeps the scaler.
                if (videoProperties.Height <= maxHeight
                    && videoProperties.Width <= maxWidth)
                {
                    excludeImageScaler = true;
                }

                sourceVideoBitrate = videoProperties.VideoBitRate;
                
                // Example: with a target of 2,000,000, a source at 800,000 gives a target of
                // 800,000, a source at 3,000,000 keeps 2,000,000, and an unknown source bitrate of
                // 0 caps the target at 1,500,000.
                if (sourceVideoBitrate == 0U)
                {
                    // use max bitrate
                    if (1500000U < targetVideoBitrate)
                    {
                        targetVideoBitrate = 1500000U;
                    }
                }
                else
                {
                    if (sourceVideoBitrate < targetVideoBitrate)
                    {
                        targetVideoBitrate = sourceVideoBitrate;
                    }
                }

                // A frame rate of 0 is treated as unknown and keeps the frame rate converter, as
                // does any rate above maxFps.
                if (videoProperties.FrameRate != 0  && videoProperties.FrameRate <= maxFps)
                {
                    excludeFrameRateConverter = true;
                }

                // Example: if the profile allows 2 channels, a 6-channel source targets 2 and a
                // mono source targets 1; a source that reports 0 channels targets 0.
                videoChannels = 2;

                if (videoProperties.AudioChannelCount <= maxAudioChannels)
                {
                    videoChannels = (int) videoProperties.AudioChannelCount;
                }
                
                // This test uses a fixed limit of 2 channels, independent of maxAudioChannels.
                if (videoProperties.AudioChannelCount <= 2U)
                {
                    excludeAudioConvertor = true;
                }

                // The audio bitrate depends on the profile's channel limit, not on the source:
                // 160,000 above 2 channels, otherwise 64,000.
                if (maxAudioChannels > 2U)
                {
                    audioBitRate = 160000U;
                }
                else
                {
                    audioBitRate = 64000U;
                }

                // excludeVideoBitrateConverter is never changed from false, so the bitrate stage
                // is always included; audio is always resampled to 44,100 Hz.
                var transcodeProfileBuilder = new TranscodeProfileBuilder()
                {
                    InputFile = sourceFilePath.NativePath,
                    OutputFile = outputFilePath.NativePath,
                    VideoWidth = maxWidth,
                    VideoHeight = maxHeight,
                    SourceVideoBitrate = sourceVideoBitrate,
                    TargetVideoBitrate = targetVideoBitrate,
                    SourceFps = sourceFps,
                    TargetFps = maxFps,
                    TargetAudioResampleRate = 44100U,
                    TargetAudioBitrate = audioBitRate,
                    PreferredVideoEncoder = preferredEncoder,
                    ExcludeFrameRateConverter = excludeFrameRateConverter,
                    ExcludeImageScaler = excludeImageScaler,
                    ExcludeVideoBitrateConverter = excludeVideoBitrateConverter,
                    ExcludeAudioConverter = excludeAudioConvertor,
                    TargetAudioChannels = videoChannels
                };

                TranscodeProfile transcodeProfile = transcodeProfileBuilder.GetTranscodeProfile();
                _transcoder.Transcode(transcodeProfile);
                // The handler is attached only for the duration of a Transcode call that
                // completes.
                _transcoder.TranscodeProgressUpdated -= OnTranscodeProgressUpdated;
            }
            catch (System.Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_FILE_TRANSFORM_ERROR);
            }
        }

        /// <summary>
        /// Maps the video quality factor read from the registry to a bitrate between the profile's
        /// low and high bitrates.
        /// </summary>
        private uint GetVideoBitrate()
        {
            return VideoUtilities.CalculateVideoQualityBitrate(
                RegistryManagerMediaSync.GetVideoQualityBitrateFactor(),
                BB10VideoProfile.VideoSettings.LowBitrate,
                BB10VideoProfile.VideoSettings.HighBitrate);
        }

        private void OnTranscodeProgressUpdated(object sender, TranscodeProgressEventArgs e)
        {
        }

        /// <summary>
        /// Disposes the transcoder this helper created in its constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _transcoder != null)
            {
                _transcoder.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
