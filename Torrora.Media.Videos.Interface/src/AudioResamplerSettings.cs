namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// Settings for the audio resampling step.
    /// </summary>
    public class AudioResamplerSettings
    {
        /// <summary>
        /// Unsigned, so a negative rate cannot be set.
        /// </summary>
        public uint TargetResampleRate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the resampler should apply a resample even if not needed.
        /// </summary>
        public bool ForceAudioResample { get; set; }
    }
}
