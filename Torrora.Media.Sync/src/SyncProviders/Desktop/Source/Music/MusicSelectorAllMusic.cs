/*
 * Selects all of the music library's collections for syncing and keeps that selection in step with
 * library changes. Initialization selects every ordinary playlist, every artist and genre not
 * named "Unknown", and every album. Later, newly added playlists are selected, and tracks whose
 * reference count rises bring in their artist, genre and album. Every selection goes through
 * SelectItem, on top of the reference-counted list and track bookkeeping in
 * MusicSelectorCollections.
 */
using System.Linq;
using Microsoft.Practices.Unity;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal sealed class MusicSelectorAllMusic : MusicSelectorCollections
    {
        internal MusicSelectorAllMusic(DataSource source, IUnityContainer container)
            : base(source, container)
        { }

        /// <summary>
        /// destinationProvider is not read here, so the selection depends only on the library. The
        /// work is done under _isInitializedLock, and _isInitialized is set even when the library
        /// is not an IMusicLibrary and nothing was selected.
        /// </summary>
        public override void InitializeWithDestinationContents(ISyncDestinationProvider destinationProvider)
        {
            Torrora.Common.Utilities.Validate.NotDisposed(this);

            lock (_isInitializedLock)
            {
                var library = this._dataSource.Library as IMusicLibrary;
                Torrora.Common.Utilities.Validate.AssertNotNull(library);
                if (library != null)
                {
                    // Playlists flagged IsAllMediaList or IsAllItemsProvider are skipped. Each
                    // remaining playlist is cast to IMediaItem to match the SelectItem parameter.
                    foreach (var playlist in ((IMusicLibrary)library).Playlists.Where<IMusicPlaylist>(
                                                                                        playlist => !playlist.IsAllMediaList && !playlist.IsAllItemsProvider).Cast<IMediaItem>())
                    {
                        SelectItem(playlist, false, true);
                    }

                    // The "Unknown" check is an exact, case-sensitive string comparison, so an
                    // artist named "unknown" is still selected. Genres below use the same rule.
                    foreach (var artist in library.Artists.Where<IMusicArtist>(x => x.Name != "Unknown").Cast<IMediaItem>())
                    {
                        SelectItem(artist, false, true);
                    }

                    foreach (var genre in library.Genres.Where<IMusicGenre>(x => x.Name != "Unknown").Cast<IMediaItem>())
                    {
                        SelectItem(genre, false, true);
                    }

                    // Albums get no filter, so an album is selected even when its artist or genre
                    // was skipped.
                    foreach (var album in library.Albums.Cast<IMediaItem>())
                    {
                        SelectItem(album, false, true);
                    }
                }

                _isInitialized = true;
            }

        }

        /// <summary>
        /// The base handler runs first. The list id is then cast to IntegerPlaylistId, which throws
        /// InvalidCastException for any other id type. A playlist that no longer resolves is
        /// skipped.
        /// </summary>
        protected override void HandleAddedPlaylist(IMediaItemProvider updatedLibrary, ListStructureChange change, SelectionChangedEventArgs args)
        {
            base.HandleAddedPlaylist(updatedLibrary, change, args);

            IMusicLibrary musicLibrary = (IMusicLibrary)updatedLibrary;
            IntegerPlaylistId playlistId = (IntegerPlaylistId)change.ListId;

            var playlist = musicLibrary.Resolve(playlistId);
            if (playlist != null)
            {
                SelectItem(playlist, false, false);
            }
        }

        /// <summary>
        /// Each track is looked up in the updated library first and then in the old one, so a track
        /// the update removed can still be found. Only a positive diff (for example +1) selects the
        /// track's artist, genre and album. A diff of 0 or less leaves them alone. The base handler
        /// runs after the loop.
        /// </summary>
        protected override void HandleChangesToArtistAndGenre(IMediaItemProvider updatedLibrary, IMediaItemProvider oldLibrary, ListStructureChange change, SelectionChangedEventArgs selectionArgs)
        {
            IMusicTrack track;
            foreach (var trackId in change.MediaItemsRefCountDiff.Keys)
            {
                track = updatedLibrary[trackId] as IMusicTrack;
                if (track == null)
                {
                    track = oldLibrary[trackId] as IMusicTrack;
                }
                if((track != null) && (change.MediaItemsRefCountDiff[trackId] > 0))
                {
                    SelectItem(track.Artist, false, false);
                    SelectItem(track.Genre, false, false);
                    SelectItem(track.Album, false, false);
                }
            }
            base.HandleChangesToArtistAndGenre(updatedLibrary, oldLibrary, change, selectionArgs);
        }
    }
}
