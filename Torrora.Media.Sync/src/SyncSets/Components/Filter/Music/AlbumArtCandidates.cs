/*
 * Counts, for each album, how many qualifying tracks reference it, so that album art is added once
 * per album and released only when the last referencing track is removed. Each album id maps to a
 * count and the track that first added that album. Calls to TryAddAlbumForTrack and
 * TryRemoveAlbumForTrack have to pair up for the same tracks, or the counts drift. Clear, the
 * enumeration and the add and remove methods all run under one lock.
 */
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncSets.Components.Filter.Music
{
    /// <summary>
    /// Encapsulates the logic for tracking album art references.
    /// </summary>
    public sealed class AlbumArtCandidates : IAlbumArtCandidates
    {
        /// <summary>
        /// The pair's Key is the reference count and its Value is the first track added for that
        /// album.
        /// </summary>
        private readonly Dictionary<IntegerAlbumId, KeyValuePair<int, IMusicTrack>> _albumReferences;
        private readonly object _albumLock = new object();

        internal AlbumArtCandidates()
        {
            _albumReferences = new Dictionary<IntegerAlbumId, KeyValuePair<int, IMusicTrack>>();
        }

        private AlbumArtCandidates(Dictionary<IntegerAlbumId, KeyValuePair<int, IMusicTrack>> references)
        {
            _albumReferences = references;
        }

        public void Clear()
        {
            lock (_albumLock)
            {
                _albumReferences.Clear();
            }
        }

        public IEnumerable<IMusicTrack> AlbumArtCandidateTracks
        {
            get
            {
                lock (_albumLock)
                {
                    foreach (IntegerAlbumId albumId in _albumReferences.Keys)
                    {
                        var entry = _albumReferences[albumId];
                        if (entry.Key > 0)
                        {
                            yield return entry.Value;
                        }
                    }
                }
            }
        }

        public bool TryAddAlbumForTrack(IMusicTrack track)
        {
            if (!QualifiesForAlbumArt(track))
            {
                return false;
            }

            KeyValuePair<int, IMusicTrack> value;

            lock (_albumLock)
            {
                // Example: three qualifying tracks of one album are added in turn; the first
                // stores count 1 and returns true, and the next two raise the count to 2 and then
                // 3 and return false.
                if (!_albumReferences.TryGetValue(track.Album.Id, out value))
                {
                    _albumReferences[track.Album.Id] = new KeyValuePair<int, IMusicTrack>(1, track);
                    return true;
                }

                Validate.AssertIsTrue<System.InvalidOperationException>(value.Key >= 0);

                _albumReferences[track.Album.Id] = new KeyValuePair<int, IMusicTrack>(value.Key + 1, value.Value);
            }

            return false;
        }

        public bool TryRemoveAlbumForTrack(IMusicTrack track, out IMusicTrack referencedTrack)
        {
            referencedTrack = null;

            if (!QualifiesForAlbumArt(track))
            {
                return false;
            }

            KeyValuePair<int, IMusicTrack> value;

            lock (_albumLock)
            {
                // Unknown albums are ignored and return false. Tracks that never qualified
                // returned above.
                if (_albumReferences.TryGetValue(track.Album.Id, out value))
                {
                    // Continuing the example, removals take the count from 3 to 2 to 1, and the
                    // third removal drops the entry and returns the track stored when the album
                    // was first added, which may not be the track being removed.
                    if (value.Key == 1)
                    {
                        referencedTrack = value.Value;
                        _albumReferences.Remove(track.Album.Id);
                        return true;
                    }

                    _albumReferences[track.Album.Id] = new KeyValuePair<int, IMusicTrack>(value.Key - 1, value.Value);
                }
            }

            return false;
        }

        public IAlbumArtCandidates Clone()
        {
          // The copy has its own counts, because each pair is a struct value, while the tracks
          // themselves are shared references.
          Dictionary<IntegerAlbumId, KeyValuePair<int, IMusicTrack>> clonedAlbumReferences = new Dictionary<IntegerAlbumId, KeyValuePair<int, IMusicTrack>>(this._albumReferences);
          return new AlbumArtCandidates(clonedAlbumReferences);
        }

        public IAlbumArtCandidates GetEmptyCopy()
        {
          return new AlbumArtCandidates();
        }

        private bool QualifiesForAlbumArt(IMusicTrack track)
        {
            // Tracks without CopyAlbumArt or an art path are ignored by both add and remove, so
            // they never change the counts.
            if (!track.CopyAlbumArt || track.ArtFilePath == null)
            {
                return false;
            }

            return true;
        }
    }
}
