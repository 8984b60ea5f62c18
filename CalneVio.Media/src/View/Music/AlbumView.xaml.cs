/*
 * Code-behind for a music album list whose rows hold per-album track lists. It wires the view
 * model's drag support. When the list loads, it installs a filter and sort on the album view, and
 * it sorts each nested track list. It also adapts keyboard, mouse and selection behaviour from the
 * rubber-band base. Selection is mirrored into view-model flags: IsListViewSelected on album items
 * and IsSelected on tracks. Subscriptions made in the constructor are removed when the dispatcher
 * shuts down.
 */
using CalneVio.Common.Extensions;
using CalneVio.Media.Commands;
using CalneVio.Media.Controls;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media;
using Torrora.Media.Music;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CalneVio.Media.View.Music
{
    public partial class AlbumView
    {
        protected const string FiltersProperty = "Filters";
        /// <summary>
        /// Guards the custom sort and sort adorner so they are applied on the first Loaded only,
        /// even if the list raises Loaded again.
        /// </summary>
        private bool _albumSortAdornerSet;

        public AlbumView(CalneVio.Media.ViewModel.Music.MusicTracksViewModel viewModel)
        {
            DataContext = viewModel;
            // Needs DataContext already set, because it reads the view model.
            InitializeDragAndDrop();
            InitializeComponent();
            // Must follow InitializeDragAndDrop, which creates the DragSourceHandler whose
            // Attached event is subscribed here.
            SubscribeToEvents();

            if (MusicTracksViewModel.TargetListViewModel.IsDesktopNode)
            {
                // Must run after InitializeComponent, which creates the column. A fixed width of 0
                // hides the sync status column for desktop nodes.
                this.gridViewColumnSyncStatus.FixedWidth = 0;
            }
        }

        private MusicTracksViewModel MusicTracksViewModel
        {
            get { return (MusicTracksViewModel)DataContext; }
        }

        private void OnHeaderClicked(object sender, RoutedEventArgs e)
        {
            var headerClicked = (GridViewColumnHeader)sender;
            AlbumsListView.DoSortByColumn(headerClicked);
        }

        private void OnHeaderClickIgnored(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops this header click from routing any further.
            e.Handled = true;
        }

        private void InitializeDragAndDrop()
        {
            var viewModel = (MusicTracksViewModel)DataContext;
            // Passes the method, not its current value, so drag eligibility is evaluated at each
            // drag.
            viewModel.DragSourceHelper.IsDragEnabled = GetIsDragEnabled;
            viewModel.DragSourceHelper.CreateDragSourceHandler();
        }

        private void OnAlbumsListLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded, but SetMusicFilter keeps an already installed filter.
            SetMusicFilter();

            if (!_albumSortAdornerSet)
            {
                SetCustomSort();
                SetSortAdorner(sender);
                _albumSortAdornerSet = true;
            }
        }

        private void TracksListView_OnLoaded(object sender, RoutedEventArgs e)
        {
            AlbumTracksListView lv = sender as AlbumTracksListView;
            if (lv != null)
            {
                ListCollectionView view = CollectionViewSource.GetDefaultView(lv.ItemsSource) as ListCollectionView;
                if (view != null)
                {
                    // Each nested track list gets the view model's track order when it loads. A
                    // default view that is not a ListCollectionView is left unsorted.
                    view.CustomSort = MusicTracksViewModel.TrackOrderComparer;
                }
            }
        }

        private void SetCustomSort()
        {
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(AlbumsListView.ItemsSource);
            view.CustomSort = MusicTracksViewModel.AlbumComparer;
        }

        private void SetSortAdorner(object sender)
        {
            var listView = sender as ListView;
            if (listView != null)
            {
                listView.SetSortAdorner();
            }
        }

        private void SetMusicFilter()
        {
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(AlbumsListView.ItemsSource);
            if (view.Filter == null)
            {
                // Deferring the refresh lets the new filter take effect in one refresh when the
                // using block ends.
                using (view.DeferRefresh())
                {
                    view.Filter = FilterMusicViewModel;
                }
            }
        }

        protected override ListBox GetListBox()
        {
            return AlbumsListView;
        }

        protected override Rect GetItemArea(Rect itemRect)
        {
            // Widens the hit area to the full list width. For example, a 200-wide cell rect in an
            // 800-wide list becomes 800 wide, so the rubber band covers whole rows.
            itemRect.Width = AlbumsListView.ActualWidth;
            return itemRect;
        }

        protected virtual bool FilterMusicViewModel(object obj)
        {
            // Every item in the album view must implement IFilterableViewModel, or this cast
            // throws.
            var musicViewModel = (IFilterableViewModel)obj;
            var viewModel = (MusicTracksViewModel)DataContext;

            // An item passes only if every predicate in Filters accepts it. With an empty Filters
            // list, All returns true, so every item shows.
            bool filteredOut = !viewModel.Filters.All(p => p(musicViewModel));

            musicViewModel.IsFilteredOut = filteredOut;

            var item = obj as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
            if (item != null)
            {
                // The &= can clear the selection of an album that is now filtered out, but it
                // never selects one that passes.
                item.IsListViewSelected &= !(musicViewModel.IsFilteredOut);
            }

            return !(filteredOut);
        }

        protected void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            var listBox = sender as ListBox;
            // Only Space pressed while focus is inside the list is handled. The event is never
            // marked handled, so it still routes on.
            if (listBox == null || !listBox.IsKeyboardFocusWithin || args.Key != Key.Space)
            {
                // Bail early
                return;
            }

            var selectedItem = listBox
                .GetChildren<ListBoxItem>()
                .Where(item => item.IsKeyboardFocused)
                .FirstOrDefault();

            if (selectedItem != null && selectedItem.IsEnabled)
            {
                // Toggles the selection of the keyboard-focused row; disabled rows are left
                // unchanged.
                selectedItem.IsSelected = !selectedItem.IsSelected;
            }
        }

        protected override void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            // The base call must come first, because it decides IsRubberBandEnabled, which is read
            // below.
            base.OnItemPreviewMouseDown(sender, args);

            var listItem = args.OriginalSource is CustomListViewItem
                ? (CustomListViewItem) args.OriginalSource
                : (CustomListViewItem) ((DependencyObject) args.OriginalSource).GetAncestor(typeof (CustomListViewItem));

            // The shift-select anchor is updated only when the press fell on a selected row, a
            // selected track or item content, which is when the rubber band is off.
            if (!RubberBandHandler.IsRubberBandEnabled)
            {
                AlbumsListView.UpdateShiftSelect(listItem);
            }
        }

        protected override Task GetReselectionTask(SelectionChangedEventArgs e)
        {
            // Returns an unstarted task, so the caller chooses when it runs. Removed items are
            // cleared before added items are set, so an item that is in both lists ends selected.
            return new Task(() =>
            {
                foreach (object item in e.RemovedItems)
                {
                    // A selection entry may be an album item or a track, so both casts are tried
                    // for each entry.
                    var albumTrackItemViewModel = item as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
                    if (albumTrackItemViewModel != null)
                    {
                        albumTrackItemViewModel.IsListViewSelected = false;
                    }

                    var trackViewModel = item as MusicTrackViewModel;
                    if (trackViewModel != null)
                    {
                        trackViewModel.IsSelected = false;
                    }
                }

                foreach (object item in e.AddedItems)
                {
                    var albumTrackItemViewModel = item as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
                    if (albumTrackItemViewModel != null)
                    {
                        albumTrackItemViewModel.IsListViewSelected = true;
                    }

                    var trackViewModel = item as MusicTrackViewModel;
                    if (trackViewModel != null)
                    {
                        trackViewModel.IsSelected = true;
                    }
                }
            });
        }

        protected override void DeferredMultiSelectCleanup(FrameworkElement source)
        {
            var listBox = GetListBox();
            // Every item in the list must be an album item view model, or the Cast throws.
            var albumItems = listBox.Items.Cast<MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>>().Where(p => p.IsListViewSelected);

            foreach (var item in albumItems)
            {
                item.IsListViewSelected = false;
            }

            // After clearing every album selection, only the album under the source element is
            // re-selected, leaving at most one selected.
            if (source != null)
            {
                var viewModel = source.DataContext as MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>;
                if (viewModel != null)
                {
                    viewModel.IsListViewSelected = true;
                }
            }
        }

        protected override bool IsSelectableItem(FrameworkElement frameworkElement)
        {
            // Only elements whose DataContext implements ISelectableMediaViewModel count as
            // selectable, which excludes null elements.
            return frameworkElement != null && frameworkElement.DataContext is ISelectableMediaViewModel;
        }

        private void SubscribeToEvents()
        {
            var viewModel = (MusicTracksViewModel)DataContext;

            // Both handlers are removed in UnsubscribeFromEvents when the dispatcher shuts down.
            Dispatcher.ShutdownStarted += OnDispatcherShutDownStarted;
            viewModel.DragSourceHelper.DragSourceHandler.Attached += OnDragSourceAttached;
        }

        private void OnDispatcherShutDownStarted(object sender, EventArgs e)
        {
            UnsubscribeFromEvents();
        }

        private void UnsubscribeFromEvents()
        {
            var viewModel = (MusicTracksViewModel)DataContext;

            Dispatcher.ShutdownStarted -= OnDispatcherShutDownStarted;
            viewModel.DragSourceHelper.DragSourceHandler.Attached -= OnDragSourceAttached;
        }

        private void EmptyMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void AlbumsListView_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only on a left-button double click.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                AlbumTracksListView albumTracksListView = sender as AlbumTracksListView;
                if (albumTracksListView != null)
                {
                    // The track previewed is the list's SelectedItem, and its full path is passed
                    // to the preview command. Nothing happens when the sender is not a track list
                    // or no track is selected.
                    MusicTrackViewModel track = albumTracksListView.SelectedItem as MusicTrackViewModel;
                    if (track != null)
                    {
                        MediaSyncCommands.PreviewMediaItemsCommand.Execute(track.FullPathForMediaItem);
                    }
                }
            }
        }
    }
}
