using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Format
{
    /// <summary>
    /// Provides methods for injecting an artwork into the meta-data in audio file.
    /// </summary>
    public interface IMetadataInjector
    {
        /// <summary>
        /// Injects the specified artwork into the audio header of the <paramref name="source"/> file.
        /// </summary>
        /// <param name="source">The source audio file with a header.</param>
        /// <param name="artwork">The artwork to inject.</param>
        void InjectIntoHeader(IStreamBuilder source, IStreamBuilder artwork);
    }
}
