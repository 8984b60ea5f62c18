/*
 * A track list view built on a shared music list base. It supplies its ListBox to the base, sorts
 * and filters the tracks once the list loads, and on selection flips a track's check state and
 * then runs the view model's selection command. DataContext must be an
 * IndividualSelectionViewModel, because it is cast directly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Common.Resources;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for IndividualSelectionView.xaml
    /// </summary>
    public partial class IndividualSelectionView : MusicItemListViewBase
    {             
        #region Public Constructors

        public IndividualSelectionView()
        {
            InitializeComponent();
            // Setup waits for Loaded so that ItemsSource and DataContext are already bound when
            // sorting and filtering are applied.
            IndividualTracksList.Loaded += new RoutedEventHandler(this.OnIndividualTracksListLoaded);
        }

        #endregion        
        
        #region Protected Methods

        protected override ListBox GetListBox()
        {
            return IndividualTracksList;
        }     
   
        /// <summary>
        /// This override is left empty because view model property changes need no handling in this
        /// view.
        /// </summary>
        protected override void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
      
        /// <summary>
        /// Initializes the sorting on data binding and load complete of search results
        /// </summary>
        private void OnIndividualTracksListLoaded(object sender, RoutedEventArgs e)
        {
            IndividualSelectionViewModel viewModel = (IndividualSelectionViewModel)this.DataContext;
            ListCollectionView listView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.IndividualTracksList.ItemsSource);

            // DeferRefresh makes the view re-sort and re-filter once, when it is disposed, instead
            // of once for each assignment.
            using (listView.DeferRefresh())
            {
                listView.CustomSort = viewModel.TrackArtistComparer;
                listView.Filter = new Predicate<object>(this.FilterMusicViewModel);
            }          
        }      
        #endregion

        #region Protected Methods

        protected override void UpdateSelection(IMusicViewModel musicItemViewModel)
        {
            // The check state flips before the command runs, so the command sees the new value.
            musicItemViewModel.Checked = !musicItemViewModel.Checked;
            IndividualSelectionViewModel viewModel = (IndividualSelectionViewModel)this.DataContext;
            viewModel.TrackSelectionCommand.Execute(musicItemViewModel);
        }
        #endregion
}
}
