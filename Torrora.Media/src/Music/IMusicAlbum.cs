using Torrora.Common.Filesystem;
using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary> An abstraction of an album of music. </summary>
    public interface IMusicAlbum : IMediaItemList<IMusicTrack>, IMatchableMediaItem
    {
        /// <summary> The ID of the album. </summary>
        /// <remarks>Valid IDs can NEVER be negative. The -1 ID is reserved for the 'Unknown' item and should not be used.</remarks>
        IntegerAlbumId Id { get; }

        /// <summary> Returns the name of the artist for this album.  For multi-tracked compilation-style albums, this name returns this special name "[Multiple Artists]". </summary>
        /// <returns> Returns the name of the artist. </returns>
        string ArtistName { get; }

        /// <summary> Generates a new (internal) ID for this album, based on the supplied track, and assigns it to the id property. </summary>
        /// <param name="track"> Track that (new) id will be based on </param>
        void GenerateId(IMusicTrack track);

        /// <summary>
        /// This is the path to this album's art file.
        /// </summary>
        IFilePath ArtFilePath { get; }

        /// <summary>True if and only if this is a compilation album with two or more artists.</summary>
        bool IsMultiArtistCompilation { get; }
    }
}
