using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncProviders;
using Validate = Torrora.Common.Utilities.Validate;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Builds a whitelisted music library from a selection of tracks
    /// </summary>
    public class ReducedMusicLibraryBuilder
    {
        private readonly IMusicLibrary _sourceLibrary;
        private readonly IContentCompatibility _compatibility;
        private readonly IAutofillChooser<IMusicTrack> _autofillChooser;
        private readonly int _maxTrackCount;
        /// <summary>
        /// Tracks chosen for the reduced library, keyed by id; its count must never exceed
        /// _maxTrackCount.
        /// </summary>
        private Dictionary<IntegerTrackId, IMusicTrack> _allTracks = new Dictionary<IntegerTrackId, IMusicTrack>();
        /// <summary>
        /// Source tracks that may be chosen: compatible ones plus every track in an editable
        /// playlist.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, IMusicTrack> _allSourceTracks = new Dictionary<IntegerTrackId, IMusicTrack>();
        private readonly Dictionary<IntegerTrackId, bool> _editablePlaylistTracks = new Dictionary<IntegerTrackId, bool>();

        public ReducedMusicLibraryBuilder(IMusicLibrary sourceLibrary, IContentCompatibility compatibility,
                                          IAutofillChooser<IMusicTrack> autofillChooser, int maxTrackCount)
        {
            _sourceLibrary = sourceLibrary;
            _compatibility = compatibility;
            _autofillChooser = autofillChooser;
            _maxTrackCount = maxTrackCount;
            // Must run before GenerateSourceTracks, which reads this set to keep editable playlist
            // tracks even when incompatible.
            PopulateEditablePlaylistTracks();
        }

        public IMusicLibrary Build(IList<IMusicTrack> selectedItems)
        {
            var allPlaylistsFit = false;
            // A library that already fits is returned as is, with no compatibility filtering.
            if (_sourceLibrary.TrackCount <= _maxTrackCount)
            {
                return _sourceLibrary;
            }

            GenerateSourceTracks();

            // When every eligible track fits, all of them are taken and no selection is needed.
            if (_allSourceTracks.Count <= _maxTrackCount)
            {
                _allTracks = new Dictionary<IntegerTrackId, IMusicTrack>(_allSourceTracks);
            }
            else
            {
                //Add the selected items first
                AddSelectedTracks(selectedItems);

                //Then, add playlist tracks
                if (_allTracks.Count < _maxTrackCount)
                {
                    // Only true when every remaining editable playlist track fit; this tells the
                    // importer whether playlists are complete.
                    allPlaylistsFit = AddPlaylistTracks();
                }

                //Then, add random tracks (inluding non-editable playlist tracks)
                if (_allTracks.Count < _maxTrackCount)
                {
                    // Already chosen tracks are passed in, and the capacity manager gets their
                    // count, so the random pick only fills what is left; e.g. 800 chosen of 1000
                    // leaves 200.
                    AddItems(GetRandomTracks(_maxTrackCount, new List<IMusicTrack>(_allTracks.Values)));
                }
            }

            // Selected tracks, playlist tracks and random picks together must stay within the
            // limit.
            Validate.AssertIsTrue<InvalidOperationException>(_allTracks.Count <= _maxTrackCount);

            return ConstructLibrary(_sourceLibrary.Playlists, allPlaylistsFit);
        }

        private IMusicLibrary ConstructLibrary(IEnumerable<IMusicPlaylist> playlists, bool allPlaylistsFit)
        {
            // The cast assumes the source library id is an IntegerMediaId; any other id type
            // throws InvalidCastException.
            var libraryImporter = new ReducedMusicLibraryImporter(((IntegerMediaId)_sourceLibrary.Id).AsInt64, _allTracks);
            libraryImporter.AddPlaylists(playlists, allPlaylistsFit);
            return MusicLibrary.GetLibrary(libraryImporter, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Applies incremental changes over the source library with no track limit; later entries
        /// replace earlier ones by id, and deletions run after updates.
        /// </summary>
        public IMusicLibrary Build(IIncrementalMusicLibrary incrementalChanges)
        {
            // First, get copies of the _sourceLibrary tracks and playlists
            _allTracks = _sourceLibrary.Tracks.ToDictionary(t => t.Id);
            var allPlaylists = _sourceLibrary.Playlists.ToDictionary(p => p.Id);

            // Incorporate the tracks and playlists in the incremental changes
            foreach (var track in incrementalChanges.Tracks)
            {
                _allTracks[track.Id] = track;
            }
            foreach (var track in incrementalChanges.DeletedTracks)
            {
                _allTracks.Remove(track.Id);
            }
            foreach (var playlist in incrementalChanges.Playlists)
            {
                allPlaylists[playlist.Id] = playlist;
            }
            foreach (var playlist in incrementalChanges.DeletedPlaylists)
            {
                allPlaylists.Remove(playlist.Id);
            }

            // Note: We don't check if all the playlists fit in this case.
            return ConstructLibrary(allPlaylists.Values, false);
        }

        /// <summary>
        /// Add all tracks fromt the the non-selected playlists.
        /// </summary>
        /// <returns>
        /// Returns true if all playlist tracks were added.
        /// </returns>
        private bool AddPlaylistTracks()
        {
            var unselectedPlaylistTracks = GetUnselectedPlaylistTracks(_sourceLibrary);

            //Determine if all unselected playlist tracks fit in the reserved capacity
            var newTrackCount = _allTracks.Count + unselectedPlaylistTracks.Count;
            // Example: 300 chosen plus 500 playlist tracks with a limit of 1000 gives 800, so all
            // are added.
            if (newTrackCount <= _maxTrackCount)
            {
                // Optimization: Avoid random autofill if possible
                AddItems(unselectedPlaylistTracks);
                return true;
            }
            else
            {
                //If not, randomly select from the unselected tracks
                var desiredPlaylistCount = _maxTrackCount - _allTracks.Count;
                AddItems(GetRandomTracks(desiredPlaylistCount, unselectedPlaylistTracks));
                return false;
            }
        }

        /// <summary>
        /// Get a random list of playlist tracks
        /// </summary>
        private IList<IMusicTrack> GetRandomTracks(int maxTrackCount, IList<IMusicTrack> selectedItems)
        {
            var result = new List<IMusicTrack>();
            var capacityManager = new TleAutofillCapacityManager<IMusicTrack>(selectedItems.Count, maxTrackCount);

            var autofillSelection = AutofillSelectionStrategy.AutofillSelection(
                    _autofillChooser,
                    capacityManager,
                    _compatibility,
                    selectedItems,
                    _sourceLibrary);

            result.AddRange(autofillSelection.Values);

            return result;
        }

        /// <summary>
        /// Returns tracks in the editable playlists that are not yet added to _allTracks
        /// </summary>
        private List<IMusicTrack> GetUnselectedPlaylistTracks(IMusicLibrary sourceLibrary)
        {
            var result = new List<IMusicTrack>();
            IMusicTrack track;
            // Copy of the chosen tracks, also used to skip tracks that repeat across playlists so
            // each appears once.
            var possibleTracks = new Dictionary<IntegerTrackId, IMusicTrack>(_allTracks);

            var editablePlaylists = sourceLibrary.Playlists.Where(p => p.IsEditable);
            foreach (var editablePlaylist in editablePlaylists) //Each playlist
            {
                foreach (var trackId in editablePlaylist.TrackIds) //Each track in the playlist
                {
                    if (!possibleTracks.TryGetValue(trackId, out track))//if not _allTracks then
                    {
                        // Ids that no longer resolve in the source library are skipped.
                        if (sourceLibrary.TryResolve(trackId, out track))//if found in _sourceLibrary then
                        {
                            result.Add(track);
                            possibleTracks.Add(trackId, track);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a list of unselected items.
        /// </summary>
        private void AddItems(IEnumerable<IMusicTrack> itemsToAdd)
        {
            foreach (var itemToAdd in itemsToAdd)
            {
                // Makes sure that we are only adding tracks from the source library (stay compatible)
                if (_allSourceTracks.ContainsKey(itemToAdd.Id))
                {
                    _allTracks.Add(itemToAdd.Id, itemToAdd);
                }
            }
        }

        /// <summary>
        /// Adds the selected items.
        /// </summary>
        private void AddSelectedTracks(IList<IMusicTrack> selectedItems)
        {
            // Selected tracks alone may not exceed the limit.
            Validate.AssertIsTrue<InvalidOperationException>(selectedItems.Count <= _maxTrackCount);
            AddItems(selectedItems);
        }

        /// <summary>
        /// Generates the _allSourceTracks collection by scrubbing compatible tracks
        /// </summary>
        private void GenerateSourceTracks()
        {
            //enumerate to see which tracks are compatible
            foreach (var track in _sourceLibrary.Tracks)
            {
                // Editable playlist tracks are kept even when incompatible so those playlists can
                // still be built.
                if (_editablePlaylistTracks.ContainsKey(track.Id) || _compatibility.IsCompatible(track))
                {
                    _allSourceTracks.Add(track.Id, track);
                }
            }
        }

        /// <summary>
        /// Adds all track ids to _editablePlaylistTracks
        /// Allows quick lookup when checking for compatibility
        /// </summary>
        private void PopulateEditablePlaylistTracks()
        {
            var editablePlaylists = _sourceLibrary.Playlists.Where(p => p.IsEditable); //each editable playlist
            foreach (var editablePlaylist in editablePlaylists)
            {
                foreach (var trackId in editablePlaylist.TrackIds) //each track
                {
                    // Set as a dictionary so tracks in several playlists are stored once.
                    _editablePlaylistTracks[trackId] = true;
                }
            }
        }
    }
}
