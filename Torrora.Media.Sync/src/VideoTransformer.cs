/*
 * Transcodes one source video into a temporary file suited to the device and gives that file to
 * the stream builder, which deletes it on dispose. Transform reads the cached video info to decide
 * which converters to skip, caps the video bitrate, chooses audio channels and bitrate, builds a
 * profile and waits for the transcoder's result. Progress is forwarded through
 * OnTranscodeProgressUpdated, which relies on the source path and last position stored in fields,
 * so an instance expects one transform at a time. CancelTransform stops the transcoder, and
 * disposal disposes it.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Application.Logging;
using Torrora.Media.Transport;
using Videos;
using System;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Videos.Interface;
using System.IO;
namespace Torrora.Media.Sync
{
    /// <summary>
    /// Defines a <see cref="IFileTransformer"/> that can be applied to a transfer file
    /// to invoke a transcoding command.
    /// </summary>
    internal class VideoTransformer : DisposableBase, IFileTransformer
    {
        /// <summary>
        /// Device-spec video bitrate, used by Transform as the upper bound for the per-file target.
        /// </summary>
        private readonly uint _targetVideoBitrateFromSpec;
        private readonly int _screenHeight;
        private readonly int _screenWidth;
        /// <summary>
        /// Device maximum frame rate, used as the target fps and to decide whether frame rate
        /// conversion is needed.
        /// </summary>
        private readonly float _fps;
        private readonly VideoTranscoder _transcoder;
        private string _preferredEncoder;

        /// <summary>
        /// Set at the start of each Transform so progress reports can name the file being
        /// processed.
        /// </summary>
        private IFilePath _sourceFilePath;
        /// <summary>
        /// Reset to 0 per Transform and used to keep reported progress from moving backwards.
        /// </summary>
        private long _previousCompletionPercentage;

        /// <summary>
        /// Device audio channel limit; it picks both the channel count and the audio bitrate.
        /// </summary>
        private readonly int _audioChannelsSupported;

        private ProgressDataEventManager _progressDataEventManager;

        public VideoTransformer(
            DeviceScreenDimensions deviceScreenDimensions,
            uint targetVideoBitrate,
            float fps,
            ProgressDataEventManager progressDataEventManager,
            IVideoTranscoderServicePool videoTranscoderServicePool,
            string preferredEncoder,
            int audioChannelsSupported)
        {
            _screenWidth = deviceScreenDimensions.Width;
            _screenHeight = deviceScreenDimensions.Height;
            _targetVideoBitrateFromSpec = targetVideoBitrate;
            _fps = fps;
            _progressDataEventManager = progressDataEventManager;

            // Each transformer creates its own transcoder over the shared pool, and owns and
            // disposes it.
            _transcoder = new VideoTranscoder(videoTranscoderServicePool);
            _preferredEncoder = preferredEncoder;
            _audioChannelsSupported = audioChannelsSupported;
        }

        /// <summary>
        /// Returns the spec value, not the per-file bitrate chosen inside Transform.
        /// </summary>
        public uint TranscoderVideoBitrate
        {
            get { return _targetVideoBitrateFromSpec; }
        }

        #region IFileTransformer Members

        public void Transform(IFilePath sourceFilePath, StreamBuilder streamBuilder)
        {
            try
            {

                // device screen dimensions
                uint screenHeight = (uint)_screenHeight;
                uint screenWidth = (uint)_screenWidth;
                bool excludeImageScaler = false;

                // Source and target resolution to determine if image scaler should be excluded
                bool excludeVideoBitrateConverter = false;
                uint originalBitrate = 0;
                uint targetBitrate = 0;

                uint targetAudioBitrate = 0;
                float sourceFps = 0.0f;
                float targetFps = _fps;
                bool excludeFrameRateConverter = false;
                int audioChannelsToUse = 0;
                bool excludeAudioConverter = false;

                _sourceFilePath = sourceFilePath;

                // GetTempFileName creates an empty file; its size after transcoding shows whether
                // any output was written.
                FilePath outputFilePath = new FilePath(Path.GetTempFileName());

                _previousCompletionPercentage = 0;
                // Subscribed for each call and removed once Transcode returns.
                _transcoder.TranscodeProgressUpdated += OnTranscodeProgressUpdated;

                VideoInfo videoInfo = VideoInfoLibrary.Instance.GetVideoInfo(sourceFilePath);

                // Without cached info, every decision below is skipped: no converter is excluded,
                // and the source and target bitrates, source fps, audio channels and audio bitrate
                // all stay 0 in the profile.
                if (videoInfo != null)
                {
                    sourceFps = videoInfo.FramesPerSecond;
                    // Scaling is skipped only when the source fits the screen in both dimensions,
                    // e.g. 320x240 on a 480x360 screen; the profile still gets the screen size.
                    if (videoInfo.Height <= screenHeight && videoInfo.Width <= screenWidth)
                    {
                        excludeImageScaler = true;
                    }
                    originalBitrate = videoInfo.AverageBitrate;
                    targetBitrate = _targetVideoBitrateFromSpec;
                    // An unknown source bitrate of 0 caps the spec at 1,500,000, and a lower
                    // source bitrate replaces the spec. E.g. a spec of 2,000,000 gives 800,000 for
                    // an 800,000 source and 1,500,000 for a 0 source.
                    if (originalBitrate == 0)
                    {
                        if (1500000u < targetBitrate)
                        {
                            targetBitrate = 1500000u;
                        }
                    }
                    else if (originalBitrate < targetBitrate)
                    {
                        targetBitrate = originalBitrate;
                    }
                    // The converter is skipped for a known rate at or below the device rate, e.g.
                    // 24 fps against 30; a rate of 0 keeps it.
                    if (videoInfo.FramesPerSecond != 0.0 && videoInfo.FramesPerSecond <= _fps)
                    {
                        excludeFrameRateConverter = true;
                    }

                    // Defaults to 2 and keeps the source count when the device supports it, e.g. 6
                    // source channels on a 2-channel device give 2, while a mono source gives 1.
                    audioChannelsToUse = 2;
                    if (videoInfo.NumberOfAudioChannels <= _audioChannelsSupported)
                    {
                        audioChannelsToUse = (int)videoInfo.NumberOfAudioChannels;
                    }

                    // The audio converter is skipped for sources with at most two channels,
                    // whatever the device limit.
                    if (videoInfo.NumberOfAudioChannels <= 2)
                    {
                        excludeAudioConverter = true;
                    }

                    // Audio bitrate depends only on the device limit: 160,000 for more than two
                    // channels, otherwise 64,000.
                    if (_audioChannelsSupported > 2)
                    {
                        targetAudioBitrate = 160000u;
                    }
                    else
                    {
                        targetAudioBitrate = 64000u;
                    }
                }

                // The input uses the source's native path and the output the temp file's original
                // path; the audio resample rate is fixed at 44,100.
                var videoTranscodeBuilder = new TranscodeProfileBuilder()
                {
                    InputFile = sourceFilePath.NativePath,
                    OutputFile = outputFilePath.OriginalPath,
                    VideoWidth = screenWidth,
                    VideoHeight = screenHeight,
                    SourceVideoBitrate = originalBitrate,
                    TargetVideoBitrate = targetBitrate,
                    SourceFps = sourceFps,
                    TargetFps = targetFps,
                    TargetAudioResampleRate = 44100u,
                    TargetAudioBitrate = targetAudioBitrate,
                    PreferredVideoEncoder = _preferredEncoder,
                    ExcludeFrameRateConverter = excludeFrameRateConverter,
                    ExcludeImageScaler = excludeImageScaler,
                    ExcludeVideoBitrateConverter = excludeVideoBitrateConverter,
                    ExcludeAudioConverter = excludeAudioConverter,
                    TargetAudioChannels = audioChannelsToUse
                };

                TranscodeProfile smartTrimSwitchesForVideo = videoTranscodeBuilder.GetTranscodeProfile();
                TranscodeResult result =
                    _transcoder.Transcode(smartTrimSwitchesForVideo);
                _transcoder.TranscodeProgressUpdated -= OnTranscodeProgressUpdated;
                long fileSize;
                // Re-reads the temp file size from disk with a forced refresh.
                outputFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Always, out fileSize);
                // Empty output and a non-success result are each logged on their own, and neither
                // throws.
                if (fileSize.Equals(0))
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_TRANSFORM_ERROR, LogConstants.VIDEO_TRANSFORMER_NO_TEMP_FILE);
                }
                if (!result.Equals(TranscodeResult.Success))
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_TRANSFORM_ERROR, LogConstants.VIDEO_TRANSFORMER_STATUS_NOT_SUCCESSFUL);
                }

                // Only a successful, non-empty output is registered with the stream builder;
                // otherwise nothing is added and the temp file is left where it is.
                if (result.Equals(TranscodeResult.Success) && fileSize > 0)
                {
                    streamBuilder.AddTempFileForDeleteOnDispose(outputFilePath, 12582912);
                }
            }
            catch(Exception ex)
            {
                // Any failure in the steps above is logged and rethrown as a
                // FileTransformException that wraps the original.
                LogManager.FENRETOLogger.WriteExceptionToLog(
                    ex,
                    LogConstants.LOG_ID_FILE_TRANSFORM_ERROR);
                throw new FileTransformException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns false only when StopTranscoding throws, and that exception is swallowed.
        /// </summary>
        public bool CancelTransform()
        {
            bool didCancelTransformSucceed = true;
            try
            {
                _transcoder.StopTranscoding();
            }
            catch (Exception)
            {
                didCancelTransformSucceed = false;
            }
            return didCancelTransformSucceed;
        }

        #endregion

        private void OnTranscodeProgressUpdated(object sender, TranscodeProgressEventArgs e)
        {
            long newProgressValue;
            // Uses the larger of the stored and new positions, e.g. previous 50 and current 40 of
            // 100 reports 50%. Afterwards the raw current value is stored, not the reported one.
            if (_previousCompletionPercentage > e.Current)
            {
                newProgressValue = _previousCompletionPercentage;
            }
            else
            {
                newProgressValue = e.Current;
            }
            var completionPercentage = (int)((((double)newProgressValue / (double)e.Total)) * 100);
            _progressDataEventManager.TransformStatusUpdate(completionPercentage, e.TimeRemaining, _sourceFilePath.OriginalPath);
            _previousCompletionPercentage = e.Current;
        }


        /// <summary>
        /// The owned transcoder is disposed only on the managed-dispose path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_transcoder != null)
                {
                    _transcoder.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
