using System.Collections.Generic;

namespace Torrora.Media.Music
{
    /// <summary>Represents the top-level interface to a music library that is providing incremental results.</summary>
    public interface IIncrementalMusicLibrary : IMusicLibrary
    {
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate deleted artists.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<IMusicArtist> DeletedArtists { get; }
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate deleted albums.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<IMusicAlbum> DeletedAlbums { get; }
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate deleted genres.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<IMusicGenre> DeletedGenres { get; }
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate deleted album artists.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<IMusicArtist> DeletedAlbumArtists { get; }
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate deleted tracks.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<IMusicTrack> DeletedTracks { get; }
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate deleted playlists.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<IMusicPlaylist> DeletedPlaylists { get; }
        /// <summary>The <see cref="IncrementalLibraryBackgroundWorker"/> dispatches to this method on the background thread while an incremental search is running to populate playlist modifications.  If the search is not incremental, then this is empty... <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/> will return an empty enumerator.</summary>
        IEnumerable<PlaylistModification> PlaylistModifications { get; }
        /// <summary>True if this library is currently providing an incremental index.</summary>
        bool IncrementalWithIndex { get; }
    }
}
