/*
 * Keeps a music list's tracks in order, possibly with the same track more than once, together with
 * a dictionary from track id to track for lookups and a lazily built map from file extension to
 * track ids. Every change to the tracks happens under _trackLock and clears the extension map so
 * that it is rebuilt on the next read. Readers get snapshots: Tracks copies the list under the
 * lock, and Items, Count, GetLeafMediaItems and GetMediaItems all go through it. The match
 * signature comes from the subclass's GenerateMatchSignature on first request and is then reused.
 */
#region

using System.Collections.Generic;

#endregion

namespace Torrora.Media.Music
{
    public abstract class MusicTrackList : MusicItem, IMediaItemList<IMusicTrack>, IMatchableMediaItem
    {
        /// <summary>
        /// Holds one entry per distinct track id while _tracks may repeat a track; lookups and
        /// containment checks use only this.
        /// </summary>
        private readonly IDictionary<IntegerTrackId, IMusicTrack> _tracksById;
        private List<IMusicTrack> _tracks;
        /// <summary>
        /// Null means stale; FileTypeMap rebuilds it on the next read.
        /// </summary>
        private Dictionary<string, HashSet<IntegerTrackId>> _mapExtensionToTrackIndex;

        private MatchSignature _matchSignature;

        protected abstract MatchSignature GenerateMatchSignature();

        private readonly object _trackLock = new object();

        internal MusicTrackList(IMediaRef id) : base(id)
        {
            _tracksById = new Dictionary<IntegerTrackId, IMusicTrack>();
            _tracks = new List<IMusicTrack>();
        }

        protected MusicTrackList()
        {
            _tracksById = new Dictionary<IntegerTrackId, IMusicTrack>();
            _tracks = new List<IMusicTrack>();
        }


        #region IMediaItemList Members

        /// <summary>
        /// part of IMediaItemList
        /// </summary>
        public bool IsAllMediaList { get; set; }

        /// <summary>
        /// part of IMediaItemList
        /// </summary>
        public bool IsVirtual
        {
            // A list is virtual exactly when it is the all-media list.
            get { return IsAllMediaList; }
        }

        public virtual bool IsAllItemsProvider { get { return false; } }

        /// <summary>
        /// part of IMediaItemList
        /// </summary>
        public bool IsSupported { get; set; }

        /// <summary>
        /// part of IMediaItemList
        /// </summary>
        public virtual IList<IMusicTrack> Tracks
        {
            get
            {
                IList<IMusicTrack> copyOfTracks;
                lock (_trackLock)
                {
                    // Returns a copy so callers can enumerate without holding the lock while other
                    // threads change the list.
                    copyOfTracks = new List<IMusicTrack>(_tracks);
                }
                return copyOfTracks;
            }
        }

        /// <summary>
        /// set the tracks to the new list
        /// </summary>
        public void SetTracks(IList<IMusicTrack> tracks)
        {
            lock (_trackLock)
            {
                _tracks.Clear();
                _tracks.AddRange(tracks);
                _mapExtensionToTrackIndex = null;

                _tracksById.Clear();
                foreach (IMusicTrack track in tracks)
                {
                    // Duplicates in the input stay in _tracks, but only the first track seen for
                    // each id enters the dictionary.
                    if (!_tracksById.ContainsKey(track.Id))
                    {
                        _tracksById.Add(track.Id, track);
                    }
                }
            }
        }
        

        public virtual string FilterText
        {
            get { return Name; }
        }

        /// <summary>
        /// With guaranteedUnique true the track is appended even when its id is already present,
        /// letting the list hold repeats; with false an existing id makes the call a no-op.
        /// </summary>
        public virtual void AddTrack(IMusicTrack musicTrack, bool guaranteedUnique)
        {
            lock (_trackLock)
            {
                bool alreadyContains = _tracksById.ContainsKey(musicTrack.Id);
                if (!guaranteedUnique && alreadyContains)
                {
                    return;
                }

                _tracks.Add(musicTrack);
                _mapExtensionToTrackIndex = null;
                if (!alreadyContains)
                {
                    _tracksById.Add(musicTrack.Id, musicTrack);
                }
            }
        }

        public void RemoveTrack(IMusicTrack musicTrack)
        {
            lock (_trackLock)
            {
                if (!_tracksById.ContainsKey(musicTrack.Id))
                {
                    return;
                }

                // Only the first occurrence is dropped. Example: tracks A, B, A with A removed
                // give B, A, and A stays in _tracksById because seenCount reached 2.
                int seenCount = 0;
                var newTracks = new List<IMusicTrack>();
                foreach (IMusicTrack track in _tracks)
                {
                    if (track.Id == musicTrack.Id)
                    {
                        if (seenCount > 0)
                        {
                            newTracks.Add(track);
                        }
                        seenCount++;
                    }
                    else
                    {
                        newTracks.Add(track);
                    }
                }
                // The id leaves the dictionary only when its single occurrence was removed.
                if (seenCount == 1)
                {
                    _tracksById.Remove(musicTrack.Id);
                }
                _tracks = newTracks;
                _mapExtensionToTrackIndex = null;
            }
        }

        #endregion

        public IEnumerable<string> FileTypes
        {
            get { return FileTypeMap.Keys; }
        }

        private Dictionary<string, HashSet<IntegerTrackId>> FileTypeMap
        {
            // Built lazily and rebuilt on the next read after tracks are set, added or removed.
            get { return _mapExtensionToTrackIndex ?? (_mapExtensionToTrackIndex = BuildFileTypeMap()); }
        }

        private Dictionary<string, HashSet<IntegerTrackId>> BuildFileTypeMap()
        {
            var map = new Dictionary<string, HashSet<IntegerTrackId>>();

            // Reads Items, which subclasses may override, so the map follows what Items returns
            // rather than _tracks directly.
            foreach (IMusicTrack track in Items)
            {
                AddToFileTypes(track, map);
            }

            return map;
        }

        private void AddToFileTypes(IMusicTrack track, IDictionary<string, HashSet<IntegerTrackId>> map)
        {
            string extension = track.FilePath.FileExtension;

            HashSet<IntegerTrackId> set;
            // Keys use the default case-sensitive string comparer, so ".mp3" and ".MP3" become
            // separate file types.
            if (!map.TryGetValue(extension, out set))
            {
                set = new HashSet<IntegerTrackId>();
                map[extension] = set;
            }

            set.Add(track.Id);
        }


        #region IMediaItemProvider Members

        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            // Yields tracks only when IMusicTrack is assignable to T, as for IMusicTrack itself or
            // one of its base types; for any other T the sequence is empty.
            if (typeof(T).IsAssignableFrom(typeof(IMusicTrack)))
            {
                foreach (IMusicTrack track in Tracks)
                {
                    yield return track as T;
                }
            }
        }

        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            return Tracks;
        }

        public IMusicTrack this[IMediaRef mediaItemId]
        {
            get
            {
                lock (_trackLock)
                {
                    // Only IntegerTrackId references can match; any other reference, or null,
                    // returns null.
                    var typedMediaItemId = mediaItemId as IntegerTrackId;

                    if (typedMediaItemId != null && _tracksById.ContainsKey(typedMediaItemId))
                    {
                        return _tracksById[typedMediaItemId];
                    }
                }

                return null;
            }
        }

        public int Count
        {
            // Copies the whole list under the lock just to count it.
            get { return Tracks.Count; }
        }

        public virtual IEnumerable<IMusicTrack> Items
        {
            get { return Tracks; }
        }

        #endregion

        #region IMediaItemProvider Members

        /// <summary>
        /// Given an ID, find the ItemDescriptor 
        /// </summary>
        IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId]
        {
            get
            {
                // Forwards to the typed indexer, so both indexers return null for unknown ids.
                return this[mediaItemId];
            }
        }

        public bool ContainsKey(IMediaRef mediaItemId)
        {
            var typedMediaItemId = mediaItemId as IntegerTrackId;
            lock (_trackLock)
            {
                // The cast happens outside the lock; a reference that isn't an IntegerTrackId is
                // reported as absent.
                return typedMediaItemId != null && _tracksById.ContainsKey(typedMediaItemId);
            }
        }

        #endregion

        #region IMatchableMediaItem Members

        public IMatchSignature MatchSignature
        {
            get { return _matchSignature ?? (_matchSignature = GenerateMatchSignature()); }
        }

        #endregion
    }
}
