/*
 * Keeps a music collections view model (playlists, artists, albums, genres and the selected
 * tracks) in step with the sync service exposed by the base class. The constructor subscribes to
 * the service's refresh-complete and selection-changed events, and Dispose removes both handlers.
 * A refresh or a category-level selection change rebuilds all four category collections and then
 * the track list. An item-level change rebuilds only the track list. Service data is read first
 * and the view model is then changed inside delegates passed to InvokeHandler.
 * HasPendingCollectionsToBeSynced and GetSelectedCategories are read-only queries over the same
 * service and view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalneVio.Common.Utils;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Device.Destination;

namespace CalneVio.Media.Controllers.Music
{
    internal sealed class CollectionsController : MusicItemsControllerBase
    {
        /// <summary>
        /// The view model is stored before SubscribeToEvents so that an event raised right after
        /// subscription never reaches a handler while CollectionsViewModel is still null.
        /// </summary>
        internal CollectionsController(CollectionsViewModel viewModel)
            : base(viewModel)
        {
            CollectionsViewModel = viewModel;
            SubscribeToEvents();
        }

        /// <summary>
        /// Typed reference to the same view model handed to the base constructor, kept so this
        /// class can reach the four category collections, SelectedList and SelectedTracks.
        /// </summary>
        private CollectionsViewModel CollectionsViewModel { get; set; }

        public bool HasPendingCollectionsToBeSynced
        {
            get
            {
                // True when a selected playlist (other than the two special ones), artist, genre
                // or album is not yet on the destination, when any item of those four kinds was
                // deselected, or when a special playlist was deselected. Special playlists skip
                // the on-destination test and are covered only by the last check. The || chain
                // stops at the first true term, so later service queries run only when earlier
                // ones find nothing.
                return Service.GetSelectedLists<IMusicPlaylist>().Any(p => !IsSpecialPlaylist(p) && !Service.IsItemOnDestination(p)) ||
                    Service.GetSelectedLists<IMusicArtist>().Any(p => !Service.IsItemOnDestination(p)) ||
                    Service.GetSelectedLists<IMusicGenre>().Any(p => !Service.IsItemOnDestination(p)) ||
                    Service.GetSelectedLists<IMusicAlbum>().Any(p => !Service.IsItemOnDestination(p)) ||
                    Service.GetDeselectedMediaItems<IMusicPlaylist>().Any() ||
                    Service.GetDeselectedMediaItems<IMusicArtist>().Any() ||
                    Service.GetDeselectedMediaItems<IMusicGenre>().Any() ||
                    Service.GetDeselectedMediaItems<IMusicAlbum>().Any() ||
                    HasDeselectedSpecialPlaylist();
            }
        }

        private bool HasDeselectedSpecialPlaylist()
        {
            // Compares how many special playlists exist with how many are selected. For example,
            // both exist and only one is selected: 2 > 1, so true. When neither exists the result
            // is 0 > 0, which is false.
            return Service.GetLists<IMusicPlaylist>().Count(IsSpecialPlaylist) > Service.GetSelectedLists<IMusicPlaylist>().Count(IsSpecialPlaylist);
        }

        private static bool IsSpecialPlaylist(IMusicPlaylist playlist)
        {
            // A playlist is special when its id equals either of the two device content ids.
            return playlist.Id == DeviceMediaContent.DeviceSelectedPlaylistId ||
                playlist.Id == DeviceMediaContent.DiscoveredPlaylistId;
        }

        /// <summary>
        /// The concrete type of the currently selected list decides which of the four collections
        /// is filtered. The result is an empty list when nothing is selected or the type is none of
        /// the four.
        /// </summary>
        internal IEnumerable<IMusicViewModel> GetSelectedCategories()
        {
            MediaListItemViewModel<IMusicTrack> list = CollectionsViewModel.SelectedList;
            if (list == null)
            {
                return new List<IMusicViewModel>();
            }
            if (list.MediaList is MusicArtist)
            {
                // Where is lazy, so IsSelected is read when the caller enumerates the result, not
                // when this method returns.
                return CollectionsViewModel.ArtistCollection.Items.Where(artist => artist.IsSelected).Select(artist => artist);
            }
            if (list.MediaList is MusicPlaylist)
            {
                return CollectionsViewModel.PlaylistCollection.Items.Where(playlist => playlist.IsSelected).Select(playlist => playlist);
            }
            if (list.MediaList is MusicAlbum)
            {
                return CollectionsViewModel.AlbumCollection.Items.Where(album => album.IsSelected).Select(album => album);
            }
            if (list.MediaList is MusicGenre)
            {
                return CollectionsViewModel.GenreCollection.Items.Where(genre => genre.IsSelected).Select(genre => genre);
            }
            return new List<IMusicViewModel>();
        }

        private void OnServiceRefreshed(object sender, EventArgs eventArgs)
        {
            // Asks WPF's CommandManager to re-evaluate CanExecute on bound commands, then rebuilds
            // every collection from the refreshed service.
            InvokeHandler(CommandManager.InvalidateRequerySuggested);
            UpdateSelections();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            // Only an item-level change skips the category rebuild. Any other status rebuilds all
            // categories, and that rebuild also ends with the track list.
            if (eventArgs.SelectionChangedStatus != SelectionChangedStatus.Item)
            {
                UpdateSelections();
            }
            else
            {
                UpdateSelectedTracksList();
            }
        }

        private void UpdateSelections()
        {
            // All service queries run here, before the delegate. Playlists exclude the all-media
            // list, artists and genres exclude the unknown entry, and albums are taken whole.
            IEnumerable<IMusicPlaylist> allPlaylists = Service.GetListsExcludingAllMedia<IMusicPlaylist>();
            // HashSets give a constant-time Contains for each item checked in the loops below.
            HashSet<IMusicPlaylist> selectedPlaylists = new HashSet<IMusicPlaylist>(Service.GetSelectedLists<IMusicPlaylist>());
            HashSet<IMusicPlaylist> supportedPlaylists = new HashSet<IMusicPlaylist>(Service.GetSupportedListsForDevice<IMusicPlaylist>());

            IEnumerable<IMusicArtist> allArtists = Service.GetListsExcludingUnknown<IMusicArtist>();
            HashSet<IMusicArtist> selectedArtistLists = new HashSet<IMusicArtist>(Service.GetSelectedLists<IMusicArtist>());
            HashSet<IMusicArtist> supportedArtistLists = new HashSet<IMusicArtist>(Service.GetSupportedListsForDevice<IMusicArtist>());

            IEnumerable<IMusicAlbum> allAlbums = Service.GetLists<IMusicAlbum>();
            HashSet<IMusicAlbum> selectedAlbumLists = new HashSet<IMusicAlbum>(Service.GetSelectedLists<IMusicAlbum>());
            HashSet<IMusicAlbum> supportedAlbumLists = new HashSet<IMusicAlbum>(Service.GetSupportedListsForDevice<IMusicAlbum>());

            IEnumerable<IMusicGenre> allGenres = Service.GetListsExcludingUnknown<IMusicGenre>();
            HashSet<IMusicGenre> selectedGenreLists = new HashSet<IMusicGenre>(Service.GetSelectedLists<IMusicGenre>());
            HashSet<IMusicGenre> supportedGenreLists = new HashSet<IMusicGenre>(Service.GetSupportedListsForDevice<IMusicGenre>());

            // Each of the four sections below follows the same order: remember the selected list's
            // id, clear the collection, build new items, add them in one call, then reselect the
            // matching item if one exists.
            InvokeHandler(
                () =>
                {
                    // save the currently selected playlist
                    IMediaRef selectedPlaylistId = CollectionsViewModel.SelectedList != null ? CollectionsViewModel.SelectedList.MediaList.Id : null;

                    // update the playlists which may have changed in the service
                    CollectionsViewModel.PlaylistCollection.Items.Clear();

                    // Items are collected here first so the collection receives them through a
                    // single AddItems call.
                    IList<MediaListItemViewModel<IMusicTrack>> playlists = new List<MediaListItemViewModel<IMusicTrack>>();
                    MediaListItemViewModel<IMusicTrack> playlistToSelect = null;
                    foreach (IMusicPlaylist musicPlaylist in allPlaylists)
                    {
                        bool playlistIsSelected = selectedPlaylists.Contains(musicPlaylist);
                        bool playlistIsSupported = supportedPlaylists.Contains(musicPlaylist);
                        MediaListItemViewModel<IMusicTrack> playlist = new MediaListItemViewModel<IMusicTrack>(musicPlaylist, playlistIsSelected, playlistIsSupported, musicPlaylist.Name, CollectionsViewModel.CategorySelectionCommand);
                        if (musicPlaylist.Id == SpecialMediaIds.DeviceSelectedPlaylistId)
                        {
                            // Only the device-selected playlist gets a SortPriority of 1. Every
                            // other playlist keeps the default the item constructor gives it.
                            playlist.SortPriority = 1;
                        }
                        playlists.Add(playlist);
                        // Matching compares the AsInt64 values of the ids, because the new items
                        // are fresh view models built around the service's objects.
                        if (selectedPlaylistId != null && musicPlaylist.Id.AsInt64 == selectedPlaylistId.AsInt64)
                        {
                            playlistToSelect = playlist;
                        }
                    }
                    // do these two statements independently because each will update the view.
                    CollectionsViewModel.PlaylistCollection.AddItems(playlists);
                    // When no playlist matches, SelectedList is left as it was, so a selection in
                    // another category carries through to the later sections.
                    if (playlistToSelect != null)
                    {
                        CollectionsViewModel.SelectedList = playlistToSelect;
                    }

                    // save the currently selected artist
                    var selectedArtistId = CollectionsViewModel.SelectedList != null ? CollectionsViewModel.SelectedList.MediaList.Id : null;

                    // update the artists which may have changed in the service
                    CollectionsViewModel.ArtistCollection.Items.Clear();

                    IList<MediaListItemViewModel<IMusicTrack>> artists = new List<MediaListItemViewModel<IMusicTrack>>();
                    MediaListItemViewModel<IMusicTrack> artistToSelect = null;
                    foreach (var musicArtist in allArtists)
                    {
                        bool artistIsSelected = selectedArtistLists.Contains(musicArtist);
                        bool artistIsSupported = supportedArtistLists.Contains(musicArtist);
                        MediaListItemViewModel<IMusicTrack> category = new MediaListItemViewModel<IMusicTrack>(
                            musicArtist, artistIsSelected, artistIsSupported, musicArtist.Name, CollectionsViewModel.CategorySelectionCommand);
                        artists.Add(category);
                        if (selectedArtistId != null && musicArtist.Id.AsInt64 == selectedArtistId.AsInt64)
                        {
                            artistToSelect = category;
                        }
                    }
                    // do these two statements independently because each will update the view.
                    CollectionsViewModel.ArtistCollection.AddItems(artists);
                    if (artistToSelect != null)
                    {
                        CollectionsViewModel.SelectedList = artistToSelect;
                    }

                    // save the currently selected album
                    var selectedAlbumId = CollectionsViewModel.SelectedList != null ? CollectionsViewModel.SelectedList.MediaList.Id : null;

                    // update the albums which may have changed in the service
                    CollectionsViewModel.AlbumCollection.Items.Clear();

                    IList<MediaListItemViewModel<IMusicTrack>> albums = new List<MediaListItemViewModel<IMusicTrack>>();
                    MediaListItemViewModel<IMusicTrack> albumToSelect = null;
                    foreach (var musicAlbum in allAlbums)
                    {
                        bool albumIsSelected = selectedAlbumLists.Contains(musicAlbum);
                        bool albumIsSupported = supportedAlbumLists.Contains(musicAlbum);
                        MediaListItemViewModel<IMusicTrack> category = new MediaListItemViewModel<IMusicTrack>(
                            musicAlbum, albumIsSelected, albumIsSupported, musicAlbum.Name, CollectionsViewModel.CategorySelectionCommand);
                        albums.Add(category);
                        if (selectedAlbumId != null && musicAlbum.Id.AsInt64 == selectedAlbumId.AsInt64)
                        {
                            albumToSelect = category;
                        }
                    }
                    // do these two statements independently because each will update the view.
                    CollectionsViewModel.AlbumCollection.AddItems(albums);
                    if (albumToSelect != null)
                    {
                        CollectionsViewModel.SelectedList = albumToSelect;
                    }

                    // save the currently selected genre
                    var selectedGenreId = CollectionsViewModel.SelectedList != null ? CollectionsViewModel.SelectedList.MediaList.Id : null;

                    // update the genres which may have changed in the service
                    CollectionsViewModel.GenreCollection.Items.Clear();

                    IList<MediaListItemViewModel<IMusicTrack>> genres = new List<MediaListItemViewModel<IMusicTrack>>();
                    MediaListItemViewModel<IMusicTrack> genreToSelect = null;
                    foreach (var musicGenre in allGenres)
                    {
                        bool genreIsSelected = selectedGenreLists.Contains(musicGenre);
                        bool genreIsSupported = supportedGenreLists.Contains(musicGenre);
                        MediaListItemViewModel<IMusicTrack> category = new MediaListItemViewModel<IMusicTrack>(
                            musicGenre, genreIsSelected, genreIsSupported, musicGenre.Name, CollectionsViewModel.CategorySelectionCommand);
                        genres.Add(category);
                        if (selectedGenreId != null && musicGenre.Id.AsInt64 == selectedGenreId.AsInt64)
                        {
                            genreToSelect = category;
                        }
                    }
                    // do these two statements independently because each will update the view.
                    CollectionsViewModel.GenreCollection.AddItems(genres);
                    if (genreToSelect != null)
                    {
                        CollectionsViewModel.SelectedList = genreToSelect;
                    }

                    // Runs at the end of the same delegate, so the track list is rebuilt after all
                    // four collections. In this call path the service query for tracks also
                    // happens inside the delegate.
                    UpdateSelectedTracksList();
                });
        }

        /// <summary>
        /// Builds one view model for each selected track, each constructed with true for its second
        /// and third flags and with whether the track is already on the destination. The service is
        /// queried before InvokeHandler, and only the assignments go through it.
        /// </summary>
        private void UpdateSelectedTracksList()
        {
            List<MusicTrackViewModel> tracks = new List<MusicTrackViewModel>();
            int unsupportedTrackCount = 0;
            foreach (var selectedMedia in Service.GetSelectedMediaItems<IMusicTrack>())
            {
                bool trackIsOnDestination = Service.IsItemOnDestination(selectedMedia);
                MusicTrackViewModel selectedMediaListItem = new MusicTrackViewModel(selectedMedia, true, true, trackIsOnDestination);
                tracks.Add(selectedMediaListItem);
                // Counts every track whose LastKnownStatus is anything other than Supported. For
                // example, with 5 selected tracks of which 2 are not Supported,
                // UnsupportedTrackCount becomes 2.
                if (selectedMediaListItem.Track.LastKnownStatus != MediaItemStatus.Supported)
                {
                    unsupportedTrackCount++;
                }
            }
            InvokeHandler(() =>
                {
                    // A new collection instance replaces SelectedTracks instead of editing the
                    // existing one, so bindings see a single property change.
                    CollectionsViewModel.SelectedTracks = new SafeObservableCollection<MusicTrackViewModel>(tracks);
                    CollectionsViewModel.UnsupportedTrackCount = unsupportedTrackCount;
                });
        }

        /// <summary>
        /// Kept paired with UnsubscribeFromEvents: each handler added here must be removed there,
        /// or the service keeps referencing this controller and its handlers keep firing.
        /// </summary>
        private void SubscribeToEvents()
        {
            Service.RefreshComplete += OnServiceRefreshed;
            Service.SelectionChanged += OnSelectionChanged;
        }

        private void UnsubscribeFromEvents()
        {
            Service.RefreshComplete -= OnServiceRefreshed;
            Service.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// Handlers are removed only on explicit disposal (isDisposing true). The base class is
        /// disposed in every case.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);
        }
    }
}
