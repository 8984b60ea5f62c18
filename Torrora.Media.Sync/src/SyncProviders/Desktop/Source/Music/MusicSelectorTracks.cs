/*
 * Tracks which music tracks and playlists are chosen for syncing from a desktop library, keeping
 * per-track state in a map from track id to flag alongside the base class's list map. A true flag
 * means selected. A false flag is an entry kept as unselected, which RemoveTrack writes when
 * CanDeSelectItem refuses. A missing key reads as unselected. Existing, device-selected and
 * discovered tracks are seeded through InitializeItemSelection; selection and deselection update
 * the maps and record each change in a SelectionChangedEventArgs; the query methods enumerate
 * copies of the maps to report selected or unselected items.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal sealed class MusicSelectorTracks : MusicSelector
    {
        /// <summary>
        /// Keyed by track id: true counts as selected, false is a retained unselected entry, and an
        /// absent key reads as unselected in IsTrackSelected.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, bool> _trackSelection;

        internal MusicSelectorTracks(DataSource source, IUnityContainer container) : base(source, container)
        {
            _trackSelection = new Dictionary<IntegerTrackId, bool>();
        }

        /// <summary>
        /// This override adds nothing; SetTrackSelections is where existing tracks are passed to
        /// InitializeItemSelection.
        /// </summary>
        protected override void InitializeTrackSelection(IEnumerable<IntegerTrackId> existingTracks)
        {
        }

        protected override void SetTrackSelections(IEnumerable<IntegerTrackId> existingTracks)
        {
            foreach (var trackId in existingTracks)
            {
                InitializeItemSelection(trackId);
            }
        }

        /// <summary>
        /// Counts only true flags, so entries kept as false after a refused deselection are left
        /// out; e.g. {1:true, 2:false, 3:true} gives 2.
        /// </summary>
        protected override int GetSelectedTrackCount()
        {
            var count = 0;
            foreach (var isSelected in _trackSelection.Values)
            {
                if (isSelected)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Test if a track is selected.
        /// </summary>
        /// <param name="mediaItem">to be tested</param>
        protected override bool IsTrackSelected(IMediaItem mediaItem)
        {
            // The cast below requires an IMusicTrack, which this assertion checks first.
            Validate.AssertIsTrue<ArgumentException>(mediaItem is IMusicTrack);

            bool isSelected;
            if (_trackSelection.TryGetValue(((IMusicTrack) mediaItem).Id, out isSelected))
            {
                return isSelected;
            }
            // An id never added to the map counts as not selected.
            return false;
        }

        protected override bool ItemIsMissingFromLibrary(IMediaItem item)
        {
            // Any library that is not an IMusicLibrary makes every item count as missing.
            var lib = _dataSource.Library as IMusicLibrary;
            return (lib == null || lib[item.Id] == null);
        }

        protected override SelectionChangedEventArgs SelectTrack(IMusicTrack track, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged)
        {
            // An already-selected track produces no change, and nothing is recorded in
            // selectionArgs.
            if (!IsTrackSelected(track))
            {
                // The map is set before AddTrack, which only records the change in the event args
                // and does not touch the map.
                _trackSelection[track.Id] = true;
                AddTrack(track, selectionArgs);
            }

            return selectionArgs;
        }

        protected override SelectionChangedEventArgs SelectList(IMediaItemList<IMusicTrack> list, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged)
        {
            return SelectList(list, selectionArgs, raiseSelectionChanged, false);
        }

        protected override void InitializePlaylistSelection(IMediaRef id)
        {
            // New playlists start with a false entry, so they appear in GetUnSelectedMediaIds
            // until selected.
            lock (_listSelection)
                _listSelection[id] = false;
        }

        protected override SelectionChangedEventArgs DeSelectItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(item, "item");

            var selectionArgs = new SelectionChangedEventArgs();
            selectionArgs.ChangeThrottled = selectionThrottled;

            var track = item as IMusicTrack;
            if (track != null)
            {
                RemoveTrack(track, selectionArgs);
            }
            else if (item is IMediaItemList<IMusicTrack>)
            {
                var list = (IMediaItemList<IMusicTrack>)item;
                if (IsListSelected(list.Id))
                {
                    // A list that cannot be fully deselected keeps a false entry instead of being
                    // removed, matching what RemoveTrack does for tracks.
                    var shouldStayTransparent = !CanDeSelectItem(item);
                    if (shouldStayTransparent )
                    {
                        lock (_listSelection)
                            _listSelection[list.Id] = false;
                    }
                    else
                    {
                        lock (_listSelection)
                            _listSelection.Remove(list.Id);
                    }
                    // Only lists that were selected are reported; deselecting an unselected list
                    // changes nothing and leaves selectionArgs empty.
                    selectionArgs.ItemDeselected(list);
                }
            }
            else
            {
                // Anything that is neither a music track nor a list of music tracks is logged and
                // rejected.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, string.Format("Attempting to deselect item of type {0} named {1}", item.GetType(), item.Name));
                throw new InvalidOperationException("Item is not a selectable type");
            }

            // With false, the change is only returned in selectionArgs and no event is raised
            // here.
            if (raiseSelectionChanged)
            {
                RaiseSelectionChangedEvent(selectionArgs);
            }
            return selectionArgs;
        }

        public override void Clear()
        {
            base.Clear();

            // Empties the track map under the same lock RemoveTrack uses, after the base class has
            // cleared its own state.
            lock (_trackSelection)
                _trackSelection.Clear();
        }


        public override IEnumerable<T> GetSelectedMediaItems<T>(bool includeSpecialLists)
        {
            Validate.NotDisposed(this);

            // Runs only when an IMusicTrack can be stored as T, e.g. T of IMusicTrack, IMediaItem
            // or object; for any other T the sequence is empty.
            if (typeof (T).IsAssignableFrom(typeof (IMusicTrack)))
            {
                IDictionary<IntegerTrackId, bool> trackSelectionCopy;
                // The loop walks a copy because this is an iterator: the body runs lazily as the
                // caller enumerates, the live map may change between steps, and enumerating a
                // Dictionary that changed throws.
                trackSelectionCopy = new Dictionary<IntegerTrackId, bool>(_trackSelection);

                // walk tracks
                foreach (var trackId in trackSelectionCopy.Keys)
                {
                    if (trackSelectionCopy[trackId])
                    {
                        var item = _dataSource.Library[trackId];
                        // Ids whose track is no longer in the library are skipped rather than
                        // yielded as null.
                        if (item != null)
                            yield return (T)item;
                    }
                }
            }
        }


        public override IEnumerable<T> GetDeSelectedMediaItems<T>()
        {
            // The foreach casts each reference to IntegerMediaId, and the is-check keeps only
            // items of the requested type that the library still holds.
            foreach (IntegerMediaId id in GetUnSelectedMediaIds())
            {
                var item = _dataSource.Library[id];
                if (item != null && item is T)
                    yield return (T)item;
            }
        }

        public override IEnumerable<IMediaRef> GetUnSelectedMediaIds()
        {
            Validate.NotDisposed(this);

            // first to the list items
            IDictionary<IMediaRef, bool> listSelectionCopy = null;
            lock (_listSelection)
            {
                // Both maps are copied before yielding so that later changes during lazy
                // enumeration cannot break the loops; unselected lists come out before unselected
                // tracks.
                listSelectionCopy = new Dictionary<IMediaRef, bool>(_listSelection);
            }
            foreach (var selected in listSelectionCopy)
            {
                if (!selected.Value)
                    yield return selected.Key;
            }

            // then walk the tracks
            IDictionary<IntegerTrackId, bool> trackSelectionCopy;
            trackSelectionCopy = new Dictionary<IntegerTrackId, bool>(_trackSelection);
            foreach (var trackId in trackSelectionCopy.Keys)
            {
                if (!trackSelectionCopy[trackId])
                    yield return trackId;
            }
        }

        protected override void SetDeviceSelectedTracks()
        {
            // Works only for a MusicLibrary source and a device destination; any other pairing
            // leaves selections unchanged.
            var lib = Source.Library as Torrora.Media.Music.MusicLibrary;
            var dest = _destinationContent as SyncProviders.Device.Destination.DeviceMediaContent;
            if (lib == null || dest == null)
                return;

            var deviceTracks = dest.DeviceSelectedTracks;
            foreach (var id in deviceTracks)
            {
                // The device list stores raw long ids, so each is wrapped as a track id; ids the
                // library cannot resolve are skipped.
                var trackId = new IntegerTrackId(id);
                IMusicTrack item;
                if (lib.TryResolve(trackId, out item))
                {
                    InitializeItemSelection(trackId);
                }
            }
        }

        protected override void SetDiscoveredTracks()
        {
            var lib = Source.Library as Torrora.Media.Music.MusicLibrary;
            var dest = _destinationContent as SyncProviders.Device.Destination.DeviceMediaContent;
            if (lib == null || dest == null)
                return;

            // Unlike the device-selected list, discovered ids are already IntegerTrackId values,
            // and only those the library resolves are seeded.
            var discoveredTracks = dest.DiscoveredTracks;
            foreach (var id in discoveredTracks)
            {
                IMusicTrack item;
                if (lib.TryResolve(id, out item))
                {
                    InitializeItemSelection(id);
                }
            }
        }

        protected override void AddTrack(IMusicTrack track, SelectionChangedEventArgs args)
        {
            if (args != null)
            {
                args.ItemSelected(track);
            }
        }

        protected override void RemoveTrack(IMusicTrack track, SelectionChangedEventArgs args)
        {
            // Unselected or unknown tracks are ignored, so nothing is recorded in args for them.
            if (!IsTrackSelected(track))
                return;

            // When CanDeSelectItem refuses, the entry stays as false, so the track is reported by
            // GetUnSelectedMediaIds; otherwise the key is dropped and the track appears in neither
            // query.
            var shouldStayTransparent = !CanDeSelectItem(track);
            if (shouldStayTransparent)
            {
                lock (_trackSelection)
                    _trackSelection[track.Id] = false;
            }
            else
            {
                lock (_trackSelection)
                    _trackSelection.Remove(track.Id);
            }

            if (args != null)
            {
                args.ItemDeselected(track);
            }
        }

        protected override void HandleChangesToItem(IMusicTrack track, IMusicLibrary updatedLibrary, int refCountDiff, SelectionChangedEventArgs selectionArgs)
        {
            bool isSelected;
            // A missing key leaves isSelected false.
            _trackSelection.TryGetValue(track.Id, out isSelected);
            // Negative diff: a selected track is removed only if updatedLibrary can no longer
            // resolve it; e.g. a diff of -1 for a track that still resolves keeps it selected.
            if (refCountDiff < 0)
            {
                IMusicTrack target;
                if (isSelected && !updatedLibrary.TryResolve(track.Id, out target))
                {
                    RemoveTrack(track, selectionArgs);
                }
            }
            // A positive diff on an unselected track selects it without raising an event, then
            // AddTrack records it in selectionArgs for the caller; a zero diff changes nothing.
            if (refCountDiff > 0 && !isSelected)
            {
                SelectItem(track, false, false);
                AddTrack(track, selectionArgs);
            }
        }
    }
}
