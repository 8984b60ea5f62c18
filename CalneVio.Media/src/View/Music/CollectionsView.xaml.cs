namespace CalneVio.Media.View.Music {
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using CalneVio.Common.Adorners;
    using CalneVio.Common.Controls;
    using CalneVio.Common.Extensions;
    using CalneVio.Media.Controls;
    using CalneVio.Media.Model;
    using CalneVio.Media.View.Music;
    using CalneVio.Media.ViewModel.Music;

    /// <summary>
    /// <see cref="CollectionsView"/> interaction logic.
    /// </summary>
    public partial class CollectionsView : MusicItemListViewBase {
        private ListBox rubberBandListBox;

        /// <summary>
        /// Constructor
        /// </summary>
        public CollectionsView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Preview the data in the View and allows you to set the Accepted property to false if
        /// you do not want to show it.
        /// </summary>
        /// <param name="sender">the CollectionViewSource</param>
        /// <param name="e">the FilterEventArgs</param>
        private void FilterMediaItem(object sender, FilterEventArgs e) {
            e.Accepted = FilterMusicViewModel(e.Item);
        }

        /// <summary>
        /// Update selection
        /// </summary>
        /// <param name="musicItemViewModel">music item view model to update</param>
        protected override void UpdateSelection(IMusicViewModel musicItemViewModel) {
            // The checked state is flipped before the command runs, so the command sees the new
            // value.
            musicItemViewModel.Checked = !musicItemViewModel.Checked;
            CollectionsViewModel associatedViewModel = (CollectionsViewModel)this.DataContext;
            associatedViewModel.CategorySelectionCommand.Execute(musicItemViewModel);
        }

        /// <summary>
        /// Common processing for DataContext properties changed.
        /// </summary>
        /// <param name="sender">sender obj</param>
        /// <param name="e">args</param>
        protected override void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e) {
        }        

        /// <summary>
        /// Gets the current list box.
        /// </summary>
        /// <returns>The active list box.</returns>
        protected override ListBox GetListBox() {
            FrameworkElement mouseOver = Mouse.DirectlyOver as FrameworkElement;

            // While the pointer is over an adorner, such as the rubber band, or over nothing at
            // all, the last list found is reused. A drag that leaves the list then keeps its
            // target.
            if (mouseOver is ContentAdorner || mouseOver == null) {
                return this.rubberBandListBox;
            }

            if (mouseOver is ListBox) {
                this.rubberBandListBox = mouseOver as ListBox;
                return this.rubberBandListBox;
            }

            // Each successful lookup also updates the cached list. The ancestor search covers
            // pointers over items, and the child search covers pointers over containers that wrap
            // a list.
            ListBox parent = mouseOver.GetAncestor<ListView>();
            if (parent != null) {
                this.rubberBandListBox = parent;
                return this.rubberBandListBox;
            }

            parent = mouseOver.GetFirstChild<ListView>();
            if (parent != null) {
                this.rubberBandListBox = parent;
                return this.rubberBandListBox;
            }

            // The cache is left unchanged here, so later adorner or empty hits still return the
            // previous list.
            return null;
        }

        /// <summary>
        /// Get item area
        /// </summary>
        /// <param name="itemRect">active list box item</param>
        /// <returns>item rect</returns>
        protected override Rect GetItemArea(Rect itemRect) {
            ListView parent = this.GetListBox() as ListView;
            if (null == parent) {
                return itemRect;
            }
            itemRect.Width = parent.ActualWidth;
            return itemRect;
        }
        
        /// <summary>
        /// Check the music type, clear the SelectedList if need.
        /// </summary>
        /// <param name="collectionType">The type to check</param>
        /// <param name="musicCategoryViewModel">Music category view model</param>
        private static void ClearSelectedList(CollectionType collectionType, CollectionsViewModel musicCategoryViewModel) {
            if (null != musicCategoryViewModel && null != musicCategoryViewModel.SelectedList) {
                // Clears the selected list only when it belongs to the category being hidden, so a
                // selection in a visible column survives.
                if ((CollectionType.Artist == collectionType
                     && musicCategoryViewModel.SelectedList.MediaList is Torrora.Media.Music.IMusicArtist)
                    || (CollectionType.Album == collectionType
                        && musicCategoryViewModel.SelectedList.MediaList is Torrora.Media.Music.IMusicAlbum)
                    || (CollectionType.Playlist == collectionType
                        && musicCategoryViewModel.SelectedList.MediaList is Torrora.Media.Music.IMusicPlaylist)
                    || (CollectionType.Genre == collectionType
                        && musicCategoryViewModel.SelectedList.MediaList is Torrora.Media.Music.IMusicGenre)) {
                    musicCategoryViewModel.SelectedList = null;
                }            
            }
        }

        /// <summary>
        /// DataContext changed event handler for the <see cref="CollapsibleGridPanel"/>.
        /// In the xaml, only the DataContext for the containing <see cref="CollapsibleGridPanel"/> is bound.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">The Event Args</param>
        private void MusicCategoriesGridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Only the grid's DataContext is bound, so the columns are collapsed here once a view
            // model arrives. Every supported category the user has unticked starts hidden.
            CollectionsViewModel musicCategoryViewModel = (CollectionsViewModel)this.MusicCategoriesGrid.DataContext;
            if (null == musicCategoryViewModel) {
                return;
            }

            int defaultIndex;
            foreach (MusicCategoryMenuItemViewModel musicCategory in musicCategoryViewModel.MusicCategories.Where(category => category.IsSupported && !category.IsChecked)) {
                defaultIndex = GetDefaultColumnIndex(musicCategory.MusicType);
                this.CollapseMusicCategoryAndSplitter(defaultIndex);
            }
        }

        /// <summary>
        /// toggle the display of a specific category
        /// </summary>
        /// <param name="viewModel"><see cref="MusicCategoryMenuItemViewModel"/></param>
        internal void ToggleMusicCategories(MusicCategoryMenuItemViewModel viewModel) {
            if (null != viewModel) {
                int defaultIndex = GetDefaultColumnIndex(viewModel.MusicType);
                if (viewModel.IsChecked) {
                    this.UncollapseMusicCategoryAndSplitter(defaultIndex);
                } else {
                    this.CollapseMusicCategoryAndSplitter(defaultIndex);
                    // Hiding a category also drops its selected list, so no hidden column keeps
                    // driving the track list.
                    ClearSelectedList(viewModel.MusicType, (CollectionsViewModel)this.DataContext);
                }
            }
        }

        /// <summary>
        /// Get default column index
        /// </summary>
        /// <param name="collectionType"><see cref="CollectionType"/></param>
        /// <returns>default index</returns>
        private static int GetDefaultColumnIndex(CollectionType collectionType) {
            // Category and splitter columns alternate, so the index is twice the base 2 logarithm
            // of the type value. For example, a value of 4 gives log2(4) * 2 = 4, and 8 gives 6.
            // This only lands on a column when the type value is a power of two.
            double e = Math.Log((double)collectionType, 2) * 2;
            return Convert.ToInt32(e);
        }

        /// <summary>
        /// Uncollapse category and associated splitter
        /// </summary>
        /// <param name="defaultIndex">default index</param>
        private void UncollapseMusicCategoryAndSplitter(int defaultIndex) {
            this.MusicCategoriesGrid.UncollapseColumnByIndex(defaultIndex);
            // The column at index + 1 is the splitter to the right of the category, and it is
            // hidden or shown together with its category.
            this.MusicCategoriesGrid.UncollapseColumnByIndex(defaultIndex + 1);
        }

        /// <summary>
        /// Collapse category and associated splitter
        /// </summary>
        /// <param name="defaultIndex">default index</param>
        private void CollapseMusicCategoryAndSplitter(int defaultIndex) {
            this.MusicCategoriesGrid.CollapseColumnByIndex(defaultIndex);
            this.MusicCategoriesGrid.CollapseColumnByIndex(defaultIndex + 1);
        }

        /// <summary>
        /// Handles the <see cref="Expander.Expanded"/> event of the <see cref="Expander"/> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnTracksExpanded(object sender, RoutedEventArgs e) {
            // Restores the height saved on the last collapse, which is 30* until the user first
            // collapses the tracks.
            this.Row_TrackList.Height = this._expanderRowHeight;
        }

        /// <summary>
        /// Called when tracks collapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnTracksCollapsed(object sender, RoutedEventArgs e) {
            // Saves the star height, including any resizing done with the splitter, before the row
            // shrinks to the header. Expanding again then restores the same size.
            this._expanderRowHeight = this.Row_TrackList.Height;
            this.Row_TrackList.Height = GridLength.Auto;
        }

        /// <summary>
        /// Initializes the height of the _expanderRow.
        /// </summary>
        private GridLength _expanderRowHeight = new GridLength(30, GridUnitType.Star);

        /// <summary>
        /// Handles the Loaded event of the _expanderRow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnTracksExpanderRowLoaded(object sender, RoutedEventArgs e) {
            CollectionsViewModel viewModel = (CollectionsViewModel)this.expanderTracks.DataContext;
            // Despite its name, a true value means the tracks are expanded, and the row then gets
            // its full star height.
            bool hideTracksExpander = viewModel.IsTracksExpanded;
            if (hideTracksExpander) {
                this.Row_TrackList.Height = this._expanderRowHeight;
            } else {
                this.Row_TrackList.Height = GridLength.Auto;
            }  
        }

        /// <summary>
        /// On each <see cref="CheckBox"/> of a column header of a <see cref="GridViewColumn"/>, this handler will be attached to 
        /// its <see cref="UIElement.VisibilityProperty"/> and update the properties of <see cref="CheckBox"/> accordingly.
        /// </summary>
        /// <param name="sender">The <see cref="CheckBox"/> whose sytle is to be changed.</param>
        /// <param name="e">Not used. Set by the <see cref="UIElement.VisibilityProperty"/>.</param>
        protected virtual void OnColumnCheckboxVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            CheckBox columnHeaderCheckbox = sender as CheckBox;
            if (null != columnHeaderCheckbox) {
                columnHeaderCheckbox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the AlbumsListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAlbumsListViewLoaded(object sender, RoutedEventArgs e) {
            CollectionsViewModel viewModel = (CollectionsViewModel)this.DataContext;

            //// Add default view so that we filter and sort by proper album name
            ListCollectionView albumsListViewDefaultView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.AlbumsListView.ItemsSource);
            // Deferring the refresh means the view is sorted and filtered in a single pass rather
            // than refreshing once for each property.
            using (albumsListViewDefaultView.DeferRefresh()) {
                albumsListViewDefaultView.CustomSort = viewModel.CollectionAlbumComparer;
                // The albums list binds directly, not through a CollectionViewSource, so its
                // filter has to be attached to the default view here.
                albumsListViewDefaultView.Filter = this.FilterMusicViewModel;
            }
        }

        /// <summary>
        /// Handles the <see cref="System.Windows.FrameworkElement.Loaded"/> event of the <see cref="TracksExpanderListView"/> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnTracksExpanderListViewLoaded(object sender, RoutedEventArgs e) {
            ((INotifyCollectionChanged)this.TracksExpanderListView.Items).CollectionChanged += this.OnTracksExpanderListViewItemsChanged;
        }

        /// <summary>
        /// Called when tracks expander list view items changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnTracksExpanderListViewItemsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            ItemCollection sourceCollection = sender as ItemCollection;
            if (sourceCollection != null 
                    && sourceCollection.Count > 0 
                    && this.TracksExpanderListView != null) {
                // After any change to the track list, the view scrolls back to the first track, so
                // a new selection is shown from the top.
                this.TracksExpanderListView.ScrollIntoView(sourceCollection[0]);
            }
        }

    }
}
