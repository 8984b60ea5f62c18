using System;
using Torrora.Media.Videos.Interface;

namespace Videos
{
    public interface IVideoTranscoderServicePool : IDisposable
    {
        /// <summary>
        /// Initializes the pool with the specified factory.
        /// </summary>
        void Initialize(IVideoTranscoderServiceFactory factory);

        /// <summary>
        /// Acquires a free IVideoTranscoderService instance. If none available, the pool's factory will create a new one.
        /// </summary>
        Torrora.Media.Videos.Interface.IVideoTranscoder AcquireVideoTranscoderService();

        /// <summary>
        /// Releases the provided IVideoTranscoderService instance back into the IVideoTranscoderServicePool for future use.
        /// </summary>
        void ReleaseVideoTranscoderService(Torrora.Media.Videos.Interface.IVideoTranscoder instance);

        /// <summary>
        /// Reset is called with no arguments and has no documented behavior on this interface.
        /// </summary>
        void Reset();
    }
}
