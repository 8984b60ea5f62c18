/*
 * Presents a music library as a selectable tree of track collections: All Music, albums, artists,
 * genres and playlists. Tree selection arrives through SelectedListChangedCommand, is handed to
 * the controller, and then SelectedCollectionChanged is raised. UpdateTracks rebuilds
 * SelectedTracks and AlbumsForDisplay for the new collection. Copy, sync, delete and drag gather
 * the selected media items from either the album view or the track list and pass them to
 * MediaSyncApplication. InitializeCollections must run before selection or track updates, because
 * both rely on the collections it assigns. TopLevelCollections.SyncRoot guards tree enumeration
 * and _selectedTracksLock guards changes to SelectedTracks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Torrora.Media;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Music;
using Torrora.Application.Logging;

using CalneVio.Common;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using Torrora.Common.Utilities.Events;

using CalneVio.Media.View.Music;
using CalneVio.Media.DragAndDrop;
using CalneVio.Media.Controllers.Music;

using Resources = CalneVio.Media.Properties.Resources;
using StaticRes = Torrora.Application.Utilities.StaticResources;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// Besides holding the music tree, this view model is the selection provider for it and the
    /// source of the copy, sync, delete and drag commands that act on the current selection.
    /// </summary>
    public class MusicTracksViewModel : MusicItemsViewModelBase, ISyncableItemsViewModel, IMusicItemsViewModel, IMusicTracksViewModel, ICollectionListProviderViewModel<IMusicTrack, MusicTrackViewModel>, ICollectionListProviderViewModelBase, IDisposable
    {
        #region Properties and Constructor
        //----------------------------------------------------------------------
        // Properties and Constructor
        //----------------------------------------------------------------------
        private readonly MusicTracksController _controller;

        /// <summary>
        /// Stays null until InitializeCollections assigns it; that method places it first in
        /// TopLevelCollections, so it becomes the default selection.
        /// </summary>
        public MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> AllMusic { get; internal set; }

        public MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Artists { get; private set; }

        public MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Genres { get; private set; }

        public MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Playlists { get; private set; }

        /// <summary>
        /// Of the five collections, only Albums raises PropertyChanged when replaced; AllMusic,
        /// Artists, Genres and Playlists change silently.
        /// </summary>
        private MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> _albums;
        public MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Albums
        {
            get
            {
                return _albums;
            }
            private set
            {
                _albums = value;
                OnPropertyChanged("Albums");
            }
        }

        /// <summary>
        /// Holds the album nodes shown in album view, a subset of Albums.Children.
        /// InitializeCollections replaces it and UpdateAlbums refills it.
        /// </summary>
        private SafeObservableCollection<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>> _albumsForDisplay;
        public SafeObservableCollection<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>> AlbumsForDisplay
        {
            get
            {
                return _albumsForDisplay;
            }
            private set
            {
                _albumsForDisplay = value;
                OnPropertyChanged("AlbumsForDisplay");
            }
        }

        /// <summary>
        /// Taken from the data source at construction; it is passed with every copy, sync, delete
        /// and drag request.
        /// </summary>
        public MediaSource MediaSource { get; private set; }

        /// <summary>
        /// Received from the caller but disposed in Dispose, so this view model takes ownership of
        /// it.
        /// </summary>
        public TargetListViewModel TargetListViewModel { get; private set; }

        public ICommand CopySelectedItemsCommand { get; private set; }

        public ICommand SyncSelectedItemsCommand { get; private set; }

        public ICommand DeleteSelectedItemsCommand { get; private set; }

        public DragSourceHelper DragSourceHelper { get; private set; }

        /// <summary>
        /// The handler casts its argument to RoutedPropertyChangedEventArgs&lt;object&gt;, so any
        /// other argument throws InvalidCastException.
        /// </summary>
        public ICommand SelectedListChangedCommand { get; set; }

        private bool _isSupported;
        public bool IsSupported
        {
            get { return _isSupported; }
            set 
            { 
                _isSupported = value;
                OnPropertyChanged("IsSupported");
            }
        }

        /// <summary>
        /// The parent view model; its Content decides between album view and track list, and it
        /// decides whether album view is allowed for a collection.
        /// </summary>
        public MusicItemsViewModel MusicItemsViewModel { get; set; }

        private MessageViewModel _libraryErrorContent;
        public MessageViewModel LibraryErrorContent
        {
            get
            {
                return _libraryErrorContent;
            }
            set
            {
                _libraryErrorContent = value;
                OnPropertyChanged("LibraryErrorContent");
            }
        }

        /// <summary>
        /// Holds the leaf track view models of the current collection. Changes happen under
        /// _selectedTracksLock, and the setter raises PropertyChanged only when the reference
        /// changes.
        /// </summary>
        private SafeObservableCollection<MusicTrackViewModel> _selectedTracks;
        public SafeObservableCollection<MusicTrackViewModel> SelectedTracks
        {
            get
            {
                return _selectedTracks;
            }
            set
            {
                if (_selectedTracks != value)
                {
                    _selectedTracks = value;
                    OnPropertyChanged("SelectedTracks");
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by UpdateFilters instead of edited in place, so bound views pick up
        /// a new filter set through PropertyChanged.
        /// </summary>
        private ObservableCollection<Predicate<IFilterableViewModel>> _filters;
        public ObservableCollection<Predicate<IFilterableViewModel>> Filters
        {
            get
            {
                return _filters;
            }

            set
            {
                _filters = value;
                OnPropertyChanged("Filters");
            }
        }

        private string _filterString;

        private int _unfilteredItemCount;
        /// <summary>
        /// Only a changed count triggers recomputation of AreAllTracksFilteredOut; no
        /// PropertyChanged is raised for the count itself.
        /// </summary>
        public int UnfilteredItemCount
        {
            get { return _unfilteredItemCount; }
            set
            {
                if (_unfilteredItemCount != value)
                {
                    _unfilteredItemCount = value;
                    UpdateAllTracksFilteredProperty();
                }
            }
        }

        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                // A null value always counts as a change, so assigning null rebuilds the filters
                // each time. The comparison is case-sensitive, so changing "Rock" to "rock" also
                // rebuilds them.
                if (value == null || !value.Equals(_filterString))
                {
                    _filterString = value;

                    UpdateFilters();
                    OnPropertyChanged("FilterString");
                }
            }
        }

        private bool _areAllTracksFilteredOut;
        /// <summary>
        /// The setter notifies on every assignment; UpdateAllTracksFilteredProperty assigns only
        /// when the value differs.
        /// </summary>
        public bool AreAllTracksFilteredOut
        {
            get { return _areAllTracksFilteredOut; }
            set
            {
                _areAllTracksFilteredOut = value;
                OnPropertyChanged("AreAllTracksFilteredOut");
            }
        }

        /// <summary>
        /// TopLevelCollections is created last and starts empty. Until InitializeCollections fills
        /// it, the SelectedCollection getter returns null and logs an error.
        /// </summary>
        internal MusicTracksViewModel(IDataSource musicDataSource, TargetListViewModel targetListViewModel, MusicItemsViewModel musicItemsViewModel)
        {
            MediaSource = musicDataSource.MediaSource;
            MusicItemsViewModel = musicItemsViewModel;
            _controller = new MusicTracksController(this, musicDataSource, targetListViewModel.SourceNode);

            // Values that are not collection nodes become null through the "as" casts. The
            // controller update runs before SelectedCollectionChanged is raised, so handlers see
            // the updated state.
            SelectedListChangedCommand = new CommandBase(arg =>
            {
                RoutedPropertyChangedEventArgs<object> args = (RoutedPropertyChangedEventArgs<object>)arg;
                MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldCollection = args.OldValue as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
                MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> newCollection = args.NewValue as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
                _controller.UpdateTracks(oldCollection, newCollection);
                Eventer.Raise(this, SelectedCollectionChanged);
            });

            Filters = new ObservableCollection<Predicate<IFilterableViewModel>>();
            SelectedTracks = new SafeObservableCollection<MusicTrackViewModel>();
            AlbumsForDisplay = new SafeObservableCollection<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>>();
            TargetListViewModel = targetListViewModel;

            // A delegate is passed instead of a list, so the selected items are gathered when the
            // drag starts, not at construction.
            DragSourceHelper = new DragSourceHelper(
                targetListViewModel.SourceNode.Pin,
                MediaSource,
                GetSelectedMediaItemsFromListView,
                device => TargetListViewModel.SyncItemsCommandCanExecute(device, MediaSource));

            // Sync and copy differ only in the final argument, false here and true for copy. Both
            // cast the command parameter to INode, the target node.
            SyncSelectedItemsCommand = new CommandBase(
                p => MediaSyncApplication.Application.QueueItemsForCopy(TargetListViewModel.SourceNode, (INode)p, MediaSource, GetSelectedMediaItemsFromListView(), false),
                p => TargetListViewModel.SyncItemsCommandCanExecute((INode)p, MediaSource));

            CopySelectedItemsCommand = new CommandBase(
                p => MediaSyncApplication.Application.QueueItemsForCopy(TargetListViewModel.SourceNode, (INode)p, MediaSource, GetSelectedMediaItemsFromListView(), true),
                p => TargetListViewModel.SyncItemsCommandCanExecute((INode)p, MediaSource));

            // CanExecute checks the selected view models, while Execute queues the deduplicated
            // media items taken from the same selection.
            DeleteSelectedItemsCommand = new CommandBase(
                p => MediaSyncApplication.Application.QueueItemsForDelete(TargetListViewModel.SourceNode, MediaSource, GetSelectedMediaItemsFromListView(), true),
                p => TargetListViewModel.DeleteItemsCommandCanExecute(GetSelectedTrackViewModels()));

            _libraryErrorContent = null;
            TopLevelCollections = new SafeObservableCollection<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>>();
        }

        /// <summary>
        /// Builds a single predicate that reads the _filterString field when it runs. A null or
        /// empty filter passes every item; otherwise the match is a case-insensitive substring
        /// test, so "beat" matches "The Beatles".
        /// </summary>
        protected void UpdateFilters()
        {
            ObservableCollection<Predicate<IFilterableViewModel>> newFilters = new ObservableCollection<Predicate<IFilterableViewModel>>();

            newFilters.Clear();

            newFilters.Add((IFilterableViewModel i) => String.IsNullOrEmpty(_filterString) || i.FilterText.ToLowerInvariant().Contains(_filterString.ToLowerInvariant()));

            Filters = newFilters;
        }
        #endregion


        #region IMusicItemsViewModel Implementation
        //----------------------------------------------------------------------
        // IMusicItemsViewModel Implementation
        //----------------------------------------------------------------------
        public void InitializeCollections(
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> allMusic,
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> playlists,
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> albums,
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> artists,
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> genres)
        {
            // These fields must be set before the TopLevelCollections rebuild below, which reads
            // them through the properties.
            AllMusic = allMusic;
            Playlists = playlists;
            Albums = albums;
            Artists = artists;
            Genres = genres;

            TopLevelCollections.Clear();
            // The order here fixes the tree order: index 0 is AllMusic, which is selected at the
            // end of this method.
            TopLevelCollections.AddRange(new[] {
                AllMusic,
                Albums,
                Artists,
                Genres,
                Playlists
            });

            LogManager.FENRETOLogger.WriteToLog(
                Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_ALWAYS_LOG,
                String.Format("MusicTracksViewModel.IntializeCollections called for\n\tMediaSource: {0}{2}\tin object with hashcode: {1}{2}",
                    MediaSource, this.GetHashCode(), Environment.NewLine)
                );

            // Starts album view with every album child. The albums argument must not be null.
            AlbumsForDisplay = new SafeObservableCollection<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>>(albums.Children);
            // Selects AllMusic. The setter returns at once if it is already selected, so no
            // PropertyChanged is raised in that case.
            SelectedCollection = TopLevelCollections[0];
        }
        #endregion


        #region Item Properties
        //----------------------------------------------------------------------
        // Item Properties
        //----------------------------------------------------------------------
        private void UpdateAllTracksFilteredProperty()
        {
            // With an empty filter the result is always false. With a filter it is true only when
            // every selected track is filtered out, which includes an empty SelectedTracks. For
            // example, with filter "x" and three tracks, all hidden gives true and one visible
            // gives false.
            bool areAllTracksFilteredOut = false;

            if (!String.IsNullOrEmpty(FilterString))
            {
                areAllTracksFilteredOut = true;

                lock(_selectedTracksLock)
                {
                    if (SelectedTracks.Any(t => !t.IsFilteredOut))
                    {
                        areAllTracksFilteredOut = false;
                    }
                }
            }

            // Assigning only on a change avoids a redundant PropertyChanged, since the setter
            // itself does not compare.
            if (areAllTracksFilteredOut != _areAllTracksFilteredOut)
            {
                AreAllTracksFilteredOut = areAllTracksFilteredOut;
            }
        }

        #endregion

        #region UI action methods...

        //Clear filter string in MusicItemsViewModel
        public void ClearFilter()
        {
            MusicItemsViewModel.FilterString = String.Empty;
        }

        private string _unsupportedTracksString;
        public string UnsupportedTracksString
        {
            get
            {
                return _unsupportedTracksString;
            }
            set
            {
                _unsupportedTracksString = value;
                OnPropertyChanged("UnsupportedTracksString");
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Disposes the controller and the target list view model only on an explicit dispose, then
        /// always lets the base class run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();
                TargetListViewModel.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Not implemented members
        public void AddNewFolders(IEnumerable<string> folders)
        {
            throw new NotImplementedException();
        }

        public ICommand RemoveListKeyCommand
        {
            get { return null; }
        }

        public ICommand RemoveListCommand
        {
            get { return null; }
        }
        #endregion

        #region ICollectionListProviderViewModel Implementation
        //--------------------------------------------------------------
        // ICollectionListProviderViewModel: a generic mechanism
        // to handle the 'Selection' concept.
        //--------------------------------------------------------------
        public SafeObservableCollection<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>> TopLevelCollections { get; private set; }

        /// <summary>
        /// Lazily yields each top-level collection followed by all of its descendants. The
        /// top-level list is copied first, but the children are enumerated live.
        /// </summary>
        public IEnumerable<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>> AllCollections
        {
            get
            {
                foreach (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> toplevelCollection in TopLevelCollections.SafeCopyToList())
                {
                    yield return toplevelCollection;

                    foreach (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> childCollection in toplevelCollection.FlattenedChildren)
                    {
                        yield return childCollection;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every node into a HashSet under the lock, then returns the first one with
        /// IsSelected set. HashSet order is not tree order, so if several nodes are selected the
        /// one returned is not defined by position. A null result is logged with diagnostics.
        /// </summary>
        public MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> SelectedCollection
        {
            get
            {
                //only return the collection whose IsSelected == true...
                MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> retVal;
                IEnumerable<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>> allCollections;
                lock(TopLevelCollections.SyncRoot)
                {
                    allCollections = new HashSet<MediaListItemViewModel<IMusicTrack,MusicTrackViewModel>>(AllCollections);
                }

                retVal = allCollections.FirstOrDefault(x => x.IsSelected);
                LogSelectedCollectionChanged(retVal, allCollections);

                return retVal;
            }

            set
            {
                //return if p is already selected...
                if (value.IsSelected)
                {
                    return;
                }

                MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> newSelectedCollection;

                lock(TopLevelCollections.SyncRoot)
                {
                    //retrieve the new selected collection...
                    newSelectedCollection = AllCollections.First(x => x.Equals(value));
                    //to get updated DataGrid
                    newSelectedCollection.IsSelected = true;
                    // Raised while still holding the lock, so handlers that read
                    // SelectedCollection re-enter the same lock on this thread.
                    OnPropertyChanged("SelectedCollection");
                }
            }
        }

        /// <summary>
        /// Expands the node before selecting it. Monitor locks are re-entrant, so the setter's
        /// nested lock on the same SyncRoot does not block.
        /// </summary>
        public void SetAndExpandSelectedCollection(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> collection)
        {
            lock(TopLevelCollections.SyncRoot)
            {
                collection.Expand();
                SelectedCollection = collection;
            }
        }

        /// <summary>
        /// Raised by SelectedListChangedCommand after the controller has processed the new
        /// selection.
        /// </summary>
        public event EventHandler SelectedCollectionChanged;

        /// <summary>
        /// The source of the selection depends on whether the parent currently shows AlbumView.
        /// </summary>
        private IEnumerable<ISelectableMediaViewModel> GetSelectedTrackViewModels()
        {
            bool areAlbumsShowing = MusicItemsViewModel.Content is AlbumView;

            if (areAlbumsShowing)
            {
                return GetSelectedAlbumTrackViewModels();
            }
            else
            {
                // Filters a snapshot copy lazily, so later changes to SelectedTracks do not
                // disturb enumeration.
                return SelectedTracks.SafeCopyToList().Where(t => t.IsSelected);
            }
        }

        /// <summary>
        /// For each displayed album, yields the album node itself if its row is selected, then each
        /// individually selected track. An album and some of its tracks can therefore both appear.
        /// </summary>
        private IEnumerable<ISelectableMediaViewModel> GetSelectedAlbumTrackViewModels()
        {
            foreach (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> album in AlbumsForDisplay)
            {
                if (album.IsListViewSelected)
                {
                    yield return album;
                }

                foreach (MusicTrackViewModel track in album.FlattenedLeafItemVMs)
                {
                    if (track.IsSelected)
                    {
                        yield return track;
                    }
                }
            }
        }

        /// <summary>
        /// Guards SelectedTracks during UpdateTracks and UpdateAllTracksFilteredProperty.
        /// </summary>
        private readonly object _selectedTracksLock = new object();

        private IEnumerable<IMediaItem> GetSelectedMediaItemsFromListView()
        {
            // The HashSet removes media items that occur more than once in the selection, using
            // IMediaItem equality.
            return new HashSet<IMediaItem>(GetSelectedTrackViewModels().Select(t => t.MediaItem));
        }

        public IEnumerable<IMediaItem> GetSelectedMediaItems()
        {
            return GetSelectedMediaItems(SelectedCollection);
        }

        /// <summary>
        /// Lazily yields list objects first, then every track in the collection. For All Music or
        /// the Playlists root it also yields each playlist under Playlists; for a track list or
        /// top-level list only that list. Duplicates are not removed here.
        /// </summary>
        public IEnumerable<IMediaItem> GetSelectedMediaItems(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> selectedCollection)
        {
            // With no list selected there is nothing to yield.
            if (selectedCollection == null)
                yield break;

            //Check if all list selected AND playlists are to be copied...
            if (selectedCollection.MediaList.IsAllMediaList || selectedCollection.MediaList.Id.Equals(MusicLibraryConstants.PlaylistsId))
            {
                yield return selectedCollection.MediaList;

                //yield each playlists.MediaList flatten children
                foreach (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> collection in Playlists.FlattenedChildren)
                {
                    yield return collection.MediaList;
                }
            }
            else if (selectedCollection.MediaList is MusicTrackList || selectedCollection.MediaList is ITopLevelMusicList)
            {
                yield return selectedCollection.MediaList;
            }

            foreach (IMusicTrack item in selectedCollection.FlattenedMediaItems)
            {
                yield return item;
            }

            yield break;
        }

        /// <summary>
        /// Despite the name, this method writes only when no collection is selected: the error,
        /// every collection's display name, and the current stack trace.
        /// </summary>
        private void LogSelectedCollectionChanged(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> selectedCollection, 
                                                      IEnumerable<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>> allCollections)
        {
            if (selectedCollection != null)
            {
                return;
            }

            Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(
                    Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_GENERAL_ERROR,
                    String.Format("Selected collection is null.  This should not occur."));
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(
                    Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_GENERAL_ERROR,
                    String.Format("AllCollections:"));

                foreach (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> item in allCollections)
                {
                    Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(
                        Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_GENERAL_ERROR,
                        String.Format("\t{0}", item.DisplayName));
                }

                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(
                    Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_GENERAL_ERROR,
                    String.Format("StackTrack: {0}", Environment.StackTrace));
        }

        /// <summary>
        /// Returns at once for a null new collection. Otherwise it refreshes SelectedTracks and
        /// AlbumsForDisplay under _selectedTracksLock.
        /// </summary>
        public void UpdateTracks(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldSelectedCollection, 
                                              MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> newSelectedCollection)
        {
            if (newSelectedCollection == null) return; //happens when DB completes OnModelChanged and updates lists...

            //get the updated tracks... from newSelectedCollection.FlattenedLeafItemVMs...
            lock(_selectedTracksLock)
            {
                // Because && binds tighter than ||, this is true when the new collection is a
                // non-all playlist, or when the old collection is non-null and is a playlist. The
                // "is" test also excludes null.
                bool noDedupeCompare = newSelectedCollection.MediaList is IMusicPlaylist && ! newSelectedCollection.MediaList.IsAllMediaList ||
                                       oldSelectedCollection is MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> && oldSelectedCollection.MediaList is IMusicPlaylist;

                if (SelectedTracks == null)
                {
                    SelectedTracks = new SafeObservableCollection<MusicTrackViewModel>(newSelectedCollection.FlattenedLeafItemVMs);
                }
                else if (noDedupeCompare)
                {
                    // When a playlist is involved, the list is replaced in full, keeping the
                    // playlist's order and any repeated tracks.
                    SelectedTracks.Clear();
                    SelectedTracks.AddRange(newSelectedCollection.FlattenedLeafItemVMs);
                }
                else
                {
                    // Otherwise only the differences are applied, so existing view models are
                    // kept. For example, going from {A,B,C} to {B,C,D} removes A and appends D,
                    // giving B,C,D in that order.
                    var comparer = new MusicTrackViewModelComparer();
                    var lastTracks = SelectedTracks;
                    var curTracks = newSelectedCollection.FlattenedLeafItemVMs;
                    // ToList materializes both differences before RemoveRange changes
                    // SelectedTracks, because lastTracks is the same collection object.
                    var tracksToBeRemoved = lastTracks.Except(curTracks, comparer).ToList();
                    var tracksToBeAdded = curTracks.Except(lastTracks, comparer).ToList();
                    SelectedTracks.RemoveRange(tracksToBeRemoved);
                    SelectedTracks.AddRange(tracksToBeAdded);
                }

                //get the albums...
                var selectedAlbums = new HashSet<IMusicAlbum>(SelectedTracks.Select(t => t.Track).Select(t => t.Album).Distinct());
                // The album set is built from the updated SelectedTracks, so it reflects the new
                // collection.
                UpdateAlbums((MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>)newSelectedCollection, selectedAlbums);
            } //releasing the lock...
        }

        private void UpdateAlbums(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> newSelectedCollection, HashSet<IMusicAlbum> selectedAlbums)
        {
            // AlbumsForDisplay changes only when album view is allowed for the collection;
            // HandleSelectedCollectionChanged is called in every case.
            if (MusicItemsViewModel.IsAlbumViewAllowedForCollection(newSelectedCollection))
            {
                //the album view is allowed... so clear or update albumsForDisplay
                //clear albums if the new collection is not 'albums' or "All Music"...
                bool isTopLevelMusicList = newSelectedCollection.MediaList is Torrora.Media.Music.TopLevelMusicList || newSelectedCollection.MediaList.IsAllMediaList;

                bool isAlbum = newSelectedCollection.MediaList is Torrora.Media.Music.MusicAlbum;

                // Evaluates as (top-level and counts differ) or album. For example, with 50 albums
                // but only 1 displayed, selecting All Music refills the display. Selecting an
                // album always narrows it.
                bool clearAlbums = isTopLevelMusicList && (this.AlbumsForDisplay.Count != this.Albums.Children.Count) || isAlbum;

                if (clearAlbums)
                {
                    AlbumsForDisplay.Clear();
                    // Keeps the album nodes whose MediaList is in the set built from the selected
                    // tracks' Album values.
                    AlbumsForDisplay.AddRange(Albums.Children.Where(a => selectedAlbums.Contains(a.MediaList)));
                }
            }

            MusicItemsViewModel.HandleSelectedCollectionChanged(newSelectedCollection);
        }
        #endregion
    }

    /// <summary>
    /// Equality is defined only through GetHashCode, so two view models are equal when the sums
    /// match.
    /// </summary>
    internal class MusicTrackViewModelComparer : IEqualityComparer<MusicTrackViewModel>
    {
        public bool Equals(MusicTrackViewModel x, MusicTrackViewModel y)
        {
            return GetHashCode(x) == GetHashCode(y);
        }

        public int GetHashCode(MusicTrackViewModel obj)
        {
            // Combines the media item with its metadata signature, so a track whose metadata
            // changes counts as different and UpdateTracks swaps its view model. The addition
            // wraps around in the default unchecked context.
            return obj.MediaItem.GetHashCode() + obj.Track.MetadataSignature.GetHashCode();
        }
    }
}
