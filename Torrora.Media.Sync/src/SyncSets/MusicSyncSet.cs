/*
 * Tracks the music chosen for a sync as four component sets (track files, playlists, album art and
 * folder structure) and reports their combined size. A track is added to or removed from the
 * track, album-art and folder components together under one lock, while a playlist touches only
 * the playlist component. Any other item type throws InvalidOperationException. TotalSyncSize
 * takes the same lock, so it never sums a track that is only partly applied. GetCopy and
 * GetEmptySet build new instances from cloned or emptied components, and Reset clears all four in
 * place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Folder;

namespace Torrora.Media.Sync.SyncSets
{
    public class MusicSyncSet : DisposableBase, ISyncSet
    {
        private readonly ISyncSetItems<IMusicTrack> _trackSyncSet;
        private readonly ISyncSetItems<IMusicPlaylist> _playlistSyncSet;
        private readonly ISyncSetItems<IMusicTrack> _albumArtSyncSet;
        private readonly FolderSyncSet _folderSyncSet;
        /// <summary>
        /// One lock guards all four components, so changes that span several components and reads
        /// of their sizes line up with each other.
        /// </summary>
        private readonly object _setChangeLock = new object();

        public MusicSyncSet(ISyncSetItems<IMusicTrack> trackSyncSet,
                            ISyncSetItems<IMusicPlaylist> playlistSyncSet, 
                            ISyncSetItems<IMusicTrack> albumArtSyncSet,
                            FolderSyncSet folderSyncSet)
        {
            Validate.ParamNotNull(trackSyncSet, "trackSyncSet");
            Validate.ParamNotNull(playlistSyncSet, "playlistSyncSet");
            Validate.ParamNotNull(albumArtSyncSet, "albumArtSyncSet");
            Validate.ParamNotNull(folderSyncSet, "folderSyncSet");

            _trackSyncSet = trackSyncSet;
            _playlistSyncSet = playlistSyncSet;
            _albumArtSyncSet = albumArtSyncSet;
            _folderSyncSet = folderSyncSet;
        }

        public long TotalSyncSize
        {
            get
            {
                lock (_setChangeLock)
                {
                    return _trackSyncSet.Size + _playlistSyncSet.Size + _albumArtSyncSet.Size + _folderSyncSet.Size;
                }
            }
        }

        public ISyncSetSizeSummary AddItem(IMediaItem item)
        {
            // Tracks are tested before playlists, so an item implementing both interfaces is
            // handled as a track.
            if (item is IMusicTrack)
            {
                var track = item as IMusicTrack;
                return AddTrack(track);
            }
            if (item is IMusicPlaylist)
            {
                var playlist = item as IMusicPlaylist;
                return AddPlaylist(playlist);
            }

            throw new InvalidOperationException("Invalid type");
        }

        public long RemoveItem(IMediaItem item)
        {
            if (item is IMusicTrack)
            {
                var track = item as IMusicTrack;
                return RemoveTrack(track);
            }
            if (item is IMusicPlaylist)
            {
                var playlist = item as IMusicPlaylist;
                return RemovePlaylist(playlist);
            }

            throw new InvalidOperationException("Invalid type");
        }

        /// <summary>
        /// Each size field holds whatever its component's Add returned. For example, if the
        /// components return 5000, 40 and 0, the summary reports FileSize 5000, MetaDataSize 40 and
        /// FolderSize 0.
        /// </summary>
        private ISyncSetSizeSummary AddTrack(IMusicTrack track)
        {
            ISyncSetSizeSummary result = new SyncSetSizeSummary();

            lock (_setChangeLock)
            {
                // Add the file data
                result.FileSize = _trackSyncSet.Add(track);

                // Add the album art
                result.MetaDataSize = _albumArtSyncSet.Add(track);

                // Add the folder structure
                result.FolderSize = _folderSyncSet.Add(track);
            }
            return result;
        }

        private ISyncSetSizeSummary AddPlaylist(IMusicPlaylist playlist)
        {
            ISyncSetSizeSummary result = new SyncSetSizeSummary();

            lock (_setChangeLock)
            {
                result.FileSize = _playlistSyncSet.Add(playlist);
            }

            return result;
        }

        /// <summary>
        /// Unlike AddTrack, the three component results are summed into one long, so the caller
        /// sees only the total change, such as 5000 + 40 + 0 = 5040.
        /// </summary>
        private long RemoveTrack(IMusicTrack track)
        {
            long result;

            lock (_setChangeLock)
            {
                //Remove the file data
                result = _trackSyncSet.Remove(track);

                //Remove the album art
                result += _albumArtSyncSet.Remove(track);

                //Remove the folder structure
                result += _folderSyncSet.Remove(track);
            }

            return result;
        }

        private long RemovePlaylist(IMusicPlaylist playlist)
        {
            long result;
            lock (_setChangeLock)
            {
                result = _playlistSyncSet.Remove(playlist);
            }

            return result;
        }

        public IEnumerable<IFolderPath> GetBbThumbsFolders()
        {
            IEnumerable<IFolderPath> result;

            lock (_setChangeLock)
            {
                result = _folderSyncSet.GetBbThumbsFolders();
            }

            return result;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts. The lock is then held
        /// across every yield until the enumeration ends or is disposed, and items come from a
        /// clone of the album-art set rather than the live component.
        /// </summary>
        public IEnumerable<T> GetAdditionalMetaDataItems<T>() where T : IMediaItem
        {
            lock (_setChangeLock)
            {
                // This is true only when T is IMusicTrack or a type it derives from, such as
                // IMediaItem. For any other T the sequence is empty.
                if (typeof(T).IsAssignableFrom(typeof(IMusicTrack)))
                {
                    foreach (var track in _albumArtSyncSet.Clone())
                    {
                        yield return (T) (IMediaItem) track;
                    }
                }
            }
        }

        /// <summary>
        /// Every component is cloned under the lock, so the copy reflects a single moment, and the
        /// new instance gets its own lock.
        /// </summary>
        public ISyncSet GetCopy()
        {
            ISyncSet result;

            lock (_setChangeLock)
            {
                result = new MusicSyncSet(_trackSyncSet.Clone(), _playlistSyncSet.Clone(),
                                          _albumArtSyncSet.Clone(), _folderSyncSet.Clone());
            }

            return result;
        }

        /// <summary>
        /// The new set is built from each component's EmptySet result, not by clearing this
        /// instance.
        /// </summary>
        public ISyncSet GetEmptySet()
        {
            ISyncSet result;

            lock (_setChangeLock)
            {
                result = new MusicSyncSet(_trackSyncSet.EmptySet(), _playlistSyncSet.EmptySet(),
                                          _albumArtSyncSet.EmptySet(), _folderSyncSet.EmptySet());
            }

            return result;
        }

        public void Reset()
        {
            lock (_setChangeLock)
            {
                _trackSyncSet.Clear();
                _playlistSyncSet.Clear();
                _albumArtSyncSet.Clear();
                _folderSyncSet.Clear();
            }
        }
    }
}
