namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// MPEG4 is the first member and is therefore the default value.
    /// </summary>
    public enum VideoEncoder
    {   /// <summary>
        /// MPEG-4 video encoder
        /// </summary>
        MPEG4,
        /// <summary>
        /// H.264 video encoder
        /// </summary>
        H264
    }

    /// <summary>
    /// The <c>VideoEncoderSettings</c> class used to setup the desired video output.
    /// </summary>
    public class VideoEncoderSettings
    {
        /// <summary>
        /// Gets or sets the <c>VideoEncoder</c>.<seealso cref="VideoEncoder"/>
        /// </summary>
        public VideoEncoder VideoEncoder { get; set; }

        /// <summary>
        /// The three step settings below are not initialized here and may be null.
        /// </summary>
        public VideoBitrateConverterSettings VideoBitrateConverterSettings { get; set; }

        public ImageScalerSettings ImageScalerSettings { get; set; }

        public FrameRateConverterSettings FrameRateConverterSettings { get; set; }
    }
}
