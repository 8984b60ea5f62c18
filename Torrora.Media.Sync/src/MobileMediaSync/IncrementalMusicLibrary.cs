/*
 * Compares an earlier music library (the first) with a later one (the second) and exposes only
 * their difference as a library of its own. The difference covers new or changed tracks and
 * playlists, new albums, artists, genres and album artists, and items deleted since the first
 * library. The constructor fills most of these collections at once, plus a playlist holding the id
 * of every new or changed track; the deleted artist, album, genre and album-artist sets are
 * instead queried from both libraries each time they are enumerated. AddTrack extends the
 * difference afterwards. PlaylistModifications stays empty until FinalizePlaylists turns playlists
 * whose old contents survive as one contiguous run into prepend, append and delete edits.
 * HasExcessiveChanges weighs the difference against the second library's size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Format.TLE;
using Torrora.Media.MobileMediaSync.Multiplatform;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;

namespace Torrora.Media.Sync.MobileMediaSync
{
    public class IncrementalMusicLibrary : IIncrementalMusicLibrary
    {
        private readonly IMusicLibrary _firstLibrary;
        private readonly IMusicLibrary _secondLibrary;

        // Variables for generating incremental music lists
        private readonly bool _incrementalWithIndex;
        /// <summary>
        /// Keyed by track id, so the Dictionary.Add calls in the constructor and in AddTrack throw
        /// ArgumentException when an id is already present.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, IMusicTrack> _newOrModifiedTracks = new Dictionary<IntegerTrackId, IMusicTrack>();

        /// <summary>
        /// Not readonly because FinalizePlaylists replaces it with the library-compatible set of
        /// playlists.
        /// </summary>
        private Dictionary<IntegerPlaylistId, IMusicPlaylist> _newOrModifiedPlaylists =
            new Dictionary<IntegerPlaylistId, IMusicPlaylist>();

        private readonly Dictionary<IntegerArtistId, IMusicArtist> _firstAlbumArtists =
            new Dictionary<IntegerArtistId, IMusicArtist>();

        private readonly Dictionary<IntegerArtistId, IMusicArtist> _secondAlbumArtists =
            new Dictionary<IntegerArtistId, IMusicArtist>();

        private readonly List<IMusicAlbum> _newAlbums = new List<IMusicAlbum>();
        private readonly List<IMusicArtist> _newArtists = new List<IMusicArtist>();
        private readonly List<IMusicGenre> _newGenres = new List<IMusicGenre>();
        private readonly List<IMusicTrack> _deletedTracks = new List<IMusicTrack>();
        private readonly List<IMusicPlaylist> _deletedPlaylists = new List<IMusicPlaylist>();
        private readonly List<PlaylistModification> _modifiedPlaylists = new List<PlaylistModification>();
        /// <summary>
        /// Receives the id of every track put into the difference, in the order found; exposed as
        /// CompletePlaylist.
        /// </summary>
        private readonly PlaylistBuilder _completePlaylist;
        /// <summary>
        /// Both filters use TleVideoInclusion.InternalUseOnly; the second library's filter cleans
        /// the constructor's playlist copies, and the first library's filter cleans the original
        /// playlists before GeneratePlaylistChanges diffs them.
        /// </summary>
        private readonly TleMusicTrackFilter _firstLibraryFilter;
        private readonly TleMusicTrackFilter _secondLibraryFilter;

        /// <summary>
        /// Defaults incrementalWithIndex to true.
        /// </summary>
        public IncrementalMusicLibrary(IMusicLibrary firstLibrary, IMusicLibrary secondLibrary)
            : this(firstLibrary, secondLibrary, true)
        {
        }

        public IncrementalMusicLibrary(IMusicLibrary firstLibrary, IMusicLibrary secondLibrary, bool incrementalWithIndex)
        {
            _firstLibrary = firstLibrary;
            _secondLibrary = secondLibrary;
            _incrementalWithIndex = incrementalWithIndex;
            _completePlaylist = new PlaylistBuilder();

            _firstLibraryFilter = new TleMusicTrackFilter(_firstLibrary, TleVideoInclusion.InternalUseOnly);
            _secondLibraryFilter = new TleMusicTrackFilter(_secondLibrary, TleVideoInclusion.InternalUseOnly);

            // Incremental Tracks
            foreach (IMusicTrack track in _secondLibrary.Tracks)
            {
                IMusicTrack originalTrack;
                // A track enters the difference when its id is missing from the first library, or
                // when HasTrackChanged finds differing metadata.
                if (!_firstLibrary.TryResolve(track.Id, out originalTrack) || HasTrackChanged(originalTrack, track))
                {
                    _completePlaylist.AddTrack(track.Id);
                    _newOrModifiedTracks.Add(track.Id, track);
                }
            }

            // Incremental Playlists
            foreach (IMusicPlaylist playlist in _secondLibrary.Playlists)
            {
                // All-items and all-media lists never enter the difference.
                if (!playlist.IsAllItemsProvider && !playlist.IsAllMediaList)
                {
                    IMusicPlaylist originalPlaylist;
                    if (!_firstLibrary.TryResolve(playlist.Id, out originalPlaylist)
                        || HasPlaylistChanged(originalPlaylist, playlist))
                    {
                        // Stores a filtered rebuild rather than the library's own playlist, so
                        // GeneratePlaylistChanges later compares it against an original that went
                        // through the same filtering.
                        _newOrModifiedPlaylists.Add(playlist.Id, RemoveVideosFromPlaylist(_secondLibrary, playlist, _secondLibraryFilter));
                    }
                }
            }

            // Index album artists of both libraries
            _firstAlbumArtists = _firstLibrary.AlbumArtists.ToDictionary(a => a.Id);
            // These replace the dictionaries from the field initializers; ToDictionary throws if a
            // library lists two album artists with the same id.
            _secondAlbumArtists = _secondLibrary.AlbumArtists.ToDictionary(a => a.Id);

            // A deletion is any id in the first library that no longer resolves in the second;
            // metadata is not consulted.
            _deletedTracks.AddRange(_firstLibrary.Tracks.Where(t => !_secondLibrary.TryResolve(t.Id, out IMusicTrack track)).ToList());
            _deletedPlaylists.AddRange(_firstLibrary.Playlists.Where(p => !_secondLibrary.TryResolve(p.Id, out IMusicPlaylist playlist)));

            // Albums, artists and genres count as new only by missing id, so an album whose
            // details changed under the same id is not listed.
            _newAlbums.AddRange(_secondLibrary.Albums.Where(a => !_firstLibrary.TryResolve(a.Id, out IMusicAlbum oldAlbum)));
            _newArtists.AddRange(_secondLibrary.Artists.Where(a => !_firstLibrary.TryResolve(a.Id, out IMusicArtist oldArtist)));
            _newGenres.AddRange(_secondLibrary.Genres.Where(a => !_firstLibrary.TryResolve(a.Id, out IMusicGenre oldGenre)));
        }

        public IntegerLibraryId Id => _firstLibrary.Id;

        IMediaRef IMediaItem.Id => Id;

        public IMusicPlaylist CompletePlaylist => _completePlaylist;

        public IEnumerable<IMusicArtist> Artists => _newArtists;

        public IEnumerable<IMusicAlbum> Albums => _newAlbums;

        public IEnumerable<IMusicGenre> Genres => _newGenres;

        /// <summary>
        /// Re-evaluated on every enumeration from the two dictionaries filled in the constructor.
        /// </summary>
        public IEnumerable<IMusicArtist> AlbumArtists => _secondAlbumArtists.Values.Where(a => !_firstAlbumArtists.ContainsKey(a.Id));

        /// <summary>
        /// Unlike the lists filled in the constructor, these query both libraries each time they
        /// are enumerated, so they reflect the libraries' state at the time of reading.
        /// </summary>
        public IEnumerable<IMusicArtist> DeletedArtists
            => _firstLibrary.Artists.Where(a => !_secondLibrary.TryResolve(a.Id, out IMusicArtist newArtist));

        public IEnumerable<IMusicAlbum> DeletedAlbums
            => _firstLibrary.Albums.Where(a => !_secondLibrary.TryResolve(a.Id, out IMusicAlbum oldAlbum));

        public IEnumerable<IMusicGenre> DeletedGenres
            => _firstLibrary.Genres.Where(g => !_secondLibrary.TryResolve(g.Id, out IMusicGenre genre));

        public IEnumerable<IMusicArtist> DeletedAlbumArtists
            => _firstAlbumArtists.Values.Where(a => !_secondAlbumArtists.ContainsKey(a.Id));

        public IEnumerable<IMusicTrack> DeletedTracks => _deletedTracks;

        public IEnumerable<IMusicPlaylist> DeletedPlaylists => _deletedPlaylists;

        public IEnumerable<PlaylistModification> PlaylistModifications => _modifiedPlaylists;

        public IEnumerable<IMusicPlaylist> Playlists => _newOrModifiedPlaylists.Values;

        public IEnumerable<IMusicTrack> Tracks => _newOrModifiedTracks.Values;

        public int TrackCount => _newOrModifiedTracks.Count;

        /// <summary>
        /// Resolves only within the difference; a track unchanged between the libraries returns
        /// false.
        /// </summary>
        public bool TryResolve(IntegerTrackId id, out IMusicTrack item)
            => _newOrModifiedTracks.TryGetValue(id, out item);

        public bool IncrementalWithIndex => _incrementalWithIndex;

        public void Dispose()
        {
        }

        /// <summary>
        /// Detects a changed track by comparing its metadata,
        /// not only the reference.
        /// </summary>
        private static bool HasTrackChanged(IMusicTrack original, IMusicTrack latest)
        {
            // Title is compared with string inequality and the rest with Equals; the album is
            // compared by Id only, so different album objects with the same id count as unchanged.
            // Metadata outside these seven checks never marks a track as changed.
            return original.Title != latest.Title
                    || !Equals(original.Artist, latest.Artist)
                    || !Equals(original.Album.Id, latest.Album.Id)
                    || !Equals(original.Genre, latest.Genre)
                    || !Equals(original.AlbumArtist, latest.AlbumArtist)
                    || !Equals(original.TrackNumber, latest.TrackNumber)
                    || !Equals(original.DiscNumber, latest.DiscNumber);
        }

        static bool HasPlaylistChanged(IMusicPlaylist original, IMusicPlaylist latest)
        {
            // SequenceEqual is order-sensitive, so [1,2] becoming [2,1] counts as a change even
            // though the same tracks remain.
            return original.Name != latest.Name || 
                original.IsEditable != latest.IsEditable ||
                !original.TrackIds.SequenceEqual(latest.TrackIds);
        }

        public bool UpdateTrackDRMStatus(IntegerTrackId trackId, bool? hasDrm)
        {
            throw new NotImplementedException();
        }

        public bool UpdateTrackEncoding(IntegerTrackId trackId, string encoding)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<T> GetTrackLists<T>() where T : IMediaItemList<IMusicTrack>
        {
            throw new NotImplementedException();
        }

        public void AddReferenceToTrack(IntegerTrackId trackId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds the track to the complete playlist and the difference, throwing if its id is
        /// already there, then records its artist, album and genre as new when neither the new
        /// lists nor previousReducedLibrary already have them.
        /// </summary>
        public void AddTrack(IMusicTrack track, IMusicLibrary previousReducedLibrary)
        {
            _completePlaylist.AddTrack(track.Id);
            _newOrModifiedTracks.Add(track.Id, track);

            // The list check uses Equals on the object while the library check uses the id; both
            // must miss before the artist is added.
            if (!_newArtists.Contains(track.Artist) && !previousReducedLibrary.TryResolve(track.Artist.Id, out IMusicArtist _))
            {
                _newArtists.Add(track.Artist);
            }

            if (!_newAlbums.Contains(track.Album) && !previousReducedLibrary.TryResolve(track.Album.Id, out IMusicAlbum _))
            {
                _newAlbums.Add(track.Album);
            }

            if (!_newGenres.Contains(track.Genre) && !previousReducedLibrary.TryResolve(track.Genre.Id, out IMusicGenre _))
            {
                _newGenres.Add(track.Genre);
            }
        }

        public Torrora.Common.Filesystem.StreamBuilders.ILocation Location => throw new NotImplementedException();

        public string Name => throw new NotImplementedException();

        public long SizeInBytes => throw new NotImplementedException();

        public bool HasContent()
        {
            throw new NotImplementedException();
        }

        public bool IsCached => false;

        #region Not Implemented

        public IMusicTrack Resolve(IntegerTrackId id)
        {
            throw new NotImplementedException();
        }

        public IMusicPlaylist Resolve(IntegerPlaylistId id)
        {
            throw new NotImplementedException();
        }

        public bool TryResolve(IntegerPlaylistId id, out IMusicPlaylist item)
        {
            throw new NotImplementedException();
        }

        public IMusicArtist Resolve(IntegerArtistId id)
        {
            throw new NotImplementedException();
        }

        public bool TryResolve(IntegerArtistId id, out IMusicArtist item)
        {
            throw new NotImplementedException();
        }

        public IMusicGenre Resolve(IntegerGenreId id)
        {
            throw new NotImplementedException();
        }

        public bool TryResolve(IntegerGenreId id, out IMusicGenre item)
        {
            throw new NotImplementedException();
        }

        public IMusicAlbum Resolve(IntegerAlbumId id)
        {
            throw new NotImplementedException();
        }

        public bool TryResolve(IntegerAlbumId id, out IMusicAlbum item)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            throw new NotImplementedException();
        }

        public IMediaItem this[ IMediaRef mediaItemId] => throw new NotImplementedException();

        public bool IsAllItemsProvider => throw new NotImplementedException();

        public long GetSizeInBytes() => throw new NotImplementedException();

        public bool TryResolve(IMediaRef mediaItemId, out IMediaItem item) => throw new NotImplementedException();

        public bool TryGetMediaItemByPath(IFullPath path, out IMediaItem foundMediaItem) => throw new NotImplementedException();

        public IMediaItem FindMatchingMediaItem(IMediaItem mediaItem) => throw new NotImplementedException();

        public IMediaItem GetAllMediaItemList() => throw new NotImplementedException();

        public ITopLevelMusicList ArtistsList => throw new NotImplementedException();

        public ITopLevelMusicList AlbumsList => throw new NotImplementedException();

        public ITopLevelMusicList GenresList => throw new NotImplementedException();

        public ITopLevelMusicList PlaylistsList => throw new NotImplementedException();

        #endregion

        public bool HasChangesForReducedLibrary()
        {
            // Only tracks and playlists count here; new artists, albums or genres on their own do
            // not.
            return _newOrModifiedTracks.Count > 0 || _newOrModifiedPlaylists.Count > 0
                || _deletedTracks.Count > 0  || _deletedPlaylists.Count > 0;
        }

        public void FinalizePlaylists(IMusicLibrary library)
        {
            // A copy is iterated because GeneratePlaylistChanges removes entries from
            // _newOrModifiedPlaylists inside this loop, and removing from the live dictionary
            // during enumeration would throw InvalidOperationException.
            Dictionary<IntegerPlaylistId, IMusicPlaylist> canonicalPlaylists = new
                Dictionary<IntegerPlaylistId, IMusicPlaylist>(_newOrModifiedPlaylists);
            // The compatible set is keyed by playlist id; the predicate tells the importer which
            // track ids resolve in the target library.
            Dictionary<IntegerPlaylistId, IMusicPlaylist> newPlaylists = ReducedMusicLibraryImporter.GetLibraryCompatiblePlaylists(
                    _newOrModifiedPlaylists.Values, trackId => library.TryResolve(trackId, out IMusicTrack _))
                .ToDictionary(playlist => playlist.Id);

            // update modified playlists
            foreach (IMusicPlaylist playlist in canonicalPlaylists.Values)
            {
                // Only playlists whose compatible version kept the same track count are diffed;
                // the others are sent whole through newPlaylists.
                if (IsPlaylistModifiable(playlist, newPlaylists))
                {
                    // Playlists missing from the first library are new, so they skip diffing and
                    // stay whole.
                    if (_firstLibrary.TryResolve(playlist.Id, out IMusicPlaylist original))
                    {
                        GeneratePlaylistChanges(original, playlist, library);
                    }

                    // GeneratePlaylistChanges removes the id once it has recorded a modification,
                    // so the playlist is dropped from the full list and sent only as an edit.
                    if (!_newOrModifiedPlaylists.ContainsKey(playlist.Id))
                    {
                        newPlaylists.Remove(playlist.Id);
                    }
                }
            }

            // From here on, Playlists yields the compatible versions, minus those expressed as
            // modifications.
            _newOrModifiedPlaylists = newPlaylists;
        }

        /// <summary>
        /// Tries each start position in the new playlist until the filtered original matches from
        /// there. Tracks before that position become prepends, tracks after the matched run become
        /// appends, and original tracks missing from newLibrary become deletions by their index in
        /// the filtered original. Example: old [A,B,C], new [X,A,C,Y], B gone. Start 0 fails (X≠A),
        /// so X is prepended. Start 1 matches A, skips B as deleted index 1, matches C, and ends at
        /// 3. Y is appended, with firstTrackAppendIndex 3.
        /// </summary>
        private void GeneratePlaylistChanges(IMusicPlaylist originalPlaylist, IMusicPlaylist newPlaylist,
            IMusicLibrary newLibrary)
        {
            var indicesToDelete = new List<int>();
            var tracksToPrepend = new List<IntegerTrackId>();
            var tracksToAppend = new List<IntegerTrackId>();
            int index = 0;
            int? firstTrackAppendIndex = null;
            bool equivalenceIsEstablished = false;

            // Filtering here makes the indices refer to the same video-free view that the
            // constructor built for the new playlist.
            originalPlaylist = RemoveVideosFromPlaylist(_firstLibrary, originalPlaylist, _firstLibraryFilter);

            for (; index < newPlaylist.Count; index++)
            {
                if (IsOriginalPlaylistEquivalentToNewPlaylistAtIndex(originalPlaylist, newPlaylist, newLibrary, ref index, out List<int> deletedIndices))
                {
                    equivalenceIsEstablished = true;
                    indicesToDelete.AddRange(deletedIndices);
                    break;
                }

                IntegerTrackId firstPrependTrackId = newPlaylist.TrackIds[index];
                tracksToPrepend.Add(firstPrependTrackId);
            }

            // No start position matched (an empty new playlist included), so nothing is recorded
            // and the playlist stays whole.
            if (!equivalenceIsEstablished)
            {
                return;
            }

            // firstTrackAppendIndex stays null when the matched run reaches the end of the new
            // playlist.
            if (index < newPlaylist.Count)
            {
                firstTrackAppendIndex = index;
            }

            for (; index < newPlaylist.Count; index++)
            {
                IntegerTrackId appendTrackId = newPlaylist.TrackIds[index];
                tracksToAppend.Add(appendTrackId);
            }

            // When there is nothing to prepend, append or delete, nothing is recorded and the
            // playlist remains in the full list.
            if (tracksToPrepend.Count > 0 || tracksToAppend.Count > 0 || indicesToDelete.Count > 0)
            {
                AddPlaylistModification(newPlaylist, tracksToAppend, tracksToPrepend, indicesToDelete, firstTrackAppendIndex);
                _newOrModifiedPlaylists.Remove(newPlaylist.Id);
            }
        }

        private void AddPlaylistModification(IMusicPlaylist newPlaylist,
            List<IntegerTrackId> tracksToAppend, List<IntegerTrackId> tracksToPrepend,
            List<int> indicesToDelete, int? firstAppendedTrackIndex)
        {
            var modification = new PlaylistModification()
            {
                PlaylistId = newPlaylist.Id,
                PlaylistName = newPlaylist.Name,
                FirstAppendedTrackIndex = firstAppendedTrackIndex
            };
            modification.AppendedTrackIds.AddRange(tracksToAppend);
            modification.PrependedTrackIds.AddRange(tracksToPrepend);
            modification.IndicesToDelete.AddRange(indicesToDelete);

            _modifiedPlaylists.Add(modification);
        }

        /// <summary>
        /// Walks the old and new playlists in step from newStartIndex. Old tracks absent from
        /// newLibrary are skipped and recorded as deleted, and any resolvable old track that
        /// differs from the new track at that position fails the match. Example: old [A,B], new
        /// [A,C], B still in library: A matches, then B≠C returns false. On success, newStartIndex
        /// is moved to the first new position after the matched run.
        /// </summary>
        private static bool IsOriginalPlaylistEquivalentToNewPlaylistAtIndex(IMusicPlaylist oldPlaylist,
            IMusicPlaylist newPlaylist, IMusicLibrary newLibrary, ref int newStartIndex,
            out List<int> deletedTrackIndices)
        {
            deletedTrackIndices = new List<int>();
            int oldIndex = 0;
            int newIndex = newStartIndex;

            while (newIndex < newPlaylist.Count && oldIndex < oldPlaylist.Count)
            {
                IntegerTrackId oldId = oldPlaylist.TrackIds[oldIndex];
                if (!newLibrary.TryResolve(oldId, out IMusicTrack _))
                {
                    deletedTrackIndices.Add(oldIndex);
                    oldIndex++;
                }
                else
                {
                    IntegerTrackId newId = newPlaylist.TrackIds[newIndex];
                    if (newId != oldId)
                    {
                        return false;
                    }

                    newIndex++;
                    oldIndex++;
                }
            }

            // The new playlist ran out first, so the leftover old tracks are acceptable only if
            // every one has left newLibrary.
            while (oldIndex < oldPlaylist.Count)
            {
                IntegerTrackId oldId = oldPlaylist.TrackIds[oldIndex];
                if (newLibrary.TryResolve(oldId, out IMusicTrack _))
                {
                    return false;
                }

                deletedTrackIndices.Add(oldIndex);
                oldIndex++;
            }

            if (oldIndex == oldPlaylist.Count)
            {
                newStartIndex = newIndex;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the playlist owned by this library, keeping only tracks that resolve in the
        /// given library and pass the filter; ids that fail to resolve are dropped as well. Tracks
        /// are added with addIfAlreadyInPlaylist set to false.
        /// </summary>
        private IMusicPlaylist RemoveVideosFromPlaylist(IMusicLibrary library, IMusicPlaylist playlist, TleMusicTrackFilter trackFilter)
        {
            var filteredPlaylist = new MusicPlaylist(this, playlist.Id, playlist.Name, playlist.IsEditable, playlist.IsAllMediaList);

            foreach (IntegerTrackId trackId in playlist.TrackIds)
            {
                if (library.TryResolve(trackId, out IMusicTrack track))
                {
                    if (trackFilter.ShouldIncludeTrack(track))
                    {
                        filteredPlaylist.AddTrack(trackId, addIfAlreadyInPlaylist: false);
                    }
                }
            }

            return filteredPlaylist;
        }

        static bool IsPlaylistModifiable(IMusicPlaylist playlist,
            Dictionary<IntegerPlaylistId, IMusicPlaylist> reducedPlaylists)
        {
            // True only when a reduced version exists and kept every track of the canonical one.
            if (reducedPlaylists.TryGetValue(playlist.Id, out IMusicPlaylist newPlaylist) &&
                newPlaylist.Count == playlist.Count)
            {
                return true;
            }

            return false;
        }

        public bool HasExcessiveChanges()
        {
            // The library probably couldn't be changed that much during normal usage
            double threshold = this._secondLibrary.TrackCount / 1000 * 6;
            threshold = Math.Max(5, threshold);

            // A modified track weighs 0.1 and a deletion weighs 1. With a threshold of 12, 50
            // modified and 8 deleted tracks give 5 + 8 = 13, which exceeds it.
            if (this._newOrModifiedTracks.Count * 0.1 + this._deletedTracks.Count * 1 > threshold)
            {
                return true;
            }

            return false;
        }
    }
}
