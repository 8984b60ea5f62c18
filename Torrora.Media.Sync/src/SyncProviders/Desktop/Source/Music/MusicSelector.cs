using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using log4net;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Events;
using CalneVio.Services.DeviceManager;
using Torrora.Media.Common;
using Torrora.Media.Configuration.Presets;
using Torrora.Media.DataAccess;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using Torrora.Media.Source;
using Torrora.Media.Device.Services;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device.Interchange.Status;
using CalneVio.Services.Device.Interfaces;
using Torrora.Media.CommandRunner.SyncEvents;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal abstract class MusicSelector : DisposableBase, IMusicSelector
    {
        #region Constructors and finalizers

        internal MusicSelector(DataSource source, IUnityContainer container)
        {
            Validate.ParamNotNull(source, "source");

            Validate.ParamNotNull(source.Library, "source.Library");

            _dataSource = source;

            _aggregator = container.Resolve<IEventAggregator>();

            _listSelection = new Dictionary<IMediaRef, bool>();

            _specialPlaylists = new Dictionary<IMediaRef, IMusicPlaylist>();

            source.LibraryStructureChanged += OnLibraryStructureChanged;
        }
        #endregion

        #region Private Fields
        protected readonly DataSource              _dataSource;

        protected readonly Dictionary<IMediaRef, bool> _listSelection;

        /// <summary>
        /// A selection interface to obtain lists not dependent on library streaming
        /// </summary>
        protected readonly IDictionary<IMediaRef, IMusicPlaylist> _specialPlaylists;

        // when this selector is constructed, there are no selected tracks. When the destination repository (iTunes) is
        // asked to initialized this selector, calls to SelectTracks will be made (via SelectTrackSelectionAndAddFile). 
        // To avoid the generation of events while these items are added we use this flag which is only changed once the
        // initialization is complete.
        protected bool _isInitialized;

        protected IDestinationContent _destinationContent;

        protected readonly IDictionary<string, bool> _unknownSelectedPlaylists =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        //_removedPlaylists flag used to prevent user initiated removals from being selected again
        protected readonly IDictionary<IMediaRef, bool> _removedPlaylistIds =
            new Dictionary<IMediaRef, bool>();

        protected readonly Object _isInitializedLock = new object();

        protected readonly IEventAggregator _aggregator;
        #endregion

        #region Abstract methods
        /// <summary>
        /// Implementers should use this method to initialize selections on their objects. 
        /// 
        /// All external events that would normally be triggered by such a selection (e.g. SelectionChanged)
        /// should be suppressed if _isInitialized is false.
        /// </summary>
        /// <param name="existingTracks"></param>
        protected abstract void InitializeTrackSelection(IEnumerable<IntegerTrackId> existingTracks);
        protected abstract int GetSelectedTrackCount();
        protected abstract bool IsTrackSelected(IMediaItem mediaItem);
        protected abstract bool ItemIsMissingFromLibrary(IMediaItem item);
        protected abstract SelectionChangedEventArgs SelectTrack(IMusicTrack track, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged);
        protected abstract SelectionChangedEventArgs SelectList(IMediaItemList<IMusicTrack> list, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged);
        protected abstract void AddTrack(IMusicTrack track, SelectionChangedEventArgs args);
        protected abstract void RemoveTrack(IMusicTrack track, SelectionChangedEventArgs args);
        protected abstract void HandleChangesToItem(IMusicTrack track, IMusicLibrary updatedLibrary, int refCountDiff, SelectionChangedEventArgs selectionArgs);
        protected abstract void SetTrackSelections(IEnumerable<IntegerTrackId> existingTracks);
        protected abstract SelectionChangedEventArgs DeSelectItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled);

        public abstract IEnumerable<T> GetSelectedMediaItems<T>(bool includeSpecialLists) where T : class, IMediaItem;

        /// <summary>
        /// Returns a collection of media items that have at some point been selected but have since been de-selected.
        /// </summary>
        public abstract IEnumerable<T> GetDeSelectedMediaItems<T>() where T : IMediaItem;

        /// <summary>
        /// Returns a collection of media IDs have been removed from the library and manually de-selected.
        /// </summary>
        public abstract IEnumerable<IMediaRef> GetUnSelectedMediaIds();
        
        
        
        /// <remarks>
        /// AlbumArt and manual playlists can't be derived from source.Library.
        /// </remarks>
        protected abstract void SetDeviceSelectedTracks();
        protected abstract void SetDiscoveredTracks();

        #endregion

        #region Public Properties
        public IDictionary<IMediaRef, IMusicPlaylist> SpecialPlaylists
        {
            get { return _specialPlaylists; }
        }
        #endregion

        #region Protected Properties
        protected IMusicLibrary MusicLibrary
        {
            [SuppressMessage("Microsoft.Maintainability", "CA1062:Disable once PossibleNullReferenceReturn", Justification = "via code review see #SyncingMediaMS-17681")]
            [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
            get
            {
                return (IMusicLibrary)this.Source.Library;
            }
        }
        #endregion

        #region Public Events
        
        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        public event EventHandler<PreviewItemEventArgs> PreviewSelectItem;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        public event EventHandler<PreviewItemEventArgs> PreviewDeSelectItem;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        public event EventHandler<LibraryStructureChangeEventArgs> PreviewLibraryChange;

        #endregion

        #region Public Properties

        public DataSource Source
        {
            get
            {
                Validate.NotDisposed(this);
                return _dataSource;
            }
        }

        /// <remarks>
        /// This flag is mainly to protect code that runs after IsInitialized returns true from executing partially (
        /// e.g. not all of the selection events are raised.) Otherwise its possible to have a partially updated state
        /// by the time the InitializeWithDestinationPlaylist call is complete.
        /// </remarks>
        public bool IsInitialized
        {
            [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
            get
            {
                lock (_isInitializedLock)
                {
                    return _isInitialized;
                }
            }

        }
        #endregion

        public void SelectItems(IEnumerable<IMediaItem> items)
        {
            var args = new SelectionChangedEventArgs();

            args.ChangeThrottled = false;

            foreach (var item in items)
            {
                args.Append(this.SelectItem(item, false, false));
            }

            this.RaiseSelectionChangedEvent(args);
        }

		public void SelectItem(IMediaItem item)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(item, "item");

            this.SelectItem(item, true, false);
        }

        public void SelectItem(IMediaItem item, bool selectionThrottled)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(item, "item");

            this.SelectItem(item, true, selectionThrottled);
        }

        public void DeselectItems(IEnumerable<IMediaItem> items)
        {
            var args = new SelectionChangedEventArgs();

            args.ChangeThrottled = false;

            foreach (var item in items)
            {
                args.Append(this.DeSelectItem(item, false, false));
            }

            this.RaiseSelectionChangedEvent(args);
        }

        /// <summary>
        /// Populate the event args and then raise an event based on the event args.
        /// </summary>	
        public void DeSelectItem(IMediaItem item)
        {
            DeSelectItem(item, true, false);
        }

        public void DeSelectItem(IMediaItem item, bool selectionThrottled)
        {
            DeSelectItem(item, true, selectionThrottled);
        }

        public virtual void Clear()
        {
            Validate.NotDisposed(this);

            lock (_listSelection) { _listSelection.Clear(); }
            lock (_unknownSelectedPlaylists) { _unknownSelectedPlaylists.Clear(); }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        public virtual void InitializeWithDestinationContents(ISyncDestinationProvider destinationProvider)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(destinationProvider, "destinationProvider");
            Validate.AssertNotNull(destinationProvider.Content);

            IEnumerable<IntegerTrackId> existingTrackIds;

            lock (_isInitializedLock)
            {
                _destinationContent = destinationProvider.Content;

                this.Clear();

                existingTrackIds = _destinationContent.GetExistingMediaIds<IntegerTrackId>();

                this.InitializeTrackSelection(existingTrackIds);

                foreach (IntegerPlaylistId playlistId in _destinationContent.GetExistingMediaIds<IntegerPlaylistId>())
                {
                    this.InitializePlaylistSelection(playlistId);
                }

                foreach (IntegerArtistId id in _destinationContent.GetExistingMediaIds<IntegerArtistId>())
                {
                    this.InitializeItemSelection(id);
                }

                foreach (IntegerAlbumId id in _destinationContent.GetExistingMediaIds<IntegerAlbumId>())
                {
                    this.InitializeItemSelection(id);
                }

                foreach (IntegerGenreId id in _destinationContent.GetExistingMediaIds<IntegerGenreId>())
                {
                    this.InitializeItemSelection(id);
                }

                this.SetDiscoveredTracks();

                this.SetDeviceSelectedTracks();

                this.SetTrackSelections(existingTrackIds);

                _isInitialized = true;
            }
        }

        public IEnumerable<T> GetSelectedMediaItems<T>() where T : class, IMediaItem
        {
            Validate.NotDisposed(this);

            return this.GetSelectedMediaItems<T>(true);
        }

        public IEnumerable<T> GetSelectedMediaItems<T>(IMediaRef parent) where T : class, IMediaItem
        {
            throw new NotImplementedException();
        }

        public IDictionary<IMediaRef, OrphanedFsdsItemData> GetOrphanedMedia<T>() where T : class, IMediaRef
        {
            throw new NotImplementedException("No concept of orphaned media for music.");
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        public bool IsSelected(IMediaItem item)
        {
            Validate.NotDisposed(this);

            if (item == null)
            {
                return false;
            }

            if (item is IMediaItemList<IMusicTrack>)
            {
                var list = item as IMediaItemList<IMusicTrack>;

                return this.IsListSelected(list.Id);
            }

            if (item is IMusicTrack)
            {
                return this.IsTrackSelected(item);
            }

            return false;
        }

        public void NotifyListeners()
        {
            Validate.NotDisposed(this);

            var selectionChangedEventArgs = new SelectionChangedEventArgs();

            selectionChangedEventArgs.ItemsSelected<IMusicPlaylist>(
                this.GetSelectedMediaItems<IMusicPlaylist>());
            selectionChangedEventArgs.ItemsSelected<IMusicTrack>(
                this.GetSelectedMediaItems<IMusicTrack>());
            selectionChangedEventArgs.ItemsDeselected<IMusicPlaylist>(
                this.GetDeSelectedMediaItems<IMusicPlaylist>());
            selectionChangedEventArgs.ItemsDeselected<IMusicTrack>(
                this.GetDeSelectedMediaItems<IMusicTrack>());
            selectionChangedEventArgs.ChangeThrottled = false;

            this.RaiseSelectionChangedEvent(selectionChangedEventArgs);
        }

        protected void RaiseSelectionChangedEvent(SelectionChangedEventArgs selectionArgs)
        {
            Eventer.Raise(this, this.SelectionChanged, selectionArgs);
        }

        protected void InitializeItemSelection(IMediaRef id)
        {
            var item = this.Source.Library[id];
            if (item == null)
            {
                lock (_listSelection)
                {
                    _listSelection[id] = false;
                }
            }
            else
            {
                this.SelectItem(item, false, false);
            }
        }

        /// <summary>
        /// SelectItem(); this will fail on a playlist if the manual playlist's parent smart list 
        /// is already in the destination provider. 
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        protected virtual void InitializePlaylistSelection(IMediaRef id)
        {
            IMediaItem item = this.Source.Library[id];

            if (item == null)
            {
                if (SpecialPlaylists.ContainsKey(id))
                {
                    item = SpecialPlaylists[id];
                }
            }

            if (item == null)
            {
                lock (_listSelection)
                {
                    _listSelection[id] = false;
                }

                lock (_removedPlaylistIds)
                {
                    if (_removedPlaylistIds.ContainsKey(id))
                    {
                        //Don't add this playlist as a selection if was removed by the user previously
                        return;
                    }
                }

                ISyncedItem syncedItem;
                if (_destinationContent.TryGetSyncedItem(id, out syncedItem))
                {
                    var playlistName = GetPlaylistNameFromSyncedItem(syncedItem);
                    if (!string.IsNullOrEmpty(playlistName))
                    {
                        //Ok so we have a synced item playlist id, but not one in the library.
                        //Before marking this as an 'unknown'...'selected' playlist, check the library for a playlist with the same name
                        //as the synced file name. If found, both mark them as selected and let it elegantly handle updating the selection
                        //to use the library version of the playlist.
                        var libraryPlaylist = GetLibraryPlaylistByName(playlistName);
                        if (libraryPlaylist != null)
                        {
                            lock (_listSelection)
                            {
                                _listSelection[libraryPlaylist.Id] = true;
                            }
                        }
                        else
                        {
                            lock (_unknownSelectedPlaylists)
                            {
                                _unknownSelectedPlaylists[playlistName] = true;
                            }
                        }
                    }
                }
            }
            else
            {
                this.SelectItem(item, false, false);
            }
        }

        /// <summary>
        /// Retrieves the playlist name to be used to attempt to find the playlist in the
        /// library. This name is generall the name of the file on the device as an iPod playlist
        /// does not know its actuall name after it has been loaded onto the iPod.
        /// </summary>
        /// <param name="syncedItem"></param>
        /// <returns></returns>
        private static string GetPlaylistNameFromSyncedItem(ISyncedItem syncedItem)
        {
            var filePath = ((IManagedItem)syncedItem).FilePath as IFilePath;
            if (filePath != null)
            {
                return filePath.FileNameWithoutExtension;
            }
            return null;
        }

        /// <summary>
        /// Attempts to retrieve the playlist from the library, if the library is the right kind of library.
        /// </summary>
        /// <param name="playlistName"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        private IMusicPlaylist GetLibraryPlaylistByName(string playlistName)
        {
            var library = this.Source.Library as IMusicLibrary;
            if (library != null)
            {
                return library.Playlists.FirstOrDefault(p => p.Name == playlistName);
            }
            return null;
        }

        #region IDisposable Implementation and logic
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataSource.LibraryStructureChanged -= this.OnLibraryStructureChanged;
            }

            base.Dispose(disposing);
        }
        #endregion
        #region Protected Methods
        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        protected bool CanSelectItem(IMediaItem item)
        {
            if (this.ItemIsMissingFromLibrary(item))
            {
                return false;
            }
            else
            {
                var previewEventArgs = new PreviewItemEventArgs(item);
                var handler = this.PreviewSelectItem;
                if (handler != null)
                {
                    handler(this, previewEventArgs);
                }
                return !previewEventArgs.IsVetoed;
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        protected bool CanDeSelectItem(IMediaItem item)
        {
            var previewDeSelectEventArgs = new PreviewItemEventArgs(item);
            var handler = this.PreviewDeSelectItem;
            if (handler != null)
            {
                handler(this, previewDeSelectEventArgs);
            }
            return !previewDeSelectEventArgs.IsVetoed;
        }

        protected SelectionChangedEventArgs SelectItem(IMediaItem item, bool raiseSelectionChanged, bool throttleSelection)
        {
            var selectionChangedEventArgs = new SelectionChangedEventArgs();
            selectionChangedEventArgs.ChangeThrottled = throttleSelection;

            if (item is IMusicTrack)
            {
                var track = item as IMusicTrack;
                this.SelectTrack(track, selectionChangedEventArgs, raiseSelectionChanged);
            }
            else if (item is IMediaItemList<IMusicTrack>)
            {
                var list = (IMediaItemList<IMusicTrack>)item;
                this.SelectList(list, selectionChangedEventArgs, raiseSelectionChanged);
            }
            else
            {
                throw new InvalidOperationException("Item is not a selectable type");
            }

            if (raiseSelectionChanged)
            {
                this.RaiseSelectionChangedEvent(selectionChangedEventArgs);
            }

            return selectionChangedEventArgs;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        protected virtual SelectionChangedEventArgs SelectList(IMediaItemList<IMusicTrack> list, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged, bool selectListItems)
        {
            if (!this.IsListSelected(list.Id) && this.CanSelectItem(list))
            {
                lock (_listSelection)
                {
                    _listSelection[list.Id] = true;
                }

                selectionArgs.ItemSelected(list);

                if (selectListItems)
                {
                    foreach (IMusicTrack track in list.Items)
                    {
                        this.AddTrack(track, selectionArgs);
                    }
                }
            }

            return selectionArgs;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        private void OnLibraryStructureChanged(object sender, EventArgs args)
        {
            lock (_isInitializedLock)
            {
                if (!_isInitialized)
                {
                    return;
                }
            }

            var libraryStructureArgs = (LibraryStructureChangeEventArgs)args;


            if (libraryStructureArgs.AllMediaItemsListChanges != null)
            {
                // Getting back a diff in the library, so fire event so derived classes can khow whats going on
                Eventer.Raise(this, this.PreviewLibraryChange, libraryStructureArgs);
            }

            var changes = libraryStructureArgs.DetectedChanges;
            var selectionChangedEventArgs = new SelectionChangedEventArgs();

            foreach (var change in changes)
            {
                switch (change.ChangeType)
                {
                    case ListChangeType.ContentsAdded:
                    case ListChangeType.ContentsRemoved:
                        this.HandleChangesToExistingPlaylist(libraryStructureArgs.UpdatedProvider, libraryStructureArgs.OldProvider, change, selectionChangedEventArgs);
                        break;
                    case ListChangeType.Removed:
                        this.HandleRemovedPlaylist(libraryStructureArgs.OldProvider, change, selectionChangedEventArgs);
                        break;
                    case ListChangeType.Added:
                        this.HandleAddedPlaylist(libraryStructureArgs.UpdatedProvider, change, selectionChangedEventArgs);
                        break;
                }
            }


            if (libraryStructureArgs.AllMediaItemsListChanges != null)
            {
                this.HandleChangesToArtistAndGenre(libraryStructureArgs.UpdatedProvider, libraryStructureArgs.OldProvider, libraryStructureArgs.AllMediaItemsListChanges,
                    selectionChangedEventArgs);

                this.HandleAddedAlbumArt(libraryStructureArgs.UpdatedProvider, libraryStructureArgs.AllMediaItemsListChanges, selectionChangedEventArgs);
            }

            this.SetDeviceSelectedTracks();
            this.SetDiscoveredTracks();


            this.RaiseSelectionChangedEvent(selectionChangedEventArgs);

            if (libraryStructureArgs.ChangesFound())
            {
                // Perform a null publish, all subscribers do is inform the user that we have detected a music library
                     // change and will be performing a save operation.
               
                _aggregator.GetEvent<LibraryUpdateProcessed>().Publish(VoidType.Instance);

            }
        }

        /// <summary>
        /// The playlist is selected if it is one of the ones that were in the unknown selected playlists
        /// prior to the change.
        /// </summary>
        /// <param name="updatedLibrary"></param>
        protected virtual void HandleAddedPlaylist(IMediaItemProvider updatedLibrary, ListStructureChange change, SelectionChangedEventArgs args)
        {
            var library = (IMusicLibrary)updatedLibrary;
            var playlistId = (IntegerPlaylistId)change.ListId;
            var playlist = library.Resolve(playlistId);
                     
            if (playlist != null)
            {
                args.ItemAdded(playlist);

                lock (_unknownSelectedPlaylists)
                {
                    // This is probably neccessary, but I haven't been able to come up with a scenario
                    // where it would be needed. Nonetheless, it remains:
                    // remove playlist from _unknownSelectedPlaylists and select it.
                    if (_unknownSelectedPlaylists.ContainsKey(playlist.Name))
                    {
                        _unknownSelectedPlaylists.Remove(playlist.Name);
                        this.SelectItem(playlist, false, false);
                    }
                }
            }
        }

        private void HandleAddedAlbumArt(IMediaItemProvider updatedLibrary, ListStructureChange change, SelectionChangedEventArgs args)
        {
            //Can't handle album art changes without an updated media track list.
            //Some derived classes may implement this by querying the updated library for all media items.
            if (updatedLibrary == null)
            {
                return;
            }

            foreach (var kv in change.MediaItemsAlbumArtDiff)
            {
                var musicTrack = (IMusicTrack)updatedLibrary[kv.Key];
                if (this.IsSelected(musicTrack))
                {
                    args.ItemUpdated(musicTrack);
                }
            }
        }

        private void HandleRemovedPlaylist(IMediaItemProvider oldLibrary, ListStructureChange change, SelectionChangedEventArgs selectionArgs)
        {
            var library = (IMusicLibrary)oldLibrary;
            var playlistId = (IntegerPlaylistId)change.ListId;
            var playlist = library.Resolve(playlistId);
            if (playlist != null)
            {
                this.DeSelectItem(playlist, true, false);
                selectionArgs.ItemRemoved(playlist);

                lock (_removedPlaylistIds)
                {
                    //Record this playlist id was removed by a user action
                    _removedPlaylistIds[playlist.Id] = true;
                }
            }
        }

        private void HandleChangesToExistingPlaylist(IMediaItemProvider updatedLibrary, IMediaItemProvider oldLibrary, ListStructureChange change, SelectionChangedEventArgs selectionArgs)
        {

            var library = (IMusicLibrary)updatedLibrary;
            var playlist = library.Resolve((IntegerPlaylistId)change.ListId);
            if (playlist != null)
            {
                selectionArgs.ItemUpdated(playlist);

                if (this.IsListSelected(playlist.Id))
                {

                    IMusicTrack track;

                    foreach (var trackId in change.MediaItemsRefCountDiff.Keys)
                    {
                        track = updatedLibrary[trackId] as IMusicTrack;

                        if (track == null)
                        {
                            track = oldLibrary[trackId] as IMusicTrack;
                        }

                        if (track != null)
                        {
                            this.HandleChangesToItem(track,
                                                     (MusicLibrary)updatedLibrary,
                                                     change.MediaItemsRefCountDiff[trackId],
                                                     selectionArgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// since playlists are currently the only lists that are reference counted & can contain albums,
        /// we need to clean up so the media item track count does not incorrectly count tracks from albums 
        /// that have been removed from a playlist but the model has not been refreshed.
        /// </summary>
        /// <param name="updatedLibrary"></param>
        /// <param name="selectionArgs"></param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:Disable once High Cyclomatic Complexity", Justification = "via code review see #SyncingMediaMS-17681")]
        protected virtual void HandleChangesToArtistAndGenre(IMediaItemProvider updatedLibrary, IMediaItemProvider oldLibrary, ListStructureChange change, SelectionChangedEventArgs selectionArgs)
        {
            IMusicTrack track;
            foreach (var trackId in change.MediaItemsRefCountDiff.Keys)
            {
                track = updatedLibrary[trackId] as IMusicTrack;

                if (track == null)
                {
                    track = oldLibrary[trackId] as IMusicTrack;
                }

                if (track != null)
                {

                    if (this.IsListSelected(track.Artist.Id) || this.IsListSelected(track.Genre.Id) || this.IsListSelected(track.Album.Id))
                    {
                        this.HandleChangesToItem(track,
                                                 (IMusicLibrary)updatedLibrary,
                                                 change.MediaItemsRefCountDiff[trackId],
                                                 selectionArgs);
                    }
                }
            }
        }

        protected bool IsListSelected(IMediaRef listId)
        {
            bool selected;

            lock (_listSelection)
            {
                if (_listSelection.TryGetValue(listId, out selected))
                {
                    return selected;
                }
            }

            return false;
        }
        #endregion

    }
}
