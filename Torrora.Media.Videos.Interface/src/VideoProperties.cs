using System;
using System.Drawing;

namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// Contains the available information about a video.<seealso cref="IVideoTranscoder.GetVideoProperties(string)"/>
    /// </summary>
    /// <remarks>Depending on the mediaformat the video is stored in, some of these property will have null or empty values.</remarks>
    public class VideoProperties
    {
        /// <summary>
        /// Width and height are unsigned, so a missing value reads as zero rather than negative.
        /// </summary>
        public uint Height { get; set; }
        public uint Width { get; set; }
        public double FrameRate { get; set; }
        public uint VideoBitRate { get; set; }
        public uint AudioSampleRate { get; set; }
        public uint AudioBitRate { get; set; }
        public uint AudioChannelCount { get; set; }
        /// <summary>
        /// Being a string, this can be null or empty when the format has no four-character code.
        /// </summary>
        public string FourCc { get; set; }
        public long DurationInSeconds { get; set; }
        public uint NumberOfStreams { get; set; }
        /// <summary>
        /// Set only on the path that also returns a thumbnail, and null otherwise.
        /// </summary>
        public Bitmap Thumbnail { get; set; }

        public Guid AudioDecoderClsid { get; set; }
        public Guid AudioMajorType { get; set; }
        public Guid AudioSubType { get; set; }

        /// <summary>
        /// These flags report rendering failures, so a set of properties can come back with one
        /// stream unusable.
        /// </summary>
        public bool VideoRenderingFailed { get; set; }
        public bool AudioRenderingFailed { get; set; }
        public bool IsWMV3MainProfile { get; set; }
    }
}
