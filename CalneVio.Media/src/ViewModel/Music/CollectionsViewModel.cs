/*
 * Backs the collections view of music. It holds four list collections (playlists, artists, albums
 * and genres), a menu item per collection category and the currently selected tracks, plus the
 * column comparers used to sort track and collection lists. Which category columns are visible is
 * a bit mask read from machine-level configuration at construction, written back each time a
 * category item's command runs, and also used to pick the drop-down image. Selection changes go
 * through a CollectionsController built with this instance, after which the checkbox of the
 * collection matching the clicked item's type is refreshed. The summary and unsupported-track
 * strings are rebuilt by SetTrackCountStrings, which runs at construction, on each
 * IsTracksExpanded or UnsupportedTrackCount assignment, and when called from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Media.Controllers.Music;
using CalneVio.Media.Converters;
using CalneVio.Services.Configuration;
using Torrora.Media;
using Torrora.Media.Music;
using Torrora.Media.Sync;
using DataBinding = System.Windows.Data.Binding;
using Model = CalneVio.Media.Model;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// AllMusicViewModel derives from this class and overrides only SelectionViewType and
    /// HasPendingSelections, so it inherits all the collections, category menu and persistence
    /// logic here.
    /// </summary>
    public class CollectionsViewModel : MusicItemsViewModelBase
    {
        #region -- Private Members --

        /// <summary>
        /// Owned by this view model and disposed in Dispose before the collection items are
        /// released.
        /// </summary>
        private readonly CollectionsController _controller;
        
        #endregion

        #region -- Private Fields --

        private bool _isSupported;
        private MediaListItemViewModel<IMusicTrack> _selectedList;
        /// <summary>
        /// One bit per CollectionType value, taken as that value cast to uint; a category is
        /// visible when all of its bits are set here.
        /// </summary>
        private uint _musicCategoryFlags;
        /// <summary>
        /// Mirrors the IsMusicCategoryTracksExpanded setting, which the IsTracksExpanded setter
        /// writes back on change.
        /// </summary>
        private bool _isTracksExpanded;
        private SafeObservableCollection<MusicTrackViewModel> _selectedTracks;
        private string _unsupportedTracksString;
        private int _unsupportedTrackCount;
        private string _showHideTracksString;
        private string _dropDownImage;

        #endregion

        #region -- Constructors --

        internal CollectionsViewModel()
        {
            // Created first because the selection command's handler and HasPendingSelections both
            // go through it.
            _controller = new CollectionsController(this);

            PlaylistCollection = new MediaListItemCollectionViewModel(new SafeObservableCollection<MediaListItemViewModel<IMusicTrack>>());
            ArtistCollection = new MediaListItemCollectionViewModel(new SafeObservableCollection<MediaListItemViewModel<IMusicTrack>>());
            AlbumCollection = new MediaListItemCollectionViewModel(new SafeObservableCollection<MediaListItemViewModel<IMusicTrack>>());
            GenreCollection = new MediaListItemCollectionViewModel(new SafeObservableCollection<MediaListItemViewModel<IMusicTrack>>());
            
            Filters = new ObservableCollection<Predicate<IMusicViewModel>>();
            MusicCategories = new ObservableCollection<MusicCategoryMenuItemViewModel>();
            // Must be assigned before SetTrackCountStrings runs below, since that method reads
            // SelectedTracks.Count.
            SelectedTracks = new SafeObservableCollection<MusicTrackViewModel>();
            // The argument is the clicked item, and the enabled categories from the controller are
            // passed along as the current selection. The argument is then cast directly to read
            // Item, so it must be an IMusicViewModel with a non-null Item.
            CategorySelectionCommand = new CommandBase(arg =>
                {
                    var collections = _controller.GetSelectedCategories().Where(item => item.IsEnabled);
                    _controller.ChangeSelection(arg as IMusicViewModel, collections);
                    UpdateCollectionsCheckBox(((IMusicViewModel)arg).Item.GetType());
                });

            // Read with 7 as the fallback value; it has to be loaded before InitializeContextMenu,
            // which derives each menu item's checked state from it.
            _musicCategoryFlags = SimpleConfiguration.GetSetting<uint>(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.Machine, MediaConfiguration.MusicCategoryVisibilityFlags, 7u);
            _isTracksExpanded = SimpleConfiguration.GetSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.Machine, MediaConfiguration.IsMusicCategoryTracksExpanded, false); 
            SetTrackCountStrings();
            InitializeContextMenu();
        }

        #endregion

        #region -- Public Properties --

        public ICommand CategorySelectionCommand { get; private set; }

        public MediaListItemCollectionViewModel PlaylistCollection { get; set; }
        public MediaListItemCollectionViewModel GenreCollection { get; set; }
        public MediaListItemCollectionViewModel ArtistCollection { get; set; }
        public MediaListItemCollectionViewModel AlbumCollection { get; set; }

        public ObservableCollection<MusicCategoryMenuItemViewModel> MusicCategories { get; set; }

        public MusicCategoryMenuItemViewModel ArtistCategoryViewModel { get; set; }
        public MusicCategoryMenuItemViewModel PlaylistCategoryViewModel { get; set; }
        public MusicCategoryMenuItemViewModel AlbumCategoryViewModel { get; set; }
        public MusicCategoryMenuItemViewModel GenreCategoryViewModel { get; set; }

        public MediaListItemViewModel<IMusicTrack> SelectedList
        {
            get { return _selectedList; }
            set
            {
                // Going through null and raising the event twice means listeners see a change even
                // when the same instance is assigned again.
                _selectedList = null;
                OnPropertyChanged("SelectedList");
                _selectedList = value;
                OnPropertyChanged("SelectedList");
            }
        }

        public override MusicSelectionMode SelectionViewType
        {
            get { return MusicSelectionMode.BrowseMusicCollections; }
        }

        public override bool HasPendingSelections
        {
            get { return _controller.HasPendingCollectionsToBeSynced; }
        }

        public bool IsSupported
        {
            get { return _isSupported; }
            set
            {
                _isSupported = value;
                OnPropertyChanged("IsSupported");
            }
        }

        public bool IsTracksExpanded
        {
            get { return _isTracksExpanded; }
            set 
            {
                // The setting is only committed when the value actually changes, but the strings
                // are rebuilt on every assignment so they pick up the current track count.
                if (_isTracksExpanded != value)
                {
                    _isTracksExpanded = value;
                    OnPropertyChanged("IsTracksExpanded");
                    SimpleConfiguration.CommitSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.Machine, MediaConfiguration.IsMusicCategoryTracksExpanded, _isTracksExpanded);
                }
                SetTrackCountStrings();
            }
        }

        public SafeObservableCollection<MusicTrackViewModel> SelectedTracks
        {
            get
            {
                return _selectedTracks;
            }
            set
            {
                // Reference comparison: assigning a different collection raises the change, but
                // SetTrackCountStrings is not called here, so the strings keep the old count until
                // something else rebuilds them.
                if (_selectedTracks != value)
                {
                    _selectedTracks = value;
                    OnPropertyChanged("SelectedTracks");
                }
            }
        }

        public string UnsupportedTracksString
        {
            get { return _unsupportedTracksString; }
            set
            {
                _unsupportedTracksString = value;
                OnPropertyChanged("UnsupportedTracksString");
            }
        }

        public int UnsupportedTrackCount
        {
            get { return _unsupportedTrackCount; }
            set
            {
                _unsupportedTrackCount = value;
                OnPropertyChanged("UnsupportedTrackCount");
                // Rebuilds both strings, not just the unsupported one.
                SetTrackCountStrings();
            }
        }

        public string ShowHideTracksString
        {
            get { return _showHideTracksString; }
            set
            {
                _showHideTracksString = value;
                OnPropertyChanged("ShowHideTracksString");
            }
        }

        public string DropDownImage
        {
            get { return _dropDownImage; }
            set
            {
                if (_dropDownImage != value)
                {
                    _dropDownImage = value;
                    OnPropertyChanged("DropDownImage");
                }
            }
        }

        #endregion

        /// <summary>
        /// With no selected tracks the text is the no-selection message regardless of expansion;
        /// with 3 tracks it is the hide format filled with 3 when expanded, otherwise the show
        /// format filled with 3.
        /// </summary>
        public void SetTrackCountStrings()
        {
            ShowHideTracksString = SelectedTracks.Count == 0
                ? Language.___NoMusicSelection
                : string.Format(_isTracksExpanded ? Language.___HideTracksFormat : Language.___ShowTracksFormat, SelectedTracks.Count);

            // Always formatted, so a count of 0 still produces text.
            UnsupportedTracksString = string.Format(Language.___UnsupportedTracksFormat, UnsupportedTrackCount);
        }

        /// <summary>
        /// Builds one menu item per CollectionType value in enum order, keeps the four known
        /// categories in their own properties, and sets the image once at the end.
        /// </summary>
        private void InitializeContextMenu()
        {
            foreach (Model.CollectionType musicViewType in Enum.GetValues(typeof(Model.CollectionType)))
            {
                uint musicViewTypeFlag = (uint)musicViewType;
                
                // A value of 4 with a mask of 5 gives 4 & 5 = 4, so the item is checked; with a
                // mask of 3 it gives 0, so it is unchecked.
                var viewModel = new MusicCategoryMenuItemViewModel(musicViewType)
                    {
                        IsChecked = (musicViewTypeFlag & _musicCategoryFlags) == musicViewTypeFlag
                    };

                // The handler reads the item's IsChecked when it runs and sets or clears the
                // matching bit. The can-execute test is false only when the mask equals exactly
                // this category's bits, which means the single remaining visible category cannot
                // be turned off.
                viewModel.Command = new CommandBase(arg =>
                    {
                        if (viewModel.IsChecked)
                        {
                            _musicCategoryFlags |= (uint)musicViewType;
                        }
                        else
                        {
                            // XOR flips the bit, which clears it here because an item being
                            // unchecked had its bit set.
                            _musicCategoryFlags ^= (uint)musicViewType;
                        }
                        
                        // Each toggle is persisted straight away and the image is refreshed to the
                        // new column count.
                        SimpleConfiguration.CommitSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.Machine, MediaConfiguration.MusicCategoryVisibilityFlags, _musicCategoryFlags);
                        SetDropDownImage(); 
                    },
                    a => ((_musicCategoryFlags ^ musicViewTypeFlag) != 0));
                
                MusicCategories.Add(viewModel);
                // Values other than these four are still added to MusicCategories but get no
                // dedicated property.
                switch(musicViewType)
                {
                    case Model.CollectionType.Artist:
                        ArtistCategoryViewModel = viewModel;
                        break;
                    case Model.CollectionType.Playlist:
                        PlaylistCategoryViewModel = viewModel;
                        break;
                    case Model.CollectionType.Album:
                        AlbumCategoryViewModel = viewModel;
                        break;
                    case Model.CollectionType.Genre:
                        GenreCategoryViewModel = viewModel;
                        break;
                    default:
                        break;
                }
            }
            // Runs after the loop so the image reflects the mask loaded from configuration.
            SetDropDownImage();
        }

        /// <summary>
        /// Sets the button image corresponding to the number of allowable
        /// collection categories
        /// </summary>
        private void SetDropDownImage()
        {
            // A mask of 7 has three set bits, so the image chosen is the one whose resource name
            // ends in 3.
            var visibleColumnsCount = BinaryHelpers.NumberOfSetBits((int)_musicCategoryFlags);
            DropDownImage = string.Format("pack://application:,,,/CalneVio.Media;Component/Resources/MusicCategoryColumn{0}.png", visibleColumnsCount);
        }

        /// <summary>
        /// Checks run in the order artist, playlist, album, genre and only the first matching
        /// collection is refreshed; a type that matches none refreshes nothing.
        /// </summary>
        private void UpdateCollectionsCheckBox(Type type)
        {
            if (typeof(IMusicArtist).IsAssignableFrom(type))
            {
                ArtistCollection.Controller.UpdateCollectionCheckBox();
            }
            else if (typeof(IMusicPlaylist).IsAssignableFrom(type))
            {
                PlaylistCollection.Controller.UpdateCollectionCheckBox();
            }
            else if (typeof(IMusicAlbum).IsAssignableFrom(type))
            {
                AlbumCollection.Controller.UpdateCollectionCheckBox();
            }

            else if (typeof(IMusicGenre).IsAssignableFrom(type))
            {
                GenreCollection.Controller.UpdateCollectionCheckBox();
            }
        }

        /// <summary>
        /// The controller is released first, then each collection's items are disposed and the
        /// lists emptied before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();
                
                foreach (var item in ArtistCollection.Items) item.Dispose();
                ArtistCollection.Items.Clear();

                foreach (var item in AlbumCollection.Items) item.Dispose();
                AlbumCollection.Items.Clear();

                foreach (var item in GenreCollection.Items) item.Dispose();
                GenreCollection.Items.Clear();

                foreach (var item in PlaylistCollection.Items) item.Dispose();
                PlaylistCollection.Items.Clear();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Static class that compares multiple things and returns the first non-zero compare.
    /// </summary>
    public static class ComparisonHelper
    {
        /// <summary>
        /// Returns the first non-zero result in argument order, or 0 when all are zero or none are
        /// given. For results (0, -1, 5) it returns -1.
        /// </summary>
        public static int CompareMany(params Func<int>[] comparisons)
        {
            // Select is lazy and FirstOrDefault stops at the first non-zero value, so later
            // comparisons are never evaluated once one differs.
            return comparisons.Select(comparison => comparison()).FirstOrDefault(result => result != 0);
        }
    }

    /// <summary>
    /// Comparer class for TrackArtistComparer
    /// </summary>
    public class TrackArtistComparer : ColumnComparer
    {
        public TrackArtistComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        /// <summary>
        /// Only the artist name follows the sort direction; ties fall back to album name and then
        /// track number, both always ascending.
        /// </summary>
        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * firstTrackViewModel.Track.Artist.Name.CompareTo(secondTrackViewModel.Track.Artist.Name),
                    () => firstTrackViewModel.Track.Album.Name.CompareTo(secondTrackViewModel.Track.Album.Name),
                    () => firstTrackViewModel.Track.TrackNumber.CompareTo(secondTrackViewModel.Track.TrackNumber));
            }
            // Arguments that are not track view models compare as equal.
            return 0;
        }
    }

    /// <summary>
    /// Comparer class for TrackAlbumComparer
    /// </summary>
    public class TrackAlbumComparer : ColumnComparer
    {
        public TrackAlbumComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * firstTrackViewModel.Track.Album.Name.CompareTo(secondTrackViewModel.Track.Album.Name),
                    () => firstTrackViewModel.Track.TrackNumber.CompareTo(secondTrackViewModel.Track.TrackNumber));
            }
            return 0;
        }
    }

    /// <summary>
    /// Comparer class for CollectionAlbumComparer
    /// </summary>
    public class CollectionAlbumComparer : ColumnComparer
    {
        private readonly MusicItemListTextConverter _converter;
        public CollectionAlbumComparer(ListSortDirection direction)
            : base(direction)
        {
            _converter = new MusicItemListTextConverter();
        }

        /// <summary>
        /// Compares the text the list converter produces for each item's MediaList, scaled by the
        /// sort direction.
        /// </summary>
        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MediaListItemViewModel<IMusicTrack>;
            var secondTrackViewModel = y as MediaListItemViewModel<IMusicTrack>;

            if (firstTrackViewModel != null)
            {
                var firstText = _converter.Convert(firstTrackViewModel.MediaList, null, null, System.Globalization.CultureInfo.CurrentCulture) as string;
                if(secondTrackViewModel != null)
                {
                    var secondText = _converter.Convert(secondTrackViewModel.MediaList, null, null, System.Globalization.CultureInfo.CurrentCulture) as string;
                    // Returns 0 when either argument is not a list item or the first text is null;
                    // a null second text still compares, and any string sorts after null.
                    if (firstText != null)
                    {
                        return ColumnDirectionAsInt * firstText.CompareTo(secondText);
                    }
                }                
            }
            return 0;
        }
    }

    /// <summary>
    /// Comparer class for TrackStatusComparer
    /// </summary>
    public class TrackStatusComparer : ColumnComparer
    {
        public TrackStatusComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                // The first key is whether the status is Ok (false sorts before true), then the
                // raw status value, both following the direction; artist, album and track number
                // break ties ascending.
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * (firstTrackViewModel.Track.LastKnownStatus == MediaItemStatus.Ok).CompareTo(secondTrackViewModel.Track.LastKnownStatus == MediaItemStatus.Ok),
                    () => ColumnDirectionAsInt * firstTrackViewModel.Track.LastKnownStatus.CompareTo(secondTrackViewModel.Track.LastKnownStatus),
                    () => firstTrackViewModel.Track.Artist.Name.CompareTo(secondTrackViewModel.Track.Artist.Name),
                    () => firstTrackViewModel.Track.Album.Name.CompareTo(secondTrackViewModel.Track.Album.Name),
                    () => firstTrackViewModel.Track.TrackNumber.CompareTo(secondTrackViewModel.Track.TrackNumber));
            }
            return 0;
        }
    }

    /// <summary>
    /// Comparer class for TrackNameComparer
    /// </summary>
    public class TrackNameComparer : ColumnComparer
    {
        public TrackNameComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                // Title only, with no tie-breaker, so tracks with equal titles compare as equal.
                return ColumnDirectionAsInt * firstTrackViewModel.Track.Title.CompareTo(secondTrackViewModel.Track.Title);
            }
            return 0;
        }
    }
    
    /// <summary>
    /// Comparer class for TrackLengthComparer
    /// </summary>
    public class TrackLengthComparer : ColumnComparer
    {
        public TrackLengthComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                // Compares LengthInSecs, scaled by the sort direction.
                return ColumnDirectionAsInt * firstTrackViewModel.Track.LengthInSecs.CompareTo(secondTrackViewModel.Track.LengthInSecs);
            }
            return 0;
        }
    }

    /// <summary>
    /// Comparer class for TrackCheckBoxComparer
    /// </summary>
    public class TrackCheckBoxComparer : ColumnComparer
    {
        public TrackCheckBoxComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                // Checked follows the sort direction, so ascending puts unchecked tracks first;
                // artist, album and track number break ties ascending.
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * firstTrackViewModel.Checked.CompareTo(secondTrackViewModel.Checked),
                    () => firstTrackViewModel.Track.Artist.Name.CompareTo(secondTrackViewModel.Track.Artist.Name),
                    () => firstTrackViewModel.Track.Album.Name.CompareTo(secondTrackViewModel.Track.Album.Name),
                    () => firstTrackViewModel.Track.TrackNumber.CompareTo(secondTrackViewModel.Track.TrackNumber));
            }
            return 0;
        }
    }

    /// <summary>
    /// Comparer class for TrackSyncPendingComparer
    /// </summary>
    public class TrackSyncPendingComparer : ColumnComparer
    {
        public TrackSyncPendingComparer(ListSortDirection direction)
            : base(direction)
        {
        }

        public override int Compare(object x, object y)
        {
            var firstTrackViewModel = x as MusicTrackViewModel;
            var secondTrackViewModel = y as MusicTrackViewModel;

            if (firstTrackViewModel != null && secondTrackViewModel != null)
            {
                // A track is pending when its device presence and its check state disagree: on the
                // device but unchecked, or checked but not on the device.
                bool firstTrackSyncPendingState = (firstTrackViewModel.IsOnDevice && !firstTrackViewModel.Checked) || 
                                                  (firstTrackViewModel.Checked && !firstTrackViewModel.IsOnDevice);
                bool secondTrackSyncPendingState = (secondTrackViewModel.IsOnDevice && !secondTrackViewModel.Checked) ||
                                                  (secondTrackViewModel.Checked && !secondTrackViewModel.IsOnDevice);
                // Pending state sorts first and then check state, both following the direction;
                // the remaining keys break ties ascending.
                return ComparisonHelper.CompareMany(
                    () => ColumnDirectionAsInt * firstTrackSyncPendingState.CompareTo(secondTrackSyncPendingState),
                    () => ColumnDirectionAsInt * firstTrackViewModel.Checked.CompareTo(secondTrackViewModel.Checked),
                    () => firstTrackViewModel.Track.Artist.Name.CompareTo(secondTrackViewModel.Track.Artist.Name),
                    () => firstTrackViewModel.Track.Album.Name.CompareTo(secondTrackViewModel.Track.Album.Name),
                    () => firstTrackViewModel.Track.TrackNumber.CompareTo(secondTrackViewModel.Track.TrackNumber));
            }
            return 0;
        }
    }
}
