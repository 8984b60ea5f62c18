/*
 * Imports copied music files and device playlists into the Windows Media Player library over COM.
 * When wmplayer is not running, the COM object is a new player instance. When it is running, the
 * object is the control owned by the helper's listener, and calls are marshalled to that
 * listener's thread with BeginInvoke. If neither is available when the importer is built,
 * CanImport stays false and the base class queues requests; a ListenerCreated handler later drains
 * the queue. Playlists are matched by an ID derived from the library's TrackingID or by trimmed
 * name, then cleared and refilled, or created.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Com;
using Torrora.Common.Utilities.Extensions;
using CalneVio.Common.Utils;
using Torrora.Media.Music;
using Torrora.Media.Source.WindowsMedia;
using Microsoft.Practices.Unity;
using WMPLib;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.MusicImport
{
    public class WmpMusicImporter : MusicImporter
    {
        /// <summary>
        /// Null until Initialize succeeds; CanImport is simply whether this is set.
        /// </summary>
        private DisposableCom.Typed<WindowsMediaPlayer> _wmpCom;
        private readonly IWindowsMediaPlayerUpdateHelper _wmpHelper;
        /// <summary>
        /// True when _wmpCom wraps the listener's control, which this class then neither owns nor
        /// disposes.
        /// </summary>
        private bool _usingListener;

        public WmpMusicImporter(IUnityContainer unityContainer)
        {
            _wmpHelper = unityContainer.Resolve<IWindowsMediaPlayerUpdateHelper>();

            // Called once here. A false result leaves _wmpCom null, so CanImport is false and
            // later requests are queued.
            Initialize();
        }

        /// <summary>
        /// Fires for each listener creation. It stays subscribed until a call sees a real control,
        /// then unsubscribes and drains the queued requests.
        /// </summary>
        private void OnWmpControlReady(object sender, EventArgs e)
        {
            // Make sure we are called back for real on the WMP control.
            if (_wmpHelper.Listener.WmpControl != null)
            {
                _wmpHelper.ListenerCreated -= OnWmpControlReady;
                StartImportTracksTask();
            }
        }

        // May be called for the first time outside of the Winforms thread,
        // or multiple times on different threads.
        // Must be called from the Winforms thread if the listener is running.
        private bool Initialize()
        {
            // Skip if we are already initialized.
            if (_wmpCom != null)
                return true;
            // Checked before the listener path: with no wmplayer process, a separate player
            // instance is created and owned by this class.
            if (!IsMediaApplicationRunning)
            {
                // Will start WMP, we don't have to worry if we are in the Winforms thread.
                _wmpCom = DisposableCom.From(new WindowsMediaPlayer());
                return true;
            }
            try
            {
                // Must be called in the Winforms thread to get a proper Com object.
                if (_wmpHelper != null && _wmpHelper.Listener != null && _wmpHelper.Listener.WmpControl != null)
                {
                    _wmpCom = DisposableCom.From(_wmpHelper.Listener.WmpControl);
                    // Marks the object as borrowed, so ImportTracks marshals to the listener and
                    // Dispose leaves it alone.
                    _usingListener = true;
                    return true;
                }
            }
            catch(COMException ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_WMP_COM_ERROR);
            }
            // Reached when WMP is running but the listener or its control is not yet available, or
            // when a COMException occurred.
            return false;
        }

        public override bool IsMediaApplicationRunning
        {
            get
            {
                return ProcessHelper.IsProcessRunning("wmplayer");
            }
        }

        protected override void ImportTracks(IList<IFilePath> files, List<DeviceImportedPlaylist> playlists)
        {
            // With no COM object, nothing is imported for this batch.
            if (!Initialize())
                return;

            // Call the WMP control from the Winforms thread, if running.
            // Also synchronize other WMP accesses in the listener, otherwise we may
            // run into re-entrancy problems with WMP/.Net COM interop.
            if (_usingListener)
            {
                // BeginInvoke returns at once, so failures surface on the listener thread, where
                // TryImportTracks logs them instead of the background task.
                _wmpHelper.Listener.BeginInvoke(new Action(() => TryImportTracks(files, playlists)));
            }
            else
            {
                TryImportTracks(files, playlists);
            }
        }

        protected override void ImportTracksWhenReady()
        {
            // May be called on a different timer thread
            _wmpHelper.ListenerCreated += OnWmpControlReady;
        }

        /// <summary>
        /// Catches everything because, on the listener thread, no caller remains to handle an
        /// exception.
        /// </summary>
        private void TryImportTracks(IEnumerable<IFilePath> files, List<DeviceImportedPlaylist> playlists)
        {
            try
            {
                ImportTracksImpl(files, playlists);
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_WMP_COM_ERROR);
            }
        }

        private void ImportTracksImpl(IEnumerable<IFilePath> files, List<DeviceImportedPlaylist> playlists)
        {
            // Per-file try, so one failing add is logged and the rest still go in.
            foreach (var file in files)
            {
                try
                {
                    var nativePath = file.NativePath;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, "Importing track into WMP: ", nativePath);
                    _wmpCom.Com.mediaCollection.add(nativePath);
                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_WMP_COM_ERROR);
                }
            }

            Dictionary<long, IWMPPlaylist> playlistsById;
            Dictionary<string, IWMPPlaylist> playlistsByName;
            GetAllPlaylists(out playlistsById, out playlistsByName);

            IWMPPlaylist playlist;
            IWMPMedia mediaItem;

            foreach (var deviceImportPlaylist in playlists)
            {
                // The native ID is tried first, then the trimmed name. Only playlists present in
                // both maps from GetAllPlaylists can match.
                if ((deviceImportPlaylist.NativePlaylistId.HasValue &&
                    playlistsById.TryGetValue(deviceImportPlaylist.NativePlaylistId.Value, out playlist)) ||
                    playlistsByName.TryGetValue(deviceImportPlaylist.Name.Trim(), out playlist))
                {
                    playlist.clear();
                }
                else
                {
                    // New playlists take the untrimmed name.
                    playlist = _wmpCom.Com.playlistCollection.newPlaylist(deviceImportPlaylist.Name);
                }

                foreach (SerializableMusicTrack track in deviceImportPlaylist.Tracks)
                {
                    // Reuses the library item with the same source URL when one exists; otherwise
                    // the file is added to the collection and the returned item is appended.
                    if (!TryGetMusicTrackByLocation(new FilePath(track.Location), out mediaItem))
                    {
                        mediaItem = _wmpCom.Com.mediaCollection.add(track.Location);
                    }
                    playlist.appendItem(mediaItem);
                }
            }
        }

        /// <summary>
        /// Builds the maps in two passes. First, library items of MediaType playlist give each name
        /// the hash code of its TrackingID GUID, widened to long. Then each playlist from
        /// playlistCollection is kept only if its name appeared in the first pass, and is stored
        /// under that hash and under its trimmed name. A repeated name keeps the last ID and
        /// playlist seen.
        /// </summary>
        private void GetAllPlaylists(out Dictionary<long, IWMPPlaylist> playlistsById, out Dictionary<string, IWMPPlaylist> playlistsByName)
        {
            playlistsById = new Dictionary<long, IWMPPlaylist>();
            playlistsByName = new Dictionary<string, IWMPPlaylist>();

            var playlistNamesToIds = new Dictionary<string, long>();

            var mediaItems = _wmpCom.Com.mediaCollection.getByAttribute("MediaType", "playlist");

            for (var index = 0; index < mediaItems.count; index++)
            {
                IWMPMedia item;
                try
                {
                    item = mediaItems[index];
                }
                catch (COMException ex)
                {
                    // WMP can throw this while iterating, preserve the iteration and let caller continue
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    continue;
                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    // Anything other than a COMException is logged and rethrown, abandoning the
                    // whole lookup.
                    throw;
                }

                var playlistID = new Guid(item.getItemInfo("TrackingID"));

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Found Playlist ", item.name);

                // A stored NativePlaylistId can only match when it equals this 32-bit hash value.
                playlistNamesToIds[item.name] = playlistID.GetHashCode();
            }

            IWMPPlaylistArray playlists = _wmpCom.Com.playlistCollection.getAll();
            for (int i = 0; i < playlists.count; i++)
            {
                IWMPPlaylist playlist = playlists.Item(i);

                long playlistID;
                if (playlistNamesToIds.TryGetValue(playlist.name, out playlistID))
                {
                    playlistsById[playlistID] = playlist;
                    playlistsByName[playlist.name.Trim()] = playlist;
                }
            }
        }

        /// <summary>
        /// Looks up a media item by its sourceURL attribute using the path's OriginalPath and
        /// returns the first match. Returns false on no match, a null first item, or any exception,
        /// which is logged.
        /// </summary>
        public bool TryGetMusicTrackByLocation(IFilePath filePath, out IWMPMedia mediaItem)
        {
            mediaItem = null;
            try
            {
                var items = _wmpCom.Com.mediaCollection.getByAttribute("sourceURL", filePath.OriginalPath);
                if (items.count > 0)
                {
                    mediaItem = items[0];
                    return mediaItem != null;
                }
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }
            return false;
        }

        public override bool CanImport
        {
            get
            {
                return _wmpCom != null;
            }

        }

        /// <summary>
        /// Always unsubscribes the ListenerCreated handler; the COM object is disposed only when
        /// this class created it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _wmpHelper.ListenerCreated -= OnWmpControlReady;
                if (!_usingListener && _wmpCom != null)
                {
                    _wmpCom.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
