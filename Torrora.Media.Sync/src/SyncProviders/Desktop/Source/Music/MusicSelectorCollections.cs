/*
 * Tracks music selection by reference counting: a track is selected while at least one selected
 * list contains it. Tracks never enter the selection on their own, since SelectTrack does nothing.
 * They come in through lists, via AddTrack and RemoveTrack. A count of 0 in _trackSelection, or
 * false in _listSelection, marks an item that is known but unselected, and GetUnSelectedMediaIds
 * reports exactly those entries. Query methods copy a dictionary under its lock and then iterate
 * the copy. Device-selected and discovered tracks are wrapped in special playlists kept in
 * _specialPlaylists instead of the library.
 */
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;
using CalneVio.Common.Constants;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Sync.SyncProviders.Device.Destination;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal class MusicSelectorCollections : MusicSelector
    {
	    #region Fields

        /// <summary>
        /// Maps a track id to the number of selected lists holding it. A missing key means the
        /// track is not tracked, 0 means known but unselected, and a value above 0 means selected.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, int> _trackSelection;

	    #endregion

	    internal MusicSelectorCollections(DataSource source, IUnityContainer container)
            : base(source, container)
        {
            _trackSelection = new Dictionary<IntegerTrackId, int>();
        }

        /// <summary>
        /// Assignment through the indexer sets every existing track to 0, including any that
        /// already had a count. Until a list selects them, these tracks show up as unselected.
        /// </summary>
        protected override void InitializeTrackSelection(IEnumerable<IntegerTrackId> existingTracks)
        {
            foreach (IntegerTrackId trackId in existingTracks)
            {
                lock (_trackSelection)
                {
                    _trackSelection[trackId] = 0;
                }
            }
        }

        /// <summary>
        /// Only positive counts are counted. For example, {a:2, b:0, c:1} gives 2.
        /// </summary>
        protected override int GetSelectedTrackCount()
        {
            var selectedCount = 0;

            foreach (int selected in _trackSelection.Values)
            {
                if (selected > 0)
                {
                    ++selectedCount;
                }
            }

            return selectedCount;
        }

        /// <summary>
        /// A track whose id is missing and a track whose count is 0 both read as not selected.
        /// </summary>
        protected override bool IsTrackSelected(IMediaItem mediaItem)
        {
            Validate.AssertIsTrue<System.ArgumentException>(mediaItem is IMusicTrack);

            int refCount;
            lock (_trackSelection)
            {
                return _trackSelection.TryGetValue(((IMusicTrack)mediaItem).Id, out refCount) && refCount > 0;
            }
        }

        /// <summary>
        /// An item is missing when the library is not an IMusicLibrary, or when its id is neither
        /// in the library nor a special-playlist key.
        /// </summary>
        protected override bool ItemIsMissingFromLibrary(IMediaItem item)
        {
            var musicLibrary = _dataSource.Library as IMusicLibrary;
            return musicLibrary == null || (musicLibrary[item.Id] == null && !_specialPlaylists.ContainsKey(item.Id));
        }

        protected override SelectionChangedEventArgs SelectTrack(IMusicTrack track, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged)
        {
            // Do not select tracks in this case, because they will get added with the playlsit
            return selectionArgs;
        }

        /// <summary>
        /// Forwards to the four-argument SelectList with true as the last argument.
        /// </summary>
        protected override SelectionChangedEventArgs SelectList(IMediaItemList<IMusicTrack> list, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged)
        {
            return SelectList(list, selectionArgs, raiseSelectionChanged, true);
        }

        /// <summary>
        /// Only IMediaItemList&lt;IMusicTrack&gt; items can be deselected. Any other type is logged
        /// and throws InvalidOperationException. A list that is not selected produces empty args.
        /// </summary>
        protected override SelectionChangedEventArgs DeSelectItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(item, "item");

            SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs();
            if (item is IMediaItemList<IMusicTrack>)
            {
                var playlist = (IMediaItemList<IMusicTrack>)item;

                if (IsListSelected(playlist.Id))
                {
                    // If CanDeSelectItem returns false, the list stays recorded as false so it is
                    // reported as unselected. Otherwise its entry is dropped.
                    bool canDeselect = CanDeSelectItem(item);
                    if (!canDeselect)
                    {
                        lock (_listSelection)
                        {
                            _listSelection[playlist.Id] = false;
                        }
                    }
                    else
                    {
                        lock (_listSelection)
                        {
                            _listSelection.Remove(playlist.Id);
                        }
                    }

                    selectionArgs.ChangeThrottled = selectionThrottled;
                    selectionArgs.ItemDeselected(playlist);
                    // RemoveTrack lowers each track's count and drops the entry when the count
                    // reaches zero. For a dropped track that CanDeSelectItem refuses, a 0 entry is
                    // put back so the track still appears among the unselected ids.
                    foreach (IMusicTrack track in playlist.Items)
                    {
                        RemoveTrack(track, selectionArgs);
                        if (!_trackSelection.ContainsKey(track.Id))
                        {
                            canDeselect = CanDeSelectItem(track);
                            if (!canDeselect)
                            {
                                lock (_trackSelection)
                                {
                                    _trackSelection[track.Id] = 0;
                                }
                            }
                        }
                    }
                }

                // The event is raised only in this branch, and the collected args are returned
                // whether or not it is raised.
                if (raiseSelectionChanged)
                {
                    RaiseSelectionChangedEvent(selectionArgs);
                }
            }
            else
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, string.Format("Attempting to deselect item of type {0} named {1}", item.GetType(), item.Name));
                throw new System.InvalidOperationException("Item is not a selectable type");
            }
            return selectionArgs;
        }

        public override void Clear()
        {
            base.Clear();
            lock (_trackSelection)
            {
                _trackSelection.Clear();
            }
        }

        /// <summary>
        /// Because this is an iterator, the disposal check runs only when enumeration starts. The
        /// two phases are independent. A list type for T yields lists marked true, and a T that can
        /// hold IMusicTrack yields tracks with a positive count.
        /// </summary>
        public override IEnumerable<T> GetSelectedMediaItems<T>(bool includeSpecialLists)
        {
            Validate.NotDisposed(this);

            if (typeof(IMediaItemList<IMusicTrack>).IsAssignableFrom(typeof(T)))
            {
                IDictionary<IMediaRef, bool> listSelectionCopy;
                lock (_listSelection)
                {
                    listSelectionCopy = new Dictionary<IMediaRef, bool>(this._listSelection);
                }

                foreach (KeyValuePair<IMediaRef, bool> selected in listSelectionCopy)
                {
                    if (selected.Value)
                    {
                        // Special playlists are yielded only when includeSpecialLists is true and
                        // T accepts IMusicPlaylist. Otherwise the id is looked up in the library,
                        // and ids that do not resolve to a T are skipped.
                        if (includeSpecialLists && typeof(T).IsAssignableFrom(typeof(IMusicPlaylist)) && SpecialPlaylists.ContainsKey(selected.Key))
                        {
                            yield return (T)SpecialPlaylists[selected.Key];
                        }
                        else
                        {
                            IMediaItem item = _dataSource.Library[selected.Key];
                            if (item != null && item is T)
                            {
                                yield return (T)item;                            
                            }
                        }
                    }
                }                
            }

            if (typeof(T).IsAssignableFrom(typeof(IMusicTrack)))
            {
                IDictionary<IntegerTrackId, int> trackSelectionCopy;
                lock (_trackSelection)
                {
                    trackSelectionCopy = new Dictionary<IntegerTrackId, int>(_trackSelection);
                }

                foreach (IntegerTrackId trackId in trackSelectionCopy.Keys)
                {
                    if (trackSelectionCopy[trackId] > 0)
                    {
                        IMediaItem item = _dataSource.Library[trackId];
                        if (item != null)
                        {
                            yield return (T)item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each unselected id into an item, skipping ids that resolve to nothing or to
        /// something other than T.
        /// </summary>
        public override IEnumerable<T> GetDeSelectedMediaItems<T>()
        {
            foreach (IntegerMediaId deSelectedId in GetUnSelectedMediaIds())
            {
                // Special Playlists are not stored in the main library, so check them separately
                if (typeof(T).IsAssignableFrom(typeof(IMusicPlaylist)) && SpecialPlaylists.ContainsKey(deSelectedId))
                {
                    yield return (T) SpecialPlaylists[deSelectedId];
                }
                else
                {
                    var item = _dataSource.Library[deSelectedId];
                    if (item != null && item is T)
                    {
                        yield return (T) item;
                    }
                }
            }
        }
	
        /// <summary>
        /// Yields lists marked false first, then tracks whose count is 0 or less. Like the method
        /// above, nothing runs until enumeration begins.
        /// </summary>
        public override IEnumerable<IMediaRef> GetUnSelectedMediaIds()
        {
            Validate.NotDisposed(this);

            IDictionary<IMediaRef, bool> listSelectionCopy;
            lock (_listSelection)
            {
                listSelectionCopy = new Dictionary<IMediaRef, bool>(_listSelection);
            }

            foreach (var selected in listSelectionCopy)
            {
                if (!selected.Value)
                {
                    yield return selected.Key;
                }
            }

            // This copy is taken under the lock, and the loop reads only the copy.
            IDictionary<IntegerTrackId, int> trackSelectionCopy;
            lock (_trackSelection)
            {
                trackSelectionCopy = new Dictionary<IntegerTrackId, int>(_trackSelection);
            }
            foreach (IntegerTrackId trackId in trackSelectionCopy.Keys)
            {
                if (trackSelectionCopy[trackId] <= 0)
                {
                    yield return trackId;
                }
            }
        }
        #region Special Playlists

        /// <summary>
        /// Does nothing unless the destination content is DeviceMediaContent with at least one
        /// device-selected track. The direct cast requires the library to be a MusicLibrary. The
        /// track ids are added without checking them against the library.
        /// </summary>
        protected override void SetDeviceSelectedTracks()
        {
            var deviceContent = _destinationContent as DeviceMediaContent;

            if (deviceContent == null )
            {
                return;
            }

            var selectedTracks = deviceContent.DeviceSelectedTracks;
            if (selectedTracks.Count == 0)
            {
                return;
            }

            var selectedPlaylist = new MusicPlaylist(((MusicLibrary)_dataSource.Library), SpecialMediaIds.DeviceSelectedPlaylistId, LocalizedResources.Instance.Strings.DeviceSelectedPlaylistName, false, false);

            foreach (var trackId in selectedTracks)
            {
                selectedPlaylist.AddTrack((IntegerTrackId)trackId, true);
            }

            // The playlist is not stored in the library, so registering it here is what lets
            // ItemIsMissingFromLibrary and the special-list lookups in the query methods find it.
            _specialPlaylists[SpecialMediaIds.DeviceSelectedPlaylistId] = selectedPlaylist;
            SelectItem(selectedPlaylist, false, false);
        }

        /// <summary>
        /// Only discovered ids that TryResolve finds in the library go into the playlist. For
        /// example, 3 discovered ids with 1 resolvable give a one-track playlist. If none resolve,
        /// nothing is registered or selected.
        /// </summary>
        protected override void SetDiscoveredTracks()
        {
            //check whether the device content is null
            var musicLibrary = Source.Library as MusicLibrary;
            var deviceContent = _destinationContent as DeviceMediaContent;
            if (musicLibrary == null || deviceContent == null)
            {
                return;
            }

            //get the discovered tracks
            var discoveredTracks = deviceContent.DiscoveredTracks;
            if (discoveredTracks.Count == 0)
            {
                return;
            }

            //create the playlist
            var discoveredPlaylist = new MusicPlaylist(musicLibrary, SpecialMediaIds.DiscoveredPlaylistId, LocalizedResources.Instance.Strings.DiscoveredTracksPlaylistName, false, false);

            //iterate through all the discovered tracks
            //verify that they are not null and add them to the playlist
            IMusicTrack track;
            foreach (var trackId in discoveredTracks)
            {
                if (musicLibrary.TryResolve(trackId, out track))
                {
                    discoveredPlaylist.AddTrack(trackId, true);
                }
            }

            //only select as a playlist if there are any tracks
            if (discoveredPlaylist.TrackIds.Count > 0)
            {
                _specialPlaylists[SpecialMediaIds.DiscoveredPlaylistId] = discoveredPlaylist;
                SelectItem(discoveredPlaylist, false, false);
            }
        }
        #endregion
        /// <summary>
        /// Selection is reported only when the count goes from absent to 1. A track in two lists is
        /// reported by the first AddTrack call (count 1) but not by the second (count 2).
        /// </summary>
        protected override void AddTrack(IMusicTrack track, SelectionChangedEventArgs args)
        {
            int refCount = IncrementTrackRefCount(track.Id);
            if (args != null && refCount == 1)
            {
                args.ItemSelected(track);
            }
        }

        /// <summary>
        /// Deselection is reported only when the entry is gone afterwards, because the count
        /// reached zero or the track was never tracked. A seeded 0 entry stays in place and is not
        /// reported.
        /// </summary>
        protected override void RemoveTrack(IMusicTrack track, SelectionChangedEventArgs args)
        {
            DecrementTrackRefCount(track.Id);
            if (!_trackSelection.ContainsKey(track.Id) && args != null)
            {
                args.ItemDeselected(track);
            }
        }
        
        /// <summary>
        /// Adds refCountDiff to the stored count, reading a missing entry as 0. For example, 0 with
        /// +2 stores 2 and reports a selection, and 3 with -1 stores 2 silently. When the diff is
        /// not positive and the new count is not positive, such as 1 with -1 or 0 with 0, the else
        /// branch reports a deselection.
        /// </summary>
        protected override void HandleChangesToItem(IMusicTrack track, IMusicLibrary updatedLibrary, int refCountDiff, SelectionChangedEventArgs selectionArgs)
        {
            int refCount;

            _trackSelection.TryGetValue(track.Id, out refCount);

            var newCount = refCount + refCountDiff;
            if (refCountDiff > 0 || newCount > 0)
            {
                lock (_trackSelection)
                {
                    _trackSelection[track.Id] = newCount;
                }
                if (refCount <= 0 && newCount > 0)
                {
                    selectionArgs.ItemSelected(track);
                }
            }
            else
            {
                lock (_trackSelection)
                {
                    _trackSelection[track.Id] = 1;        // Deselecting requires a refCount of at least 1
                }

				RemoveTrack(track, selectionArgs);

				lock (_trackSelection)
                {
                    // RemoveTrack dropped the entry, so a 0 entry is put back to keep the track
                    // listed as unselected.
                    _trackSelection[track.Id] = 0;
                }
            }
        }

        protected override void SetTrackSelections(System.Collections.Generic.IEnumerable<IntegerTrackId> existingTracks)
        {
            // No Track selection in MusicSelectorCollections
            return;
        }
        
        #region Private Helper Methods

        /// <summary>
        /// A missing key reads as 0, so the first increment returns 1.
        /// </summary>
        private int IncrementTrackRefCount(IntegerTrackId trackId)
        {
            int refCount;
            _trackSelection.TryGetValue(trackId, out refCount);
            refCount++;
            lock (_trackSelection)
            {
                _trackSelection[trackId] = refCount;
            }
            return refCount;
        }

        /// <summary>
        /// Missing and zero entries are left alone, so seeded zeros never go negative. Reaching
        /// zero removes the key instead of storing 0, which is the signal RemoveTrack checks: 2
        /// becomes 1 and is stored, while 1 is removed.
        /// </summary>
        private void DecrementTrackRefCount(IntegerTrackId trackId)
        {
            int refCount;
            bool found = _trackSelection.TryGetValue(trackId, out refCount);

            if (!found || refCount == 0)
            {
                return;
            }

            refCount--;

            if (refCount == 0)
            {
                lock (_trackSelection)
                {
                    _trackSelection.Remove(trackId);
                }
            }
            else
            {
                lock (_trackSelection)
                {
                    _trackSelection[trackId] = refCount;
                }
            }
        }
        
        #endregion
    }
}
