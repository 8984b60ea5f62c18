namespace Torrora.Media.Sync.MobileMediaSync
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Media.Music;
    using Torrora.Media.Source.WindowsMedia;
    using Torrora.Media.Sync.SyncProviders.Device.Destination;
    using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;
    using Microsoft.Practices.Unity;
    using WMPLib;

    /// <summary>
    /// Pushes play counts and playlist edits made on the device into Windows Media Player, and
    /// removes playlists the device deleted. Any change that fails is returned as a FailedChange,
    /// and processing moves on to the next item.
    /// </summary>
    public class WmpUpdater : MediaSourceUpdater
    {
        #region MediaSourceUpdater Members

        /// <summary>
        /// Applies the device changes to the Windows Media Player.
        /// </summary>
        /// <param name="deviceChanges"></param>
        /// <param name="musicLib"></param>
        /// <param name="unityContainer">The unity container.</param>
        /// <returns></returns>
        public override IList<FailedChange> ApplySourceChanges(DeviceChanges deviceChanges, IMusicLibrary musicLib, IUnityContainer unityContainer)
        {
            IList<FailedChange> failedChanges = new List<FailedChange>();
            WindowsMediaPlayerListener wmpListener = unityContainer.Resolve<WindowsMediaPlayerListener>();
            
            if (wmpListener != null && !wmpListener.IsDisposed)
            {
                //This code is most likely called from the UI Thread so an invoke is required to
                //make sure that the external wmpListener is called from the same thread that it was
                //initialized from
                WindowsMediaPlayer wmp = wmpListener.WmpControl;
                if (wmp != null)
                {
                    // EndInvoke blocks until the delegate has run on the listener's thread.
                    // Because of this, failedChanges is fully filled in before it is returned.
                    wmpListener.EndInvoke(wmpListener.BeginInvoke((Action)(() => this.ApplySourceChanges(wmp, ref failedChanges, deviceChanges, musicLib))));
                    return failedChanges;
                }
                
            }
            // When there is no live listener or control, a new player instance is created just for
            // this update. It is closed again once the private overload finishes.
            WindowsMediaPlayer tempWmp = new WindowsMediaPlayerClass();
            this.ApplySourceChanges(tempWmp, ref failedChanges, deviceChanges, musicLib); 
            tempWmp.close();
            return failedChanges;
        }

        private void ApplySourceChanges(WindowsMediaPlayer wmp, ref IList<FailedChange> failedChanges, DeviceChanges deviceChanges, IMusicLibrary musicLib)
        {
                // Playlist deletions are applied even when there are no changed tracks or
                // playlists. Only the track and playlist edit loops are skipped in that case.
                if (deviceChanges.DeviceChangedTracks.Count > 0 || deviceChanges.DeviceChangedPlaylists.Count > 0)
                {
                    //This will throw errors on borked files that wmp doesn't like
                    foreach (DeviceTrackInfo trackInfo in deviceChanges.DeviceChangedTracks.Values)
                    {
                        // A COM failure on one track is caught so the remaining tracks are still
                        // processed.
                        try
                        {
                            IMusicTrack mediaSourceMusicTrack;
                            if (musicLib.TryResolve(new IntegerTrackId(trackInfo.Id), out mediaSourceMusicTrack))
                            {
                                //if we can't match the file on device we skip and try again later
                                IWMPMedia wmpMusicTrack;
                                // The library track is matched to the player's media by file
                                // location. If there is no match, the track is skipped without
                                // recording a failure.
                                if (!wmp.TryGetMusicTrackByLocation(mediaSourceMusicTrack.Location.AsFilePath(), out wmpMusicTrack))
                                {
                                    continue;
                                }

                                int newPlaycount;
                                if (this.TryGetNewPlaycount(trackInfo, mediaSourceMusicTrack, out newPlaycount))
                                {
                                    wmpMusicTrack.setItemInfo("UserPlayCount", newPlaycount.ToString());
                                }
                            }
                        }
                        catch (COMException ce)
                        {
                            // RetainChanges keeps the device change so it can be applied again on
                            // a later sync.
                            trackInfo.RetainChanges = true;
                            failedChanges.Add(new FailedChange(new IntegerTrackId(trackInfo.Id), trackInfo.Title));
                            LogManager.FENRETOLogger.WriteExceptionToLog(ce, LogConstants.LOG_ID_WMP_COM_ERROR);
                        }
                    }

                    foreach (DevicePlaylistInfo playlist in deviceChanges.DeviceChangedPlaylists.Values)
                    {
                        this.ApplyWmpPlaylistChanges(musicLib, wmp, failedChanges, playlist);
                    }
                }
                foreach (DevicePlaylistInfo playlistInfo in deviceChanges.DeviceDeletedPlaylists.Values)
                {
                    try //This throws when we can't resolve playlist ids. 
                    {
                        IMusicPlaylist tempPlaylist;
                        // Only deletions flagged RetainDeleteChange that resolve to a library
                        // playlist are applied. The playlist is then found in the player by its
                        // library name.
                        if (playlistInfo.RetainDeleteChange && musicLib.TryResolve(new IntegerPlaylistId(playlistInfo.Id), out  tempPlaylist))
                        {
                            IWMPPlaylist matchingPlaylist = GetWmpPlaylist(tempPlaylist.Name, wmp);
                            if (matchingPlaylist != null)
                            {
                                wmp.playlistCollection.remove(matchingPlaylist);
                            }
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ce)
                    {
                        // The playlist name is not known here, so the failure is reported with an
                        // empty title.
                        failedChanges.Add(new FailedChange(new IntegerPlaylistId(playlistInfo.Id), string.Empty));
                        LogManager.FENRETOLogger.WriteExceptionToLog(ce, LogConstants.LOG_ID_WMP_COM_ERROR);
                    }
                }

            // The private overload leaves the player it was given open. Only the temporary
            // instance is closed, by the caller.
        }

        /// <summary>
        /// Applies the wmp playlist changes.
        /// </summary>
        /// <param name="musicLib">The music library.</param>
        /// <param name="wmp">The wmp.</param>
        /// <param name="failedChanges">The failed changes.</param>
        /// <param name="playlist">The playlist.</param>
        private void ApplyWmpPlaylistChanges(IMusicLibrary musicLib, WindowsMediaPlayer wmp, IList<FailedChange> failedChanges, DevicePlaylistInfo playlist)
        {
            IMusicPlaylist playlistMatch;
            // A resolved playlist that cannot be edited is reported as failed without changing
            // anything. An unresolved playlist leaves playlistMatch null, and processing
            // continues.
            if (musicLib.TryResolve(new IntegerPlaylistId(playlist.Id), out playlistMatch) && !playlistMatch.IsEditable)
            {
                failedChanges.Add(new FailedChange(playlistMatch.Id, playlistMatch.Name));
                return;
            }
            
            bool hasNewPlaylistName = this.DeterminePlaylistNameChange(playlist, playlistMatch);
            ArrayList devicePlaylistOrder;
            // devicePlaylistOrder holds the track ids as boxed longs in device order. The cast
            // below relies on that element type.
            bool tracksDeletedAdded = this.TryGetOrderedPlaylistEdits(playlist, playlistMatch, true, out devicePlaylistOrder);
            //This will throw errors on failure just like in itunes.
            try
            {
                if (hasNewPlaylistName || tracksDeletedAdded)
                {
                    IWMPPlaylist wmpPlaylist = this.GetExistingOrNewWmpPlaylist(wmp, playlist, playlistMatch, hasNewPlaylistName);

                    // A null result means no existing playlist was found and none could be
                    // created.
                    if (wmpPlaylist == null)
                    {
                        failedChanges.Add(new FailedChange(new IntegerPlaylistId(playlist.Id), playlist.NewName));
                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_UBER_DEBUG,
                            string.Format("MMS -Playlist id {0} could not resolve. New name: {1} ", playlist.Id, playlist.NewName)
                            );
                        return;
                    }

                    if (tracksDeletedAdded)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("MMS - WMP playlist changes found. Changed playlist count: {0}",devicePlaylistOrder.Count));
                        //Device playlist tracks changed at all we'll clear and just re-add all the tracks for now
                        wmpPlaylist.clear();
                        // The tracks are re-added in device order. Tracks that cannot be resolved
                        // or matched by location are dropped without adding a FailedChange.
                        for (int i = 0; i < devicePlaylistOrder.Count; i++)
                        {
                            long resolvedTrackId =  (long) devicePlaylistOrder[i];

                            IMusicTrack foundTrack;
                            IWMPMedia matchedIWmpMedia;
                            if (musicLib.TryResolve(new IntegerTrackId(resolvedTrackId), out foundTrack))
                            {
                               
                                //if we can't match the file on device continue
                                if (wmp.TryGetMusicTrackByLocation(foundTrack.Location.AsFilePath(), out matchedIWmpMedia))
                                {
                                    //append it to playlist. 
                                    wmpPlaylist.appendItem(matchedIWmpMedia);
                                }
                            }
                        }                    
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                failedChanges.Add(new FailedChange(new IntegerPlaylistId(playlist.Id), playlist.NewName));
                // Note that this catch logs under the iTunes COM log id, not the WMP one.
                LogManager.FENRETOLogger.WriteExceptionToLog(ce, LogConstants.LOG_ID_ITUNES_COM_ERROR);
            }
        }

        /// <summary>
        /// Given a playlist determines if it has a match by original name or media lib name then if none is found is will
        /// try to make a new playlist checking playlists with the new name again for matches
        /// </summary>
        /// <param name="wmp">The WMP.</param>
        /// <param name="playlist">The playlist.</param>
        /// <param name="libraryPlaylist">The library playlist.</param>
        /// <param name="hasNewPlaylistName">if set to <c>true</c> [has new playlist name].</param>
        /// <returns>IWMPPlaylist object</returns>
        private IWMPPlaylist GetExistingOrNewWmpPlaylist(WindowsMediaPlayer wmp, DevicePlaylistInfo playlist, IMusicPlaylist libraryPlaylist, bool hasNewPlaylistName)
        {
            IWMPPlaylist wmpPlaylist = null;
            if (!string.IsNullOrEmpty(playlist.OriginalName))
            {
                wmpPlaylist = GetWmpPlaylist(playlist.OriginalName, wmp);
            }
            else if (!hasNewPlaylistName && libraryPlaylist != null)
            {
                wmpPlaylist = GetWmpPlaylist(libraryPlaylist.Name, wmp);
            }

            if (hasNewPlaylistName)
            {
                if (wmpPlaylist == null)
                {
                    wmpPlaylist = GetWmpPlaylist(playlist.NewName, wmp);
                    if (wmpPlaylist == null)
                    {
                        try
                        {
                            // If creating the playlist throws a COM error, the code looks it up by
                            // the new name again. This covers the case where a playlist with that
                            // name now exists.
                            wmpPlaylist = wmp.playlistCollection.newPlaylist(playlist.NewName);
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            wmpPlaylist = GetWmpPlaylist(playlist.NewName, wmp);
                        }
                    }
                    else
                    {
                        //If playlist with source file name exists in device but playlist needs to be updated, log the failure.
                        playlist.NewName = string.Empty;
                    }
                }
                else
                {
                    wmpPlaylist.setItemInfo("Title", playlist.NewName);
                }
            }

            return wmpPlaylist;
        }

        /// <summary>
        /// Gets the WMP playlist.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="wmp">The WMP.</param>
        /// <returns></returns>
        private static IWMPPlaylist GetWmpPlaylist(string name, WindowsMediaPlayer wmp)
        {
            IWMPPlaylistArray playlistarray = wmp.playlistCollection.getByName(name);
            if (playlistarray.count > 0)
            {
                // we only want one match so if there we take the first
                IWMPPlaylist outMpPlaylist;
                // Duplicate names are possible, so only the first match is used. The 3 is passed
                // through unchanged to TryGetItemByIndex.
                playlistarray.TryGetItemByIndex(0, 3, out outMpPlaylist);
                return outMpPlaylist;
            }
            return null;

        }
        #endregion
    }
}
