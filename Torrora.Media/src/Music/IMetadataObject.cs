namespace Torrora.Media.Music
{
    /// <summary>Metadata objects can have raw data and may require further processing by the track that holds it.  Examples are album art and lyric data.</summary>
    public interface IMetadataObject
    {
        /// <summary>True if and only if this metadata conveys images/art.</summary>
        bool IsImage { get; }

        /// <summary>Returns the raw metadata bytes if there are any, or null otherwise.  These bytes are not normalized.</summary>
        /// <returns>The raw bytes.</returns>
        byte[] GetRawData();
    }
}
