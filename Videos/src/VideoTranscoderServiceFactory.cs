namespace Videos
{
    using Torrora.Media.Videos.Interface;

    /// <summary>
    /// Represents an IVideoTranscoderServiceFactory for the VideoTranscoderServicePool. The VideoTranscoderServicePool
    /// uses this class to instantiate new VideoTranscoder instances when the available instance queue is empty and needs more.
    /// </summary>
    public class VideoTranscoderServiceFactory : IVideoTranscoderServiceFactory
    {
        /// <summary>
        /// Gets a new VideoTranscoder instance.
        /// </summary>
        public Torrora.Media.Videos.Interface.IVideoTranscoder GetVideoTranscoder()
        {
            // Each call returns a new client with no channel yet; the pool calls Initialize on it
            // before handing it out.
            return new VideoTranscoderServiceClient();
        }
    }
}
