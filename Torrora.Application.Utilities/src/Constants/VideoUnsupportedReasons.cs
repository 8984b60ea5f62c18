namespace Torrora.Application.Utilities.Constants
{
    using Torrora.Common.Utilities.Attributes;

    /// <summary>
    /// Constants for video unsupported reasons.
    /// </summary>
    [CoverageExclude]
    public static class VideoUnsupportedReasons
    {
        /// <summary>None specified.</summary>
        public const string None = "None";

        /// <summary>No audio channels.</summary>
        public const string NoAudioChannel = "NoAudioChannels";

        /// <summary>Codecs not supported by device.</summary>
        public const string UnsupportedCodecs = "UnsupportedCodecs";

        /// <summary>Not supported on device.</summary>
        public const string VideoStreamUnsupported = "VideoStreamUnsupported";

        /// <summary>The audio decoder is invalid.</summary>
        public const string InvalidAudioDecoder = "InvalidAudioDecoder";

        /// <summary>Is DRM protected.</summary>
        public const string DrmVideo = "DrmVideo";
        
        /// <summary>Has an AC3 audio track.</summary>
        public const string HasAC3Audio = "HasAC3Audio";
    }
}
