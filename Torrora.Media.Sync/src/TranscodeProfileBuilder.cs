/*
 * Collects the values as plain settable properties, then GetTranscodeProfile copies them into a
 * new nested TranscodeProfile. The video side is split into bitrate converter, image scaler and
 * frame rate converter settings, and the audio side into bitrate, resampler and channel converter
 * settings. Each call builds a fresh profile, so setting a property later leaves profiles already
 * returned unchanged. Nothing is checked, so unset numbers go through as zero and unset strings as
 * null.
 */
using System;
using Torrora.Media.Videos.Interface;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Builds the transcoder worker's TranscodeProfile from the values the video transformers work out: the target
    /// picture size, bitrates, frame rates and audio settings, and which converters the worker may leave out.
    /// PreferredVideoEncoder names a VideoEncoder ("H264", "MPEG4"); another name gives MPEG4.
    /// </summary>
    public class TranscodeProfileBuilder
    {
        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        /// <summary>
        /// Becomes the image scaler's target size.
        /// </summary>
        public uint VideoWidth { get; set; }
        public uint VideoHeight { get; set; }
        /// <summary>
        /// Source and target go together into the video bitrate converter's settings.
        /// </summary>
        public uint SourceVideoBitrate { get; set; }
        public uint TargetVideoBitrate { get; set; }
        /// <summary>
        /// Frame rates are floats, so fractional rates such as 29.97 pass through as they are.
        /// </summary>
        public float SourceFps { get; set; }
        public float TargetFps { get; set; }
        public uint TargetAudioResampleRate { get; set; }
        public uint TargetAudioBitrate { get; set; }
        public int TargetAudioChannels { get; set; }
        public string PreferredVideoEncoder { get; set; }
        /// <summary>
        /// Each Exclude flag lands in the settings of its own converter, next to that converter's
        /// targets.
        /// </summary>
        public bool ExcludeFrameRateConverter { get; set; }
        public bool ExcludeImageScaler { get; set; }
        public bool ExcludeVideoBitrateConverter { get; set; }
        /// <summary>
        /// The audio bitrate and resample rate have no such flag; only the channel converter can be
        /// left out.
        /// </summary>
        public bool ExcludeAudioConverter { get; set; }

        public TranscodeProfile GetTranscodeProfile()
        {
            VideoEncoder encoder;
            // Matching ignores case, so "h264" is accepted; a null name fails and falls back, and
            // a numeric string parses as the enum's underlying value.
            if (!Enum.TryParse(PreferredVideoEncoder, true, out encoder))
            {
                encoder = VideoEncoder.MPEG4;
            }

            // The audio encoder is always AAC, whatever the properties hold.
            return new TranscodeProfile
            {
                InputFile = InputFile,
                OutputFile = OutputFile,
                VideoEncoderSettings = new VideoEncoderSettings
                {
                    VideoEncoder = encoder,
                    VideoBitrateConverterSettings = new VideoBitrateConverterSettings
                    {
                        SourceVideoBitrate = SourceVideoBitrate,
                        TargetVideoBitrate = TargetVideoBitrate,
                        ExcludeVideoBitrateConverter = ExcludeVideoBitrateConverter
                    },
                    ImageScalerSettings = new ImageScalerSettings
                    {
                        TargetWidth = VideoWidth,
                        TargetHeight = VideoHeight,
                        ExcludeImageScaler = ExcludeImageScaler
                    },
                    FrameRateConverterSettings = new FrameRateConverterSettings
                    {
                        SourceFrameRate = SourceFps,
                        TargetFrameRate = TargetFps,
                        ExcludeFrameRateConverter = ExcludeFrameRateConverter
                    }
                },
                AudioEncoderSettings = new AudioEncoderSettings
                {
                    AudioEncoder = AudioEncoder.AAC,
                    AudioBitrateSettings = new AudioBitrateSettings { TargetAudioBitrate = TargetAudioBitrate },
                    AudioSampleSettings = new AudioResamplerSettings { TargetResampleRate = TargetAudioResampleRate },
                    AudioConverterSettings = new AudioConverterSettings
                    {
                        TargetAudioChannels = TargetAudioChannels,
                        ExcludeAudioConverter = ExcludeAudioConverter
                    }
                }
            };
        }
    }
}
