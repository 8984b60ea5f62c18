/*
 * Selects the audio encoder, with AAC as its only value, and bundles the bitrate, resampling and
 * channel settings for audio output.
 */
namespace Torrora.Media.Videos.Interface
{
    public enum AudioEncoder
    {
        /// <summary>
        /// AAC audio encoder
        /// </summary>
        AAC
    }

    public class AudioEncoderSettings
    {
        public AudioEncoder AudioEncoder { get; set; }
        public AudioBitrateSettings AudioBitrateSettings { get; set; }
        /// <summary>
        /// Carries an AudioResamplerSettings, meaning the target sample rate and the
        /// forced-resample flag.
        /// </summary>
        public AudioResamplerSettings AudioSampleSettings { get; set; }
        public AudioConverterSettings AudioConverterSettings { get; set; }
    }
}
