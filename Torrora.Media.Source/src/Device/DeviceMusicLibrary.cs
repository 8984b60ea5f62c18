/*
 * Keeps a device's music tracks along with three pieces of derived state: the latest added date
 * seen, a cached total size, and an index from each track's folder jpg path to the tracks that
 * share it. AddTrack and RemoveTrack keep that state in step with the base track list, and
 * CouldAlbumArtExist reads the index under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Media.Music;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.Device
{
    public class DeviceMusicLibrary : MusicLibrary
    {
        /// <summary>
        /// Computed on first call to GetSizeInBytes and reset whenever tracks are added or
        /// removed, so the reported size follows the current tracks.
        /// </summary>
        private long? _cachedSizeInBytes;
        /// <summary>
        /// Each key maps to the set of tracks whose FolderJpgFilePath equals it; a key stays in the
        /// dictionary only while its set is non-empty.
        /// </summary>
        private readonly Dictionary<IFilePath, HashSet<IMusicTrack>> _albumArtFilePathsToTracks =
            new Dictionary<IFilePath, HashSet<IMusicTrack>>();
        /// <summary>
        /// Every read and write of the album art dictionary takes this lock.
        /// </summary>
        private readonly object _dictionaryLock = new object();

        public DeviceMusicLibrary(IntegerLibraryId id)
            : base(id)
        {
            // The delegate calls ToList each time it runs, so the playlist sees the tracks present
            // at that moment rather than those present at construction.
            var playlist = new DeviceAllMusicPlaylist(() => Tracks.ToList());
            AddPlaylist(playlist);
        }

        /// <summary>
        /// Starts at the default DateTime and only moves forward; removing a track never lowers it.
        /// </summary>
        public DateTime MostRecentAddedTime { get; private set; }

        #region Function: public override void AddTrack(MusicTrack track)

        public override void AddTrack(MusicTrack track)
        {
            UpdateMostRecentAddedTime(track);

            // The size cache is cleared after the base add, so the next GetSizeInBytes counts the
            // new track.
            base.AddTrack(track);
            _cachedSizeInBytes = null;

            IndexTrackAlbumArt(track);
        }

        #endregion

        #region Function: private void UpdateMostRecentAddedTime(MusicTrack track)

        private void UpdateMostRecentAddedTime(MusicTrack track)
        {
            // The strict comparison means a track with an equal date leaves the value unchanged.
            if (track.DateAdded > MostRecentAddedTime)
            {
                MostRecentAddedTime = track.DateAdded;
            }
        }

        #endregion

        #region Function: public override bool RemoveTrack(MusicTrack trackToRemove)

        public override bool RemoveTrack(MusicTrack trackToRemove)
        {
            bool returnValue = base.RemoveTrack(trackToRemove);

            // The index and the size cache change only when the base list reported that a track
            // was actually removed.
            if (returnValue)
            {
                RemoveTrackAlbumArtFromIndex(trackToRemove);
                _cachedSizeInBytes = null;
            }

            return returnValue;
        }

        #endregion

        #region Function: private void RemoveTrackAlbumArtFromIndex(MusicTrack trackToRemove)

        private void RemoveTrackAlbumArtFromIndex(MusicTrack trackToRemove)
        {
            IFilePath folderJpgFilePath = trackToRemove.FolderJpgFilePath();

            if (folderJpgFilePath != null)
            {
                lock (_dictionaryLock)
                {
                    HashSet<IMusicTrack> tracks;

                    if (_albumArtFilePathsToTracks.TryGetValue(folderJpgFilePath, out tracks))
                    {
                        tracks.Remove(trackToRemove);

                        // An emptied set is dropped, so paths with no remaining tracks do not
                        // build up in the dictionary.
                        if (tracks.Count == 0)
                        {
                            _albumArtFilePathsToTracks.Remove(folderJpgFilePath);
                        }
                    }
                }
            }
        }

        #endregion

        #region Function: private void IndexTrackAlbumArt(MusicTrack track)

        private void IndexTrackAlbumArt(MusicTrack track)
        {
            IFilePath folderJpgFilePath = track.FolderJpgFilePath();

            // Tracks with no folder jpg path are never indexed, so they never make
            // CouldAlbumArtExist return true.
            if (folderJpgFilePath == null)
            {
                return;
            }

            lock (_dictionaryLock)
            {
                HashSet<IMusicTrack> tracks;

                if (!_albumArtFilePathsToTracks.TryGetValue(folderJpgFilePath, out tracks))
                {
                    tracks = new HashSet<IMusicTrack>();
                    _albumArtFilePathsToTracks.Add(folderJpgFilePath, tracks);
                }

                // A HashSet ignores duplicates, so adding the same track twice leaves one entry,
                // and one removal then clears it.
                tracks.Add(track);
            }
        }

        #endregion

        /// <summary>
        /// Returns true only when at least one indexed track has that exact folder jpg path; the
        /// lookup relies on how IFilePath defines equality and hashing.
        /// </summary>
        public bool CouldAlbumArtExist(IFilePath albumArt)
        {
            lock (_dictionaryLock)
            {
                HashSet<IMusicTrack> tracksForAlbumArt;

                if (_albumArtFilePathsToTracks
                        .TryGetValue(albumArt, out tracksForAlbumArt))
                {
                    return tracksForAlbumArt.Count > 0;
                }
            }

            return false;
        }

        public override long GetSizeInBytes()
        {
            // The total is rebuilt only after the cache was cleared by an add or a remove; for
            // example, tracks estimated at 3,000,000, unknown and 5,000,000 bytes give 8,000,000.
            if (_cachedSizeInBytes == null)
            {
                long fileSizes = 0;
                foreach (IMusicTrack track in Tracks)
                {
                    // Tracks with no estimate add nothing, so the total can be lower than the real
                    // size on disk.
                    if (track.EstimatedSizeInBytes != null)
                    {
                        fileSizes += (long)track.EstimatedSizeInBytes;
                    }
                }

                _cachedSizeInBytes = fileSizes;
            }

            return _cachedSizeInBytes != null ? _cachedSizeInBytes.Value : 0;
        }
    }
}
