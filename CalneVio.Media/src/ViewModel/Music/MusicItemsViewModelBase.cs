/*
 * Provides the shared base for music item lists: column comparers for sorting, a text filter, and
 * overridable defaults for the selection mode and pending selections. Setting FilterString
 * rebuilds Filters as a new collection holding one predicate, and replacing the collection raises
 * the Filters notification so bound views re-filter. FilterCount hands changes to
 * UpdateCollectionCheckBoxFilters, which is empty here and can be overridden.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.MediaInfo;
using CalneVio.Common.Models;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.CacheProvider;
using CalneVio.Services.Configuration;
using Torrora.Media;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncContactInfo;

namespace CalneVio.Media.ViewModel.Music
{
    public class MusicItemsViewModelBase : ViewModelBase, IMusicItemsViewModel
    {
        public MusicItemsViewModelBase()
        {
            IsFeatureViewActive = true;
            // The sync-pending and checkbox columns start descending; all the other columns start
            // ascending.
            TrackSyncPendingComparer = new TrackSyncPendingComparer(ListSortDirection.Descending);
            TrackCheckBoxComparer = new TrackCheckBoxComparer(ListSortDirection.Descending);
            TrackNameComparer = new TrackNameComparer(ListSortDirection.Ascending);
            TrackArtistComparer = new TrackArtistComparer(ListSortDirection.Ascending);
            TrackAlbumComparer = new TrackAlbumComparer(ListSortDirection.Ascending);
            TrackStatusComparer = new TrackStatusComparer(ListSortDirection.Ascending);
            TrackLengthComparer = new TrackLengthComparer(ListSortDirection.Ascending);
            CollectionAlbumComparer = new CollectionAlbumComparer(ListSortDirection.Ascending);
        }

        #region Properties

        /// <summary>
        /// Virtual; the base reports InvalidSelection.
        /// </summary>
        public virtual MusicSelectionMode SelectionViewType
        {
            get
            {
                return MusicSelectionMode.InvalidSelection;
            }
        }

        /// <summary>
        /// Null until FilterString first changes or a caller assigns it, since the field starts
        /// null and setting FilterString to null is no change.
        /// </summary>
        public ObservableCollection<Predicate<IMusicViewModel>> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                OnPropertyChanged("Filters");
            }
        }

        public int FilterCount
        {
            get { return _filterCount; }
            set
            {
                // Only a changed count reaches the hook, and no property notification is raised
                // for FilterCount itself.
                if(_filterCount != value)
                {
                    _filterCount = value;
                    UpdateCollectionCheckBoxFilters();
                }
            }
        }

        virtual protected void UpdateCollectionCheckBoxFilters()
        {
        }

        public string FilterString
        {
            get { return _filterString; }
            set
            {
                // Filters are rebuilt before the FilterString notification, so listeners of either
                // property see the new predicate.
                if (_filterString != value)
                {
                    _filterString = value;
                    UpdateFilters();
                    OnPropertyChanged("FilterString");
                }
            }
        }

        public bool IsFeatureViewActive
        {
            get { return _isFeatureViewActive; }
            set { _isFeatureViewActive = value; OnPropertyChanged("IsFeatureViewActive"); }
        }

        public ColumnComparer TrackArtistComparer { get; private set; }
        public ColumnComparer TrackSyncPendingComparer { get; private set; }
        public ColumnComparer TrackCheckBoxComparer { get; private set; }
        public ColumnComparer TrackNameComparer { get; private set; }
        public ColumnComparer TrackStatusComparer { get; private set; }
        public ColumnComparer TrackLengthComparer { get; private set; }
        public ColumnComparer TrackAlbumComparer { get; private set; }
        public ColumnComparer CollectionAlbumComparer { get; private set; }
        /// <summary>
        /// Virtual; the base never reports pending selections.
        /// </summary>
        public virtual bool HasPendingSelections
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Helpers

        protected void UpdateFilters()
        {
            ObservableCollection<Predicate<IMusicViewModel>> newFilter = new ObservableCollection<Predicate<IMusicViewModel>>();
            newFilter.Clear();
            // The predicate reads the _filterString field when it runs, not a copy taken here.
            // Matching is a case-insensitive substring test: the filter "beat" accepts FilterText
            // "The Beatles" because "the beatles" contains "beat", and a null or empty filter
            // accepts every item.
            newFilter.Add(i =>
                {
                    if (string.IsNullOrEmpty(_filterString) ||
                        i.FilterText.ToLowerInvariant().Contains(_filterString.ToLowerInvariant()))
                    {
                        return true;
                    }
                    return false;
                });
            // Assigning a new collection, rather than changing the old one, raises the Filters
            // property notification.
            Filters = newFilter;
        }
        #endregion
        
        private ObservableCollection<Predicate<IMusicViewModel>> _filters;
        private string _filterString;
        private bool _isFeatureViewActive;
        private int _filterCount;
    }
}
