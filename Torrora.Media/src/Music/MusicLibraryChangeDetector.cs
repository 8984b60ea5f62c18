/*
 * Compares two snapshots of a music library and fills one LibraryStructureChangeEventArgs with
 * what changed. Diff casts both providers to IMusicLibrary, then runs these steps in order against
 * the same args object: the track diff, the artist, album and genre collection diffs, and the
 * playlist diff. The track diff sets DetectedItemsChanges, while each list diff appends entries to
 * DetectedListChanges. The track and playlist diffs also write into the new library. Items that
 * vanished but are not verified are put back into it rather than reported as removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Storage;
using Torrora.Media.Common;
using Torrora.Media.Library;


namespace Torrora.Media.Music
{
    /// <summary>
    /// Implements ILibraryChangeDetector for music. It has no fields, so one instance can diff any
    /// number of library pairs.
    /// </summary>
    public class MusicLibraryChangeDetector : ILibraryChangeDetector
    {
        /// <summary>
        /// Treats two playlists as equal when their Id values are equal, so the playlist HashSets
        /// below are keyed by id rather than by instance or name.
        /// </summary>
        private class PlaylistEqualityComparer : IEqualityComparer<IMusicPlaylist>
        {
            public bool Equals(IMusicPlaylist x, IMusicPlaylist y)
            {
                return x.Id.Equals(y.Id);
            }

            public int GetHashCode(IMusicPlaylist obj)
            {
                return obj.Id.GetHashCode();
            }
        }


        /// <summary>
        /// Both arguments use an explicit cast, so a provider that is not an IMusicLibrary throws
        /// InvalidCastException. A null provider passes the cast, and the method then returns args
        /// with only the two providers set.
        /// </summary>
        public LibraryStructureChangeEventArgs Diff( IMediaItemProvider theOldLibrary, IMediaItemProvider theNewLibrary)
        {
            IMusicLibrary oldlibrary = (IMusicLibrary)theOldLibrary;
            IMusicLibrary newlibrary = (IMusicLibrary)theNewLibrary;
            LibraryStructureChangeEventArgs args = new LibraryStructureChangeEventArgs
                                                       {
                                                           OldProvider = oldlibrary,
                                                           UpdatedProvider = newlibrary
                                                       };

            if (args.OldProvider == null || args.UpdatedProvider == null)
            {
                return args;
            }


            // Tracks are diffed first, so the later steps read the new library after any
            // unverified removed tracks have been re-added to it.
            DiffTracks(oldlibrary,
                       newlibrary,
                       args);


            DiffCollection<IMusicArtist>(oldlibrary,
                                         newlibrary,
                                         args);

            DiffCollection<IMusicAlbum>(oldlibrary,
                                        newlibrary,
                                        args);

            DiffCollection<IMusicGenre>(oldlibrary,
                                        newlibrary,
                                        args);

            DiffPlaylists(oldlibrary,
                          newlibrary,
                          args);
            return args;
        }

        private void DiffTracks(IMusicLibrary oldLibrary, IMusicLibrary newLibrary, LibraryStructureChangeEventArgs args)
        {           
            var diffResult = new ItemsStructureChange();

            // Both track lists are copied with ToList, so newLibraryTracks is a snapshot taken
            // before any re-adding below. Re-added tracks are therefore not reported as added.
            IList<IDiscreteMediaItem> oldLibraryTracks = oldLibrary.Tracks.Select(t => t as IDiscreteMediaItem).ToList();
            IList<IDiscreteMediaItem> newLibraryTracks = newLibrary.Tracks.Select(t => t as IDiscreteMediaItem).ToList();

            // Except uses the default equality of IDiscreteMediaItem and also drops duplicates
            // from its result.
            List<IDiscreteMediaItem> removedTracks = oldLibraryTracks.Except(newLibraryTracks).ToList();
            foreach (IDiscreteMediaItem removedTrack in removedTracks)
            {
                // Only verified tracks are reported as removed. The rest are restored into the new
                // library through a cast to MusicLibrary, which throws if the new library is some
                // other IMusicLibrary.
                if (removedTrack.IsVerified())
                {
                    diffResult.RemovedItems.Add(removedTrack);
                }
                else
                {
                    // This will be an old track that was verified, then removed then deleted from the device.
                    // We simply re-add it to the new library again.
                    ((MusicLibrary) newLibrary).AddTrack(removedTrack as MusicTrack);
                }
            }

            diffResult.AddedItems = new HashSet<IDiscreteMediaItem>(newLibraryTracks.Except(oldLibraryTracks));

            // Each old track is looked up in the new library by id. If the art size differs, the
            // new art path is recorded. If LastModified or the metadata differs, the track is
            // reported as updated. Both checks can fire for the same track.
            foreach (IMusicTrack oldTrack in oldLibraryTracks)
            {
                var newTrack = (IMusicTrack)newLibrary[oldTrack.Id];
                if (newTrack != null && oldTrack.ArtSizeInBytes != newTrack.ArtSizeInBytes)
                {
                    diffResult.MediaItemsAlbumArtDiff[newTrack] = newTrack.ArtFilePath;
                }


                if (newTrack != null)
                {
                    if (oldTrack.LastModified != newTrack.LastModified || !newTrack.HasMatchingMetaData(oldTrack))
                    {
                        diffResult.UpdatedItems.Add(newTrack);
                    }
                }
            }

            args.DetectedItemsChanges = diffResult;
        }

        private void DiffCollection<T>(IMediaItemProvider theOldLibrary, IMediaItemProvider theNewLibrary, LibraryStructureChangeEventArgs args)
            where T : class, IMediaItemList<IMusicTrack>
        {
            // Collections are compared with the default equality of T. This gives three disjoint
            // sets: only in new (added), only in old (removed), and in both (candidates for an
            // update).
            HashSet<T> newCollections = new HashSet<T>(theNewLibrary.GetMediaItems<T>());
            HashSet<T> oldCollections = new HashSet<T>(theOldLibrary.GetMediaItems<T>());

            HashSet<T> addedCollections = new HashSet<T>(newCollections);
            addedCollections.ExceptWith(oldCollections);

            HashSet<T> removedCollections = new HashSet<T>(oldCollections);
            removedCollections.ExceptWith(newCollections);

            HashSet<T> updatedCollections = new HashSet<T>(newCollections);
            updatedCollections.IntersectWith(oldCollections);

            // Removed lists are appended before added ones, and each entry carries the collection
            // id cast to IntegerMediaId.
            foreach (T collection in removedCollections)
            {
                ListStructureChange listStructureChange = new ListStructureChange
                {
                    ChangeType = ListChangeType.RemovedList,
                    ListId = (IntegerMediaId)collection.Id                                                                                       
                };

                args.DetectedListChanges.Add(listStructureChange);
            }

            foreach (T addedCollection in addedCollections)
            {
                ListStructureChange listStructureChange = new ListStructureChange
                {
                    ListId = (IntegerMediaId)addedCollection.Id,
                    ChangeType = ListChangeType.NewTopLevelList
                };

                args.DetectedListChanges.Add(listStructureChange);
            }


            foreach (T newCollection in updatedCollections)
            {                
                // The intersection holds the new instances, so the matching old instance is found
                // again by id in order to compare track contents.
                T oldCollection = oldCollections.FirstOrDefault(c => c.Id.Equals(newCollection.Id));

                // addedTracks holds tracks only in the new list and removedTracks holds tracks
                // only in the old list.
                IEnumerable<IMediaItem> addedTracks = newCollection.Items.Except(oldCollection.Items, new DiscreteMediaItemComparer<IMusicTrack>());
                IEnumerable<IMediaItem> removedTracks = oldCollection.Items.Except(newCollection.Items, new DiscreteMediaItemComparer<IMusicTrack>());

                // we only care about track addition/removal for now.
                if (addedTracks.Any() || removedTracks.Any())
                {
                    // An existing list is reported only when at least one track was added or
                    // removed; a pure reorder produces no entry here.
                    ListStructureChange listStructureChange = new ListStructureChange
                    {
                        ListId = (IntegerMediaId)newCollection.Id,
                        ChangeType = ListChangeType.ExistingList,
                        ListDifference = new ListDifference(addedTracks, removedTracks)
                    };
                    
                    args.DetectedListChanges.Add(listStructureChange);
                }
            }          
        }

        /// <summary>
        /// Works in two passes. First it handles the ids missing from the new library. Then it
        /// matches each playlist in the new snapshot to an old one and checks it for a rename and
        /// for track changes.
        /// </summary>
        private void DiffPlaylists(IMediaItemProvider theOldLibrary, IMediaItemProvider theNewLibrary, LibraryStructureChangeEventArgs args)
        {
            var playlistComparer = new PlaylistEqualityComparer();

            HashSet<IMusicPlaylist> newPlaylists = new HashSet<IMusicPlaylist>(theNewLibrary.GetMediaItems<IMusicPlaylist>(), playlistComparer);
            HashSet<IMusicPlaylist> oldPlaylists = new HashSet<IMusicPlaylist>(theOldLibrary.GetMediaItems<IMusicPlaylist>(), playlistComparer);

            // Filled from a fresh GetMediaItems call on the old library, then reduced to the ids
            // that are absent from the new set.
            HashSet<IMusicPlaylist> removedPlaylists = new HashSet<IMusicPlaylist>(theOldLibrary.GetMediaItems<IMusicPlaylist>(), playlistComparer);
            removedPlaylists.ExceptWith(newPlaylists);

            foreach (IMusicPlaylist removedPlaylist in removedPlaylists)
            {
                // Verified playlists are reported as removed, and unverified ones are restored
                // through a cast to MusicLibrary. newPlaylists was built before this, so restored
                // playlists are not walked by the loop below.
                if (removedPlaylist.IsVerified())
                {
                    ListStructureChange listStructureChange = new ListStructureChange
                    {
                        ChangeType = ListChangeType.RemovedList,
                        ListId = removedPlaylist.Id
                    };

                    args.DetectedListChanges.Add(listStructureChange);
                }
                else
                {
                    // this is an old playlist that we should add to the new library again.
                    ((MusicLibrary) theNewLibrary).AddPlaylist(removedPlaylist);
                }
            }


            // here is where shit gets tricky because playlists can be renamed, 
            // while still exist in the new library with a different integerid.
            foreach (IMusicPlaylist newPlaylist in newPlaylists)
            {
                IFullPath newPlaylistPath = newPlaylist.FullPathOrNull();
                
                // getting the path is the most definitive way to match this playlist
                // with the old version of it.This might not be available until later
                // so we just get its id initially.
                IMusicPlaylist oldPlaylist = newPlaylistPath == null ? 
                            theOldLibrary[newPlaylist.Id] as IMusicPlaylist : 
                                oldPlaylists.FirstOrDefault(p => newPlaylistPath.Equals(p.FullPathOrNull()));

                // Finding no match by path, or by id when there is no path, means the playlist is
                // reported as a new top-level list.
                if (oldPlaylist == null)
                {
                    var newPlaylistChangeArgs = new ListStructureChange
                    {
                        ChangeType = ListChangeType.NewTopLevelList,
                        ListId = newPlaylist.Id
                    };

                    args.DetectedListChanges.Add(newPlaylistChangeArgs);                    
                }
                else
                {
                    // Names are compared ordinally, so a case-only change such as "Road" to "road"
                    // counts as a rename. In that case the old id is carried in OldListId, because
                    // a matched playlist may have a different id.
                    bool isRenamed = string.CompareOrdinal(newPlaylist.Name, oldPlaylist.Name) != 0;

                    var playlistChangeEvenArgs = new ListStructureChange
                    {
                        ListId = newPlaylist.Id,
                        ChangeType = isRenamed ? ListChangeType.RenamedList : ListChangeType.ExistingList,                        
                    };

                    if (playlistChangeEvenArgs.ChangeType == ListChangeType.RenamedList)
                    {
                        playlistChangeEvenArgs.OldListId = oldPlaylist.Id;
                    }                       

                    // The differences are computed with the new playlist as the receiver and the
                    // old playlist as the argument.
                    ListDifference diff = newPlaylist.GetDifferences(oldPlaylist);
                    List<IMediaItem> failingRemovedItems = new List<IMediaItem>();
                    // Removed tracks that are not verified are put back into the new playlist
                    // through a cast to MusicPlaylist and left out of the report. Only verified
                    // removals are collected in failingRemovedItems.
                    foreach (IMusicTrack removedTrack in diff.RemovedItems)
                    {
                        // This will be an old playlist that was verified, then track removed then track deleted from the device.
                        // We simply re-add the track into the playlist that had a removed track 
                        if (!removedTrack.IsVerified())
                        {
                            ((MusicPlaylist) newPlaylist).AddTrack(removedTrack, false);
                        }
                        else
                        {
                            failingRemovedItems.Add(removedTrack);
                        }
                    }
                    

                    // Keeps the added items and the order and changed flags from diff, but uses
                    // only the verified removals as the removed items.
                    playlistChangeEvenArgs.ListDifference = new ListDifference(diff.AddedItems, failingRemovedItems)
                    {
                        HasOrderChanged = diff.HasOrderChanged,
                        HasChangedItems = diff.HasChangedItems
                    };

                    // A matched playlist is reported only when it was renamed or the rebuilt
                    // difference still has differences; otherwise nothing is added for it.
                    if (isRenamed || playlistChangeEvenArgs.ListDifference.HasDifferences)
                    {
                        args.DetectedListChanges.Add(playlistChangeEvenArgs);
                    }
                }
            }
        }
    }
}
