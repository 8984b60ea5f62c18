using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary> An abstraction of an artist of music album(s). </summary>
    public interface IMusicArtist : IMediaItemList<IMusicTrack>, IMatchableMediaItem
    {
        /// <summary>
        /// The typed ID keeps artist IDs from being mixed up with other integer IDs, such as track
        /// or album IDs.
        /// </summary>
        IntegerArtistId Id { get; }
    }
}
