/*
 * Keeps a DeviceMusicLibrary in step with desktop tracks and playlists, and reports each operation
 * as one LibraryStructureChangeEventArgs through LibraryUpdated. The public Force methods call the
 * private AddItem and RemoveItem. These try the track path first, fall back to the playlist path
 * when the item is not a track, and return null when nothing changed. Adding or removing a track
 * also touches the matching device playlists and the all-media playlist, and records a Change
 * entry for each. The isForceUpdate flag runs through both paths so that a remove-then-add pair is
 * reported as an update, not as separate removals and additions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Library;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Device
{
    public partial class DeviceMusicLibraryUpdater : IDeviceLibraryUpdater
    {
        public DeviceMusicLibraryUpdater(DeviceMusicLibrary library)
        {
            // A null library is rejected here because every method below reads Library without
            // checking it.
            Validate.AssertNotNull(library);

            Library = library;
        }

        public DeviceMusicLibrary Library { get; private set; }

        /// <summary>
        /// Raised when the library determines that the structure of the library has had changes.
        /// </summary>
        public event EventHandler<LibraryStructureChangeEventArgs> LibraryUpdated;

        /// <summary>
        /// A null argument means the operation changed nothing, so no event is raised. Callers pass
        /// the result of AddItem or RemoveItem straight through and rely on this check.
        /// </summary>
        protected void RaiseLibraryStructureChanged(LibraryStructureChangeEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            this.Raise(LibraryUpdated, e);
        }

        /// <summary>
        /// Replaces an existing device item with a fresh copy built from the desktop item. Both
        /// halves run in force-update mode: a removed track is not put in RemovedItems, the new
        /// track is not put in AddedItems, a removed playlist yields no args, and a newly built
        /// playlist is reported as Change instead of Add.
        /// </summary>
        public void ForceUpdateItem(IMediaItem oldDeviceMediaItem, IMediaItem desktopMediaItem, IFullPath destinationPath)
        {
            LibraryStructureChangeEventArgs removeArgs = RemoveItem(oldDeviceMediaItem, true);
            IMediaItem addedItem;
            LibraryStructureChangeEventArgs addArgs = AddItem(desktopMediaItem, destinationPath, true, out addedItem);

            // isTrack looks at the desktop item. newTrack is null when that item was not a track
            // or when an equal track was already in the library.
            IMusicTrack newTrack = addedItem as IMusicTrack;
            bool isTrack = (desktopMediaItem is MusicTrack);

            // Both partial results can carry playlist changes, so they are merged into one event
            // instead of raising two.
            var combinedArgs = new LibraryStructureChangeEventArgs();
            combinedArgs.Combine(removeArgs);
            combinedArgs.Combine(addArgs);

            //NOTE Since the item updated before it has been transferred to the device, we want the remove and the add to be sent together
            //NOTE as a force update
            if (removeArgs != null && isTrack && newTrack != null)
            {
                // The track counts as updated only when the old track was actually removed and a
                // new one was added. Otherwise no UpdatedItems entry is recorded and
                // IsForceAddItem stays unset.
                combinedArgs.IsForceAddItem = true;
                combinedArgs.DetectedItemsChanges.UpdatedItems.Add((IDiscreteMediaItem)newTrack);
            }
            else if (!isTrack)
            {
                // For a playlist, the forced removal returns null, so the only list change is the
                // one AddPlaylist produced, at index 0. Setting OldListId ties it to the replaced
                // list. This needs AddPlaylist to have produced args, which happens only when the
                // desktop item is a MusicPlaylist.
                combinedArgs.DetectedListChanges[0].OldListId = oldDeviceMediaItem.Id;
            }


            this.RaiseLibraryStructureChanged(combinedArgs);
        }

        /// <summary>
        /// Runs in normal mode, unlike ForceUpdateItem, so a new track lands in AddedItems and a
        /// new playlist is reported as Add. For a duplicate track, or an item that is neither a
        /// track nor a playlist, args is null and no event fires.
        /// </summary>
        public void ForceAddItem(IMediaItem mediaItem, IFullPath destinationPath)
        {
            IMediaItem addedTrack;
            var args = this.AddItem(mediaItem, destinationPath, /*isForceUpdate*/ false, out addedTrack);

            if (args != null)
            {
                args.IsForceAddItem = true;
            }

            RaiseLibraryStructureChanged(args);
        }

        private LibraryStructureChangeEventArgs AddItem(IMediaItem mediaItem, IFullPath destinationPath,
            bool isForceUpdate, out IMediaItem addedTrack)
        {
            // AddNewTrack returns null for a non-track or an already present track. The playlist
            // cast is then null for any track, so a duplicate track yields null overall.
            var args = AddNewTrack(mediaItem as MusicTrack, destinationPath, !isForceUpdate, out addedTrack)
                       ?? AddPlaylist(mediaItem as MusicPlaylist, destinationPath, isForceUpdate);
            return args;
        }

        private LibraryStructureChangeEventArgs AddNewTrack(IMusicTrack desktopTrack, IFullPath destinationPath, bool addToAddedItemsArgs, out IMediaItem addedTrack)
        {
            // A track counts as already present when any library track Matches it, and adding
            // stops there with no args.
            if ((desktopTrack == null)
                || Library.Tracks.Any(track => track.Matches(desktopTrack)))
            {
                addedTrack = null;
                return null;
            }

            var args = new LibraryStructureChangeEventArgs();

            // DateAdded must move strictly forward, so if the latest added time is at or after
            // now, one second past it is used instead. Example: MostRecentAddedTime 10:00:05 with
            // now 10:00:04 gives 10:00:06, while now 10:00:07 would be used as is.
            DateTime timeToUse = DateTime.Now;
            if (Library.MostRecentAddedTime >= timeToUse)
            {
                timeToUse = Library.MostRecentAddedTime.Add(TimeSpan.FromSeconds(1));
            }

            DeviceMusicTrack newTrack = DeviceMusicTrack.BuildDeviceMusicTrackFromDestkop(desktopTrack, (IFilePath)destinationPath, timeToUse);

            // Add the track artist, genre, and album to the new track.  If there is
            // already one of them in the library with the same name, get that one 
            var artist = GetTrackCollection<MusicArtist>(
                (MusicArtist)desktopTrack.Artist,
                args,
                () => DeviceMusicArtist.BuildArtistFromDesktop(desktopTrack.Artist));

            var genre = GetTrackCollection<MusicGenre>(
                (MusicGenre)desktopTrack.Genre,
                args,
                () => DeviceMusicGenre.BuildGenreFromDesktop(desktopTrack.Genre));

            var album = GetTrackCollection<MusicAlbum>(
                (MusicAlbum)desktopTrack.Album,
                args,
                () => DeviceMusicAlbum.BuildAlbumFromDesktop(desktopTrack.Album));

            // The album artist is built as a separate device artist, not looked up through
            // GetTrackCollection, so it adds nothing to args.
            IMusicArtist albumArtist = desktopTrack.AlbumArtist;

            newTrack.Artist = artist;
            newTrack.Genre = genre;
            newTrack.Album = album;
            if (albumArtist != null)
            {
                newTrack.AlbumArtist = DeviceMusicArtist.BuildArtistFromDesktop(albumArtist);
            }

            // The track must be in the library before RefreshPlaylist runs, because
            // UpdateDevicePlaylist finds device tracks by matching against Library.Tracks.
            Library.AddTrack(newTrack);
            if (addToAddedItemsArgs)
            {
                args.DetectedItemsChanges.AddedItems.Add(newTrack);
            }

            RefreshPlaylist(newTrack, args);

            addedTrack = newTrack;

            return args;
        }

        /// <summary>
        /// Update any playlist that might contain the track
        /// </summary>
        /// <param name="newTrack"></param>
        /// <param name="args"></param>
        private void RefreshPlaylist(DeviceMusicTrack newTrack, LibraryStructureChangeEventArgs args)
        {
            // Selects device playlists whose desktop source contains the new track's desktop
            // source. Playlists without a desktop source are skipped.
            IList<IMusicPlaylist> playlists = Library.Playlists.Where(
                playlist =>
                {
                    var devicePlaylist = playlist as DeviceMusicPlaylist;
                    if (devicePlaylist == null)
                    {
                        return false;
                    }
                    var desktopPlaylist = devicePlaylist.OriginalDesktopItem as MusicPlaylist;
                    if (desktopPlaylist == null)
                    {
                        return false;
                    }

                    return desktopPlaylist.Tracks.Contains(newTrack.OriginalDesktopItem);
                })
                .ToList();

            // The all-media playlist is always refreshed and reported. First requires the library
            // to hold one, and the foreach cast requires it to be a DeviceMusicPlaylist.
            var allMediaPlaylist = Library.Playlists.Where(playlist => playlist.IsAllMediaList).First();
            playlists.Add(allMediaPlaylist);

            foreach (DeviceMusicPlaylist playlist in playlists)
            {
                UpdateDevicePlaylist(playlist);

                var playlistChangeArgs = new ListStructureChange
                {
                    ListId = playlist.Id,
                    ChangeType = ListChangeType.Change,
                };
                args.DetectedListChanges.Add(playlistChangeArgs);
            }
        }

        /// <summary>
        /// Update the device playlist to have the same tracks as the desktop playlist
        /// </summary>
        /// <param name="devicePlaylist"></param>
        private void UpdateDevicePlaylist(DeviceMusicPlaylist devicePlaylist)
        {
            // Lists flagged as all-media are left untouched; only ordinary playlists are rebuilt
            // from their desktop source.
            if (!devicePlaylist.IsAllMediaList)
            {
                IList<IMusicTrack> devicePlaylistTracks = new List<IMusicTrack>();
                IList<IMusicTrack> tracks = ((MusicPlaylist)devicePlaylist.OriginalDesktopItem).Tracks;
                // Rebuilds the list in desktop order, mapping each desktop track to the first
                // matching device track. Desktop tracks not yet on the device are dropped, and a
                // track listed twice on the desktop appears twice here.
                for (int i = 0; i < tracks.Count(); i++)
                {
                    IMusicTrack track = tracks[i];

                    IMusicTrack deviceMusicTrack = Library.Tracks.FirstOrDefault(t => t.Matches(track));

                    if (deviceMusicTrack != null)
                    {
                        devicePlaylistTracks.Add(deviceMusicTrack);
                    }
                }

                devicePlaylist.SetTracks(devicePlaylistTracks);
            }
        }

        private LibraryStructureChangeEventArgs AddPlaylist(MusicPlaylist desktopPlaylist, IFullPath destinationPath, bool isForceUpdate)
        {
            if (desktopPlaylist == null)
            {
                return null;
            }

            var devicePlaylist = Library.Playlists.FirstOrDefault(playlist => playlist.Matches(desktopPlaylist)) as DeviceMusicPlaylist;

            var args = new LibraryStructureChangeEventArgs();
            ListStructureChange changeArgs;

            if (devicePlaylist != null)
            {
                // An existing device playlist keeps its Id. A throwaway playlist built from the
                // desktop list supplies the new track set.
                devicePlaylist.OriginalDesktopItem = desktopPlaylist;
                DeviceMusicPlaylist newPlaylist = DeviceMusicPlaylist.BuildFromDestkop(desktopPlaylist, (IFilePath)destinationPath);
                UpdateDevicePlaylist(newPlaylist);

                // ListDifference gets the tracks found only in the new list first and those found
                // only in the old list second. Except compares distinct items, so a repeated track
                // counts once.
                changeArgs = new ListStructureChange
                                 {
                                     ListId = devicePlaylist.Id,
                                     ChangeType = ListChangeType.Change,
                                     ListDifference = new ListDifference(newPlaylist.Tracks.Except(devicePlaylist.Tracks), devicePlaylist.Tracks.Except(newPlaylist.Tracks)),
                                 };
                // Overwriting must come after the difference is built, because the difference
                // reads the old track list.
                devicePlaylist.SetTracks(newPlaylist.Tracks);
            }
            else
            {
                // A new playlist is filled before it joins the library. In force-update mode it is
                // reported as Change, since the old list was removed in the same operation.
                devicePlaylist = DeviceMusicPlaylist.BuildFromDestkop(desktopPlaylist, (IFilePath)destinationPath);
                UpdateDevicePlaylist(devicePlaylist);
                Library.AddPlaylist(devicePlaylist);

                changeArgs = new ListStructureChange
                {
                    ListId = devicePlaylist.Id,
                    ChangeType = isForceUpdate
                                     ? ListChangeType.Change
                                     : ListChangeType.Add,
                };
            }

            args.DetectedListChanges.Add(changeArgs);
            return args;
        }


        /// <summary>
        /// Returns true only when the library removed the item, because outside force-update mode
        /// RemoveItem yields args exactly in that case.
        /// </summary>
        public bool ForceRemoveItem(IMediaItem mediaItem)
        {
            var args = RemoveItem(mediaItem, /*isForceUpdate*/ false);
            this.RaiseLibraryStructureChanged(args);
            return (args != null);
        }


        private LibraryStructureChangeEventArgs RemoveItem(IMediaItem mediaItem, bool isForceUpdate)
        {
            // Uses the same track-then-playlist fallback as AddItem. In force-update mode a
            // removed track is kept out of RemovedItems.
            var args = RemoveTrack(mediaItem as MusicTrack, !isForceUpdate)
                       ?? RemovePlaylist(mediaItem as MusicPlaylist, isForceUpdate);
            return args;
        }

        /// <summary>
        /// Remove the track from the library, and all it's related info (Playlists, Artist, etc)
        /// </summary>
        /// <param name="musicTrack"></param>
        /// <param name="addToRemovedItems"></param>
        private LibraryStructureChangeEventArgs RemoveTrack(MusicTrack musicTrack, bool addToRemovedItems)
        {
            // Nothing is reported unless Library.RemoveTrack actually removed the track.
            if ((musicTrack == null) || (!Library.RemoveTrack(musicTrack)))
            {
                return null;
            }

            var args = new LibraryStructureChangeEventArgs();

            // In force-update mode ForceUpdateItem reports the track as updated instead, so it
            // must not also appear as removed.
            if (addToRemovedItems)
            {
                args.DetectedItemsChanges.RemovedItems.Add(musicTrack);
            }

            // Artist, album and genre each get a chance to record their own change. This runs
            // after the track has already left the library.
            UpdateArgsForRemovedCollection<MusicArtist>(musicTrack.Artist as MusicArtist, musicTrack, args);
            UpdateArgsForRemovedCollection<MusicAlbum>(musicTrack.Album as MusicAlbum, musicTrack, args);
            UpdateArgsForRemovedCollection<MusicGenre>(musicTrack.Genre as MusicGenre, musicTrack, args);
            RemoveTrackFromPlaylist(musicTrack, args);

            return args;
        }

        private void RemoveTrackFromPlaylist(MusicTrack musicTrack, LibraryStructureChangeEventArgs args)
        {
            // The all-media playlist is appended regardless, so it always gets a Change entry even
            // if it did not list the track.
            IList<DeviceMusicPlaylist> playlists = Library.Playlists
                // Playlists that contain the track
                .Where(playlist => playlist is DeviceMusicPlaylist)
                .Cast<DeviceMusicPlaylist>()
                .Where(playlist => playlist.Tracks.Contains(musicTrack)).ToList();
            var allMediaPlaylist = Library.Playlists.Where(playlist => playlist.IsAllMediaList)
                .Cast<DeviceMusicPlaylist>().First();
            playlists.Add(allMediaPlaylist);

            foreach (DeviceMusicPlaylist playlist in playlists)
            {
                // RemoveTrack is repeated until no copy is left, so a track listed several times
                // in one playlist is fully removed.
                while (playlist.Items.Contains(musicTrack))
                {
                    playlist.RemoveTrack(musicTrack);
                }

                var playlistChangeArgs = new ListStructureChange
                {
                    ListId = playlist.Id,
                    ChangeType = ListChangeType.Change,
                };
                args.DetectedListChanges.Add(playlistChangeArgs);
            }
        }

        private LibraryStructureChangeEventArgs RemovePlaylist(MusicPlaylist desktopPlaylist, bool isForceUpdate)
        {
            if ((desktopPlaylist == null) || (!Library.RemovePlaylist(desktopPlaylist)))
            {
                return null;
            }

            LibraryStructureChangeEventArgs args = null;

            // In force-update mode a removed playlist yields null, which ForceUpdateItem relies on
            // to take its playlist branch; the matching add then carries the change.
            if (!isForceUpdate)
            {
                args = new LibraryStructureChangeEventArgs();
                var playlistChangeArgs = new ListStructureChange
                {
                    ListId = desktopPlaylist.Id,
                    ChangeType = ListChangeType.Remove,
                };
                args.DetectedListChanges.Add(playlistChangeArgs);
            }

            return args;
        }
    }
}
