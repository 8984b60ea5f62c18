using Torrora.Media.Videos.Interface;

namespace Videos
{
    /// <summary>
    /// Used by the pool to create new transcoder instances when none are free.
    /// </summary>
    public interface IVideoTranscoderServiceFactory
    {
        /// <summary>
        /// Gets a new instance of Video Transcoder to be used by the Video Transcoder Service Pool.
        /// </summary>
        Torrora.Media.Videos.Interface.IVideoTranscoder GetVideoTranscoder();
    }
}
