namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// Settings for the audio bitrate step; the target is unsigned, so negative bitrates cannot be
    /// expressed.
    /// </summary>
    public class AudioBitrateSettings
    {
        public uint TargetAudioBitrate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bitrate converter should upconvert/process the audio samples
        /// if no bitrate conversion is neccessary.
        /// </summary>
        public bool ForceAudioBitrateUpconversion { get; set; }
    }
}
