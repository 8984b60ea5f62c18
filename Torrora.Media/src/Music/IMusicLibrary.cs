using System;
using System.Collections.Generic;

using Torrora.Common.Filesystem;
using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary> Represents the top-level interface to an abstraction of a music library. </summary>
    /// <exception cref="ArgumentException"> If supplied ID is of incorrect type.</exception>
    public interface IMusicLibrary : IReadOnlyLibrarySimple, IIdResolver<IntegerTrackId, IMusicTrack>, IIdResolver<IntegerPlaylistId, IMusicPlaylist>, IIdResolver<IntegerArtistId, IMusicArtist>, IIdResolver<IntegerGenreId, IMusicGenre>, IIdResolver<IntegerAlbumId, IMusicAlbum>, IMediaLibrary
    {
        /// <summary> Returns the unique identifier for the library. </summary>
        new IntegerLibraryId Id { get; }

        /// <summary> Returns the playlist holding every track of the library. </summary>
        IMusicPlaylist CompletePlaylist { get; }

        /// <summary> Returns the collection of albums that exist in the library. </summary>
        /// <returns> Returns the collection of albums that exist in the library. </returns>
        IEnumerable<IMusicAlbum> Albums { get; }

        /// <summary> Returns the collection of artists that exist in the library. </summary>
        /// <returns> Returns the collection of artists that exist in the library. </returns>
        IEnumerable<IMusicArtist> Artists { get; }

        /// <summary> Returns the collection of all genres in the library. </summary>
        /// <returns> Returns the collection of genres. </returns>
        IEnumerable<IMusicGenre> Genres { get; }

        /// <summary> Returns the collection of all artists in the library by their album artist ID3 Tag. </summary>
        /// <returns> Returns the collection of artists in the library. </returns>
        IEnumerable<IMusicArtist> AlbumArtists { get; }

        // The top-level lists the music views and the sync engine's tagging work with.
        ITopLevelMusicList ArtistsList { get; }
        ITopLevelMusicList AlbumsList { get; }
        ITopLevelMusicList GenresList { get; }
        ITopLevelMusicList PlaylistsList { get; }

        /// <summary> Updates the track with the specified <paramref name="trackId"/> to know whether it has DRM or not.</summary>
        /// <param name="trackId">The unique track identifier.</param>
        /// <param name="hasDRM">Whether the track has DRM or not.</param>
        /// <returns>True if the track was found and updated, otherwise false.</returns>
        bool UpdateTrackDRMStatus(IntegerTrackId trackId, bool? hasDRM );

        /// <summary> Updates the track with the specified <paramref name="trackId"/> to know it's encoding.</summary>
        /// <param name="trackId">The unique track identifier.</param>
        /// <param name="encoding">The encoding of the track.</param>
        bool UpdateTrackEncoding(IntegerTrackId trackId, string encoding);

        /// <summary> Retrieves list of playlists of the same type from the library, for example: list of all artists, list of all albums. </summary>
        /// <typeparam name="T"> Type parameter - type of track list to be retrieved. </typeparam>
        /// <returns> List of playlists of the specified type. </returns>
        IEnumerable<T> GetTrackLists<T>() where T : IMediaItemList<IMusicTrack>;

        /// <summary>
        /// This records an extra reference to the track identified by trackId.
        /// </summary>


        /// <summary>
        /// The number of tracks in the library, given as a count so callers need not enumerate
        /// Tracks.
        /// </summary>
        int TrackCount { get; }
    }
}
