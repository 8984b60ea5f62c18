/*
 * Holds an ordered list of track ids and resolves them to tracks through the owning library only
 * when they are read. Resolved tracks are cached in a read-only list, and a map from file
 * extension to track ids is built on demand. Each AddTrack clears both caches, so the next read
 * rebuilds them. A lock guards the id list and the cached list. Subclasses say whether they are
 * all-items providers, which decides whether adding a track asks a MusicLibrary owner to add a
 * reference to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    /// <summary>
    /// Base class for a list of tracks, such as an album.
    /// </summary>
    public abstract class MusicTrackList : MusicItem, IMediaItemList<IMusicTrack>
    {
        private readonly object _trackLock = new object();  // locked with _tracks

        private readonly List<IntegerTrackId> _tracks;
        /// <summary>
        /// Null means stale; Items rebuilds it.
        /// </summary>
        private ReadOnlyList<IMusicTrack> _tracksRO;
        /// <summary>
        /// Null means stale; FileTypeMap rebuilds it.
        /// </summary>
        private Dictionary<string, HashSet<IntegerTrackId>> _mapExtensionToTrackIndex;

        internal MusicTrackList(IMusicLibrary owner, IMediaRef id)
            : base(owner, id)
        {
            _tracks = new List<IntegerTrackId>();
        }

        public bool IsAllMediaList { get; set; }
        public bool IsSupported { get; set; }

        public IList<IntegerTrackId> TrackIds
        {
            get { return new ReadOnlyList<IntegerTrackId>(_tracks); }
        }

        public virtual string FilterText
        {
            get { return Name; }
        }

        public void AddTrack(IntegerTrackId trackId, bool guaranteedUnique)
        {
            // -1 appends to the end.
            AddTrack(trackId, -1, guaranteedUnique);
        }

        /// <summary>
        /// Adds a track to the list, assigning it at a position in the album.
        /// -1 specifies no position.
        /// </summary>
        public void AddTrack(IntegerTrackId trackId, int atPosition, bool guaranteedUnique)
        {
            // Don't allow to add a track more than once.
            if (!guaranteedUnique && _tracks.Contains(trackId)) { return; }

            // Track resolving is expensive, so don't do it unless it's a new track.
            IMusicTrack track;

            // The id list and the cache change together under the lock, so Items never caches
            // tracks from a half-updated list.
            lock (_trackLock)
            {
                if (atPosition < 0)
                {
                    _tracks.Add(trackId);
                }
                else
                {
                    // 0 puts the track first; a position past Count makes List.Insert throw.
                    _tracks.Insert(atPosition, trackId);
                }
                // We may have changed the contents of our cache.
                _tracksRO = null;
            }

            // An id that does not resolve stays in the list but gets no reference, and all-items
            // providers never add references.
            if (Owner.TryResolve(trackId, out track) && !IsAllItemsProvider)
            {
                // Add a reference to this track.
                var library = Owner as MusicLibrary;
                if (library != null) { library.AddReferenceToTrack(track.Id); }
            }

            // Dropped so FileTypes regroups the tracks, new one included.
            _mapExtensionToTrackIndex = null;
        }

        public IEnumerable<string> FileTypes
        {
            get
            {
                return FileTypeMap.Keys;
            }
        }

        private Dictionary<string, HashSet<IntegerTrackId>> FileTypeMap
        {
            get
            {
                if (_mapExtensionToTrackIndex == null) { _mapExtensionToTrackIndex = BuildFileTypeMap(); }
                return _mapExtensionToTrackIndex;
            }
        }

        private Dictionary<string, HashSet<IntegerTrackId>> BuildFileTypeMap()
        {
            var map = new Dictionary<string, HashSet<IntegerTrackId>>();

            foreach (IMusicTrack track in Items)
            {
                AddToFileTypes(track, map);
            }
            return map;
        }

        private void AddToFileTypes(IMusicTrack track,
                                    IDictionary<string, HashSet<IntegerTrackId>> map)
        {
            // Keys use the default case-sensitive string comparer.
            string fileExt = track.Location.FileExtension;

            HashSet<IntegerTrackId> tracks;
            // E.g. two tracks sharing one extension and a third with another give two keys, the
            // first holding two ids.
            if (!map.TryGetValue(fileExt, out tracks))
            {
                tracks = new HashSet<IntegerTrackId>();
                map[fileExt] = tracks;
            }
            tracks.Add(track.Id);
        }

        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            // Yields tracks only when T is IMusicTrack or a type it implements, such as
            // IMediaItem; any other T, e.g. an album type, yields nothing.
            if (typeof(T).IsAssignableFrom(typeof(IMusicTrack)))
            {
                foreach (IMusicTrack track in Items)
                {
                    T mediaItem = track as T;
                    if (mediaItem != null)
                    {
                        yield return mediaItem;
                    }
                }
            }
        }

        public IEnumerable<IMediaItem> GetLeafMediaItems()
        {
            foreach (IMusicTrack track in Items)
            {
                yield return track;
            }
        }

        public IMusicTrack this[IMediaRef mediaItemId]
        {
            get
            {
                var id = mediaItemId as IntegerTrackId;
                IMusicTrack track = null;

                // Non-track ids and ids that do not resolve give null.
                if (id != null) { Owner.TryResolve(id, out track); }

                return track;
            }
        }

        public int Count
        {
            get
            {
                // Counts stored ids, so it can be larger than what Items returns when some ids
                // fail to resolve.
                return _tracks.Count;
            }
        }

        public IEnumerable<IMusicTrack> Items
        {
            get
            {
                lock (_trackLock)
                {
                    if (_tracksRO == null)
                    {
                        var tracks = new List<IMusicTrack>();

                        foreach (var trackId in _tracks)
                        {
                            IMusicTrack track;

                            // Ids that fail to resolve, or resolve to null, are skipped but not
                            // removed.
                            if (Owner.TryResolve(trackId, out track) &&
                                track != null)
                            {
                                tracks.Add(track);
                            }
                        }
                        _tracksRO = new ReadOnlyList<IMusicTrack>(tracks);
                    }
                    return _tracksRO;
                }
            }
        }

        #region IMediaItemProvider Members

        // Required because the lookup function differs (indexers can't be overridden in C#.)
        IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId]
        {
            // Forwards to the typed indexer, so both access paths return the same track or null.
            get { return this[mediaItemId]; }
        }

        #endregion IMediaItemProvider Members

        public abstract bool IsAllItemsProvider { get; }
    }
}
