using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary> An abstraction of a genre of music. </summary>
    public interface IMusicGenre : IMediaItemList<IMusicTrack>, IMatchableMediaItem
    {
        /// <summary>
        /// The typed ID keeps genre IDs separate from artist and album IDs in the resolvers.
        /// </summary>
        IntegerGenreId Id { get; }
    }
}
