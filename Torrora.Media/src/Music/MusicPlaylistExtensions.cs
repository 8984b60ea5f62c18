/*
 * Helpers for playlists. One builds the .m3u file location for a playlist. The other computes a
 * ListDifference between two playlists, covering added and removed tracks, order changes, and
 * metadata changes of tracks at the same position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;


namespace Torrora.Media.Music
{
    public static class MusicPlaylistExtensions
    {
        public static ILocation GeneratePlaylistLocation(this IMusicPlaylist playlist)
        {
            IFolderPath playlistFolder = MediaSyncConstantFolders.ApplicationData.Combine<IFolderPath>("Playlists");
            // The file is named after the string form of the playlist id, with an m3u extension,
            // inside a Playlists folder under the application data folder.
            IFilePath filePath = playlistFolder.ChildFileWithExtension(playlist.Id.ToString(), "m3u");

            return new FileLocation(filePath);
        }

        public static ListDifference GetDifferences(this IMusicPlaylist oldPlaylist, IMusicPlaylist musicPlaylist)
        {
            // compute differences element wise.
            var newTrackList = musicPlaylist.Tracks;
            var oldTrackList = oldPlaylist.Tracks;

            // removedItems are the receiver's tracks that are absent from the argument, and
            // addedItems are the reverse. Both use default equality and are deferred Except
            // queries.
            IEnumerable<IMediaItem> removedItems = oldTrackList.Except(newTrackList);
            IEnumerable<IMediaItem> addedItems = newTrackList.Except(oldTrackList);

            bool hasOrderChanged = HasOrderChanged(oldPlaylist, musicPlaylist);
            // HasChangedItems is true whenever the order changed; otherwise it is true only when a
            // track at the same position has differing metadata.
            return new ListDifference(removedItems, addedItems)
            {
                HasOrderChanged = hasOrderChanged,
                HasChangedItems = hasOrderChanged || HaveItemsChanged(oldPlaylist, musicPlaylist)
            };
        }

        private static bool HasOrderChanged(IMusicPlaylist playlist, IMusicPlaylist newPlaylist)
        {
            var oldTrackList = playlist.Tracks;
            var newTrackList = newPlaylist.Tracks;

            // A change in length alone counts as an order change.
            if (oldTrackList.Count != newTrackList.Count)
            {
                return true;
            }

            for (int i = 0; i < oldTrackList.Count; i++)
            {
                IFullPath originalFullPath = oldTrackList[i].FullPathOrNull();
                IFullPath newFullPath = newTrackList[i].FullPathOrNull();

                // Tracks are compared by full path at each index, and two null paths count as
                // equal. For example, [A, B] against [B, A] returns true at index 0.
                if (originalFullPath == null && newFullPath != null || originalFullPath != null && !originalFullPath.Equals(newFullPath))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HaveItemsChanged(IMusicPlaylist playlist, IMusicPlaylist newPlaylist)
        {
            var oldTrackList = playlist.Tracks;
            var newTrackList = newPlaylist.Tracks;
            
            // Only checks positions present in both lists where the ids match, so old [A, B, C]
            // against new [A, B] never looks at C. Any such pair with mismatching metadata counts
            // as a change.
            return oldTrackList.Where((t, i) => i < newTrackList.Count && t.Id.Equals(newTrackList[i].Id) && !t.HasMatchingMetaData(newTrackList[i])).Any();
        }
    }
}
