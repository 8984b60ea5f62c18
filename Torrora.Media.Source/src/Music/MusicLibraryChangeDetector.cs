/*
 * Compares two music libraries and reports which playlists were added, removed, renamed or had
 * their contents changed, returned as a LibraryStructureChangeEventArgs. Diff first indexes each
 * library's playlists by id. It then walks the new playlists, matching each against the old index
 * and removing the match from it, so the ids left in the old index afterwards are the removed
 * playlists. For each matched pair, per-track occurrence counts from GetIndexedTracks are
 * subtracted to get signed differences. For the all-items playlist, album art changes are also
 * collected. Its change goes into a separate single slot rather than the change list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    public class MusicLibraryChangeDetector : ILibraryChangeDetector
    {
        public Torrora.Media.Library.LibraryStructureChangeEventArgs Diff(IMediaItemProvider theOldLibrary, IMediaItemProvider theNewLibrary)
        {
            // Explicit casts: a provider that is not an IMusicLibrary throws InvalidCastException,
            // while null passes through and is caught by the check below.
            IMusicLibrary oldLibrary = (IMusicLibrary)theOldLibrary;
            IMusicLibrary newLibrary = (IMusicLibrary)theNewLibrary;
            LibraryStructureChangeEventArgs args = new LibraryStructureChangeEventArgs();

            args.OldProvider = oldLibrary;
            args.UpdatedProvider = newLibrary;

            // With either side missing, the result carries only the providers and no detected
            // changes.
            if (args.OldProvider == null || args.UpdatedProvider == null)
            {
                return args;
            }

            Dictionary<IntegerPlaylistId, IMusicPlaylist> oldPlaylistsById = GetIndexedPlaylists(oldLibrary);
            Dictionary<IntegerPlaylistId, IMusicPlaylist> newPlaylistsById = GetIndexedPlaylists(newLibrary);

            IMusicPlaylist oldPlaylist;
            // New playlist ids absent from the old index are reported as NewList and skip all
            // track comparison. An all-items playlist that is new therefore lands in
            // DetectedChanges, not AllMediaItemsListChanges.
            foreach (IntegerPlaylistId id in newPlaylistsById.Keys)
            {
                oldPlaylistsById.TryGetValue(id, out oldPlaylist);
                if (oldPlaylist == null)
                {
                    ListStructureChange longChange = new ListStructureChange();

                    longChange.ListId = id;
                    longChange.ChangeType = ListChangeType.NewList;
                    args.DetectedChanges.Add(longChange);
                    continue;
                }

                IMusicPlaylist newPlaylist = newPlaylistsById[id];
                // A rename sets hadChange up front, so a renamed playlist is reported even when
                // its tracks are identical; otherwise the type is UpdateList and is reported only
                // if a later step finds a difference.
                bool hadChange = !String.Equals(newPlaylist.Name, oldPlaylist.Name);
                ListStructureChange change = new ListStructureChange();

                change.ListId = id;
                change.ChangeType = hadChange ? ListChangeType.RenameList : ListChangeType.UpdateList;

                Dictionary<IntegerTrackId, int> oldPlaylistTracks = GetIndexedTracks(oldPlaylist);
                Dictionary<IntegerTrackId, int> newPlaylistTracks = GetIndexedTracks(newPlaylist);

                // Signed difference per track id, new count minus old count. Example: old {A:2,
                // B:1}, new {A:1, C:1} gives A = 1 - 2 = -1 and C = 1 - 0 = +1. Matched ids are
                // removed from the old counts so the following loop sees only B.
                foreach (IntegerTrackId songId in newPlaylistTracks.Keys)
                {
                    int newPlaylistSongRefCount = newPlaylistTracks[songId];
                    bool exists = oldPlaylistTracks.ContainsKey(songId);
                    int oldPlaylistSongRefCount = exists ? oldPlaylistTracks[songId] : 0;

                    if (newPlaylistSongRefCount != oldPlaylistSongRefCount)
                    {
                        hadChange = true;
                        change.MediaItemsRefCountDiff[songId] =
                            newPlaylistSongRefCount - oldPlaylistSongRefCount;
                    }

                    if (exists)
                    {
                        oldPlaylistTracks.Remove(songId);
                    }
                }

                // Whatever remains in the old counts is absent from the new playlist, so its whole
                // old count is negated: B above becomes -1.
                foreach (IntegerTrackId songId in oldPlaylistTracks.Keys)
                {
                    hadChange = true;
                    change.MediaItemsRefCountDiff[songId] = -1 * oldPlaylistTracks[songId];
                }

                // For the all-items playlist, tracks present in the old playlist whose art size
                // differs in the new library get their new art path recorded. Tracks are looked up
                // by id through the new library's indexer, and null results are skipped.
                if (newPlaylist.IsAllItemsProvider)
                {
                    // Returns true when the old library cannot resolve the id, despite its name.
                    // The loop below therefore visits tracks of the new playlist that the old
                    // library did not know.
                    bool IsPresentInNewPlaylist(IntegerTrackId trackId)
                    {
                        IMusicTrack tempTrack;

                        return !oldLibrary.TryResolve(trackId, out tempTrack);
                    }

                    IMusicTrack musicTrack;
                    foreach (IMusicTrack track in oldPlaylist.Items)
                    {
                        musicTrack = (IMusicTrack) theNewLibrary[track.Id];
                        if (musicTrack != null && track.ArtSizeInBytes != musicTrack.ArtSizeInBytes)
                        {
                            hadChange = true;
                            change.MediaItemsAlbumArtDiff[musicTrack.Id] = musicTrack.ArtFilePath;
                        }
                    }

                    IMusicTrack addedTrack;
                    foreach (IntegerTrackId trackId in newPlaylistTracks.Keys.Where(IsPresentInNewPlaylist))
                    {
                        addedTrack = (IMusicTrack) theNewLibrary[trackId];
                        // Newly seen tracks are reported only when they carry art, meaning
                        // ArtSizeInBytes is above zero.
                        if (addedTrack != null && addedTrack.ArtSizeInBytes > 0)
                        {
                            hadChange = true;
                            change.MediaItemsAlbumArtDiff[addedTrack.Id] = addedTrack.ArtFilePath;
                        }
                    }
                }

                // Removing the matched id leaves only removed playlists in oldPlaylistsById for
                // the final loop.
                oldPlaylistsById.Remove(id);
                if (hadChange)
                {
                    if (newPlaylist.IsAllItemsProvider)
                    {
                        // AllMediaItemsListChanges is a single slot, so a later assignment,
                        // including one from the removed-playlist loop below, replaces an earlier
                        // one.
                        args.AllMediaItemsListChanges = change;
                    }
                    else
                    {
                        args.DetectedChanges.Add(change);
                    }
                }
            }

            foreach (IntegerPlaylistId id in oldPlaylistsById.Keys)
            {
                ListStructureChange change = new ListStructureChange();

                change.ChangeType = ListChangeType.RemovedList;
                change.ListId = id;

                if (oldPlaylistsById[id].IsAllItemsProvider)
                {
                    args.AllMediaItemsListChanges = change;
                }
                else
                {
                    args.DetectedChanges.Add(change);
                }
            }

            return args;
        }


        /// <summary>
        /// Counts occurrences of each track id, so duplicates in a playlist are kept as a count.
        /// Example: items A, B, A give {A:2, B:1}. An empty playlist gives an empty dictionary.
        /// </summary>
        private static Dictionary<IntegerTrackId, int> GetIndexedTracks(IMusicPlaylist playlist)
        {
            Dictionary<IntegerTrackId, int> uniqueTrackRefCount = new Dictionary<IntegerTrackId, int>();

            foreach (IMusicTrack song in playlist.Items)
            {
                if (!uniqueTrackRefCount.ContainsKey(song.Id))
                {
                    uniqueTrackRefCount[song.Id] = 1;
                }
                else
                {
                    uniqueTrackRefCount[song.Id]++;
                }
            }

            return uniqueTrackRefCount;
        }

        /// <summary>
        /// Indexes playlists by id; when two playlists share an id, the later one in enumeration
        /// order replaces the earlier.
        /// </summary>
        private static Dictionary<IntegerPlaylistId, IMusicPlaylist> GetIndexedPlaylists(IReadOnlyLibrarySimple library)
        {
            Dictionary<IntegerPlaylistId, IMusicPlaylist> uniquePlaylists = new Dictionary<IntegerPlaylistId, IMusicPlaylist>();

            foreach (IMusicPlaylist playlist in library.Playlists)
            {
                uniquePlaylists[playlist.Id] = playlist;
            }

            return uniquePlaylists;
        }
    }
}
