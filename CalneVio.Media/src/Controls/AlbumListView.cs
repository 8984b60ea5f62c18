/*
 * Coordinates selection across a list of albums, each album row hosting its own nested tracks
 * list, so that clicks and Up/Down keys behave like one continuous list. Selection state lives in
 * the view models: tracks carry IsSelected and albums carry IsListViewSelected, while
 * _selectedItem holds the anchor that shift ranges grow from. Album rows report focus through
 * SetSelectedItem, UpdateShiftSelect fills a range from the anchor to a clicked item, and
 * OnPreviewKeyDown moves focus across album boundaries while the recorded shift direction decides
 * whether a range grows, narrows or flips. The nested AlbumViewItem wraps one album or track
 * position and finds indexes and neighbours through collection views and item container
 * generators.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace CalneVio.Media.Controls
{
    /// <summary>
    /// <see cref="AlbumListView"/> handles mouse and keyboard selections for a vertically pre-sorted list of albums 
    /// and their child tracks.
    /// 
    /// Mouse events are processed via event handlers on the <see cref="TracksListView"/> and <see cref="AlbumListViewItem"/> 
    /// associated with the <see cref="AlbumListView"/>.
    /// 
    /// Kepboard events processed through overridden event handler methods in this class..
    /// </summary>
    public class AlbumListView : CustomListView, IContextMenuItemsControl
    {
        public const string AlbumItemGridName = @"AlbumItemGrid";
        public const string TrackItemGridName = @"TrackItemGrid";
        public const string MusicTracksListViewName = @"TracksListView";

        /// <summary>
        /// Name under which the AlbumViewMode attached property is registered in the static
        /// constructor.
        /// </summary>
        private const string AlbumViewModePropertyName = @"AlbumViewMode";

        /// <summary>
        /// Anchor of the current selection. Clicks and non-shift keyboard moves set it, and it
        /// stays unchanged while Shift is held. A shift range that reaches an album row replaces it
        /// with that album row. It is null until the first selection.
        /// </summary>
        private AlbumViewItem _selectedItem;
        /// <summary>
        /// Direction of the shift-extended keyboard range in progress. Releasing either Shift key
        /// resets it to None, the next shifted crossing records its direction, and moving past the
        /// anchor the other way flips it.
        /// </summary>
        private KeyboardNavDirection _additiveKeyboardSelectDirection;

        /// <summary>
        /// Attached mode property; SetSelectedItem and album-row selection act only when it is
        /// Flattened.
        /// </summary>
        public static readonly DependencyProperty AlbumViewModeProperty;

        /// <summary>
        /// Standard attached-property accessors that read or write the value on the given
        /// AlbumListView instance.
        /// </summary>
        public static AlbumViewMode GetAlbumViewMode(AlbumListView target)
        {
            return (AlbumViewMode)target.GetValue(AlbumViewModeProperty);
        }

        public static void SetAlbumViewMode(AlbumListView target, AlbumViewMode value)
        {
            target.SetValue(AlbumViewModeProperty, value);
        }

        /// <summary>
        /// Read from this instance each time CanSelectAlbums or SetSelectedItem runs, so a mode
        /// change applies to the next click.
        /// </summary>
        internal AlbumViewMode CurrentAlbumViewMode
        {
            get
            {
                return AlbumListView.GetAlbumViewMode(this);
            }
        }

        static AlbumListView()
        {
            // Registered without metadata, so the value is the enum's default until it is set.
            AlbumViewModeProperty = DependencyProperty.RegisterAttached(AlbumListView.AlbumViewModePropertyName, typeof(AlbumViewMode), typeof(AlbumListView));
            // Overriding the default style key makes WPF look up a theme style keyed to
            // AlbumListView rather than one keyed to the base list type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlbumListView), new FrameworkPropertyMetadata(typeof(AlbumListView)));
        }

        /// <summary>
        /// Each album row is wrapped in an AlbumListViewItem, whose mouse and focus handlers call
        /// back into CanSelectAlbums and SetSelectedItem.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AlbumListViewItem();
        }

        /// <summary>
        /// Selects every item between the anchor and the clicked container while Shift is held.
        /// IsItemAbove and IsItemBelow order the two ends, so start is always the upper one. If
        /// either end is an album row, the range is walked album by album, marking album rows.
        /// Otherwise it is walked track by track, and albums in between have all their tracks
        /// selected. Without Ctrl, existing selections are cleared first; with Ctrl, the range is
        /// added to them.
        /// </summary>
        internal void UpdateShiftSelect(ListBoxItem listItem)
        {
            // Without Shift, or before any anchor exists, there is no range to fill.
            if (!KeyboardUtils.IsShiftDown || _selectedItem == null)
            {
                return;
            }

            // If the clicked item is neither above nor below the anchor, both ends stay on the
            // anchor and only it gets selected.
            AlbumViewItem start = _selectedItem;
            AlbumViewItem finish = _selectedItem;

            // determine previously selected item priority over item clicked on, thereby updating the shift selection loop and order
            AlbumViewItem clickedItem = AlbumViewItem.GetTrackItemFromEventSource(listItem, this);

            if (clickedItem.IsTrackItem)
            {
                // IsItemAbove on the anchor is true when the clicked item lies above it, so the
                // clicked item becomes the start and the anchor the finish.
                if (_selectedItem.IsItemAbove(clickedItem))
                {
                    start = clickedItem;
                    finish = _selectedItem;
                }

                if (_selectedItem.IsItemBelow(clickedItem))
                {
                    start = _selectedItem;
                    finish = clickedItem;
                }
            }
            else
            {
                if (_selectedItem.IsItemAbove(clickedItem))
                {
                    start = clickedItem;
                    finish = _selectedItem;
                }

                if (_selectedItem.IsItemBelow(clickedItem))
                {
                    start = _selectedItem;
                    finish = clickedItem;
                }
            }

            bool albumsOnly = false;
            // A range touching an album row selects album rows only, so one shift range never
            // mixes tracks and albums.
            if (start.IsAlbumItem || finish.IsAlbumItem)
            {
                albumsOnly = true;
                if (_selectedItem.IsTrackItem)
                {
                    // The anchor becomes its album row with no track container. Later ranges from
                    // it are then album-only too, and IsItemAbove compares only album positions.
                    _selectedItem = new AlbumViewItem(this, _selectedItem.AlbumListItem, _selectedItem.TracksListView, null);
                }
            }

            // if the control key is not down, remove any existing selections
            if (!KeyboardUtils.IsCtrlDown)
            {
                UnselectAllItems();
            }

            // The walk runs from start until finish is reached, or until a step past the last
            // album returns null.
            AlbumViewItem initStartItem = start;
            AlbumViewItem currItem = initStartItem;
            while (currItem != null)
            {
                // Album-only walk: each album from start through finish gets its list-view flag.
                // GetNextAlbumItem returns album-level wrappers, so the loop stays in this branch.
                if (albumsOnly)
                {
                    currItem.AlbumViewModel.IsListViewSelected = true;
                    if (currItem.AlbumViewModel.Equals(finish.AlbumViewModel))
                    {
                        return;
                    }
                    currItem = currItem.GetNextAlbumItem();
                    continue;
                }

                // True when the next album is the finish album; the walk must then enter that
                // album at its first track instead of selecting all its tracks.
                bool isNextAlbumMinusFinish = currItem.AlbumIndex == (finish.AlbumIndex - 1);

                if (currItem.IsAlbumItem)
                {
                    // An album reached in the middle of the range has every track in it selected
                    // at once.
                    foreach (MusicTrackViewModel track in currItem.AlbumViewModel.FlattenedLeafItemVMs)
                    {
                        track.IsSelected = true;
                    }

                    currItem = isNextAlbumMinusFinish ? finish.GetFirstTrackInAlbum(finish.AlbumIndex) : currItem.GetNextAlbumItem();
                }
                else
                {
                    // only select track items, album items are selected by way of their own selection containers 
                    currItem.TrackViewModel.IsSelected = true; 

                    if (currItem.TrackViewModel.Equals(finish.TrackViewModel))
                    {
                        return;
                    }
                        
                    // Trace with start at track 2 of album 0 (last index 3) and finish at track 1
                    // of album 3. Track 2 is not the last, so track 3 follows. At the last start
                    // track, album 1 is not just before finish, so album 1 and then album 2 have
                    // all their tracks selected. Album 3 follows album 2, so its first track is
                    // entered, isFinishAlbum steps to track 1, and the equality check ends the
                    // loop.
                    bool isStartAlbum = currItem.AlbumIndex == start.AlbumIndex;
                    bool isFinishAlbum = currItem.AlbumIndex == finish.AlbumIndex;
                    bool isNextStartTrack = isStartAlbum && (currItem.TrackIndex != start.LastTrackIndexForAlbum);
                    bool isNextExistingAlbumMinusFinishOnStart = isStartAlbum && !isNextStartTrack && isNextAlbumMinusFinish;

                    currItem = (isNextStartTrack || isFinishAlbum) ? currItem.GetNextAlbumViewItem() :
                        isNextExistingAlbumMinusFinishOnStart ? finish.GetFirstTrackInAlbum(finish.AlbumIndex) :
                        currItem.GetNextAlbumItem();
                }
            }
        }

        #region Mouse-based selection handling

        /// <summary>
        /// Returns the source when it is a list item, otherwise its nearest CustomListViewItem
        /// ancestor, which may be a track row inside an album row. The caller treats null as no
        /// container.
        /// </summary>
        private CustomListViewItem GetOriginalSourceAsListViewItem(object originalSource)
        {
            if (originalSource is CustomListViewItem)
            {
                return originalSource as CustomListViewItem;
            }

            return (CustomListViewItem)((DependencyObject)originalSource).GetAncestor(typeof(CustomListViewItem));
        }

        /// <summary>
        /// Clears selection state while skipping excludedItem, an album or track view model. Track
        /// flags are cleared only in albums that are neither excluded nor list-view selected, and
        /// then each album's IsListViewSelected is cleared. Every entry in Items must be a
        /// MediaListItemViewModel of music tracks, or the cast fails.
        /// </summary>
        internal void UnselectAllItems(ViewModelBase excludedItem)
        {
            foreach (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> albumItem in Items)
            {
                if (!albumItem.Equals(excludedItem) && !albumItem.IsListViewSelected)
                {
                    foreach (MusicTrackViewModel musicTrackViewModel in albumItem.FlattenedLeafItemVMs)
                    {
                        if (!musicTrackViewModel.Equals(excludedItem))
                        {
                            musicTrackViewModel.IsSelected = false;
                        }
                    }
                }

                albumItem.IsListViewSelected = false;
            }
        }

        /// <summary>
        /// Overload that excludes nothing.
        /// </summary>
        internal void UnselectAllItems()
        {
            UnselectAllItems(null);
        }

        #endregion

        #region Keyboard-based selection handling

        /// <summary>
        /// Releasing either Shift key ends the shift-extended keyboard range, so the next shifted
        /// crossing records a fresh direction.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                _additiveKeyboardSelectDirection = KeyboardNavDirection.None;
            }

            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// Acts on Up and Down only when focus leaves the first or last track of an album; moves
        /// inside one tracks list are not handled here. A crossing skips albums that yield no track
        /// container. After a successful crossing, SetTrackSelectionOnKeyboardNav marks the event
        /// handled and adjusts the selection.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Base handling runs first; if it already handled the key, no cross-album move is
            // attempted.
            base.OnPreviewKeyDown(e);

            if(e.Handled)
            {
                return;
            }

            if(!e.Key.Equals(Key.Up) && !e.Key.Equals(Key.Down))
            {
                return;
            }

            // Focus must be on a track row inside a tracks list inside an album row; any other
            // focus leaves the key alone.
            AlbumViewItem itemLosingFocus = AlbumViewItem.GetTrackItemFromEventSource((DependencyObject) e.OriginalSource, this);
            if(itemLosingFocus.TrackListItem == null || itemLosingFocus.TracksListView == null || itemLosingFocus.AlbumListItem == null)
            {
                return;
            }

            // Leaving the anchor clears every other selection, skipping only the anchor's track or
            // album view model.
            if (itemLosingFocus.Equals(_selectedItem))
            {
                ViewModelBase selectedItemModel = _selectedItem.IsTrackItem ? _selectedItem.TrackViewModel : (ViewModelBase) _selectedItem.AlbumViewModel;
                UnselectAllItems(selectedItemModel);
            }

            bool shiftDown = KeyboardUtils.IsShiftDown;
            
            // The Try call comes last in the && chain, so focus moves only for Up on the focused
            // first track of a non-first album. Example: on track 0 of album 2, Up focuses the
            // last track of album 1, or of album 0 if album 1 yields no track container.
            bool moveToPreviousAlbumOnKeyUp = itemLosingFocus.TrackIndex == 0 && itemLosingFocus.TrackListItem.IsKeyboardFocused 
                && e.Key.Equals(Key.Up) && itemLosingFocus.AlbumIndex > 0 && TryMoveTrackFocusToPreviousAlbum(itemLosingFocus, shiftDown);

            if (moveToPreviousAlbumOnKeyUp)
            {
                SetTrackSelectionOnKeyboardNav(e, itemLosingFocus, shiftDown, KeyboardNavDirection.Up);
                return;    
            }

            // Mirror of the Up case: Down on the focused last track of any album except the final
            // one moves focus to the first track of the next album that yields a track container.
            bool moveToNextAlbumOnKeyDown = itemLosingFocus.TrackListItem.IsKeyboardFocused 
                && itemLosingFocus.TrackIndex == itemLosingFocus.LastTrackIndexForAlbum 
                && e.Key.Equals(Key.Down) && itemLosingFocus.AlbumIndex < Items.Count - 1 && TryMoveTrackFocusToNextAlbum(itemLosingFocus, shiftDown);
            
            if (moveToNextAlbumOnKeyDown)
            {
                SetTrackSelectionOnKeyboardNav(e, itemLosingFocus, shiftDown, KeyboardNavDirection.Down);
            }
        }

        /// <summary>
        /// Runs after focus has crossed an album boundary. Without Shift, the track just left is
        /// deselected and its tracks list's SelectedIndex is cleared, which leaves a single
        /// selection in the new album. With Shift, moving back toward the anchor deselects the
        /// track just left (narrowing), and moving past the anchor the other way flips the recorded
        /// direction. Otherwise the range simply grows.
        /// </summary>
        private void SetTrackSelectionOnKeyboardNav(KeyEventArgs e, AlbumViewItem itemLosingFocus, bool isShiftDown, KeyboardNavDirection navDirection)
        {
            // A direction of None is not a movement and is rejected.
            Validate.AssertIsFalse<ArgumentException>(navDirection == KeyboardNavDirection.None);

            // A handled PreviewKeyDown stops the paired KeyDown, so the nested tracks list does
            // not also act on the key.
            e.Handled = true;
            // Only a None direction, which follows a Shift release, takes the new direction; an
            // existing one is kept.
            _additiveKeyboardSelectDirection = (_additiveKeyboardSelectDirection == KeyboardNavDirection.None) 
                ? navDirection : _additiveKeyboardSelectDirection;

            // non-shift case, always deselect
            if (!isShiftDown)
            {
                itemLosingFocus.TrackListItem.IsSelected = false;
                itemLosingFocus.TracksListView.SelectedIndex = -1;
                return;
            }

            // shift down case
            if (IsNarrowingShiftSelectRange(navDirection, itemLosingFocus))
            {
                itemLosingFocus.TrackListItem.IsSelected = false;
                return;
            }

            if (IsFlippingShiftSelectDirection(navDirection, itemLosingFocus))
            {
                _additiveKeyboardSelectDirection = navDirection;
            }
        }
        
        // flipping = changing direction to the opposite direction
        private bool IsFlippingShiftSelectDirection(KeyboardNavDirection navDirection, AlbumViewItem itemLosingFocus)
        {
            // Both checks compare the item just left with the anchor, which must already be set.
            // The anchor's IsItemAbove is true when that item lies above it.
            Validate.AssertIsFalse<ArgumentException>(navDirection == KeyboardNavDirection.None);

            // ex1: current direction = down, nav direction = up, newsel MUST be above anchor
            // ex2: current direction = up, nav direction = down, newsel MUST be below anchor

            if (_additiveKeyboardSelectDirection == KeyboardNavDirection.Down && navDirection == KeyboardNavDirection.Up 
                && _selectedItem.IsItemAbove(itemLosingFocus))
            {
                return true;
            }

            if (_additiveKeyboardSelectDirection == KeyboardNavDirection.Up && navDirection == KeyboardNavDirection.Down 
                && _selectedItem.IsItemBelow(itemLosingFocus))
            {
                return true;
            }

            return false;
        }

        // narrowing = changing direction toward the anchored selection
        private bool IsNarrowingShiftSelectRange(KeyboardNavDirection navDirection, AlbumViewItem itemLosingFocus)
        {
            // Example: with the range grown Down and the item just left below the anchor, moving
            // Up shrinks the range, so the caller deselects that item.
            Validate.AssertIsFalse<ArgumentException>(navDirection == KeyboardNavDirection.None);

            // ex1: current direction = down, nav direction = up, newsel MUST be below anchor
            // ex2: current direction = up, nav direction = down, newsel MUST be above anchor

            if (_additiveKeyboardSelectDirection == KeyboardNavDirection.Down && navDirection == KeyboardNavDirection.Up 
                && _selectedItem.IsItemBelow(itemLosingFocus))
            {
                return true;
            }

            if (_additiveKeyboardSelectDirection == KeyboardNavDirection.Up && navDirection == KeyboardNavDirection.Down 
                && _selectedItem.IsItemAbove(itemLosingFocus))
            {
                return true;
            }

            return false;
        }

        #endregion
        
        /// <summary>
        /// Tracks may be selected unless the anchor is an album row and Ctrl is held, so a Ctrl
        /// selection cannot add tracks to albums.
        /// </summary>
        internal bool CanSelectTracks
        {
            get
            {
                return _selectedItem == null || _selectedItem.IsTrackItem || (_selectedItem.IsAlbumItem && !KeyboardUtils.IsCtrlDown);
            }
        }

        /// <summary>
        /// Album rows are selectable only in Flattened mode and never while Shift is held. Beyond
        /// that, Ctrl additions are allowed only onto an album anchor, mirroring CanSelectTracks.
        /// </summary>
        internal bool CanSelectAlbums
        {
            get
            {
                if(CurrentAlbumViewMode != AlbumViewMode.Flattened || KeyboardUtils.IsShiftDown)
                {
                    return false;
                }
                return _selectedItem == null || _selectedItem.IsAlbumItem || (_selectedItem.IsTrackItem && !KeyboardUtils.IsCtrlDown);
            }
        }
        
        /// <summary>
        /// AlbumListViewItem calls this on focus. A plain click on an unselected row makes that row
        /// the only selection. Ctrl clicks, and plain clicks on already selected rows, only move
        /// the anchor. Shift clicks leave the anchor alone, so UpdateShiftSelect can range from it.
        /// </summary>
        internal void SetSelectedItem(RoutedEventArgs e)
        {
            if (CurrentAlbumViewMode != AlbumViewMode.Flattened)
            {
                return;
            }

            CustomListViewItem container = GetOriginalSourceAsListViewItem(e.OriginalSource);
            if (container == null)
            {
                return;
            }
            
            AlbumViewItem clickedItem = AlbumViewItem.GetTrackItemFromEventSource(container, this);

            if (!KeyboardUtils.IsShiftOrCtrlDown && !container.IsSelected)
            {
                // Each tracks list keeps its own SelectedIndex, so the old list is reset when the
                // selection moves into a different album.
                if (_selectedItem != null && !_selectedItem.TracksListView.Equals(clickedItem.TracksListView))
                {
                    _selectedItem.TracksListView.SelectedIndex = -1;
                }
                SetSingleSelectedItem(clickedItem);
                // Clears everything else, skipping the clicked track or album view model.
                UnselectAllItems(clickedItem.ItemViewModel);
            }

            // selected item does not change during shift select
            if (!KeyboardUtils.IsShiftDown)
            {
                _selectedItem = clickedItem;
            }
        }

        /// <summary>
        /// Only track rows are selected, focused and anchored here; album rows get selection
        /// through their own container. In both cases the wrapper becomes the new anchor.
        /// </summary>
        private void SetSingleSelectedItem(AlbumViewItem selectedItem)
        {
            if (selectedItem.IsTrackItem)
            {
                selectedItem.Select();
                selectedItem.Focus();
                selectedItem.SetAsAnchorItem();
            }

            _selectedItem = selectedItem;
        }

        /// <summary>
        /// Walks forward album by album until one yields a track container to focus. From a last
        /// track, GetNextAlbumViewItem gives the next album's first track, or that album's row when
        /// its tracks list is empty. The recursion stops once the last album has been tried.
        /// </summary>
        private bool TryMoveTrackFocusToNextAlbum(AlbumViewItem currentAlbumViewItem, bool isShiftDown)
        {
            AlbumViewItem nextAlbumViewItem = currentAlbumViewItem.GetNextAlbumViewItem();
            
            // default case where descendant track resides in next album
            if (TryMoveFocusToTrackInAlbum(nextAlbumViewItem, isShiftDown))
            {
                return true;
            }

            // borderline case where next album contains no tracks, discover first non-empty trackslistview search
            return nextAlbumViewItem.AlbumIndex < Items.Count - 1 && TryMoveTrackFocusToNextAlbum(nextAlbumViewItem, isShiftDown);
        }

        /// <summary>
        /// Backward counterpart: tries the last track of each preceding album until a container is
        /// found or album 0 has been tried.
        /// </summary>
        private bool TryMoveTrackFocusToPreviousAlbum(AlbumViewItem currentAlbumViewItem, bool isShiftDown)
        {
            AlbumViewItem previousAlbumItem = currentAlbumViewItem.GetPreviousAlbumViewItem();

            if (TryMoveFocusToTrackInAlbum(previousAlbumItem, isShiftDown))
            {
                return true;
            }

            return previousAlbumItem.AlbumIndex > 0 && TryMoveTrackFocusToPreviousAlbum(previousAlbumItem, isShiftDown);
        }

        /// <summary>
        /// Returns false, with no side effects, when the item has no track container. The
        /// tracks-list anchor is reset only when entering a list other than the anchor's.
        /// </summary>
        private bool TryMoveFocusToTrackInAlbum(AlbumViewItem nextItem, bool isShiftDown)
        {
            if (nextItem.TrackListItem != null)
            {
                if (_selectedItem == null || !nextItem.TracksListView.Equals(_selectedItem.TracksListView))
                {
                    nextItem.SetAsAnchorItem();
                }

                SelectAndFocusTrackListItem(nextItem, isShiftDown);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The container is always selected and focused. Only without Shift does it also become the
        /// tracks list's SelectedItem and the new anchor, so a shifted crossing extends the
        /// selection rather than replacing it.
        /// </summary>
        private void SelectAndFocusTrackListItem(AlbumViewItem item, bool isShiftDown)
        {
            item.TrackListItem.IsSelected = true;
            item.TrackListItem.Focus();

            if (!isShiftDown)
            {
                item.TracksListView.SelectedItem = item.TrackViewModel;
                SetSingleSelectedItem(item);
            }
        }

        /// <summary>
        /// Snapshot of one position in the nested lists: either an album row alone, or a track row
        /// inside it. It holds the containers, view models and collection views needed to find
        /// indexes and neighbours. Wrappers are built on demand and compare equal by album and
        /// track view models.
        /// </summary>
        private class AlbumViewItem
        {
            private AlbumListView AlbumListView { get; set; }
            /// <summary>
            /// Collection views give indexes in view order; AlbumIndex and TrackIndex use them.
            /// </summary>
            private ListCollectionView AlbumListCollectionView { get; set; }

            internal AlbumListViewItem AlbumListItem { get; private set; }
            internal MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> AlbumViewModel { get; private set; }

            internal AlbumTracksListView TracksListView { get; private set; }
            private ListCollectionView TrackListCollectionView { get; set; }

            internal AlbumTracksListViewItem TrackListItem { get; private set; }
            internal MusicTrackViewModel TrackViewModel { get; private set; }

            internal int TrackCount
            {
                get
                {
                    // Requires TracksListView. An empty tracks list gives 0, which makes
                    // LastTrackIndexForAlbum -1.
                    return TracksListView.Items.Count;
                }
            }

            internal int LastTrackIndexForAlbum
            {
                get
                {
                    return TrackCount - 1;
                }
            }

            internal int LastAlbumIndex
            {
                get
                {
                    return AlbumListView.Items.Count - 1;
                }
            }

            /// <summary>
            /// The track view model for a track position, otherwise the album's; passed to
            /// UnselectAllItems as the item to skip.
            /// </summary>
            internal ViewModelBase ItemViewModel
            {
                get
                {
                    return TrackViewModel ?? (ViewModelBase)AlbumViewModel;
                }
            } 

            /// <summary>
            /// Album-only wrapper with no containers, used when stepping album by album, where only
            /// view-model indexes are read.
            /// </summary>
            internal AlbumViewItem(AlbumListView albumListView, ListCollectionView albumListCollectionView, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> albumViewModel)
            {
                Initialize(albumListView, albumListCollectionView, null, null, null, null, albumViewModel, null);
            }

            /// <summary>
            /// Takes the collection views from the default view of each ItemsSource; the track view
            /// is null when there is no tracks list.
            /// </summary>
            internal AlbumViewItem(AlbumListView albumListView, AlbumListViewItem albumListItem, AlbumTracksListView tracksListView, AlbumTracksListViewItem trackListItem)
                : this(albumListView, (ListCollectionView)CollectionViewSource.GetDefaultView(albumListView.ItemsSource), albumListItem, tracksListView,
                (tracksListView != null) ? (ListCollectionView)CollectionViewSource.GetDefaultView(tracksListView.ItemsSource) : null, trackListItem)
            { 
            }

            /// <summary>
            /// View models are read from the containers' DataContext, so a missing container leaves
            /// the matching view model null.
            /// </summary>
            internal AlbumViewItem(AlbumListView albumListView, ListCollectionView albumListCollectionView, AlbumListViewItem albumItem, AlbumTracksListView tracksListView, ListCollectionView trackListCollectionView, AlbumTracksListViewItem trackItem)
            {
                MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> album = (albumItem != null) ? (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>)albumItem.DataContext : null;
                MusicTrackViewModel track = (trackItem != null) ? (MusicTrackViewModel)trackItem.DataContext : null;

                Initialize(albumListView, albumListCollectionView, albumItem, tracksListView, trackListCollectionView, trackItem, album, track);
            }

            private void Initialize(AlbumListView albumListView, ListCollectionView albumListCollectionView, AlbumListViewItem albumItem, AlbumTracksListView tracksListView, ListCollectionView trackListCollectionView, AlbumTracksListViewItem trackItem, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> albumViewModel, MusicTrackViewModel trackViewModel)
            {
                AlbumListView = albumListView;
                AlbumListCollectionView = albumListCollectionView;
                AlbumListItem = albumItem;
                AlbumViewModel = albumViewModel;
                TracksListView = tracksListView;
                TrackListCollectionView = trackListCollectionView;
                TrackListItem = trackItem;
                TrackViewModel = trackViewModel;
            }

            internal void Select()
            {
                if (IsTrackItem)
                {
                    TrackViewModel.IsSelected = true;
                }
                else
                {
                    AlbumViewModel.IsListViewSelected = true;
                }
            }

            internal void Focus()
            {
                if (IsTrackItem)
                {
                    TrackListItem.Focus();
                }
                else
                {
                    AlbumListItem.Focus();
                }
            }

            /// <summary>
            /// Sets the anchor of the nested tracks list's own shift selection. An album-only
            /// wrapper has no track to anchor and throws.
            /// </summary>
            internal void SetAsAnchorItem()
            {
                if (TracksListView == null || TrackListItem == null)
                {
                    throw new InvalidOperationException(@"Cannot set anchor item for non-track");
                }

                TracksListView.SetAnchorItem(TrackListItem);
            }

            internal bool IsAlbumItem
            {
                get
                {
                    // A position is an album item exactly when it has neither a track view model
                    // nor a track container; IsTrackItem is the complement.
                    return TrackViewModel == null && TrackListItem == null;
                }
            }

            internal bool IsTrackItem
            {
                get
                {
                    return TrackViewModel != null || TrackListItem != null;
                }
            }

            internal int AlbumIndex
            {
                get
                {
                    // Position of the album view model in the album collection view's order,
                    // compared with LastAlbumIndex and used to fetch neighbours.
                    return AlbumListCollectionView.IndexOf(AlbumViewModel);
                }
            }
            
            internal int TrackIndex
            {
                get
                {
                    return TrackListCollectionView.IndexOf(TrackViewModel);
                }
            }

            /// <summary>
            /// Resolves an event source to a position: the nearest list item, the album row
            /// containing it, and the track row when the nearest item is not itself an album row.
            /// The tracks list is found by name under the album row.
            /// </summary>
            internal static AlbumViewItem GetTrackItemFromEventSource(DependencyObject trackOrDescendent, AlbumListView albumListView)
            {
                ListCollectionView albumListCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(albumListView.ItemsSource);
                var listViewItem = (trackOrDescendent as CustomListViewItem) ?? trackOrDescendent.GetAncestor(typeof(CustomListViewItem)) as CustomListViewItem;
                var albumListViewItem = (listViewItem as AlbumListViewItem) ?? trackOrDescendent.GetAncestor(typeof(AlbumListViewItem)) as AlbumListViewItem;
                var albumTracksListViewItem = (listViewItem is AlbumListViewItem) ? null : listViewItem as AlbumTracksListViewItem;

                AlbumTracksListView albumTracksListView = (albumListViewItem).GetChild<AlbumTracksListView>(MusicTracksListViewName);
                ListCollectionView trackListViewCollectionView = (albumTracksListView == null) ? null : (ListCollectionView)CollectionViewSource.GetDefaultView(albumTracksListView.ItemsSource);

                return new AlbumViewItem(albumListView, albumListCollectionView, albumListViewItem, albumTracksListView, trackListViewCollectionView, albumTracksListViewItem);
            }

            /// <summary>
            /// Steps one track back across album boundaries. It returns null at the very first
            /// track, the previous track within this album, or else the last track of the previous
            /// album.
            /// </summary>
            internal AlbumViewItem GetPreviousAlbumViewItem()
            {
                if (TrackIndex == 0 && AlbumIndex == 0)
                {
                    return null;
                }

                if (TrackIndex > 0)
                {
                    return GetTrackByIndex(AlbumListItem, TracksListView, TrackIndex - 1);
                }

                return GetLastTrackInAlbum(AlbumIndex - 1);
            }

            /// <summary>
            /// Forward counterpart. Example: track 3 of a four-track album (last index 3) gives the
            /// next album's first track, or null when this is the last album.
            /// </summary>
            internal AlbumViewItem GetNextAlbumViewItem()
            {
                if (TrackIndex == LastTrackIndexForAlbum && AlbumIndex == LastAlbumIndex)
                {
                    return null;
                }

                if (TrackIndex == LastTrackIndexForAlbum)
                {
                    return GetFirstTrackInAlbum(AlbumIndex + 1);
                }

                return GetTrackByIndex(AlbumListItem, TracksListView, TrackIndex + 1);
            }

            /// <summary>
            /// Get album that follows (following in list) by one, not with restricted to the same parent, directory
            /// or otherwise
            /// </summary>
            /// <returns>Following album, if one exists</returns>
            internal AlbumViewItem GetNextAlbumItem()
            {
                if(AlbumIndex == LastAlbumIndex)
                {
                    return null;
                }

                // Uses the view model at the next view index and no containers, so the result has
                // album indexes but no container positions.
                var albumViewModel =
                    (MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>) AlbumListCollectionView.GetItemAt(AlbumIndex + 1);

                return new AlbumViewItem(this.AlbumListView, AlbumListCollectionView, albumViewModel);
            }

            /// <summary>
            /// Finds the album row by index and its tracks list by name, then asks for the last
            /// index. An empty list makes GetTrackByIndex return the album row.
            /// </summary>
            internal AlbumViewItem GetLastTrackInAlbum(int albumIndex)
            {
                AlbumTracksListView tracksListView;
                AlbumListViewItem trackListItem = GetTrackListByAlbumIndex(AlbumListView, albumIndex, out tracksListView);
                return GetTrackByIndex(trackListItem, tracksListView, tracksListView.Items.Count - 1);
            }

            /// <summary>
            /// Same lookup with index 0.
            /// </summary>
            internal AlbumViewItem GetFirstTrackInAlbum(int albumIndex)
            {
                AlbumTracksListView tracksListView;
                AlbumListViewItem trackListItem = GetTrackListByAlbumIndex(AlbumListView, albumIndex, out tracksListView);
                return GetTrackByIndex(trackListItem, tracksListView, 0);
            }

            /// <summary>
            /// True when the given item lies above this one: it is in an earlier album container,
            /// or it is an earlier track in the same tracks list. Tracks in different lists are
            /// ordered by album alone.
            /// </summary>
            internal bool IsItemAbove(AlbumViewItem item)
            {
                return AlbumListView.ItemContainerGenerator.IndexFromContainer(this.AlbumListItem) > AlbumListView.ItemContainerGenerator.IndexFromContainer(item.AlbumListItem) ||
                    (IsTrackItem && item.IsTrackItem && TracksListView.Equals(item.TracksListView) && TracksListView.ItemContainerGenerator.IndexFromContainer(this.TrackListItem) > TracksListView.ItemContainerGenerator.IndexFromContainer(item.TrackListItem));
            }

            /// <summary>
            /// True when the given item lies below this one, using the same two comparisons
            /// reversed.
            /// </summary>
            internal bool IsItemBelow(AlbumViewItem item)
            {
                return AlbumListView.ItemContainerGenerator.IndexFromContainer(this.AlbumListItem) < AlbumListView.ItemContainerGenerator.IndexFromContainer(item.AlbumListItem) ||
                    (IsTrackItem && item.IsTrackItem && TracksListView.Equals(item.TracksListView) && TracksListView.ItemContainerGenerator.IndexFromContainer(this.TrackListItem) < TracksListView.ItemContainerGenerator.IndexFromContainer(item.TrackListItem));
            }

            /// <summary>
            /// Builds a track wrapper for trackIndex in the given album's tracks list, reading the
            /// container from that list's generator.
            /// </summary>
            internal AlbumViewItem GetTrackByIndex(AlbumListViewItem albumItem, AlbumTracksListView tracksListView, int trackIndex)
            {
                // The range check applies only when the tracks list has items; an empty tracks
                // list falls through to the album item below.
                if (tracksListView.Items.Count > 0)
                {
                    Validate.ParamWithinRange(trackIndex, 0, tracksListView.Items.Count - 1, "trackIndex");

                    var trackListItem = (AlbumTracksListViewItem)tracksListView.ItemContainerGenerator.ContainerFromIndex(trackIndex);
                    ListCollectionView trackListCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(tracksListView.ItemsSource);

                    return new AlbumViewItem(this.AlbumListView, AlbumListCollectionView, albumItem, tracksListView, trackListCollectionView, trackListItem);
                }

                // since the tracks list view does not have any track items, add the album item to the selection items list
                return new AlbumViewItem(this.AlbumListView, albumItem, tracksListView, null);
            }

            /// <summary>
            /// albumIndex comes from the collection view and is used directly as the container
            /// index.
            /// </summary>
            private static AlbumListViewItem GetTrackListByAlbumIndex(AlbumListView albumListView, int albumIndex, out AlbumTracksListView tracksListView)
            {
                var albumListItem = (AlbumListViewItem)albumListView.ItemContainerGenerator.ContainerFromIndex(albumIndex);
                tracksListView = GetTracksListViewFromParent(albumListItem);
                return albumListItem;
            }

            private static AlbumTracksListView GetTracksListViewFromParent(DependencyObject parent)
            {
                AlbumTracksListView albumTracksListView = null;
                if (parent != null)
                {
                    // Finds the child tracks list by MusicTracksListViewName; a null parent yields
                    // null.
                    albumTracksListView = parent.GetChild<AlbumTracksListView>(MusicTracksListViewName);
                }
                return albumTracksListView;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != typeof(AlbumViewItem)) return false;
                return Equals((AlbumViewItem)obj);
            }

            public bool Equals(AlbumViewItem other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                // Equality uses only the two view models, so wrappers built for the same track
                // from different containers or constructors compare equal.
                return Equals(other.AlbumViewModel, AlbumViewModel) && Equals(other.TrackViewModel, TrackViewModel);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Hashes the same two view models that Equals compares, so equal wrappers hash
                    // alike. Multiplying by 397 spreads the album part, and unchecked lets the
                    // product overflow.
                    return ((AlbumViewModel != null ? AlbumViewModel.GetHashCode() : 0) * 397) ^ (TrackViewModel != null ? TrackViewModel.GetHashCode() : 0);
                }
            }
        }
                
        /// <summary>
        /// Up and Down record which way a shift-extended keyboard range grew; None is set when
        /// Shift is released.
        /// </summary>
        private enum KeyboardNavDirection
        { 
            Up, Down, None
        }
    }
}
