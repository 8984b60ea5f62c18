/*
 * Keeps a music view model's five top-level collections (All Music, Playlists, Albums, Artists,
 * Genres) in step with the library of one music data source. Library structure events from the
 * data source go through a throttler into OnLibraryStructureChanged, which queues
 * HandleLibraryChanges on a FIFO task factory so batches run in arrival order.
 * HandleLibraryChanges reduces each batch to one change per affected list id, rebuilds or removes
 * each list through ProcessListChange, pushes updated tracks into their collections, and then
 * refreshes the selected tracks and the empty-library message. A device node follows connect and
 * disconnect, swapping the data source and clearing the collections. A desktop node follows active
 * music source changes and shows not-installed or empty-library messages. Collections are built
 * lazily under a lock, with a flag the controller owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Tasks;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Media.Properties;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Services.Tasks.Attributes;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Library;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.Controllers.Music
{
    /// <summary>
    /// Holds the current source node, its data source and a serial task factory. Every
    /// library-change batch and the controller's own lazy initialization pass through the members
    /// below, and Dispose undoes the subscriptions the constructor makes.
    /// </summary>
    internal sealed class MusicTracksController : MusicItemsControllerBase
    {
        /// <summary>
        /// Throttler period for library structure events while changes keep arriving, in
        /// milliseconds; it is passed as PeriodInMs.
        /// </summary>
        private const int LibraryUpdatePeriodInMs = 2000;
        /// <summary>
        /// Idle period in milliseconds; it takes part only because the throttler options include
        /// the UseIdleRate flag.
        /// </summary>
        private const int LibraryUpdateIdlePeriodInMs = 10000;

        /// <summary>
        /// Guards _areTopLevelCollectionsInitialized together with the building and clearing of
        /// TopLevelCollections. The disconnect handler and EnsureTopLevelCollectionsAreInitialized
        /// can otherwise run on different threads and interleave a clear with a build.
        /// </summary>
        private readonly object _topLevelCollectionsInitLock = new object();

        /// <summary>
        /// Replaced by SetSourceNode whenever the node registry holds a different node for the same
        /// Pin. Code that type-tests it (DeviceNode or DesktopNode) therefore always sees the
        /// registry's latest node.
        /// </summary>
        private INode _sourceNode;
        /// <summary>
        /// Cached lazily by GetSyncEngine, and only for device nodes; on a desktop node it stays
        /// null.
        /// </summary>
        private ISyncEngine _syncEngine;

        /// <summary>
        /// Facilitates serial execution of library change change logic.
        /// </summary>
        private readonly TaskFactory _taskFactory;

        // Flag for tracking whether or not the controller has initialized the collections in the view model or not. This
        // cannot be maintained directly in the view model class, because there are scenarios in which the view model will
        // be reinitialized. In those cases, the collections will be reinitialized, which would be problematic for
        // controllers having a longer lifetime (such as those for desktop clients).
        private bool _areTopLevelCollectionsInitialized;

        /// <summary>
        /// Wraps OnLibraryStructureChanged. The data source is subscribed to the throttler's
        /// OnEventRaised, never to the handler itself, so raw events reach the handler only after
        /// throttling.
        /// </summary>
        private EventThrottler<LibraryStructureChangeEventArgs> _libraryChangeThrottler;

        #region Construction

        /// <summary>
        /// The view model passed in must also implement IMusicTracksViewModel, or the cast below
        /// throws InvalidCastException. The runtime type of sourceNode decides whether the device
        /// or the desktop set of events is subscribed.
        /// </summary>
        internal MusicTracksController(MusicItemsViewModelBase viewModel, IDataSource musicDataSource, INode sourceNode)
            : base(viewModel)
        {
            MusicTracksViewModel = (IMusicTracksViewModel) viewModel;
            DataSource = musicDataSource;
            _sourceNode = sourceNode;
            // Each TaskFactory call below schedules onto this one FIFO scheduler, which the
            // controller relies on to run HandleLibraryChanges batches one after another.
            var scheduler = new TaskSchedulerFifo();
            _taskFactory = new TaskFactory(scheduler);
            // IgnoreDuplicates and UseIdleRate are combined as flags; the idle period only matters
            // because UseIdleRate is set.
            var options = new EventThrottlerOptions
            {
                Flags = EventThrottlerFlags.IgnoreDuplicates | EventThrottlerFlags.UseIdleRate,
                PeriodInMs = LibraryUpdatePeriodInMs,
                InitialCount = 80,
                IdlePeriodInMs = LibraryUpdateIdlePeriodInMs
            }; 
            _libraryChangeThrottler = new EventThrottler<LibraryStructureChangeEventArgs>(OnLibraryStructureChanged, options);
            
            // Load-start and load-failure events are needed for both node kinds, so this
            // subscription happens before the device/desktop split.
            SubscribeToDataSourceLoadEvents();

            // A device node subscribes to library changes only inside OnDeviceConnected, once a
            // data source can exist. A desktop node subscribes at once, using the data source
            // handed to the constructor.
            if (_sourceNode is DeviceNode)
            {
                SubscribeToDeviceEvents();
            }
            else
            {
                SubscribeToLibraryStructureChangedEvent();
                SubscribeToDesktopEvents();
            }
        }

        #endregion // Construction

        #region Properties

        private IMusicTracksViewModel MusicTracksViewModel { get; set; }
        private IDataSource DataSource { get; set; }
        /// <summary>
        /// Set only by OnDataSourceLoadStarting and passed to each list view model that
        /// ProcessListChange creates; it stays null until a load has started.
        /// </summary>
        private IThumbnailAccess ThumbnailAccess { get; set; }

        #endregion // Properties

        #region Event handlers

        /// <summary>
        /// The node is refreshed first, because after a reconnect the registry may hold a new node
        /// object for the same Pin, and the data source must come from that node.
        /// </summary>
        private void OnDeviceConnected(object sender, EventArgs e)
        {
            SetSourceNode();

            // We were disconnected, so no data source is loaded...load it now if it isn't already loaded.
            if (DataSource == null)
            {
                // Loaded only when the disconnect handler cleared it. A source that survived stays
                // as it is, so an existing subscription is not duplicated against a new instance.
                DataSource = _sourceNode.GetDataSource<IDataSource>(MusicTracksViewModel.MediaSource);
            }
            // Must follow the assignment above: the subscribe method does nothing while DataSource
            // is null.
            SubscribeToLibraryStructureChangedEvent();
        }

        /// <summary>
        /// Undoes the connect handler in reverse order. Top-level collections are cleared and the
        /// flag reset, so the next library change rebuilds them against the reconnected library.
        /// </summary>
        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            SetSourceNode();

            // Must come before DataSource is nulled; the unsubscribe reads DataSource, and with
            // the order reversed the throttler would stay attached to the old source.
            UnsubscribeFromLibraryStructureChangedEvent();
            DataSource = null;
            // Done under the init lock so that a build in EnsureTopLevelCollectionsAreInitialized
            // cannot finish between the flag reset and the Clear.
            lock (_topLevelCollectionsInitLock)
            {
                _areTopLevelCollectionsInitialized = false;
                MusicTracksViewModel.TopLevelCollections.Clear();
            }
        }

        /// <summary>
        /// Looks up the registry by the current node's Pin. It keeps the old node when the registry
        /// returns null or returns a node equal to it.
        /// </summary>
        private void SetSourceNode()
        {
            INode updatedNode = Api.NodeRegistry.GetNode(_sourceNode.Pin);
            if (updatedNode != null && !updatedNode.Equals(_sourceNode))
            {
                _sourceNode = updatedNode;
            }
        }

        /// <summary>
        /// Called by the throttler. When the collections cannot be built yet (no library, or a
        /// disconnected device), the event is dropped, not queued, so that batch's changes are
        /// never applied.
        /// </summary>
        private void OnLibraryStructureChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            if (!EnsureTopLevelCollectionsAreInitialized())
            {
                return;
            }

            // Work leaves the throttler's thread here. Faults inside the queued task go through
            // LogExceptions instead of being thrown back to the caller.
            _taskFactory.StartNew(() => HandleLibraryChanges(e)).LogExceptions();
        }

        /// <summary>
        /// Runs on the FIFO task factory. The initialization check is repeated because a disconnect
        /// can land between queuing and running.
        /// </summary>
        private void HandleLibraryChanges(LibraryStructureChangeEventArgs e)
        {
            if (!EnsureTopLevelCollectionsAreInitialized())
            {
                return;
            }

            IMusicLibrary library;
            if (!TryGetLibrary(out library))
            {
                return;
            }

            // The currently selected collection needs to be cached so that subsequent updates to the 
            // selected collection don't cause problems here
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> selectedCollection = MusicTracksViewModel.SelectedCollection;
            // With no selected collection, the whole batch is ignored, list changes included.
            if (selectedCollection == null)
            {
                return;
            }

            // Keyed by list id, so a list touched by several tracks is processed once, and a later
            // write for the same id replaces an earlier one. For example, two added tracks on
            // album 7 leave one Updated entry for 7. A removal on that album later in the batch
            // overwrites it with Updated or Deleted.
            IDictionary<IntegerMediaId, Tuple<ListChangeType, ListStructureChange>> listStructureChangesToProcess =
                new Dictionary<IntegerMediaId, Tuple<ListChangeType, ListStructureChange>>();

            if (e.DetectedItemsChanges != null)
            {
                // The foreach casts every added item to IMusicTrack; an item of another type
                // throws InvalidCastException. Casting each id to IntegerMediaId throws the same
                // way for other id types.
                foreach (IMusicTrack track in e.DetectedItemsChanges.AddedItems)
                {
                    // An added track always updates its album, artist and genre lists, since at
                    // least this track now belongs to them.
                    listStructureChangesToProcess[(IntegerMediaId)track.Album.Id] = new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Updated, null);
                    listStructureChangesToProcess[(IntegerMediaId)track.Artist.Id] = new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Updated, null);
                    listStructureChangesToProcess[(IntegerMediaId)track.Genre.Id] = new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Updated, null);
                }

                // For a removed track, each parent list becomes Deleted when the library no longer
                // holds a list with that id, and Updated otherwise. For example, removing the last
                // track of an album that then disappears from library.Albums gives Deleted for
                // that album.
                foreach (IMusicTrack track in e.DetectedItemsChanges.RemovedItems)
                {
                    IMusicTrack removedItem = track;
                    listStructureChangesToProcess[(IntegerMediaId)track.Album.Id] =
                        (library.Albums.Any(album => album.Id.Equals(removedItem.Album.Id)) 
                            ? new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Updated, null) 
                            : new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Deleted, null));
                    
                    listStructureChangesToProcess[(IntegerMediaId)track.Artist.Id] =
                        (library.Artists.Any(artist => artist.Id.Equals(removedItem.Artist.Id)) 
                            ? new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Updated, null)
                            : new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Deleted, null));
                    
                    listStructureChangesToProcess[(IntegerMediaId)track.Genre.Id] =
                        (library.Genres.Any(genre => genre.Id.Equals(removedItem.Genre.Id))
                            ? new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Updated, null)
                            : new Tuple<ListChangeType, ListStructureChange>(ListChangeType.Deleted, null));
                }
            }

            // Some library lists do not trigger item changes when the list is updated, but they do trigger 
            // list changed events. This would be much better if we had a heirarchical DetectedListsChanges
            // class as opposed to a flat list but this will have to do for now as heavily reworking these
            // classes isn't particularly viable at this point
            foreach (ListStructureChange listChange in e.DetectedListChanges)
            {
                // Only playlist ids are taken from the list changes, and they carry their
                // ListStructureChange. Album, artist and genre entries come only from item
                // changes, so their tuples hold null.
                if (listChange.ListId is IntegerPlaylistId)
                {
                    listStructureChangesToProcess[listChange.ListId] = new Tuple<ListChangeType, ListStructureChange>(
                        listChange.ChangeType, 
                        listChange);
                }
            }

            // When the batch has no item changes, an empty set stands in, so ProcessListChange can
            // read Count without a null check.
            HashSet<IDiscreteMediaItem> removedItems = e.DetectedItemsChanges != null
                ? e.DetectedItemsChanges.RemovedItems
                : new HashSet<IDiscreteMediaItem>();

            foreach (KeyValuePair<IntegerMediaId, Tuple<ListChangeType, ListStructureChange>> kvp in listStructureChangesToProcess)
            {
                IntegerMediaId listChangeId = kvp.Key;
                ListChangeType listChangeType = kvp.Value.Item1;
                ListStructureChange listStructureChange = kvp.Value.Item2;

                // Rebuilds, reorders or removes the view model of this one list. The playlist
                // track refresh below runs afterwards, against the list as ProcessListChange left
                // it.
                ProcessListChange(listChangeId, listChangeType, listStructureChange, removedItems);

                // Determine if tracks in the playlist have been changed
                if (listChangeId is IntegerPlaylistId && listStructureChange != null && listStructureChange.ListDifference != null && 
                    listStructureChange.ListDifference.HasChangedItems && e.DetectedItemsChanges != null && 
                    e.DetectedItemsChanges.UpdatedItems.Count > 0)
                {
                    // Looked up through the library indexer. That indexer throws
                    // KeyNotFoundException for an unknown id; GetTrackList catches that exception,
                    // but this line does not.
                    var playlist = (IMusicPlaylist) library[listChangeId];
                    var playlistTracks = (IList<IMusicTrack>)playlist.Tracks;
                    // Keeps only those updated tracks that belong to this playlist, so the refresh
                    // does not add unrelated tracks to it.
                    var updatedTracksInPlaylist = new HashSet<IDiscreteMediaItem>(playlistTracks.Where(t => e.DetectedItemsChanges.UpdatedItems.Contains(t)));
                    ProcessCollectionsWithItemUpdates(listChangeId, updatedTracksInPlaylist);
                }
            }

            // Items updated
            if (e.DetectedItemsChanges != null && e.DetectedItemsChanges.UpdatedItems.Count > 0)
            {
                // Each dictionary works as a set of collections already handled in this batch,
                // with the matched updated tracks as values.
                var updatedAlbumMappings = new Dictionary<IntegerMediaId, HashSet<IDiscreteMediaItem>>();
                var updatedArtistMappings = new Dictionary<IntegerMediaId, HashSet<IDiscreteMediaItem>>();
                var updatedGenreMappings = new Dictionary<IntegerMediaId, HashSet<IDiscreteMediaItem>>();

                var updatedItems = e.DetectedItemsChanges.UpdatedItems;
                foreach (IMusicTrack updatedTrack in e.DetectedItemsChanges.UpdatedItems)
                {
                    // Called once per track, but only the first track of each album does any work;
                    // the same holds for artists and genres below.
                    ProcessItemUpdatesForCollection(
                        updatedAlbumMappings,
                        updatedTrack, 
                        updatedTrack.Album.Id, 
                        updatedItems, 
                        t => ((IMusicTrack) t).Album.Id.Equals(updatedTrack.Album.Id));
                    ProcessItemUpdatesForCollection(
                        updatedArtistMappings,
                        updatedTrack, 
                        updatedTrack.Artist.Id, 
                        updatedItems, 
                        t => ((IMusicTrack)t).Artist.Id.Equals(updatedTrack.Artist.Id));
                    ProcessItemUpdatesForCollection(
                        updatedGenreMappings,
                        updatedTrack, 
                        updatedTrack.Genre.Id, 
                        updatedItems, 
                        t => ((IMusicTrack)t).Genre.Id.Equals(updatedTrack.Genre.Id));
                }
            }

            // If the selected collection is still the same collectionVM
            if (selectedCollection == MusicTracksViewModel.SelectedCollection)
            {
                // Update the selected tracks collection.
                UpdateTracks(null, selectedCollection);
            }

            // Runs after the track update so the empty-library message reflects the library after
            // this batch.
            CheckForEmptyMusicLibrary();
        }

        /// <summary>
        /// For a collection not yet in processedCollections, collects every updated item the
        /// predicate matches, records them and applies them. For example, three updated tracks on
        /// album 4 give one set of three on the first call; the next two calls for album 4 return
        /// at once.
        /// </summary>
        private void ProcessItemUpdatesForCollection(
            IDictionary<IntegerMediaId, HashSet<IDiscreteMediaItem>> processedCollections, 
            IMusicTrack updatedTrack, 
            IntegerMediaId collectionId, 
            HashSet<IDiscreteMediaItem> updatedItems,
            Predicate<IDiscreteMediaItem> collectionMatches)
        {
            if (!processedCollections.ContainsKey(collectionId))
            {
                IEnumerable<IDiscreteMediaItem> updatedCollectionItems = updatedItems.Where(t => collectionMatches(t));
                HashSet<IDiscreteMediaItem> discreteUpdatedItems = new HashSet<IDiscreteMediaItem>(updatedCollectionItems);
                processedCollections.Add(collectionId, discreteUpdatedItems);
                ProcessCollectionsWithItemUpdates(collectionId, discreteUpdatedItems);
            }
        }

        /// <summary>
        /// GetCollectionObjects throws ArgumentException when the id is not a playlist, album,
        /// genre or artist id. New track view models are built for all updated items. A track whose
        /// media item is already present updates in place, and any other is added. When the
        /// collection has no view model, nothing is applied.
        /// </summary>
        private void ProcessCollectionsWithItemUpdates(IntegerMediaId collectionId, HashSet<IDiscreteMediaItem> updatedCollectionItems)
        {
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> existingTracksCategory;
            GetCollectionObjects(collectionId, out existingTracksCategory);
            IEnumerable<MusicTrackViewModel> updatedItemViewModels = GetTrackViewModels(updatedCollectionItems);
            foreach (var updatedItemVm in updatedItemViewModels)
            {
                var newItemVm = updatedItemVm;
                if (existingTracksCategory != null)
                {
                    if (existingTracksCategory.Items.Any(i => i.MediaItem.Equals(newItemVm.MediaItem)))
                    {
                        existingTracksCategory.UpdateItem(updatedItemVm);
                    }
                    else
                    {
                        existingTracksCategory.AddItem(updatedItemVm);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores loads of other media sources. For its own source, it clears the error panel and
        /// takes the new ThumbnailAccess for the list view models built from here on.
        /// </summary>
        private void OnDataSourceLoadStarting(object sender, MediaSourceLoadStartingEventArgs e)
        {
            if (e.MediaSource == MusicTracksViewModel.MediaSource)
            {
                // Clear library content, if any, in preparation for loading content from
                // the new media source.
                MusicTracksViewModel.LibraryErrorContent = null;

                // Reset the cached thumbnail access to ensure that it's only available if there is an active
                // reload after device removal.
                ThumbnailAccess = e.ThumbnailAccess;
            }
        }

        /// <summary>
        /// Only a failure of this view's own media source shows the message.
        /// </summary>
        private void OnDataSourceLoadFailed(object sender, MediaSourceEventArgs e)
        {
            if (e.MediaSource == MusicTracksViewModel.MediaSource)
            {
                SetLibraryLoadFailedMessage();
            }
        }

        /// <summary>
        /// iTunes, WMP and Local share the desktop text, and Device has its own text; any other
        /// source shows the title over an empty body.
        /// </summary>
        private void SetLibraryLoadFailedMessage()
        {
            string title = Language.___LibraryLoadFailedMusicTitle;
            string body = string.Empty;

            switch (MusicTracksViewModel.MediaSource)
            {
                case MediaSource.ITunes:
                case MediaSource.Wmp:
                case MediaSource.Local:
                    body = Language.___LibraryLoadFailedDesktopMessage;
                    break;
                case MediaSource.Device:
                    body = Language.___LibraryLoadFailedDeviceMessage;
                    break;
            }
            MusicTracksViewModel.LibraryErrorContent = new MessageViewModel(title, body);
        }

        #endregion // Event handlers

        #region Methods

        /// <summary>
        /// Retrieves the music library for the active Data Source.
        /// </summary>
        /// <param name="library">An active Music Library containing content if retrieved successfully.  Otherwise, null.</param>
        /// <returns><c>true</c> if the music library was retrieved successfully.  Otherwise, <c>false</c>.</returns>
        private bool TryGetLibrary(out IMusicLibrary library)
        {
            // Assigned before any return, so callers always receive null on failure.
            library = null;

            if (DataSource == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "DataSource is null.  Device is likely removed");
                return false;
            }

            // Null both when no library is loaded and when the library is not a music library.
            library = DataSource.Library as IMusicLibrary;

            if (library == null)
            {
                // This can happen when loading the library fails, explicitly results in zero songs found, or if the device is removed
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Library is null.  Device is likely removed or datasources not loaded yet");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Instantiates the top level container media item view models, which reflect the media lists
        /// encapsulated by the library (including playlists and album, artist, and genre lists).  
        /// 
        /// This method must be called to register with changes to the view models' selection state, 
        /// as there are subscribers for each.
        /// </summary>
        /// <returns>true if initialized successfully.  Otherwise, false.</returns>
        private bool EnsureTopLevelCollectionsAreInitialized()
        {
            lock (_topLevelCollectionsInitLock)
            {
                IMusicLibrary library;
                if (!TryGetLibrary(out library))
                {
                    return false;
                }

                // Checked after TryGetLibrary. Once the collections are built, a later disconnect
                // does not make this return false until OnDeviceDisconnected resets the flag.
                if (_areTopLevelCollectionsInitialized ||
                    (_sourceNode is DeviceNode && !((DeviceNode) _sourceNode).Device.AssociatedDevice.IsConnected))
                {
                    return _areTopLevelCollectionsInitialized;
                }

                var allMusicVm = new MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>(
                    library.AllMusicList,
                    Language.___AllMusic,
                    MusicTracksViewModel.SelectedListChangedCommand,
                    GetSyncRelationshipViewModel(library.AllMusicList),
                    MusicTracksViewModel.MediaSource);

                // Unlike the other four, the playlists container passes a null thumbnail access
                // and suppressContentLoad set to true.
                var playlistsVm = new MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>(
                    library.PlaylistsList,
                    Language.___Playlists,
                    MusicTracksViewModel.SelectedListChangedCommand,
                    GetSyncRelationshipViewModel(library.PlaylistsList),
                    MusicTracksViewModel.MediaSource,
                    null,
                    suppressContentLoad: true);

                var albumsVm = new MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>(
                    library.AlbumsList,
                    Language.___Albums,
                    MusicTracksViewModel.SelectedListChangedCommand,
                    GetSyncRelationshipViewModel(library.AlbumsList),
                    MusicTracksViewModel.MediaSource);

                var artistsVm = new MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>(
                    library.ArtistsList,
                    Language.___Artists,
                    MusicTracksViewModel.SelectedListChangedCommand,
                    GetSyncRelationshipViewModel(library.ArtistsList),
                    MusicTracksViewModel.MediaSource);

                var genresVm = new MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>(
                    library.GenresList,
                    Language.___Genres,
                    MusicTracksViewModel.SelectedListChangedCommand,
                    GetSyncRelationshipViewModel(library.GenresList),
                    MusicTracksViewModel.MediaSource);

                // All five are handed over together, in the order All Music, Playlists, Albums,
                // Artists, Genres.
                MusicTracksViewModel.InitializeCollections(allMusicVm, playlistsVm, albumsVm, artistsVm, genresVm);
                _areTopLevelCollectionsInitialized = true;
                return _areTopLevelCollectionsInitialized;
            }
        }

        /// <summary>
        /// Processes a change in a MediaList (e.g. Playlist, Album, etc.)
        /// </summary>
        /// <param name="listChangeId">The ID of the media list change.</param>
        /// <param name="listChangeType">The type of the list change to be handled.</param>
        /// <param name="listStructureChange">The LibraryStructureChange from LibraryStructureChangeEventArgs.DetectedListChanges.</param>
        /// <param name="removedItems">The items removed from the library.</param>
        private void ProcessListChange(IntegerMediaId listChangeId, ListChangeType listChangeType, ListStructureChange listStructureChange, HashSet<IDiscreteMediaItem> removedItems)
        {
            // DataSource is read once into a local, so the null check and the Library read use the
            // same instance even if a disconnect clears the property meanwhile.
            IDataSource dataSource = DataSource;

            if (dataSource == null)
            {
                return;
            }

            var library = dataSource.Library as IMusicLibrary;
            if (library == null)
            {
                return;
            }

            // Null when the library indexer has no entry for the id. In that case the Deleted and
            // Unknown branches below can still run, but no list is rebuilt.
            MusicTrackList trackList = GetTrackList(listChangeId, library);

            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldViewModel;

            // With a structure change, its OldListId is preferred to ListId when present, so the
            // existing view model is found under the id it was created with. Either path throws
            // ArgumentException for an id that is not a playlist, album, genre or artist id.
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> collectionCategory =
                listStructureChange == null
                    ? GetCollectionObjects(listChangeId, out oldViewModel)
                    : GetCollectionObjects(listStructureChange, out oldViewModel);

            // Lists with questionable contents (Unknown for example) are not rebuilt here
            if ((listChangeType == ListChangeType.Added || 
                 listChangeType == ListChangeType.Updated || 
                 listChangeType == ListChangeType.Blacklisted) &&
                trackList != null && !trackList.Name.Equals("Unknown"))
            {
                // Fetched once and used both for the new view model and for the All Music refresh
                // below; on a desktop node it is null.
                SyncRelationshipWrapper syncRelationship = GetSyncRelationship(trackList);
                var itemVm = new MediaListItemViewModel<IMusicTrack, MusicTrackViewModel>(
                        trackList,
                        trackList.IsAllMediaList ? Language.___AllMusic : trackList.Name,
                        MusicTracksViewModel.SelectedListChangedCommand,
                        GetSyncRelationshipViewModel(trackList, syncRelationship),
                        MusicTracksViewModel.MediaSource,
                        ThumbnailAccess);

                // Copied into a list because it is enumerated several times below (Contains,
                // ExceptWith, Except), and every pass must see the same view model instances that
                // get added or disposed.
                IEnumerable<MusicTrackViewModel> trackViewModels = new List<MusicTrackViewModel> (GetTrackViewModels(itemVm.FlattenedMediaItems));

                // If this is new, add it now and get out
                if (oldViewModel == null && !trackList.IsAllMediaList)
                {
                    // This happens once a device has been marked LMA sync 
                    // In this case all we care about is if the device is someones favorite
                    // This also happens when the device is bootstrapping
                    if (SkipViewModelAdd(listChangeType, listStructureChange))
                    {
                        return;
                    }

                    itemVm.Items.AddRange(trackViewModels);
                    collectionCategory.AddChild(itemVm);
                    return;
                }

                // Reached only for the All Music list when no view model for it was found, and
                // then nothing is changed.
                if (oldViewModel == null)
                {
                    return;
                }

                // Save off its selection state
                bool isSelected = oldViewModel.IsSelected;

                // Update the old VM with the new one
                oldViewModel.Update(itemVm, listChangeType == ListChangeType.Blacklisted);

                // Refresh the sync relationship of the all music list
                if (trackList.IsAllMediaList && oldViewModel.SyncRelationship != null)
                {
                    oldViewModel.SyncRelationship.Controller.Update(trackList, syncRelationship);
                }

                // If an update only changed the list order, all we care about is the new order
                if (!trackList.IsAllMediaList && 
                    listChangeType == ListChangeType.Updated && 
                    listStructureChange != null &&
                    listStructureChange.ListDifference.HasOrderChanged)
                {
                    oldViewModel.ClearItems();
                    oldViewModel.AddItems(trackViewModels);
                    oldViewModel.IsSelected = isSelected;
                    itemVm.Dispose();
                    return;
                }

                // Don't want to overwrite the selected state if this is an existing list that has updated
                oldViewModel.Update(itemVm, itemVm.Name == oldViewModel.Name);

                // Determine which tracks in the current view model no longer exist within the list to be updated
                ICollection<MusicTrackViewModel> trackViewModelsToRemove;
                // Device playlists are compared as lists, which keep order and duplicates. Other
                // lists are compared as sets using MusicTrackViewModelComparer, so duplicate
                // entries collapse into one.
                var isDeviceSyncedList = trackList is DeviceMusicPlaylist && !trackList.IsAllMediaList;
                if (isDeviceSyncedList)
                {
                    // Device synced playlists will never have to blacklist these items
                    var viewModelsToRemove = new List<MusicTrackViewModel>();
                    foreach (var viewModel in oldViewModel.FlattenedLeafItemVMs)
                    {
                        if (!trackViewModels.Contains(viewModel))
                        {
                            viewModelsToRemove.Add(viewModel);
                        }
                    }

                    trackViewModelsToRemove = viewModelsToRemove;
                }
                else
                {
                    var oldTrackViewModelsInCategory =
                        new HashSet<MusicTrackViewModel>(oldViewModel.FlattenedLeafItemVMs, new MusicTrackViewModelComparer());

                    var viewModelsToRemove =
                        new HashSet<MusicTrackViewModel>(oldTrackViewModelsInCategory, new MusicTrackViewModelComparer());
                    // ExceptWith uses the set's comparer, so a fresh view model matches an old one
                    // when MusicTrackViewModelComparer calls them equal, even though they are
                    // different instances.
                    viewModelsToRemove.ExceptWith(trackViewModels);
                    trackViewModelsToRemove = viewModelsToRemove;
                }

                // The stale view models leave both the list itself and its top-level category.
                oldViewModel.RemoveItems(trackViewModelsToRemove);
                collectionCategory.RemoveItems(trackViewModelsToRemove);

                ICollection<MusicTrackViewModel> addedViewModels;
                // List.Remove drops only the first match for each existing view model, so surplus
                // duplicates count as added. For example, new [a, a, b] against old [a] gives [a,
                // b].
                if (isDeviceSyncedList)
                {
                    IList<MusicTrackViewModel> updatedViewModelsInList = new List<MusicTrackViewModel>(trackViewModels);
                    foreach (MusicTrackViewModel currentViewModel in oldViewModel.FlattenedLeafItemVMs)
                    {
                       updatedViewModelsInList.Remove(currentViewModel);
                    }

                    addedViewModels = updatedViewModelsInList;
                }
                else
                {
                    // This set is built with the default comparer, not
                    // MusicTrackViewModelComparer, so matching here follows MusicTrackViewModel's
                    // own equality.
                    var updatedViewModelsInList = new HashSet<MusicTrackViewModel>(trackViewModels);
                    updatedViewModelsInList.ExceptWith(oldViewModel.FlattenedLeafItemVMs);
                    addedViewModels = updatedViewModelsInList;
                }

                oldViewModel.AddItems(addedViewModels);

                // The fresh view models that were not adopted are disposed; the added ones now
                // belong to oldViewModel. For example, 10 fresh view models with 2 added leaves 8
                // disposed.
                var viewModelsForRemoval = trackViewModels.Except(addedViewModels);
                foreach (var trackViewModel in viewModelsForRemoval)
                {
                    trackViewModel.Dispose();
                }

                // Restore its selection state.  This is necessary because when items are shared
                // between collections, changing the selection state of one collection will force 
                // deselect all other items with the same id, including the corresponding "All Music" entry.
                oldViewModel.IsSelected = isSelected;
                // The temporary view model has served as the source for both Update calls, and it
                // is disposed here.
                itemVm.Dispose();
                return;
            }

            // Remove the items
            // DO NOT REMOVE UNKNOWN ALBUMS BECAUSE WE DONT HAVE A WAY TO PREVENT THEM FROM COMING BACK ON EVERY SYNC
            if (listChangeType == ListChangeType.Updated &&
                removedItems.Count > 0 &&
                trackList != null &&
                trackList.Name.Equals("Unknown"))
            {
                RemoveUnknownItems(removedItems);
            }
            else if (listChangeType == ListChangeType.Deleted)
            {
                // A deleted list without a view model can still leave All Music entries for tracks
                // with an Unknown album, artist or genre, so these are cleaned here.
                if (oldViewModel == null && removedItems.Count > 0)
                {
                    RemoveUnknownItems(removedItems);
                }

                // Remove the old library item because the list no longer exists
                if (oldViewModel != null)
                {
                    // Device playlists are not removed from All Music's children; any other
                    // deleted list is removed from both All Music and its category.
                    if (!(oldViewModel.MediaList is DeviceMusicPlaylist))
                    {
                        MusicTracksViewModel.AllMusic.RemoveChild(oldViewModel);
                    }
                    collectionCategory.RemoveChild(oldViewModel);
                }
            }
        }

        /// <summary>
        /// Removes from All Music each track entry whose album, artist or genre is named "Unknown"
        /// and whose id is in removedItems. ToList takes a snapshot first, because RemoveItem
        /// changes AllMusic.Items while the loop walks it.
        /// </summary>
        private void RemoveUnknownItems(HashSet<IDiscreteMediaItem> removedItems)
        {
            foreach (MusicTrackViewModel albumViewModel in MusicTracksViewModel.AllMusic.Items.Where(
                a =>
                a.Track.Album.Name.Equals("Unknown") ||
                a.Track.Artist.Name.Equals("Unknown") ||
                a.Track.Genre.Name.Equals("Unknown")).ToList())
            {
                // If we are removing an album that has been marked as unknown, remove the all music entry
                // because it will be blank
                foreach (IDiscreteMediaItem removedItem in removedItems)
                {
                    if (removedItem.Id.Equals(albumViewModel.MediaItem.Id))
                    {
                        MusicTracksViewModel.AllMusic.RemoveItem(albumViewModel);
                        // One match is enough to remove the entry, so the inner loop stops there.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for an Updated change whose non-null difference reports differences
        /// and at least one removed item; every other case returns false.
        /// </summary>
        private static bool SkipViewModelAdd(
            ListChangeType listChangeType,
            ListStructureChange listStructureChange)
        {
            // Going to assume that if a WMP/iTunes device was just reconnected and we got an update 
            // event with items having been removed that it just does not care about this playlist at this time
            if (listChangeType == ListChangeType.Updated &&
                listStructureChange != null &&
                listStructureChange.ListDifference != null &&
                listStructureChange.ListDifference.HasDifferences &&
                listStructureChange.ListDifference.RemovedItems.Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null only when the indexer throws KeyNotFoundException. Any other exception,
        /// including a failed cast to MusicTrackList, reaches the caller.
        /// </summary>
        private MusicTrackList GetTrackList(IntegerMediaId listChangeId, IMusicLibrary musicLibrary)
        {
            try
            {
                return (MusicTrackList) musicLibrary[listChangeId];
            }
            catch (KeyNotFoundException)
            {
                // This can happen because the Data Source library may not be fully and atomically
                // updated by the time we're informed that a track in the playlist has been updated.
            }

            return null;
        }

        /// <summary>
        /// Prefers OldListId when the change carries one, then resolves exactly as the id overload
        /// does.
        /// </summary>
        private MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> GetCollectionObjects(ListStructureChange listChange, out MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldViewModel)
        {
            IntegerMediaId listId = listChange.OldListId != null ? (IntegerMediaId)listChange.OldListId : listChange.ListId;
            return GetCollectionObjects(listId, out oldViewModel);
        }

        /// <summary>
        /// Resolves the category from the id's type first, so an unsupported id type throws before
        /// any lookup.
        /// </summary>
        private MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> GetCollectionObjects(IntegerMediaId listId, out MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldViewModel)
        {
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> category = GetTopLevelCollectionViewModel(listId);
            oldViewModel = GetExistingTracksViewModel(listId, category);
            return category;
        }

        /// <summary>
        /// The ids of the five top-level lists map to their own container view models, checked in
        /// the order All Music, Artists, Albums, Genres, Playlists. Any other id is looked up among
        /// the category's direct children by MediaList.Id. It returns null with no library or no
        /// match.
        /// </summary>
        private MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> GetExistingTracksViewModel(IntegerMediaId listId, MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> collectionCategory)
        {
            IMusicLibrary library;
            if (!TryGetLibrary(out library))
            {
                return null;
            }

            IMediaItem allMusicList = library.GetAllMediaItemList();
            if (allMusicList != null && allMusicList.Id.Equals(listId))
            {
                return MusicTracksViewModel.AllMusic;
            }

            ITopLevelMusicList artistsList = library.ArtistsList;
            Validate.AssertNotNull(artistsList, "Library.ArtistsList");
            if (artistsList.Id.Equals(listId))
            {
                return MusicTracksViewModel.Artists;
            }

            ITopLevelMusicList albumsList = library.AlbumsList;
            Validate.AssertNotNull(albumsList, "Library.AlbumsList");
            if (albumsList.Id.Equals(listId))
            {
                return MusicTracksViewModel.Albums;
            }

            ITopLevelMusicList genresList = library.GenresList;
            Validate.AssertNotNull(genresList, "Library.GenresList");
            if (genresList.Id.Equals(listId))
            {
                return MusicTracksViewModel.Genres;
            }

            ITopLevelMusicList playlistsList = library.PlaylistsList;
            Validate.AssertNotNull(playlistsList, "Library.PlaylistsList");
            if (playlistsList.Id.Equals(listId))
            {
                return MusicTracksViewModel.Playlists;
            }

            Validate.AssertNotNull(collectionCategory, "collectionCategory");
            return collectionCategory.Children.FirstOrDefault(list => list.MediaList.Id.Equals((listId)));
        }

        /// <summary>
        /// Passed as a callback to each SyncRelationshipViewModel. A list expands into its own
        /// items via GetMediaItemsForLists. A track uses the currently selected tracks. The item
        /// itself is always included once.
        /// </summary>
        private void ToggleUserBlacklisting(IMediaRef id, bool isUserBlacklisted)
        {
            IMusicLibrary library;
            if (!TryGetLibrary(out library))
            {
                return;
            }

            IMediaItem item = library.GetItemOrNull(id);

            if (item == null)
            {
                return;
            }

            // _syncEngine is read as a field, not through GetSyncEngine, so it must have been
            // cached by an earlier sync relationship lookup.
            var discreteItems = (item is IMediaItemList) ? GetMediaItemsForLists((IMediaItemList) item, isUserBlacklisted, library) : GetSelectedDiscreteMediaItems();

            if (!discreteItems.Contains(item))
            {
                discreteItems.Add(item);
            }

            _syncEngine.SetUserBlacklisting(MusicTracksViewModel.MediaSource, discreteItems, isUserBlacklisted);
        }

        /// <summary>
        /// Always returns the list first. For the All Music list it adds every leaf track when the
        /// change is not a blacklisting, and every library playlist in either case; other lists add
        /// nothing more.
        /// </summary>
        private IList<IMediaItem> GetMediaItemsForLists(IMediaItemList mediaItemList, bool isUserBlacklisted, IMusicLibrary library)
        {
            var mediaItems = new List<IMediaItem>();
            mediaItems.Add(mediaItemList);

            // In the case where a parent item is selected (i.e. selecting All Music), determine
            // how to select/deselect/blacklist the rest of the items in the library.
            if (mediaItemList.IsAllMediaList)
            {
                if (!isUserBlacklisted)
                {
                    // All media items are discrete, so there's no need to do the same for them (they aren't stacked items).
                    mediaItems.AddRange(mediaItemList.GetLeafMediaItems());
                }

                // When "All Music" is selected, also change the state of all playlists in the library.
                mediaItems.AddRange(library.Playlists);
            }

            return mediaItems;
        }

        private IList<IMediaItem> GetSelectedDiscreteMediaItems()
        {
            IEnumerable<MusicTrackViewModel> treeItems = GetDiscreteMediaViewModels();
            // Only the selected track view models contribute, in the order the view model lists
            // them.
            return treeItems.Where(i => i.IsSelected).Select(i => i.MediaItem).ToList();
        }

        private IEnumerable<MusicTrackViewModel> GetDiscreteMediaViewModels()
        {
            return MusicTracksViewModel.SelectedTracks;
        }

        /// <summary>
        /// Desktop nodes have no sync relationships, so this returns null; device nodes ask the
        /// sync engine for this view's media source.
        /// </summary>
        private SyncRelationshipWrapper GetSyncRelationship(IMediaItem mediaItem)
        {
            if (!(_sourceNode is DeviceNode))
            {
                return null;
            }
            return GetSyncEngine().GetSyncRelationship(MusicTracksViewModel.MediaSource, mediaItem);
        }

        /// <summary>
        /// Returns null for desktop nodes, so desktop list view models carry no sync relationship.
        /// For a device node, a relationship that was not passed in is looked up here.
        /// </summary>
        private SyncRelationshipViewModel GetSyncRelationshipViewModel(IMediaItem mediaItem, SyncRelationshipWrapper syncRelationship = null)
        {
            SyncRelationshipViewModel viewModel = null;

            if (_sourceNode is DeviceNode)
            {
                if (syncRelationship == null)
                {
                    syncRelationship = GetSyncRelationship(mediaItem);
                }

                viewModel = new SyncRelationshipViewModel(
                    mediaItem.Id, 
                    syncRelationship, 
                    ToggleUserBlacklisting, 
                    _sourceNode, 
                    MusicTracksViewModel.MediaSource);
            }

            return viewModel;
        }

        /// <summary>
        /// Chosen only by the runtime type of the id. Any other type, or null (named "null" in the
        /// message), throws ArgumentException.
        /// </summary>
        private MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> GetTopLevelCollectionViewModel(IntegerMediaId collectionId)
        {
            if (collectionId is IntegerPlaylistId)
            {
                return MusicTracksViewModel.Playlists;
            }
            
            if (collectionId is IntegerAlbumId)
            {
                return MusicTracksViewModel.Albums;
            }
            
            if (collectionId is IntegerGenreId)
            {
                return MusicTracksViewModel.Genres;
            }

            if (collectionId is IntegerArtistId)
            {
                return MusicTracksViewModel.Artists;
            }

            string message = string.Format("Failed to find top level music collection associated with collection ID of type {0}", collectionId != null ? collectionId.GetType().Name : "null");
            throw new ArgumentException(message, "collectionId");
        }

        private IEnumerable<MusicTrackViewModel> GetTrackViewModels(IEnumerable<IMediaItem> mediaItems)
        {
            List<MusicTrackViewModel> trackViewModels = new List<MusicTrackViewModel>();
            // The foreach casts each item to IMusicTrack and throws InvalidCastException for
            // anything else. A new view model is built per item, and the caller owns it and
            // disposes it.
            foreach (IMusicTrack track in mediaItems)
            {
                trackViewModels.Add(new MusicTrackViewModel(track, true));
            }

            return trackViewModels;
        }

        /// <summary>
        /// Looks the engine up once, for device nodes only; a desktop node gets whatever the field
        /// holds.
        /// </summary>
        private ISyncEngine GetSyncEngine()
        {
            if (_sourceNode is DeviceNode && _syncEngine == null)
            {
                _syncEngine = Api.SyncEngineRegistry.GetSyncEngine(_sourceNode);
            }
            return _syncEngine;
        }

        /// <summary>
        /// Queued through InvokeHandler at Background priority, so the view model change happens on
        /// the dispatcher instead of the library task's thread. HandleLibraryChanges passes null as
        /// the old collection.
        /// </summary>
        internal void UpdateTracks(
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> oldSelectedCollection,
            MediaListItemViewModel<IMusicTrack, MusicTrackViewModel> newSelectedCollection)
        {
            InvokeHandler(() => MusicTracksViewModel.UpdateTracks(oldSelectedCollection, newSelectedCollection),
                          DispatcherPriority.Background);
        }

        private void OnActiveMusicSourceChanged(object sender, MusicSourceChangedEventArgs e)
        {
            UpdateMusicSourceWarnings();
        }

        private void OnMusicViewActivated(object sender, EventArgs e)
        {
            UpdateMusicSourceWarnings();
        }

        /// <summary>
        /// Subscribed only for device nodes. Every top-level container and all of their flattened
        /// children get a fresh relationship for the Device source.
        /// </summary>
        private void RefreshSyncRelationships(object sender, MusicSourceChangedEventArgs e)
        {
            ISyncEngine syncEngine = GetSyncEngine();
            // We're only concerned with the device media source here.
            const MediaSource mediaSource = MediaSource.Device;
            foreach (var category in MusicTracksViewModel.TopLevelCollections)
            {
                UpdateSyncRelationshipForVm(category, mediaSource, syncEngine);
                foreach (var topLevelItem in category.FlattenedChildren)
                {
                    UpdateSyncRelationshipForVm(topLevelItem, mediaSource, syncEngine);
                }
            }
        }

        /// <summary>
        /// Reads SyncRelationship without a null check, so it relies on each view model having one;
        /// GetSyncRelationshipViewModel creates one for device nodes.
        /// </summary>
        private static void UpdateSyncRelationshipForVm(ISelectableMediaViewModel mediaItemViewModel,
                                                             MediaSource mediaSource, ISyncEngine syncEngine)
        {
             mediaItemViewModel.SyncRelationship.Controller.Update(
                 mediaItemViewModel.MediaItem,
                 syncEngine.GetSyncRelationship(mediaSource, mediaItemViewModel.MediaItem));
        }

        /// <summary>
        /// Clears the panel, then asks the desktop node whether this view's media source has a data
        /// source. An unavailable iTunes shows either the unsupported text or the not-installed
        /// text, depending on the detector status. An unavailable WMP shows the not-installed text.
        /// An available source falls through to the empty-library check.
        /// </summary>
        internal void UpdateMusicSourceWarnings()
        {
            string title = null;
            string body = null;

            // Clear out existing content so that it'll cause a repopulate of the panel when the source is changed.
            MusicTracksViewModel.LibraryErrorContent = null;

            // First check global state of music sources
            IDataSource dataSource;
            // Availability is judged by the source this view shows.
            bool isPreferredSourceAvailable = Api.NodeRegistry.Desktop.TryGetDataSource(MusicTracksViewModel.MediaSource, out dataSource);

            // If no source is available, display a message on the Music panel
            if (!isPreferredSourceAvailable)
            {
                if (MusicTracksViewModel.MediaSource == MediaSource.ITunes && dataSource == null)
                {
                    // The detector registered for iTunes is cast to DataSourceDetector to read its
                    // status; a detector of another type throws.
                    DataSourceDetector iTunesDataSourceDetector = (DataSourceDetector)Api.NodeRegistry.Desktop.DataSourceDetectors[MediaSource.ITunes];
                    if (iTunesDataSourceDetector.Status == DataSourceStatus.ActiveButUnsupported)
                    {
                        title = Language.___iTunesUnavailableTitle;
                        body = Language.___iTunesUnavailableMessage;
                    }
                    else
                    {
                        title = String.Format(Language.___NotInstalled, Language.___iTunes);
                        body = String.Format(Language.___InstallOrChangeMusicSourceFormat2, Language.___iTunes, Language.___WMP);
                    }
                }
                else if (MusicTracksViewModel.MediaSource == MediaSource.Wmp && 
                         dataSource == null)
                {
                    title = String.Format(Language.___NotInstalled, Language.___WMP);
                    body = String.Format(Language.___InstallOrChangeMusicSourceFormat2, Language.___WMP, Language.___iTunes);
                }
                // Set for every unavailable source. For a source other than iTunes or WMP, title
                // and body are still null.
                MusicTracksViewModel.LibraryErrorContent = new MessageViewModel(title, body);
            }
            else
            {
                CheckForEmptyMusicLibrary();
            }
        }

        /// <summary>
        /// Shows a message only when a library is loaded and has no content. A missing data source
        /// or library leaves the panel cleared.
        /// </summary>
        private void CheckForEmptyMusicLibrary()
        {
            // Clear out existing content so that it'll cause a repopulate of the panel when the source is changed.
            MusicTracksViewModel.LibraryErrorContent = null;

            IDataSource localMusicRepo = DataSource;
            if (localMusicRepo != null && localMusicRepo.Library != null && !localMusicRepo.Library.HasContent())
            {
                string title;
                // Library loaded, but has no content
                if (_sourceNode is DesktopNode)
                {
                    // Any active source other than iTunes is named as WMP in the title.
                    MediaSource activeMusicSource = Api.NodeRegistry.Desktop.ActiveMusicSource;
                    title = String.Format(Language.___NoSongs, (activeMusicSource == MediaSource.ITunes ? Language.___iTunes : Language.___WMP));
                }
                else
                {
                    title = Language.___NoSongsInDeviceLibrary;
                }

                // Select none of the children of the currently selected collection
                if (MusicTracksViewModel.SelectedCollection != null && MusicTracksViewModel.SelectedCollection.FlattenedLeafItemVMs != null)
                {
                    // Clears the leaf list of the selected collection and then the selected
                    // tracks, so no stale tracks remain behind the message.
                    MusicTracksViewModel.SelectedCollection.FlattenedLeafItemVMs.Clear();
                }

                // Clear out the selected tracks collection.
                if (MusicTracksViewModel.SelectedTracks != null)
                {
                    MusicTracksViewModel.SelectedTracks.Clear();
                }
                MusicTracksViewModel.LibraryErrorContent = new MessageViewModel(title, String.Empty);
            }
        }

        #region Event Subscribe/Unsubscribe

        /// <summary>
        /// Used only for non-device nodes; the matching unsubscribe below is called from Dispose
        /// for every node.
        /// </summary>
        private void SubscribeToDesktopEvents()
        {
            Api.NodeRegistry.Desktop.MusicSourceChangedEvent += OnActiveMusicSourceChanged;
            MusicTracksViewModel.MusicItemsViewModel.ApplicationContentActivated += OnMusicViewActivated;
        }

        private void UnsubscribeFromDesktopEvents()
        {
            Api.NodeRegistry.Desktop.MusicSourceChangedEvent -= OnActiveMusicSourceChanged;
            MusicTracksViewModel.MusicItemsViewModel.ApplicationContentActivated -= OnMusicViewActivated;
        }

        private void SubscribeToDeviceEvents()
        {
            // The node is refreshed before subscribing, so the handlers attach to the node the
            // registry currently holds.
            SetSourceNode();

            var deviceNode = (DeviceNode)_sourceNode;
            deviceNode.DeviceConnected += OnDeviceConnected;
            deviceNode.DeviceDisconnected += OnDeviceDisconnected;

            Api.NodeRegistry.Desktop.MusicSourceChangedEvent += RefreshSyncRelationships;
        }

        private void UnsubscribeFromDeviceEvents()
        {
            // Refreshes the node first, so the handlers come off the node that the connect
            // handlers were last attached to through the registry.
            SetSourceNode();

            // NOTE: Use cast versus ternary operator as we use cast as a won't throw operation
            var deviceNode = _sourceNode as DeviceNode;
            if (deviceNode != null)
            {
                deviceNode.DeviceConnected -= OnDeviceConnected;
                deviceNode.DeviceDisconnected -= OnDeviceDisconnected;
            }

            Api.NodeRegistry.Desktop.MusicSourceChangedEvent -= RefreshSyncRelationships;
        }

        /// <summary>
        /// Does nothing while DataSource is null. A device that connects without a data source
        /// therefore receives no library changes until a later connect.
        /// </summary>
        private void SubscribeToLibraryStructureChangedEvent()
        {
            if (DataSource != null)
            {
                DataSource.LibraryStructureChanged += _libraryChangeThrottler.OnEventRaised;
            }
        }

        private void UnsubscribeFromLibraryStructureChangedEvent()
        {
            if (DataSource != null)
            {
                DataSource.LibraryStructureChanged -= _libraryChangeThrottler.OnEventRaised;
            }
        }

        private void SubscribeToDataSourceLoadEvents()
        {
            _sourceNode.DataSourceLoadFailed += OnDataSourceLoadFailed;
            _sourceNode.DataSourceLoadStarting += OnDataSourceLoadStarting;
        }

        private void UnsubscribeFromDataSourceLoadEvents()
        {
            _sourceNode.DataSourceLoadFailed -= OnDataSourceLoadFailed;
            _sourceNode.DataSourceLoadStarting -= OnDataSourceLoadStarting;
        }

        #endregion // Event Subscribe/Unsubscribe
        
        #endregion // Methods

        #region Dispose

        /// <summary>
        /// Disposes the throttler first, then removes the device, library, desktop and load-event
        /// handlers, and finally lets the base class dispose.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _libraryChangeThrottler.Dispose();

                if (_sourceNode is DeviceNode)
                {
                    UnsubscribeFromDeviceEvents();
                }

                UnsubscribeFromLibraryStructureChangedEvent();
                UnsubscribeFromDesktopEvents();
                UnsubscribeFromDataSourceLoadEvents();
            }

            base.Dispose(isDisposing);
        }

        #endregion // Dispose
    }
}
