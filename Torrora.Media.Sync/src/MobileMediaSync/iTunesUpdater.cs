/*
 * Pushes changes recorded on the handheld into iTunes through its COM interface.
 * ApplySourceChanges acquires the iTunes COM object and finds the library playlist, then applies
 * track play counts, edits to changed playlists and deletions of playlists, in that order, and
 * collects FailedChange entries for items that hit COM errors instead of stopping. Track and
 * playlist ids are 64-bit values whose high and low 32-bit halves form the iTunes persistent id
 * pair. Playlist edits use the base class helpers to decide on a rename and to compute the new
 * track order, then rebuild the iTunes playlist by deleting tracks and adding them back in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using iTunesLib;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities.Support;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.DependencyInjection;
using CalneVio.Common.Utils;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;
using Torrora.Media.Sync.SyncProviders.Device.Sources.MobileMedia;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Applies the changes on handheld to iTunes
    /// </summary>
    public class iTunesUpdater : MediaSourceUpdater
    {
        public override IList<FailedChange> ApplySourceChanges(DeviceChanges deviceChanges, IMusicLibrary musicLib, IUnityContainer unityContainer)
        {
            var failedChanges = new List<FailedChange>();

            try
            {
                // The using block disposes the COM wrapper when all changes are done;
                // AcquireItunesCom may rethrow a COMException, which the outer catch records.
                using (var itunesD = AcquireItunesCom(attempt: 1))
                {
                    // GetLibraryPlaylist opens its own iTunesAppClass; null means no library
                    // source or no library-kind playlist, which is reported as a failure of the
                    // whole library.
                    var libraryPlaylist = GetLibraryPlaylist();
                    if (libraryPlaylist == null)
                    {
                        // The library playlist could not be located
                        failedChanges.Add(new FailedChange(musicLib.Id, "iTunes.exe"));
                        return failedChanges;
                    }

                    IITTrackCollection iTunesTracks = libraryPlaylist.Tracks;
                    // Each track has its own try, so a COM error on one track does not stop the
                    // rest.
                    foreach (var trackInfo in deviceChanges.DeviceChangedTracks.Values)
                    {
                        try
                        {
                            IMusicTrack libraryTrack;
                            int newPlayCount;
                            // Tracks not found in the library are skipped. TryGetNewPlaycount adds
                            // the device delta to the library count, e.g. library 20 with device
                            // counts 5 to 8 gives 23; if the device counts match it clears
                            // RetainChanges and nothing is written.
                            if (musicLib.TryResolve(new IntegerTrackId(trackInfo.Id), out libraryTrack) &&
                                    this.TryGetNewPlaycount(trackInfo, libraryTrack, out newPlayCount))
                            {
                                Debug.WriteLine("iTunesUpdater: Looking for iTunes track " + trackInfo.Title);
                                // The high 32 bits and low 32 bits of the id are the persistent id
                                // pair, e.g. 0x0000000100000002 gives high 1 and low 2.
                                IITTrack iTunesTrack = iTunesTracks.get_ItemByPersistentID(
                                    (int)(trackInfo.Id >> 32), (int)(trackInfo.Id & 0xffffffffL));

                                Debug.WriteLine("iTunesUpdater: Applying playcount...");
                                iTunesTrack.PlayedCount = newPlayCount;
                                Debug.WriteLine("iTunesUpdater: Applied playcount to " + iTunesTrack.Name);
                            }
                        }
                        catch (COMException comEx)
                        {
                            // did not find track in iTunes
                            trackInfo.RetainChanges = true;
                            // With RetainChanges set back to true the play count change is kept
                            // for a later sync, and the failure is reported against the track.
                            failedChanges.Add(new FailedChange(new IntegerTrackId(trackInfo.Id), trackInfo.Title));
                            LogManager.FENRETOLogger.WriteExceptionToLog(comEx, LogConstants.LOG_ID_ITUNES_COM_ERROR);
                        }
                    }

                    // ApplyiTunesPlaylistChanges catches its own COM errors, so one bad playlist
                    // does not stop the others.
                    foreach (var playlist in deviceChanges.DeviceChangedPlaylists.Values)
                    {
                        ApplyiTunesPlaylistChanges(musicLib, iTunesTracks, failedChanges, playlist, itunesD);
                    }

                    foreach (var playlist in deviceChanges.DeviceDeletedPlaylists.Values)
                    {
                        try
                        {
                            // Only deletions flagged RetainDeleteChange are applied; a playlist
                            // already missing from iTunes is not counted as a failure.
                            if (playlist.RetainDeleteChange)
                            {
                                var iTunesPlaylist = GetITunesPlaylist(playlist.Id);
                                if (iTunesPlaylist != null)
                                {
                                    iTunesPlaylist.Delete();
                                }
                            }
                        }
                        catch (COMException comEx)
                        {
                            // did not find playlist in iTunes. maybe user renamed it?
                            failedChanges.Add(new FailedChange(new IntegerPlaylistId(playlist.Id), String.Empty));
                            LogManager.FENRETOLogger.WriteExceptionToLog(comEx, LogConstants.LOG_ID_ITUNES_COM_ERROR);
                        }
                    }
                }
            }
            catch (COMException unhandledComEx)
            {
                // Any COM error escaping the per-item handlers is recorded against the whole
                // library; changes made before it stay applied and earlier failures stay in the
                // list.
                LogManager.FENRETOLogger.WriteExceptionToLog(unhandledComEx, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                failedChanges.Add(new FailedChange(musicLib.Id, "iTunes.exe"));
            }

            return failedChanges;
        }

        /// <summary>
        /// Decides whether a playlist needs renaming or re-ordering, resolves or creates the iTunes
        /// playlist, and rebuilds its contents to match the computed order.
        /// </summary>
        private void ApplyiTunesPlaylistChanges(IMusicLibrary musicLib, IITTrackCollection tracks, IList<FailedChange> failedChanges, DevicePlaylistInfo playlist, DisposableCom.Typed<iTunesLib.IiTunes> itunesD)
        {
            IMusicPlaylist libraryPlaylist;
            // A library playlist that resolves but is not editable is reported and left alone; an
            // unresolved one leaves libraryPlaylist null, which both base helpers accept.
            if (musicLib.TryResolve(new IntegerPlaylistId(playlist.Id), out libraryPlaylist) && !libraryPlaylist.IsEditable)
            {
                Debug.WriteLine("Not applying playlist changes because playlist is not editable");
                failedChanges.Add(new FailedChange(libraryPlaylist.Id, libraryPlaylist.Name));
                return;
            }

            // True only when a new name is set and the library playlist is missing or still has
            // its original name; otherwise the helper clears NewName.
            var hasNameChange = this.DeterminePlaylistNameChange(playlist, libraryPlaylist);

            ArrayList orderedList;
            // Passing true marks every applied change as Applied. The list starts from the library
            // track order, e.g. library [A,B] with an add of C at index 1 gives [A,C,B].
            var needsPlaylistEdit = this.TryGetOrderedPlaylistEdits(playlist, libraryPlaylist, true, out orderedList);

            try
            {
                if (hasNameChange || needsPlaylistEdit)
                {
                    // This can rename the playlist or create it, in which case playlist.Id is
                    // replaced with the new persistent id.
                    var iTunesPlaylist = GetExistingOrNewiTunesPlaylist(itunesD, playlist, hasNameChange);

                    // Null when the playlist was found neither by id nor by name and there was no
                    // new name to create it with.
                    if (iTunesPlaylist == null)
                    {
                        // no iTunes playlist to update
                        failedChanges.Add(new FailedChange(new IntegerPlaylistId(playlist.Id), playlist.NewName));

                        Debug.WriteLine("Playlist to be applied to could not be resolved. :(");
                        Debug.WriteLine("Playlist id " + playlist.Id + " new name: " + playlist.NewName);

                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                            String.Format("MMS - Playlist id {0} could not resolve. New name: {1} ", playlist.Id,
                                          playlist.NewName));

                        return;
                    }

                    if (needsPlaylistEdit)
                    {
                        // Playlist edit needed because a track needed to be added/removed or inserted in at a specific index

                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                        String.Format("MMS - iTunes playlist changes found. Changed playlist count: {0}", orderedList.Count));

                        // Remove all tracks, then re-add desired tracks in correct order
                        // (No other safe method of interacting with iTunes playlists)
                        Debug.WriteLine("Playlist edit needed!");

                        // Manually remove old track by going through it's IMusicTracks
                        IITTrack iTunesTrack;
                        // Tracks are removed by the library's old track ids; ids not present in
                        // the iTunes playlist give null and are skipped.
                        if (libraryPlaylist != null)
                        {
                            foreach (IntegerTrackId id in libraryPlaylist.TrackIds)
                            {
                                Debug.WriteLine("Removing Track " + id.Id + "," +
                                                (id.Id >> 32) + "." + ((id.Id) & 4294967295L) + " from playlist");
                                iTunesTrack = iTunesPlaylist.Tracks.get_ItemByPersistentID(
                                        (int)((id.Id) >> 32),
                                        (int)((id.Id) & 0xffffffffL));

                                if (iTunesTrack != null)
                                {
                                    iTunesTrack.Delete();
                                    Debug.WriteLine("Removed");
                                }
                            }
                        }

                        // remove added tracks that may exist in there already
                        foreach (DevicePlaylistChange change in playlist.Changes)
                        {
                            // Tracks named in the changes may already sit in the playlist, for
                            // example from an earlier sync, so they are removed here to avoid
                            // duplicates when the ordered list is added back.
                            iTunesTrack = GetiTunesTrackWithPersistentIdFromPlaylist(change.TrackId, iTunesPlaylist);
                            if (iTunesTrack != null)
                            {
                                iTunesTrack.Delete();
                                Debug.WriteLine("Removed track added earlier from playlist, preparing to add in correct location");
                            }
                        }

                        // Add new tracks to playlist
                        for (int index = 0; index < orderedList.Count; index++)
                        {
                            Debug.WriteLine("Adding track id " + orderedList[index] + ", "
                                + ((long)orderedList[index] >> 32) + "." + (((long)orderedList[index]) & 4294967295L));

                            // The track is looked up in the whole library collection because it
                            // may not be in the playlist yet; AddTrack takes the track as an
                            // object passed by ref.
                            object trackToAdd = GetiTunesTrackWithPersistentIdFromCollection((long)orderedList[index], tracks);
                            if (trackToAdd != null)
                            {
                                iTunesPlaylist.AddTrack(ref trackToAdd);
                            }
                        }
                    }
                }
            }
            catch (COMException comEx)
            {
                // NewName may be empty here if DeterminePlaylistNameChange cleared it.
                failedChanges.Add(new FailedChange(new IntegerPlaylistId(playlist.Id), playlist.NewName));
                LogManager.FENRETOLogger.WriteExceptionToLog(comEx, LogConstants.LOG_ID_ITUNES_COM_ERROR);
            }
        }

        /// <summary>
        /// Finds a track within one playlist by splitting the 64-bit id into its high and low
        /// halves.
        /// </summary>
        private IITTrack GetiTunesTrackWithPersistentIdFromPlaylist(long trackId, IITUserPlaylist playlist)
        {
            return playlist.Tracks.get_ItemByPersistentID(
                (int)(trackId >> 32), (int)(trackId & 0xffffffffL));
        }

        /// <summary>
        /// Same id split as above, but searches any track collection, such as the library's.
        /// </summary>
        private IITTrack GetiTunesTrackWithPersistentIdFromCollection(long trackId, IITTrackCollection collection)
        {
            return collection.get_ItemByPersistentID(
                (int)(trackId >> 32), (int)(trackId & 0xffffffffL));
        }

        /// <summary>
        /// Looks up by persistent id first, then by a name equal to the original or new name, and
        /// the first match wins. With a name change it renames the found playlist, or creates one
        /// and writes the new id back into playlist.Id.
        /// </summary>
        private IITUserPlaylist GetExistingOrNewiTunesPlaylist(DisposableCom.Typed<iTunesLib.IiTunes> itunesD, DevicePlaylistInfo playlist, bool hasNewPlaylistName)
        {
            var iTunesPlaylist = GetITunesPlaylist(playlist.Id);

            if (iTunesPlaylist == null)
            {
                // couldn't locate with old persistent id, maybe it was manually recreated?
                // attempt to locate in iTunes by name
                var iTunesPlaylists = itunesD.Com.LibrarySource.Playlists;
                foreach (IITPlaylist otherPlaylist in iTunesPlaylists)
                {
                    if (otherPlaylist.Name.Equals(playlist.OriginalName, StringComparison.InvariantCulture) ||
                        otherPlaylist.Name.Equals(playlist.NewName, StringComparison.InvariantCulture))
                    {
                        iTunesPlaylist = (IITUserPlaylist)otherPlaylist;
                        break;
                    }
                }
            }
            if (hasNewPlaylistName)
            {
                if (iTunesPlaylist == null)
                {
                    iTunesPlaylist =
                        (IITUserPlaylist)itunesD.Com.CreatePlaylist(playlist.NewName);

                    // The persistent id getters take an object by ref, so the playlist is passed
                    // as an object.
                    object iTunesID = iTunesPlaylist;

                    // set back the new playlist id since one was created in iTunes
                    playlist.Id = (long)itunesD.Com.get_ITObjectPersistentIDHigh(ref iTunesID) << 32;
                    // Casting the low half to uint stops a negative int from sign-extending over
                    // the high bits, e.g. low -1 adds 0xFFFFFFFF rather than all ones.
                    playlist.Id |= (uint)itunesD.Com.get_ITObjectPersistentIDLow(ref iTunesID);

                    Debug.WriteLine("New playlist persistent id hi " + (playlist.Id >> 32) + ", lo " + (playlist.Id & 4294967295L));

                    Debug.WriteLine("iTunesUpdater: Created new playlist " + iTunesPlaylist.Name);
                }
                else
                {
                    iTunesPlaylist.Name = playlist.NewName;
                    Debug.WriteLine("iTunesUpdater: Renamed playlist to " + iTunesPlaylist.Name);
                }
            }
            return iTunesPlaylist;
        }

        /// <summary>
        /// Acquire the iTunes COM interface
        /// </summary>
        /// <returns>The iTunes COM interface</returns>
        private static DisposableCom.Typed<IiTunes> AcquireItunesCom(int attempt)
        {
            // Called first with attempt 1, so there are at most two tries before null is returned.
            if (attempt >= 3)
            {
                return null;
            }

            try
            {
                var iTunesA = new iTunesAppClass();
                var iTunesD = DisposableCom.From((IiTunes)iTunesA);

                // Minimizes the iTunes window so the sync runs without bringing it forward.
                iTunesD.Com.BrowserWindow.Minimized = true;

                return iTunesD;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // iTunes not registered?
                if (ProcessHelper.IsProcessRunning("iTunes"))
                {
                    // iTunes is running but COM creation failed, so iTunes is re-registered and
                    // creation retried; if it is not running the exception is rethrown to the
                    // caller.
                    LaunchItunesWithoutCom();
                    return AcquireItunesCom(attempt: attempt + 1);
                }
                throw;
            }
            catch (System.InvalidCastException)
            {
                // A failed cast to IiTunes also triggers re-registration and a retry.
                LaunchItunesWithoutCom();
                return AcquireItunesCom(attempt: attempt + 1);
            }
        }

        /// <summary>
        /// Runs iTunes.exe from its registered install location with /regserver and waits one
        /// second after a successful start. The file name is a plain concatenation, so
        /// InstallLocation needs a trailing separator.
        /// </summary>
        private static void LaunchItunesWithoutCom()
        {
            var installed = new Torrora.Common.Utilities.InstalledApplications();
            var registeredApplications = installed.GetApplications();
            // The cast result is checked for null before it is used.
            var itunesDefinition = (RegistryApplicationDefinition)registeredApplications["iTunes"];

            if (itunesDefinition != null)
            {
                var itunesFilename = itunesDefinition.InstallLocation + "iTunes.exe";
                var parameters = "/regserver";

                var process = new Process
                                  {
                                      StartInfo = {FileName = itunesFilename, Arguments = parameters, UseShellExecute = true}
                                  };

                if (process.Start())
                {
                    // iTunes is starting now
                    var delayInMilliseconds = 1000;
                    System.Threading.Thread.Sleep(delayInMilliseconds);
                }
            }
        }

        /// <summary>
        /// Creates a fresh iTunesAppClass, takes the first source of library kind, and looks up a
        /// playlist there by the split persistent id; null when there is no library source.
        /// </summary>
        private static IITUserPlaylist GetITunesPlaylist(long id)
        {
            IiTunes iTunesApplication = new iTunesAppClass();

            IITSource library = null;

            foreach (IITSource source in iTunesApplication.Sources)
            {
                if (source.Kind == ITSourceKind.ITSourceKindLibrary)
                {
                    library = source;
                    break;
                }
            }

            if (library != null)
            {
                // The result is cast to IITUserPlaylist so callers can rename, edit or delete it.
                return (IITUserPlaylist)library.Playlists.get_ItemByPersistentID(
                    (int)(id >> 32), (int)(id & 0xffffffffL));
            }

            return null;
        }

        /// <summary>
        /// Returns the first playlist of library kind within the first library source, or null when
        /// either is missing.
        /// </summary>
        private static IITPlaylist GetLibraryPlaylist()
        {
            IiTunes iTunesApplication = new iTunesAppClass();

            IITSource library = null;

            foreach (IITSource source in iTunesApplication.Sources)
            {
                if (source.Kind == ITSourceKind.ITSourceKindLibrary)
                {
                    library = source;
                    break;
                }
            }

            if (library != null)
            {
                foreach (IITPlaylist playlist in library.Playlists)
                {
                    if (playlist.Kind == ITPlaylistKind.ITPlaylistKindLibrary)
                    {
                        return playlist;
                    }
                }
            }

            return null;
        }
    }
}
