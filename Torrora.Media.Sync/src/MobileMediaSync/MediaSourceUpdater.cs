using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using iTunesLib;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities.Support;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.DependencyInjection;
using CalneVio.Common.Utils;
using Torrora.Media.Common;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;
using Torrora.Media.Sync.SyncProviders.Device.Sources.MobileMedia;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Applies the changes on handheld to the given music source (typically iTunes or Windows Media Player)
    /// </summary>
    public abstract class MediaSourceUpdater
    {
        /// <summary>
        /// Applies all the changes to source, overwriting the source data with that of the handheld
        /// </summary>
        /// <param name="deviceChanges">Changes on handset</param>
        /// <param name="musicLib">Music to be updated with changes</param>
        /// <param name="unityContainer">IOC</param>
        /// <returns>List of failed changes</returns>
        public abstract IList<FailedChange> ApplySourceChanges(DeviceChanges deviceChanges, IMusicLibrary musicLib, IUnityContainer unityContainer);

        /// <summary>
        /// Returns true only when the device name should still be written to the library. Clearing
        /// NewName marks the rename as consumed so later steps and later syncs skip it.
        /// </summary>
        internal bool DeterminePlaylistNameChange(DevicePlaylistInfo playlist, IMusicPlaylist libraryPlaylist)
        {
            if (String.IsNullOrEmpty(playlist.NewName))
            {
                return false;
            }
                    
            Debug.WriteLine("New playlist name: " + playlist.NewName);
            Debug.WriteLine("Original name was: " + playlist.OriginalName);

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                String.Format("MMS - New playlist name: {0}, Original playlist name: {1}",
                       playlist.NewName, playlist.OriginalName));

            var nameChanged = true;

            // With no library playlist the rename stays pending; the caller then creates a
            // playlist under the new name.
            if (libraryPlaylist != null)
            {
                // The library already has the new name, so the rename was applied earlier.
                if (libraryPlaylist.Name == playlist.NewName)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                        String.Format("MMS - New playlist name already applied: {0}", playlist.NewName));
                    playlist.NewName = String.Empty;
                    nameChanged = false;
                }
                else if (libraryPlaylist.Name != playlist.OriginalName)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                        String.Format("MMS - New playlist name already applied: {0}", playlist.NewName));
                    playlist.NewName = String.Empty;
                    nameChanged = false;
                }
            }

            return nameChanged;
        }

        /// <summary>
        /// Adds the plays made on the device since the last sync to the library count rather than
        /// replacing it. For example, library 10 with device OriginalPlayCount 10 and NewPlayCount 13
        /// gives 13. A change is detected only when the
        /// device's original and new counts differ.
        /// </summary>
        internal bool TryGetNewPlaycount(DeviceTrackInfo trackInfo, IMusicTrack libraryTrack, out int playCount)
        {
            playCount = 0;

            if (trackInfo.OriginalPlayCount != trackInfo.NewPlayCount)
            {
                playCount = libraryTrack.PlayCount + (trackInfo.NewPlayCount - trackInfo.OriginalPlayCount);
                return true;
            }

            // Play count hasn't changed, no change to be made
            trackInfo.RetainChanges = false;

            return false;
        }

        /// <summary>
        /// Rebuilds the desired track order by replaying device changes, in sequence, against the
        /// current library order. Each change's Index refers to the list as it stands after the
        /// earlier changes. Returns true if any change altered the list. When updateChanges is set,
        /// applied changes are marked so a repeat sync skips them.
        /// </summary>
        internal bool TryGetOrderedPlaylistEdits(DevicePlaylistInfo playlist, IMusicPlaylist libraryPlaylist, bool updateChanges, out ArrayList orderedList)
        {
            bool needToEditPlaylist = false;

            orderedList =  new ArrayList();

            if (libraryPlaylist != null)
            {
                // The list holds plain long ids, which the later checks compare against TrackId.
                for (int i = 0; i < libraryPlaylist.TrackIds.Count; i++)
                {
                    orderedList.Add(((IntegerMediaId)libraryPlaylist.TrackIds[i]).Id);
                }
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                String.Format("MMS - {0} changes to be applied to playlist id {1}", playlist.Changes.Count, playlist.Id));

            for (int changeIndex = 0; changeIndex < playlist.Changes.Count; changeIndex++)
            {
                var playlistChange = playlist.Changes[changeIndex];

                // Logs the 64-bit id both whole and as its high and low 32-bit halves.
                Debug.WriteLine("Change for track id " + playlistChange.TrackId +
                                (playlistChange.TrackId >> 32) + "." + (playlistChange.TrackId & 4294967295L));
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                    String.Format("MMS - change Found. Add? {0}. Ordered list count: {1}, change index: {2}, Applied? {3}",
                                  playlistChange.ChangeAdd ? "yes" : "no", orderedList.Count, playlistChange.Index, playlistChange.Applied));

                // An index past the end cannot be reached by insertion or removal, so the change
                // is dropped.
                if (playlistChange.Applied || playlistChange.Index > orderedList.Count)
                {
                    // Change already applied and retained or change is no longer valid so ignore it
                    playlistChange.Retain = false;
                    Debug.WriteLine("Change already applied/Invalid");
                }
                else if (playlistChange.ChangeAdd)
                {
                    // Need to add item at index, but index has to be valid for insertion
                    if (orderedList.Count <= playlistChange.Index)
                    {
                        // Index equal to 0 means insert as first item
                        // Otherwise there should be one item in the list before this change
                        // Check not already added
                        if (orderedList.Count == 0 || ((playlistChange.TrackId != (long)orderedList[orderedList.Count - 1])))
                        {
                            orderedList.Add(playlistChange.TrackId);
                            needToEditPlaylist = true;
                            if (updateChanges)
                            {
                                playlistChange.Applied = true;
                            }
                            Debug.WriteLine("Added as last item");
                        }
                        else
                        {
                            playlistChange.Retain = false;
                            Debug.WriteLine("Already added");
                        }
                    }
                    else
                    {
                        // Inserting is skipped when the same track already sits at that index, so
                        // replaying a change does not double it.
                        if (playlistChange.TrackId != (long)orderedList[playlistChange.Index])
                        {
                            orderedList.Insert(playlistChange.Index, playlistChange.TrackId);
                            needToEditPlaylist = true;
                            if (updateChanges)
                            {
                                playlistChange.Applied = true;
                            }
                            Debug.WriteLine("Added mid-playlist");
                        }
                        else
                        {
                            playlistChange.Retain = false;
                            Debug.WriteLine("Already added");
                        }
                    }

                }
                else if (playlistChange.Index < orderedList.Count && (long)orderedList[playlistChange.Index] == playlistChange.TrackId)
                {
                    // Need to remove item from orderedList making sure it's at the right index first
                    orderedList.RemoveAt(playlistChange.Index);
                    needToEditPlaylist = true;
                    if (updateChanges)
                    {
                        playlistChange.Applied = true;
                    }
                    Debug.WriteLine("Removed");
                }
                else
                {
                    // Didn't find the track at given index, remove change to prevent future errors
                    playlistChange.Retain = false;
                    Debug.WriteLine("Removal - track not found at index");
                }
            }

            return needToEditPlaylist;
        }
    }
}
