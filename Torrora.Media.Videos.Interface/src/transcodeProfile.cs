namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// The <c>TranscodeProfile</c> class allows the user to control the transcode process
    /// via various property elements.  The <see cref="VideoEncoderSettings"/>
    /// property allow users to control the video encoding aspects.  The <see cref="AudioEncoderSettings"/>
    /// property allow users to control the audio encoding aspects.<seealso cref="Interface.IVideoTranscoder.Transcode(Interface.TranscodeProfile)"/>
    /// </summary>
    public class TranscodeProfile
    {
        /// <summary>
        /// Gets or sets the path to the video file to transcode
        /// </summary>
        public string InputFile { get; set; }

        /// <summary>
        /// Gets or sets the path to save the transcoded video file
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// Video and audio settings are separate objects and may be null; the service receives the
        /// whole profile in one call.
        /// </summary>
        public VideoEncoderSettings VideoEncoderSettings { get; set; }

        /// <summary>
        /// The audio encoder choice together with its bitrate, resampler and channel converter
        /// settings.
        /// </summary>
        public AudioEncoderSettings AudioEncoderSettings { get; set; }
    }
}
