/*
 * Imports copied music files and device playlists into the iTunes library through its COM
 * automation interface. When iTunes is not running, the base class queues the request. A process
 * watcher created in the constructor raises Started when iTunes.exe launches, and the handler
 * drains that queue into a background task. The task adds every file to the library playlist, then
 * matches each device playlist to an existing user playlist by persistent ID or trimmed name; a
 * match is cleared and refilled, and a miss becomes a new playlist. Smart playlists are left
 * untouched.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Com;
using Torrora.Common.Utilities.Extensions;
using CalneVio.Common.Utils;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using iTunesLib;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.MusicImport
{
    public class ITunesMusicImporter : MusicImporter
    {
        /// <summary>
        /// Source whose Watcher is paused around each playlist rewrite. Its Watcher must be an
        /// ITunesXmlDataSourceChangeWatcher, or ImportTracks fails at the cast.
        /// </summary>
        private readonly IDataSource _iTunesDataSource;
        private ProcessWatcher _processWatcher;

        public ITunesMusicImporter(IDataSource iTunesDataSource)
        {
            _iTunesDataSource = iTunesDataSource;
            _processWatcher = ProcessWatcher.ProcessWatcherForApp("iTunes.exe");
            // Subscribed once here for the importer's lifetime, which is why ImportTracksWhenReady
            // has nothing to do; Dispose removes the handler.
            _processWatcher.Started += OnExeStarted;
        }

        #region COM Boilerplate

        /// <summary>
        /// Creates an iTunes application COM object wrapped for disposal. On failure the exception
        /// is logged and null is returned.
        /// </summary>
        private static DisposableCom.Typed<IiTunes> GetiTunesCom()
        {
            try
            {
                return DisposableCom.From<IiTunes>(new iTunesApp());
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_COM_ERROR);
            }
            return null;
        }

        #endregion

        public override bool IsMediaApplicationRunning
        {
            get
            {
                return ProcessHelper.IsProcessRunning("itunes");
            }
        }

        protected override void ImportTracks(IList<IFilePath> files, List<DeviceImportedPlaylist> playlists)
        {
            // Nothing to import, so no COM object is created.
            if (files.Count == 0 && playlists.Count == 0)
                return;
            using (var iTunes = GetiTunesCom())
            {
                // Files are added through the library playlist, and each failure is logged per
                // file, so one bad path does not stop the rest.
                using (var libCollection = DisposableCom.From(iTunes.Com.LibraryPlaylist))
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            var nativePath = file.NativePath;
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FILE_COPY, "Importing file to iTunes: ", nativePath);
                            libCollection.Com.AddFile(nativePath);
                        }
                        catch (Exception ex)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_COM_ERROR);
                        }
                    }

                    IITUserPlaylist playlist;
                    Dictionary<IntegerPlaylistId, IITUserPlaylist> playlistsById;
                    Dictionary<string, IITUserPlaylist> playlistsByName;
                    // Built once per import, before any playlist is created, so playlists created
                    // in the loop below are not in these maps.
                    GetAllPlaylists(iTunes, out playlistsById, out playlistsByName);

                    var watcher = (ITunesXmlDataSourceChangeWatcher)_iTunesDataSource.Watcher;
                    foreach (var deviceImportPlaylist in playlists)
                    {
                        try
                        {
                            // Paused per playlist and resumed in finally, which also runs on the
                            // smart-playlist continue and on COM errors.
                            watcher.Pause();
                            // A stored native ID is tried first; the trimmed name is used only
                            // when the ID is absent or unknown.
                            if ((deviceImportPlaylist.NativePlaylistId.HasValue &&
                                playlistsById.TryGetValue(new IntegerPlaylistId(deviceImportPlaylist.NativePlaylistId.Value), out playlist)) ||
                                playlistsByName.TryGetValue(deviceImportPlaylist.Name.Trim(), out playlist))
                            {
                                if (playlist.Smart)
                                {
                                    continue;
                                }
                                ClearPlaylist(playlist);
                            }
                            else
                            {
                                // Created with the untrimmed name, and the cast assumes
                                // CreatePlaylist returns a user playlist.
                                playlist = (IITUserPlaylist)iTunes.Com.CreatePlaylist(deviceImportPlaylist.Name);
                            }
                            foreach (SerializableMusicTrack track in deviceImportPlaylist.Tracks)
                            {
                                playlist.AddFile(track.Location);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_COM_ERROR);
                        }
                        finally
                        {
                            watcher.Resume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the track at index 1 until Tracks.Count is zero. Each Delete shrinks the
        /// collection, so a playlist of three tracks takes three passes.
        /// </summary>
        private static void ClearPlaylist(IITUserPlaylist playlist)
        {
            while (playlist.Tracks.Count > 0)
            {
                playlist.Tracks[1].Delete();
            }
        }

        /// <summary>
        /// Maps every user playlist in the library source by persistent ID and by trimmed name. Add
        /// throws on a repeated ID, while a repeated name keeps the last playlist seen.
        /// </summary>
        private static void GetAllPlaylists(DisposableCom.Typed<IiTunes> iTunes, out Dictionary<IntegerPlaylistId, IITUserPlaylist> playlistsById, out Dictionary<string, IITUserPlaylist> playlistsByName)
        {
            playlistsByName = new Dictionary<string, IITUserPlaylist>();
            playlistsById = new Dictionary<IntegerPlaylistId, IITUserPlaylist>();
            foreach (IITPlaylist playlist in iTunes.Com.LibrarySource.Playlists)
            {
                IITUserPlaylist userPlaylist = playlist as IITUserPlaylist;
                if (userPlaylist != null)
                {
                    object playlistObject = playlist;
                    int highID;
                    int lowID;
                    iTunes.Com.GetITObjectPersistentIDs(ref playlistObject, out highID, out lowID);
                    // The two 32-bit halves form one 64-bit ID. Casting lowID to uint stops sign
                    // extension, so highID 1 and lowID -1 give 0x1FFFFFFFF rather than -1.
                    playlistsById.Add(new IntegerPlaylistId((((long)highID) << 32) | (uint)lowID), userPlaylist);
                    
                    playlistsByName[playlist.Name.Trim()] = userPlaylist;
                }
            }
        }

        protected override void ImportTracksWhenReady()
        {
            // Nothing to do here.
        }

        /// <summary>
        /// True only while an itunes process is running; otherwise the base class queues the
        /// request.
        /// </summary>
        public override bool CanImport
        {
            get
            {
                return IsMediaApplicationRunning;
            }

        }
        /// <summary>
        /// Drains whatever the base class queued while iTunes was not running.
        /// </summary>
        private void OnExeStarted(object sender, EventArgs e)
        {
            StartImportTracksTask();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _processWatcher != null)
            {
                _processWatcher.Started -= OnExeStarted;
            }
            base.Dispose(disposing);
        }
    }
}
