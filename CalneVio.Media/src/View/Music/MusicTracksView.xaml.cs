/*
 * Code-behind for a music track list that keeps its sort order, filter and sorting flag in step
 * with the category the view model has selected. When the selected collection changes, or the list
 * loads, SetSortOrder picks a comparer for the default collection view of TracksListView, and
 * ToggleSorting resets the SortListViewColumns attached property so the sort is applied again.
 * Playlists that are not the all-media list are shown unsorted. _previousMusicCategoryTouched
 * records the last category whose comparer was applied, so that moving between sibling sub-lists
 * keeps the current order. GetListBox and GetItemArea locate the list under the mouse for the base
 * class's rubber-band selection.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CalneVio.Common.Adorners;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Media.Commands;
using CalneVio.Media.Controls;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media.Music;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for MusicTracksView.xaml
    /// </summary>
    public partial class MusicTracksView  : MusicItemListViewBase
    {
        #region Fields

        /// <summary>
        /// The last list found under the mouse, reused when the mouse is over an adorner or over
        /// nothing.
        /// </summary>
        private ListBox _rubberBandListBox;
        /// <summary>
        /// The last category (Artists, Albums, Genres or Playlists) whose comparer was applied;
        /// null after the all-media list is selected.
        /// </summary>
        private MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> _previousMusicCategoryTouched;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="musicTracksViewModel"></param>
        public MusicTracksView(MusicTracksViewModel musicTracksViewModel)
        {
            // DataContext is set first because InitializeDragAndDrop and SubscribeToEvents both
            // cast it to IMusicTracksViewModel.
            DataContext = musicTracksViewModel;

            InitializeDragAndDrop();

            SubscribeToEvents();

            // InitializeComponent has to run before TrackListGridView is used below.
            InitializeComponent();

            //when Desktop node is selected, remove the last column in the musictracksview 
            if (musicTracksViewModel.TargetListViewModel.IsDesktopNode)
            {
                // For the desktop node the grid view's last column is dropped, whatever it holds.
                TrackListGridView.Columns.RemoveAt(TrackListGridView.Columns.Count - 1);
            }
        }

        #endregion

        #region Event Handlers

        private void InitializeDragAndDrop()
        {
            // The drag source asks GetIsDragEnabled each time a drag may start, so the delegate is
            // assigned before the handler is created.
            var musicTracksViewModel = (IMusicTracksViewModel)DataContext;

            musicTracksViewModel.DragSourceHelper.IsDragEnabled = GetIsDragEnabled;
            musicTracksViewModel.DragSourceHelper.CreateDragSourceHandler();
        }

        /// <summary>
        /// Raised by the view model; with no selected collection, nothing is changed.
        /// </summary>
        private void OnSelectedCollectionChanged(object sender, EventArgs e)
        {
            var musicTracksViewModel = (IMusicTracksViewModel)DataContext;

            var selectedCollection = musicTracksViewModel.SelectedCollection;
            if (selectedCollection == null) return;

            // Read before any change, so ToggleSorting knows whether sorting was already on.
            var isSortingOn = (bool)TracksListView.GetValue(ListViewExtensions.SortListViewColumns);
            // A real playlist keeps its own track order: column sorting is switched off and any
            // custom comparer is cleared.
            if (selectedCollection.MediaList is IMusicPlaylist  && !selectedCollection.MediaList.IsAllMediaList)
            {
                if (isSortingOn)
                {
                    TracksListView.SetValue(ListViewExtensions.SortListViewColumns, false);
                }

                // Recording Playlists makes a later drill-down into another category re-apply that
                // category's comparer.
                _previousMusicCategoryTouched = musicTracksViewModel.Playlists;
                ClearSortOrder(null);
                return;
            }

            //always reset sort order when collection changes
            if(SetSortOrder(selectedCollection, musicTracksViewModel))
            {
                //we need to toggle the sorting
                ToggleSorting(isSortingOn);
            }
        }

        /// <summary>
        /// Runs on Loaded, so the filter and the initial sort are set once TracksListView has its
        /// items.
        /// </summary>
        private void OnTracksListLoaded(object sender, RoutedEventArgs e)
        {
            SetMusicFilter();

            var musicTracksViewModel = DataContext as MusicTracksViewModel;
            if (musicTracksViewModel == null) return;

            var selectedCollection = musicTracksViewModel.SelectedCollection;

            if (selectedCollection == null) return;

            // Unlike the selection-changed path, the sort is refreshed here even when the comparer
            // is unchanged.
            SetSortOrder(selectedCollection, musicTracksViewModel);

            var isSortingOn = (bool) TracksListView.GetValue(ListViewExtensions.SortListViewColumns);
            if (selectedCollection.MediaList is IMusicPlaylist && !selectedCollection.MediaList.IsAllMediaList)
            {
                // Sorting is switched off without first checking its current state.
                TracksListView.SetValue(ListViewExtensions.SortListViewColumns, false);

                _previousMusicCategoryTouched = musicTracksViewModel.Playlists;
                ClearSortOrder(null);
                return;
            }
            ToggleSorting(isSortingOn);
        }

        /// <summary>
        /// Setting the same value again raises no property change, so when sorting is already on it
        /// is set to false and then back to true to make the attached behavior sort again; when it
        /// is off, it is simply turned on.
        /// </summary>
        private void ToggleSorting(bool isSortingOn)
        {
            if(isSortingOn)
            {
                //we need to toggle the sorting which is on
                TracksListView.SetValue(ListViewExtensions.SortListViewColumns, false);
                TracksListView.SetValue(ListViewExtensions.SortListViewColumns, true);
            }

            if(!isSortingOn)
                //set the sorting for finger tip multiselect scrolling
                TracksListView.SetValue(ListViewExtensions.SortListViewColumns, true);
        }

        /// <summary>
        /// Assigns defaultSort only when exactly one of CustomSort and defaultSort is null. With
        /// null, an existing comparer is removed; if CustomSort is already null, nothing is
        /// assigned and no refresh happens.
        /// </summary>
        private void ClearSortOrder(IComparer defaultSort)
        {
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(TracksListView.ItemsSource);
            if ((collectionView.CustomSort == null && defaultSort != null)
                || (collectionView.CustomSort != null && defaultSort == null))
            {
                // DeferRefresh makes the view refresh once, when the using block ends.
                using (collectionView.DeferRefresh())
                {
                    collectionView.CustomSort = defaultSort;
                }
            }
        }

        /// <summary>
        /// Returns true if the sort comparer of the tracks view has changed
        /// </summary>
        /// <param name="selectedCollection"></param>
        /// <param name="musicTracksViewModel"></param>
        /// <returns></returns>
        private bool SetSortOrder(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> selectedCollection, IMusicTracksViewModel musicTracksViewModel)
        {
            IComparer oldComparer;
            bool changedToDefaultOrder;
            // All changes below happen under one DeferRefresh, so the view is re-sorted at most
            // once.
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(TracksListView.ItemsSource);
            using (collectionView.DeferRefresh())
            {
                oldComparer = collectionView.CustomSort;
                // The all-media list sorts by artist and forgets the last category, so the next
                // drill-down always re-applies a comparer.
                if (selectedCollection.MediaList.IsAllMediaList)
                {
                    collectionView.CustomSort = musicTracksViewModel.TrackArtistComparer;
                    _previousMusicCategoryTouched = null;
                }
                else if (selectedCollection == musicTracksViewModel.Artists)
                {
                    collectionView.CustomSort = musicTracksViewModel.TrackArtistComparer;
                }
                else if (selectedCollection == musicTracksViewModel.Albums || selectedCollection == musicTracksViewModel.Playlists)
                {
                    collectionView.CustomSort = musicTracksViewModel.TrackAlbumComparer;
                }
                else if (selectedCollection == musicTracksViewModel.Genres)
                {
                    collectionView.CustomSort = musicTracksViewModel.TrackGenreComparer;
                }
                
                //reset sort comparer if we are drilling into a lower music level or expanding list e.g. artist to albums or albums to tracks
                if (collectionView.CustomSort == null || (IsLowerLevelMusicCollection(selectedCollection) && _previousMusicCategoryTouched != selectedCollection.ParentList))
                {
                    if (selectedCollection.ParentList == musicTracksViewModel.Artists)
                    {
                        collectionView.CustomSort = musicTracksViewModel.TrackArtistComparer;
                        _previousMusicCategoryTouched = musicTracksViewModel.Artists;
                    }
                    else if (selectedCollection.ParentList == musicTracksViewModel.Albums)
                    {
                        collectionView.CustomSort = musicTracksViewModel.TrackAlbumComparer;
                        _previousMusicCategoryTouched = musicTracksViewModel.Albums;
                    }
                    else if (selectedCollection.ParentList == musicTracksViewModel.Genres)
                    {
                        collectionView.CustomSort = musicTracksViewModel.TrackGenreComparer;
                        _previousMusicCategoryTouched = musicTracksViewModel.Genres;
                    }
                }

                // Compares comparer references, so re-assigning the same comparer instance counts
                // as no change.
                changedToDefaultOrder = oldComparer != collectionView.CustomSort;
            }

            return changedToDefaultOrder;
        }

        /// <summary>
        /// True for any list that is neither a TopLevelMusicList nor the all-media list, which
        /// covers sub-lists such as one artist's tracks.
        /// </summary>
        private bool IsLowerLevelMusicCollection(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> selectedCollection)
        {
            if(!(selectedCollection.MediaList is TopLevelMusicList) && !selectedCollection.MediaList.IsAllMediaList)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Sets the music filter on the tracks view if no filter is set yet
        /// </summary>
        private void SetMusicFilter()
        {
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(TracksListView.ItemsSource);
            // Only the first call sets the filter; later Loaded events leave an existing filter in
            // place.
            if (collectionView.Filter == null)
            {
                using (collectionView.DeferRefresh())
                {
                    collectionView.Filter = FilterMusicViewModel;
                }
            }
        }

        /// <summary>
        /// Finds the list under the mouse for the base class. An adorner or an empty hit returns
        /// the cached list, which is null until one has been found. A ListBox hit is used as it is;
        /// otherwise the nearest ancestor ListView is used, then the first child ListView. If none
        /// is found, null is returned and the cache is left unchanged.
        /// </summary>
        protected override ListBox GetListBox()
        {
            // The `as` cast also gives null when the element under the mouse is not a
            // FrameworkElement.
            var directlyOverLiveShapingControl = Mouse.DirectlyOver as FrameworkElement;
            if (directlyOverLiveShapingControl is ContentAdorner || directlyOverLiveShapingControl == null)
            {
                return _rubberBandListBox;
            }

            if (directlyOverLiveShapingControl is ListBox)
            {
                _rubberBandListBox = directlyOverLiveShapingControl as ListBox;
                return _rubberBandListBox;
            }

            var ancestorOfMusicTrackControl = directlyOverLiveShapingControl.GetAncestor<ListView>();
            if (ancestorOfMusicTrackControl != null)
            {
                _rubberBandListBox = ancestorOfMusicTrackControl;
                return _rubberBandListBox;
            }

            var childOfMusicTrack = directlyOverLiveShapingControl.GetFirstChild<ListView>();
            if (childOfMusicTrack != null)
            {
                _rubberBandListBox = childOfMusicTrack;
                return _rubberBandListBox;
            }

            return null;
        }

        /// <summary>
        /// Widens an item's rectangle to the full list width, so hit tests span every column.
        /// Example: a 120-wide rect over a list with ActualWidth 600 becomes 600 wide. If no
        /// ListView is found, the rect is returned unchanged.
        /// </summary>
        protected override  Rect GetItemArea(Rect itemRect)
        {
            var listBox = GetListBox() as ListView;
            if(listBox== null) return itemRect;

            itemRect.Width = listBox.ActualWidth;
            return itemRect;
        }

        /// <summary>
        /// Runs on any visibility change, whether the checkbox is being shown or hidden, and
        /// re-enables it.
        /// </summary>
        protected virtual void OnColumnCheckboxVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //when visibility changes
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                checkBox.IsEnabled = true;
            }
        }

        private void SubscribeToEvents()
        {
            var musicTracksViewModel = (IMusicTracksViewModel)DataContext;

            // Every subscription made here is removed in UnsubscribeFromEvents when the dispatcher
            // starts shutting down.
            Dispatcher.ShutdownStarted += OnDispatcherShutDownStarted;
            musicTracksViewModel.SelectedCollectionChanged += OnSelectedCollectionChanged;
            musicTracksViewModel.DragSourceHelper.DragSourceHandler.Attached += OnDragSourceAttached;
        }

        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            UnsubscribeFromEvents();
        }

        private void UnsubscribeFromEvents()
        {
            var musicTracksViewModel = (IMusicTracksViewModel)DataContext;

            Dispatcher.ShutdownStarted -= OnDispatcherShutDownStarted;
            musicTracksViewModel.SelectedCollectionChanged -= OnSelectedCollectionChanged;
            musicTracksViewModel.DragSourceHelper.DragSourceHandler.Attached -= OnDragSourceAttached;
        }

        /// <summary>
        /// On a left double-click, previews the list's selected track by its full path. The
        /// selected item is used rather than the row under the mouse, and other senders or item
        /// types are ignored.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //if left mouse button is double clicked play the preview
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                var list = sender as CustomListViewWithContextMenu;
                if(list != null)
                {
                    var trackVm = list.SelectedItem as MusicTrackViewModel;
                    if(trackVm != null)
                        MediaSyncCommands.PreviewMediaItemsCommand.Execute(trackVm.FullPathForMediaItem);
                }
            }
        }

        #endregion
    }
}
