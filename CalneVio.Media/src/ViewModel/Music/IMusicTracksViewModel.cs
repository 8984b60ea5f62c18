/*
 * Specializes the collection-list provider for music, with IMusicTrack items shown as
 * MusicTrackViewModel, and must be disposed. It exposes comparers for sorting track columns, five
 * root collections (all music, artists, genres, playlists, albums), the selected tracks, a filter
 * string with a set of filter predicates, and an event raised when the selected collection
 * changes. InitializeCollections takes one argument per root collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using Torrora.Application.Logging;
using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.Logging;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Music;
using CalneVio.Media.Util;
using CalneVio.Media.CommonUtilities.Dialogs.Messages;
using Torrora.Media.ExceptionData;
using CalneVio.Media.ViewModel.MediaSourceRemoval;
using Torrora.Media.Music;
using Torrora.Media;
using Torrora.Media.Sync.Services;
using CalneVio.Media.DragAndDrop;
using Torrora.Media.Sync;
using Media = System.Windows.Media;
using CalneVio.Services.Configuration;
using CalneVio.Media.Controls;
using CalneVio.Common.Modules;
using System.Windows.Input;
using Torrora.Media.Sync.SyncNodes;
using CalneVio.Media.Common.Util;
using CalneVio.Common.Interfaces;

namespace CalneVio.Media.ViewModel.Music
{
	public interface IMusicTracksViewModel : ICollectionListProviderViewModel<IMusicTrack, MusicTrackViewModel>, IDisposable
    {
        /// <summary>
        /// One comparer per track column, plus CollectionAlbumComparer for collection rows.
        /// </summary>
        ColumnComparer TrackArtistComparer { get; }
        ColumnComparer TrackSyncPendingComparer { get; }
        ColumnComparer TrackCheckBoxComparer { get; }
        ColumnComparer TrackNameComparer { get; }
        ColumnComparer TrackStatusComparer { get; }
        ColumnComparer TrackLengthComparer { get; }
        ColumnComparer TrackAlbumComparer { get; }
        ColumnComparer TrackGenreComparer { get; }
        ColumnComparer CollectionAlbumComparer { get; }

        MessageViewModel LibraryErrorContent { get; set; }
        ICommand SelectedListChangedCommand { get; set; }

        MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> AllMusic { get; }
        MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Artists { get; }
        MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Genres { get; }
        MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Playlists { get; }
        MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> Albums { get; }
        /// <summary>
        /// The setter allows the whole collection instance to be replaced, so bindings must follow
        /// the property and not only the collection's change notifications.
        /// </summary>
        SafeObservableCollection<MusicTrackViewModel> SelectedTracks { get; set; }

        MusicItemsViewModel MusicItemsViewModel { get; set; }

        string FilterString { get; set; }

        DragSourceHelper DragSourceHelper { get; }

        /// <summary>
        /// Because this is an ObservableCollection, adding or removing a predicate raises change
        /// notifications; each predicate tests one IFilterableViewModel.
        /// </summary>
        ObservableCollection<Predicate<IFilterableViewModel>> Filters { get; set; }

        void InitializeCollections(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> allMusic, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> playlists, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> albums, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> artists, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> genres);
        /// <summary>
        /// Takes both the previous and the new selected collection, so the change from one to the
        /// other is available without reading SelectedCollection.
        /// </summary>
        void UpdateTracks(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldSelectedCollection, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> newSelectedCollection);
        void ClearFilter();
        void SetAndExpandSelectedCollection(MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> collection);

        /// <summary>
        /// A plain EventHandler carries only EventArgs, so handlers must read SelectedCollection to
        /// learn the new selection.
        /// </summary>
        event EventHandler SelectedCollectionChanged;
    }
}
