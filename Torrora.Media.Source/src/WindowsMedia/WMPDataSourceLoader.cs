/*
 * Reads the local media player's library through its COM automation object and turns it into the
 * music-library model: tracks, playlists, ratings, play counts and album art. The outer loader
 * owns one hidden player instance and hands its collection queries to the nested WMPLibrary as
 * delegates, so the nested class never touches the player directly. WMPLibrary walks the player's
 * playlists first and then, only when no built-in all-music playlist was found, every audio item,
 * giving each track an id derived from its GUID or path. The Tracks sequence must be enumerated to
 * the end before Playlists can be read, because playlists are only collected during that pass.
 */
namespace Torrora.Media.Source.WindowsMedia
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.VistaFolders;
    using Torrora.Common.Utilities;
    using CalneVio.Services.Tasks;
    using Torrora.Media.Common;
    using Torrora.Media.Format.Binary.Utilities;
    using Torrora.Media.Format.WPL;
    using Torrora.Media.Music;
    using Torrora.Media.Source.Music;
    using WMPLib;
    #endregion

    /// <summary>
    /// COM failures while creating the player are turned into DataSourceUnavailableException, and
    /// failures during loading into DataSourceLoadFailureException. Dispose releases the hidden
    /// player, so no WMPLibrary created here should be used after disposal.
    /// </summary>
    public class WMPDataSourceLoader : DisposableBase, IDataSourceLoader
    {
        /// <summary>
        /// These three delegates let WMPLibrary ask the outer loader's hidden player for playlists
        /// by name, for playlist media items and for all audio items, without holding the COM
        /// object itself.
        /// </summary>
        protected delegate IWMPPlaylistArray GetPlaylistFromNameDelegate(string playlistName);
        protected delegate IWMPPlaylist GetPlaylistsAsIwmpPlaylistDelegate();
        protected delegate IWMPPlaylist GetAllAudioTracksDelegate();

        #region Member Data

        /// <summary>
        /// Formatted with a track's CollectionId and looked up in the track's own folder; it is the
        /// first of three album-art candidates tried by SetAlbumArtProperties.
        /// </summary>
        private const string AlbumArtFilePattern = "AlbumArt_{0}_Large.jpg";
        /// <summary>
        /// The last album-art candidate, looked up in the track's folder when neither the
        /// collection-based file nor the art-cache file gives a result.
        /// </summary>
        private const string AlbumArtFileBackup = "Folder.jpg";
        /// <summary>
        /// Compared with the MediaType attribute; used both to query all audio items and to choose
        /// the audio attribute atoms and GUID-based ids.
        /// </summary>
        public const string AudioMediaType = "audio";
        public const string VideoMediaType = "video";

        /// <summary>
        /// The hidden player whose mediaCollection and playlistCollection back every query in this
        /// class; it is disposed in Dispose.
        /// </summary>
        private readonly DisposableCom.Typed<WMPLib.WindowsMediaPlayer> _hiddenWmp;
        /// <summary>
        /// Set by LoadLibrary and returned from it; stays null until LoadLibrary succeeds.
        /// </summary>
        private MusicLibrary _library;
        private WMPLibrary _wmpLibrary;
        /// <summary>
        /// Atom ids read once from the media collection in the constructor and shared by every
        /// WMPLibrary this loader creates.
        /// </summary>
        private readonly MediaAttributeAtomIds _mediaAtoms;

        #endregion

        #region Construction

        public WMPDataSourceLoader()
        {
            try
            {
                // If the player cannot be created, the COMException below becomes
                // DataSourceUnavailableException, so callers see one exception type for a missing
                // player.
                _hiddenWmp = DisposableCom.From<WMPLib.WindowsMediaPlayer>(new WindowsMediaPlayerClass());
                // Reading the atom ids needs a live media collection, so this has to come after
                // the player is created.
                _mediaAtoms = new MediaAttributeAtomIds(_hiddenWmp.Com.mediaCollection);
            }
            catch (COMException e)
            {
                throw new DataSourceUnavailableException(e);
            }
        }

        #endregion

        #region Public Methods and Properties

        public MediaAttributeAtomIds MediaAttributeAtomIds
        {
            get
            {
                return _mediaAtoms;
            }
        }

        /// <summary>
        /// Returns a source path to media map from a fresh WMPLibrary, without building MusicTrack
        /// objects or ids; a path seen more than once keeps the last media item found for it.
        /// </summary>
        public IDictionary<string, IWMPMedia> GetWmpMediaItems()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO, "Loading wmp track items");

            // A new instance starts with empty name and all-music state, so earlier loads do not
            // affect which same-named playlists are picked here.
            var library = new WMPLibrary(GetPlaylistFromName, GetPlaylistsAsIwmpPlaylist, GetAllAudioTracks, _mediaAtoms);
            
            return library.GetWmpTrackItems();
        }

        public IFilePath DataSourceLocation
        {
            get { return null; }
        }

        /// <summary>
        /// Builds a WMPLibrary over the hidden player and passes it to MusicLibrary.GetLibrary with
        /// a cancellation token converted from the task. Only COM-related exceptions are wrapped as
        /// DataSourceLoadFailureException; anything else propagates unchanged.
        /// </summary>
        public IMediaItemProvider LoadLibrary(ICancelable task)
        {
            try
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                    "Loading datasource from " + GetType());

                _wmpLibrary = new WMPLibrary(GetPlaylistFromName, GetPlaylistsAsIwmpPlaylist, GetAllAudioTracks, _mediaAtoms);
                        
                // The WMPLibrary is kept in _wmpLibrary, and the returned provider is kept in
                // _library.
                _library = MusicLibrary.GetLibrary(_wmpLibrary, task.ToCancellationToken());
            }
            catch (InvalidComObjectException e)
            {
                throw new DataSourceLoadFailureException(e);
            }
            catch (COMException e)
            {
                throw new DataSourceLoadFailureException(e);
            }

            return _library;
        }

        /// <summary>
        /// LibraryId comes from the same generator call that WMPLibrary uses for its Id, so both
        /// report the same library id.
        /// </summary>
        public LibraryInfo GetLibraryInfo()
        {
            var info = new LibraryInfo {LibraryId = LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.WMP).AsInt64};
            try
            {
                // Counts only items whose MediaType is exactly "audio"; video and untyped items
                // that Tracks may still load are not included in this number.
                info.NumberOfTracks = _hiddenWmp.Com.mediaCollection.getByAttribute("MediaType", AudioMediaType).count;
            }
            catch (COMException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                // The COM error is logged before it is rethrown as DataSourceUnavailableException.
                throw new DataSourceUnavailableException(e);
            }
            return info;
        }

        public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

        /// <summary>
        /// May return zero, one or several playlists that share a name; TryDeterminePlaylistToUse
        /// chooses between them.
        /// </summary>
        private IWMPPlaylistArray GetPlaylistFromName(string playlistName)
        {
            return _hiddenWmp.Com.playlistCollection.getByName(playlistName);
        }

        /// <summary>
        /// The fallback source for tracks, used only when no built-in all-music playlist was found
        /// among the player's playlists.
        /// </summary>
        private IWMPPlaylist GetAllAudioTracks()
        {
            return _hiddenWmp.Com.mediaCollection.getByAttribute("MediaType", AudioMediaType);
        }

        /// <summary>
        /// Returns the playlists themselves as media items in a single playlist object, so they can
        /// be indexed and filtered in GetWmpAudioPlaylistsAsWmpMedia.
        /// </summary>
        internal IWMPPlaylist GetPlaylistsAsIwmpPlaylist()
        {
            return _hiddenWmp.Com.mediaCollection.getByAttribute("MediaType", "playlist");
        }

        /// <summary>
        /// Disposes member objects if disposing is true.
        /// </summary>
        /// <param name="disposing">If true, dispose of member managed objects.</param>
        protected override void Dispose(bool disposing)
        {
            // The COM wrapper is released only on an explicit Dispose, not from a finalizer path;
            // base disposal always runs afterwards.
            if (disposing)
            {
                _hiddenWmp.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Inner Classes

        /// <summary>
        /// IsWmpMediaExtension checks extensions against this array, DeviceSupportedAudioExtensions
        /// and ConstantFileExtensions.SupportedVideoExtensions after NormalizeExtension. A match
        /// lets a track without a usable GUID get an id from its path hash.
        /// </summary>
        private static readonly string[] WmpSupportedAudioExtensions =
        {
            "asf", "wma", "mp3", "mp2", "wav", "midi", "mid", "rmi", "aif", "aiff", "aifc", "au", "snd", "cda"
        };

        private static readonly string[] DeviceSupportedAudioExtensions = { "aac", "m4a" };

        /// <summary>
        /// Implements the read-only library over the delegates it is given. Tracks clears and
        /// rebuilds the track-id set, the playlist builders and the playlist-name choices on every
        /// full pass. Playlists only works once a Tracks pass has finished, and _assignedIds and
        /// _albumArtInfos persist across passes.
        /// </summary>
        private class WMPLibrary : IReadOnlyLibrarySimple
        {
            #region Member Data

            private const string LoadedPlaylistLogText = "Loaded playlist: ";
            private const string Unknown = "Unknown";
            private const string PlaylistType = "PlaylistType";

            /// <summary>
            /// Kept in step with RegistryManagerMediaSync through the Id setter.
            /// </summary>
            private IntegerLibraryId _id;
            private readonly GetPlaylistFromNameDelegate _getPlaylistFromName;
            private readonly GetPlaylistsAsIwmpPlaylistDelegate _getPlaylistsAsIwmpPlaylist;
            private readonly GetAllAudioTracksDelegate _getAllAudioTracksDelegate;
            private readonly MediaAttributeAtomIds _mediaAttributeAtomIds;
            /// <summary>
            /// Ids already emitted as MusicTrack in the current Tracks pass; a track whose id is
            /// here is only added to a playlist, not created again.
            /// </summary>
            private readonly HashSet<IntegerTrackId> _trackIds;
            /// <summary>
            /// Filled during Tracks, keyed by playlist id, and read back by Playlists.
            /// </summary>
            private readonly IDictionary<IntegerPlaylistId, PlaylistBuilder> _playlists;
            /// <summary>
            /// Maps each track id to the first source path that produced it, so later different
            /// paths with the same id are logged as collisions; never cleared.
            /// </summary>
            private readonly IDictionary<long, string> _assignedIds;
            /// <summary>
            /// Remembers album-art probes per candidate path so repeated tracks in one folder do
            /// not hit the disk again for the same positive result.
            /// </summary>
            private readonly IDictionary<IFilePath, WmpAlbumArtCacheEntry> _albumArtInfos;
            private bool _allTracksLoaded;
            /// <summary>
            /// Refreshed from the Music known folder on every call to IsInWmpAutoPlaylistLocation
            /// rather than fixed at construction.
            /// </summary>
            private IFolderPath _wmpAutoPlaylistPathVista3;

            /// <summary>
            /// Used only when SpecialFolders.IsAtLeastVista is false, where a playlist's
            /// grandparent folder is compared with this path and the next one.
            /// </summary>
            private readonly IFolderPath _wmpAutoPlaylistPathXp1 = SpecialFolders.CommonMusic.Combine<IFolderPath>("Sync Playlists");
            private readonly IFolderPath _wmpAutoPlaylistPathXp2 = SpecialFolders.CommonMusic.Combine<IFolderPath>("Sample Playlists");
            
            /// <summary>
            /// Used when SpecialFolders.IsAtLeastVista is true, where a playlist's
            /// great-grandparent folder is compared with this path, the next one and
            /// _wmpAutoPlaylistPathVista3.
            /// </summary>
            private readonly IFolderPath _wmpAutoPlaylistPathVista1 =
                Environment.SpecialFolder.LocalApplicationData.Combine("Microsoft\\Media Player\\Sync Playlists");

            private readonly IFolderPath _wmpAutoPlaylistPathVista2 =
                Environment.SpecialFolder.LocalApplicationData.Combine("Microsoft\\Media Player\\Sample Playlists");

            /// <summary>
            /// Second album-art candidate folder, where a file named after the track's AudioTrackId
            /// plus ".jpg" is looked for.
            /// </summary>
            private readonly IFolderPath _wmpArtCacheFolder =
                Environment.SpecialFolder.LocalApplicationData.Combine("Microsoft\\Media Player\\Art Cache\\LocalMLS");

            /// <summary>
            /// Holds "name_type" keys of playlists already matched, so same-named playlists resolve
            /// to different entries on successive lookups.
            /// </summary>
            private readonly IList<string> _assignedPlaylistNames;
            /// <summary>
            /// Set by GetWmpAudioPlaylistsAsWmpMedia to the first auto-playlist whose WPL file
            /// reports IsAllMusic; while it stays null, the all-audio sweep runs instead.
            /// </summary>
            private IWMPMedia _builtInAllMusicPlaylist;

            #endregion

            #region Construction

            public WMPLibrary(GetPlaylistFromNameDelegate getPlaylistFromName, GetPlaylistsAsIwmpPlaylistDelegate getPlaylistsAsIwmpPlaylist, GetAllAudioTracksDelegate getAllAudioTracksDelegate, MediaAttributeAtomIds mediaAttributeAtomIds)
            {
                _getPlaylistFromName = getPlaylistFromName;
                _getPlaylistsAsIwmpPlaylist = getPlaylistsAsIwmpPlaylist;
                _getAllAudioTracksDelegate = getAllAudioTracksDelegate;
                _mediaAttributeAtomIds = mediaAttributeAtomIds;
                _trackIds = new HashSet<IntegerTrackId>();
                _playlists = new Dictionary<IntegerPlaylistId, PlaylistBuilder>();
                _assignedIds = new Dictionary<long, string>();
                _allTracksLoaded = false;
                _albumArtInfos = new Dictionary<IFilePath, WmpAlbumArtCacheEntry>();
                _assignedPlaylistNames = new List<string>();

                // Assigning through the property, not the field, also passes the id string to
                // RegistryManagerMediaSync.
                Id = LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.WMP);
            }

            #endregion

            #region IReadOnlyLibrarySimple Members

            public IntegerLibraryId Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    // Every assignment, including the one in the constructor, runs this call.
                    RegistryManagerMediaSync.SetAutomatedWMPLibraryId(value.ToString());
                }
            }

            /// <summary>
            /// Because this is an iterator, the check below runs on the first MoveNext, not when
            /// the property is read.
            /// </summary>
            public IEnumerable<IMusicPlaylist> Playlists
            {
                get
                {
                    // Only a Tracks enumeration that runs to its end sets this flag, so a
                    // partially enumerated or cancelled pass still leaves Playlists unusable.
                    if (!_allTracksLoaded)
                    {
                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_ALWAYS_LOG,
                            "Tracks must be loaded before loading playlists");
                        throw new InvalidOperationException("Tracks must be loaded before trying to load WMP playlists!");
                    }

                    foreach (var playlist in _playlists)
                    {
                        // loop 1 bug fix - work around to make sure that this is correctly
                        // stored by value
                        yield return playlist.Value;
                    }
                }
            }

            /// <summary>
            /// Accepts audio, video and items with an empty MediaType; the type is returned so that
            /// the same value can drive id generation and attribute-atom choice.
            /// </summary>
            private bool IsValidMediaType(IWMPMedia track, out string type)
            {
                type = track.getItemInfoByAtom(_mediaAttributeAtomIds.MediaType);

                if (type == AudioMediaType || type == VideoMediaType || type.Length == 0)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns a new MusicTrack only the first time a track id is seen in this pass; it
            /// returns null both for rejected items and for repeats. Either way, a valid item is
            /// first added to the given playlist, so playlists stay complete even when the track
            /// object was created earlier.
            /// </summary>
            private MusicTrack CreateTrackAndPopulatePlaylistFromWmpMedia(string trackPath, IWMPMedia track,
                                                                    PlaylistBuilder playlist, bool allowDuplicates)
            {
                string type;
                IntegerTrackId trackId;

                if (IsValidMediaType(track, out type) &&
                    GenerateTrackId(type, track, trackPath, out trackId))
                {
                    // Only logs when two different paths map to the same id; the track is still
                    // added under that id.
                    DetectCollisions(trackId.AsInt64, trackPath);

                    playlist.AddTrack(trackId, allowDuplicates);

                    // The playlist has already received the id above, so an early return here
                    // skips only the creation of a duplicate MusicTrack.
                    if (_trackIds.Contains(trackId))
                    {
                        return null;
                    }

                    _trackIds.Add(trackId);

                    MusicTrack musicTrack = GetMusicTrack(track, type, trackId, trackPath);
                    return musicTrack;
                }
                return null;
            }

            /// <summary>
            /// Lazily walks every audio playlist and then, when needed, every audio item, yielding
            /// each distinct track once and building playlist builders along the way. The resets
            /// run when enumeration starts, so every pass begins with empty track, playlist and
            /// name state.
            /// </summary>
            public IEnumerable<IMusicTrack> Tracks
            {
                get
                {
                    // Cleared so that same-named playlists are matched again from the first entry
                    // on each pass.
                    _assignedPlaylistNames.Clear();
                    _trackIds.Clear();
                    _playlists.Clear();
                    _builtInAllMusicPlaylist = null;

                    // A synthetic all-music playlist; it is stored only if the sweep below runs,
                    // otherwise the built-in playlist marked IsAllMediaList takes its place.
                    var allMusicPlaylist = new PlaylistBuilder();
                    allMusicPlaylist.Name = LocalizedResources.Instance.Strings.AllMusic;
                    allMusicPlaylist.IsEditable = false;
                    allMusicPlaylist.IsAllMediaList = true;

                    // A fixed id for the synthetic playlist, independent of any GUID from the
                    // player.
                    allMusicPlaylist.Id = new IntegerPlaylistId(42);

                    // Each builder is stored in _playlists after its tracks have been yielded,
                    // using Dictionary.Add, which requires every playlist id to be distinct within
                    // one pass.
                    foreach (var playlistInfo in GetPlaylistBuilders())
                    {
                        foreach (var trackInfo in GetWmpTracksFromPlaylist(playlistInfo.Value))
                        {
                            // Playlists get allowDuplicates true, so a track listed twice in one
                            // playlist can be kept twice; the all-music list below uses false.
                            MusicTrack track = CreateTrackAndPopulatePlaylistFromWmpMedia(trackInfo.Key, trackInfo.Value, playlistInfo.Key, true);

                            // Non-null means this is the track's first appearance in this pass, so
                            // it is added once to the synthetic all-music list and yielded once.
                            if (track != null)
                            {
                                allMusicPlaylist.AddTrack(track.Id, false);
                                yield return track;   
                            }
                        }

                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_UBER_DEBUG,
                            LoadedPlaylistLogText,
                            playlistInfo.Key.Name);
                                                                            
                        // The playlist id may have been incorrectly set, thus 
                        // we need to update it here.
                        _playlists.Add(playlistInfo.Key.Id, playlistInfo.Key);
                    }

                    // GetPlaylistBuilders sets _builtInAllMusicPlaylist while it runs, so this
                    // check reflects whether one was found during the loop above.
                    if (_builtInAllMusicPlaylist == null)
                    {
                        // Tracks already emitted from playlists return null here but are still
                        // added to allMusicPlaylist inside
                        // CreateTrackAndPopulatePlaylistFromWmpMedia.
                        var allTracks = _getAllAudioTracksDelegate();

                        int numberOfTracks = allTracks.count;

                        for (int i = 0; i < numberOfTracks; ++i)
                        {
                            var track = allTracks[i];
                            string trackPath = track.sourceURL;

                            if (!string.IsNullOrEmpty(trackPath))
                            {
                                MusicTrack musicTrack = CreateTrackAndPopulatePlaylistFromWmpMedia(trackPath, track, allMusicPlaylist, false);
                                if (musicTrack != null)
                                {
                                    yield return musicTrack;
                                }
                            }
                        }

                        // Added only after the sweep, so the synthetic playlist holds every valid
                        // audio item reachable from the collection.
                        _playlists.Add(allMusicPlaylist.Id, allMusicPlaylist);
                    }

                    _allTracksLoaded = true;
                }
            }

            /// <summary>
            /// Yields source path and media pairs, skipping entries with an empty sourceURL and
            /// entries whose COM access throws, which are logged. The count is read once, before
            /// iterating.
            /// </summary>
            private IEnumerable<KeyValuePair<string, IWMPMedia>> GetWmpTracksFromPlaylist(IWMPPlaylist playlist)
            {
                int numberOfTracks = playlist.count;
                        
                for (int j = 0; j < numberOfTracks; ++j)
                {
                    IWMPMedia track;
                    string trackPath;

                    try
                    {
                        track = playlist[j];
                        trackPath = track.sourceURL;
                        if (string.IsNullOrEmpty(trackPath))
                        {
                            continue;
                        }                        
                    }
                    catch (COMException ce)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ce, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                        continue;
                    }

                    yield return new KeyValuePair<string, IWMPMedia>(trackPath, track);
                }
            }

            /// <summary>
            /// Pairs a builder built from the playlist media item with the concrete IWMPPlaylist
            /// chosen for that name. Playlists whose GUID cannot be parsed are logged and skipped.
            /// </summary>
            private IEnumerable<KeyValuePair<PlaylistBuilder, IWMPPlaylist>> GetPlaylistBuilders()
            {
                foreach (var possiblePlaylist in GetWmpAudioPlaylistsAsWmpMedia())
                {
                    IWMPPlaylist playlist;

                    if (TryDeterminePlaylistToUse(possiblePlaylist.name, out playlist))
                    {
                        PlaylistBuilder playlistBuilder;
                        try
                        {
                            playlistBuilder = GeneratePlaylistBuilderFromMediaItem(possiblePlaylist);
                        }
                        catch (FormatException fe)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(fe, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                            continue;
                        }
                        // Playlists whose PlaylistType is "Auto", compared case-insensitively, are
                        // marked read-only; every other type is editable.
                        playlistBuilder.IsEditable = !playlist.getItemInfo(PlaylistType).Equals("Auto", StringComparison.InvariantCultureIgnoreCase);
                        // The built-in all-music item is set before it is yielded from
                        // GetWmpAudioPlaylistsAsWmpMedia, so that item itself gets true and
                        // earlier playlists get false.
                        playlistBuilder.IsAllMediaList = _builtInAllMusicPlaylist != null && _builtInAllMusicPlaylist.get_isIdentical(possiblePlaylist);

                        yield return new KeyValuePair<PlaylistBuilder, IWMPPlaylist>(playlistBuilder, playlist);
                    }
                }
            }

            public bool IsCached
            {
                get { return false; }
            }

            /// <summary>
            /// Uses the same playlist traversal and all-audio fallback as Tracks, but keeps only
            /// the media-type check, with no ids or duplicate tracking; a later entry for the same
            /// path overwrites an earlier one.
            /// </summary>
            public IDictionary<string, IWMPMedia> GetWmpTrackItems()
            {
                IDictionary<string, IWMPMedia> tracks = new Dictionary<string, IWMPMedia>();

                foreach (var possiblePlaylist in GetWmpAudioPlaylistsAsWmpMedia())
                {
                    IWMPPlaylist playlist;

                    if (TryDeterminePlaylistToUse(possiblePlaylist.name, out playlist))
                    {
                         foreach (var trackInfo in GetWmpTracksFromPlaylist(playlist))
                         {
                             string type;

                             if (IsValidMediaType(trackInfo.Value, out type))
                             {
                                 tracks[trackInfo.Key] = trackInfo.Value;
                             }
                         }
                    }
                }

                // Still null here when the playlist enumeration above found no auto-playlist whose
                // WPL file reports IsAllMusic.
                if (_builtInAllMusicPlaylist == null)
                {
                    var allTracks = _getAllAudioTracksDelegate();

                    int numberOfTracks = allTracks.count;

                    for (int i = 0; i < numberOfTracks; ++i)
                    {
                        var track = allTracks[i];
                        string trackPath = track.sourceURL;
                        string trackType;

                        if (!string.IsNullOrEmpty(trackPath) && IsValidMediaType(track, out trackType))
                        {
                            tracks[trackPath] = track;
                        }
                    }
                }

                return tracks;
            }

            /// <summary>
            /// With exactly one match, that entry is used. With several, the first entry whose
            /// "name_type" key has not been used yet is taken and recorded, so repeated calls for
            /// one name move through its entries. Two entries that share both name and type cannot
            /// both be chosen.
            /// </summary>
            private bool TryDeterminePlaylistToUse(string playlistName, out IWMPPlaylist playlist)
            {
                // We must not use the lazy loader because it seems to throw COM exceptions under ackward conditions
                var wmpPlaylists = _getPlaylistFromName(playlistName);

                // An empty result skips the loop, so the method logs and returns false.
                int numItems = wmpPlaylists.count;
                for (int j = 0; j < numItems; j++)
                {
                    try
                    {
                        IWMPPlaylist wmpPlaylist;
                        // Index and COM errors for one entry are logged and the next entry is
                        // tried.
                        if (wmpPlaylists.TryGetItemByIndex(j, 1, out wmpPlaylist))
                        {
                            if (numItems == 1)
                            {
                                playlist = wmpPlaylist;
                                return true;
                            }

                            // need to distinguish lots of playlists that are all called the same name and have no atomic identifier
                            var playlistType = wmpPlaylist.getItemInfo(PlaylistType);

                            // For example, two playlists called "Mix" with different PlaylistType
                            // values get two different keys here, and each can be picked once per
                            // pass.
                            var uniqueId = string.Format("{0}_{1}", wmpPlaylist.name, playlistType);

                            if (!_assignedPlaylistNames.Contains(uniqueId))
                            {
                                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "DeterminePlaylistToUse: ", uniqueId);
                                    
                                _assignedPlaylistNames.Add(uniqueId);
                                playlist = wmpPlaylist;
                                return true;
                            }
                        }
                    }
                    catch (IOException ioe)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ioe, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    }
                    catch (COMException ce)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ce, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    }
                }

                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_UBER_DEBUG,
                    string.Format(
                        "Skipping WMPMedia item. Number of playlists returned: {0}",
                        wmpPlaylists.count));

                // Reached when nothing matched or every candidate was already used or unreadable.
                playlist = null;
                return false;
            }

            /// <summary>
            /// Chooses which attribute atoms to read for a media type: audio uses the audio atoms,
            /// an empty type uses the unknown-media atoms, and any other type such as video gets 0
            /// for every atom.
            /// </summary>
            private void GetAtoms(
                string type,
                out int authorAtom, out int albumAtom, out int genreAtom,
                out int ratingAtom, out int playcountAtom, out int fileSizeAtom,
                out int trackNumberAtom, out int albumArtistAtom)
            {
                if (type == AudioMediaType)
                {
                    authorAtom = _mediaAttributeAtomIds.Author;
                    albumAtom = _mediaAttributeAtomIds.Album;
                    genreAtom = _mediaAttributeAtomIds.Genre;
                    ratingAtom = _mediaAttributeAtomIds.Rating;
                    playcountAtom = _mediaAttributeAtomIds.PlayCount;
                    fileSizeAtom = _mediaAttributeAtomIds.FileSize;
                    trackNumberAtom = _mediaAttributeAtomIds.TrackNumber;
                    albumArtistAtom = _mediaAttributeAtomIds.AlbumArtist;
                }
                else if (type.Length == 0)
                {
                    // Rating, play count, file size and track number atoms are 0 for untyped
                    // media, so their values pass through the Normalize methods, which fall back
                    // to 0 when nothing can be parsed.
                    authorAtom = _mediaAttributeAtomIds.UnknownMediaAuthor;
                    albumAtom = _mediaAttributeAtomIds.UnknownMediaAlbum;
                    genreAtom = _mediaAttributeAtomIds.UnknownMediaGenre;
                    albumArtistAtom = _mediaAttributeAtomIds.UnknownMediaAuthor; // user 'unknown' author for unknown media

                    ratingAtom = 0;
                    playcountAtom = 0;
                    fileSizeAtom = 0;
                    trackNumberAtom = 0;
                }
                else
                {
                    authorAtom = 0;
                    albumAtom = 0;
                    genreAtom = 0;
                    ratingAtom = 0;
                    playcountAtom = 0;
                    fileSizeAtom = 0;
                    trackNumberAtom = 0;
                    albumArtistAtom = 0;
                }
            }

            /// <summary>
            /// True when the normalized extension is in either audio array or in the shared video
            /// extension list.
            /// </summary>
            private bool IsWmpMediaExtension(string extension)
            {
                extension = extension.NormalizeExtension();
                return 
                    WmpSupportedAudioExtensions.Contains(extension) ||
                    DeviceSupportedAudioExtensions.Contains(extension) ||
                    ConstantFileExtensions.SupportedVideoExtensions.Contains(extension);
            }

            /// <summary>
            /// Builds a playlist builder named after the media item, with an id taken from its
            /// Playlist-atom GUID.
            /// </summary>
            private PlaylistBuilder GeneratePlaylistBuilderFromMediaItem(IWMPMedia media)
            {
                var playlist = new PlaylistBuilder();

                // The Guid constructor throws FormatException on a malformed playlist id, and
                // GetPlaylistBuilders skips such a playlist.
                var guid = new Guid(media.getItemInfoByAtom(_mediaAttributeAtomIds.Playlist));
                // The id is the GUID's 32-bit hash, so two distinct GUIDs can still produce the
                // same playlist id.
                playlist.Id = new IntegerPlaylistId(guid.GetHashCode());

                playlist.Name = media.name;

                return playlist;
            }

            /// <summary>
            /// Fills a MusicTrack from a media item; atoms chosen by type supply artist, album,
            /// album artist, genre, rating, play count and track number, and every text value goes
            /// through NormalizeString.
            /// </summary>
            private MusicTrack GetMusicTrack(IWMPMedia track, string type, IntegerTrackId trackId, string
                                                                                                       sourcePath)
            {
                var musicTrack = new MusicTrack();

                // With no name, the title falls back to the file name of the source path.
                if (string.IsNullOrEmpty(track.name))
                {
                    musicTrack.Title = new FilePath(sourcePath).FileName;
                }
                else
                {
                    musicTrack.Title = track.name;
                }

                musicTrack.Id = trackId;

                // track.duration can be NaN...
                // AND can be huge, e.g. 71582788 "equivalent to 827.89 days"
                var dur = track.duration;
                // Out-of-range durations become 0; a valid value is truncated, for example 215.7
                // seconds becomes 215.
                if (dur < 0 || dur > int.MaxValue || double.IsNaN(dur))
                {
                    musicTrack.LengthInSecs = 0;
                }
                else
                {
                    musicTrack.LengthInSecs = (int)track.duration;
                }

                // Read here because it names the first album-art candidate in
                // SetAlbumArtProperties.
                var collectionId = track.getItemInfoByAtom(_mediaAttributeAtomIds.CollectionId);
                
                // The size is read through the FileSize atom directly, for all media types, not
                // through the type-specific fileSizeAtom chosen below.
                musicTrack.EstimatedSizeInBytes =
                    NormalizeEstimatedFileSize(track.getItemInfoByAtom(_mediaAttributeAtomIds.FileSize));

                int authorAtom, albumAtom, genreAtom, ratingAtom, playcountAtom, fileSizeAtom, trackNumberAtom, albumArtistAtom;
                GetAtoms(type, out authorAtom, out albumAtom, out genreAtom, out ratingAtom, out playcountAtom, out fileSizeAtom, out trackNumberAtom, out albumArtistAtom);

                // never pass playlist to this without a song! duh!
                musicTrack.Artist = new MusicArtist(null, NormalizeString(track.getItemInfoByAtom(authorAtom).RemoveNullTerminator()));
                musicTrack.Album = new MusicAlbum(NormalizeString(track.getItemInfoByAtom(albumAtom).RemoveNullTerminator()));
                musicTrack.AlbumArtist = new MusicArtist(null, NormalizeString(track.getItemInfoByAtom(albumArtistAtom).RemoveNullTerminator()));
                musicTrack.Genre = new MusicGenre(null, NormalizeString(track.getItemInfoByAtom(genreAtom).RemoveNullTerminator()));
                // Ratings are mapped to fixed steps by NormalizeRating.
                musicTrack.Rating = NormalizeRating(track.getItemInfoByAtom(ratingAtom));
                musicTrack.PlayCount = NormalizePlaycount(track.getItemInfoByAtom(playcountAtom));
                musicTrack.TrackNumber = NormalizeTrackNumber(track.getItemInfoByAtom(trackNumberAtom));
                
                // Album art is resolved before SetLocation, from the source path and CollectionId
                // passed in.
                SetAlbumArtProperties(track, musicTrack, sourcePath, collectionId);

                musicTrack.SetLocation(sourcePath);

                return musicTrack;
            }

            /// <summary>
            /// Null or empty values become "Unknown"; any other value is trimmed.
            /// </summary>
            private string NormalizeString(string str)
            {
                if (string.IsNullOrEmpty(str))
                {
                    return Unknown;
                }
                return str.Trim();
            }

            /// <summary>
            /// Unparsable or negative values give 0.
            /// </summary>
            private int NormalizePlaycount(string playcount)
            {
                int count;
                if (int.TryParse(playcount, out count))
                {
                    if (count < 0)
                    {
                        return 0;
                    }
                    return count;
                }
                return 0;
            }

            /// <summary>
            /// Same rule as play count: unparsable or negative values give 0.
            /// </summary>
            private int NormalizeTrackNumber(string tracknumber)
            {
                int number;
                if (int.TryParse(tracknumber, out number))
                {
                    if (number < 0)
                    {
                        return 0;
                    }
                    return number;
                }
                return 0;
            }

            /// <summary>
            /// Returns null for unparsable or negative sizes, so an unknown size stays distinct
            /// from 0; for example "4096" gives 4096 and "-1" gives null.
            /// </summary>
            private long? NormalizeEstimatedFileSize(string fileSize)
            {
                long size;
                if (!long.TryParse(fileSize, out size))
                {
                    return null;
                }

                if (size < 0)
                {
                    return null;
                }
                return size;
            }

            /// <summary>
            /// Maps a raw rating to the first step whose threshold it reaches, testing from the
            /// top. For example 70 fails 87 and matches 63, giving 80; 50 gives 60; 0, negatives
            /// and non-numbers give 0.
            /// </summary>
            private int NormalizeRating(string rating)
            {
                int[][] mappings = new[]
                {
                    new[] {87, 100},
                    new[] {63, 80},
                    new[] {38, 60},
                    new[] {13, 40},
                    new[] {1, 20}
                };

                int raw;
                if (int.TryParse(rating, out raw))
                {
                    foreach (var mapping in mappings)
                    {
                        // The order of the table matters; any raw value of 87 or more stops at the
                        // first row.
                        if (raw >= mapping[0])
                        {
                            return mapping[1];
                        }
                    }
                }
                return 0;
            }

            /// <summary>
            /// Records the first path for each id; a later path that differs, ignoring case, is
            /// logged with both paths, and the stored path stays the first one.
            /// </summary>
            private void DetectCollisions(long trackId, string sourceUrl)
            {
                if (!_assignedIds.ContainsKey(trackId))
                {
                    _assignedIds.Add(trackId, sourceUrl);
                }
                else
                {
                    if (_assignedIds[trackId].Equals(sourceUrl, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // all fine feel safe these id relate to the same file
                        return;
                    }

                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WMP_ID_COLLISION, "ID collision detected: ");
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WMP_ID_COLLISION, "1. " + _assignedIds[trackId]);
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WMP_ID_COLLISION, "2. " + sourceUrl);
                }
            }

            private bool GenerateTrackId(string type, IWMPMedia track, string sourceUrl, out IntegerTrackId trackId)
            {
                // Stays 0 when false is returned, and callers ignore the id in that case.
                trackId = new IntegerTrackId(0);
                if (type == AudioMediaType)
                {
                    try
                    {
                        // For audio, the id is the hash of the AudioTrackId GUID; if the GUID
                        // cannot be parsed, the path-based rule below is tried instead.
                        var guid = new Guid(track.getItemInfoByAtom(_mediaAttributeAtomIds.AudioTrackId));
                        trackId = new IntegerTrackId(guid.GetHashCode());
                        return true;
                    }
                    catch (FormatException)
                    {
                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_UBER_DEBUG, 
                            "A library AUDIO file is missing the tracking ID: " + track.sourceURL);

                        // ignore the bogus file, a valid file will have a different path.
                    }
                }
                
                try
                {
                    // Items of any type get an id from the hash of their source path when the
                    // extension is supported; otherwise false is returned and the item is skipped.
                    var filename = new FilePath(sourceUrl);
                    if (IsWmpMediaExtension(filename.FileExtension))
                    {
                        trackId = new IntegerTrackId(sourceUrl.GetHashCode());
                        return true;
                    }
                }
                catch (ArgumentOutOfRangeException aore)
                {
                    // This is occasionally encountered when sourceUrl is null.
                    LogManager.FENRETOLogger.WriteExceptionToLog(aore, LogConstants.LOG_ID_UBER_DEBUG);
                    LogManager.FENRETOLogger.WriteToLog(
                        LogConstants.LOG_ID_UBER_DEBUG,
                        "This WMP track has no id or source URL: " + track.name);
                }
                catch (DriveNotReadyException)
                {
                    // This path's drive or device is disconnected.
                }
                // Reached for unsupported extensions, the exceptions handled above, or a
                // disconnected drive.
                return false;
            }

            /// <summary>
            /// Tries three art files in order and stops at the first that is cached with a positive
            /// size or exists on disk: the CollectionId-based file beside the track, the art-cache
            /// file named by AudioTrackId, then Folder.jpg beside the track.
            /// </summary>
            private void SetAlbumArtProperties(IWMPMedia wmpTrack, MusicTrack musicTrack, string sourcePath, string collectionId)
            {
                // Reset first so a track keeps no art when every candidate fails or an exception
                // leaves the search early.
                musicTrack.ArtFilePath = null;
                musicTrack.ArtSizeInBytes = 0;
                musicTrack.CopyAlbumArt = false;

                if (string.IsNullOrEmpty(sourcePath))
                {
                    return;
                }

                var directory = new FilePath(sourcePath).Parent;
                try
                {
                    IFilePath artFilePath;

                    if (!string.IsNullOrEmpty(collectionId))
                    {
                        var artFile = string.Format(AlbumArtFilePattern, collectionId);

                        artFilePath = directory.Combine<IFilePath>(artFile);
                        if (TrySetAlbumArtProperties(musicTrack, artFilePath))
                        {
                            return;
                        }
                    }

                    var trackId = wmpTrack.getItemInfoByAtom(_mediaAttributeAtomIds.AudioTrackId);

                    if (!string.IsNullOrEmpty(trackId))
                    {
                        artFilePath = _wmpArtCacheFolder.Combine<IFilePath>(trackId + ".jpg");
                        if (TrySetAlbumArtProperties(musicTrack, artFilePath))
                        {
                            return;
                        }
                    }

                    artFilePath = directory.Combine<IFilePath>(AlbumArtFileBackup);
                    TrySetAlbumArtProperties(musicTrack, artFilePath);
                }
                catch (FileNotFoundException)
                {
                    // This can occur if we have been granted permission to read the 
                    // directory but not the file itself.
                }
            }

            /// <summary>
            /// A cached entry is reused only when its size is positive. Otherwise the file is
            /// probed, and an existing file, even an empty one, sets the track's art and ends the
            /// search; a missing file is cached as an empty entry and returns false.
            /// </summary>
            private bool TrySetAlbumArtProperties(MusicTrack musicTrack, IFilePath artFilePath)
            {
                WmpAlbumArtCacheEntry cacheInfo;
                if (_albumArtInfos.TryGetValue(artFilePath, out cacheInfo) && cacheInfo.AlbumArtSize > 0)
                {
                    musicTrack.ArtFilePath = cacheInfo.ArtFilePath;
                    musicTrack.ArtSizeInBytes = cacheInfo.AlbumArtSize;
                    musicTrack.CopyAlbumArt = cacheInfo.AlbumArtSize > 0;
                    return true;
                }

                long artFileSize;
                if (artFilePath.TryGetFileSizeInBytes(out artFileSize))
                {
                    musicTrack.ArtFilePath = artFilePath;
                    musicTrack.ArtSizeInBytes = artFileSize;
                    musicTrack.CopyAlbumArt = artFileSize > 0;
                    // A zero-size file is cached here but fails the positive-size test above, so
                    // later lookups probe it again.
                    _albumArtInfos[artFilePath] = new WmpAlbumArtCacheEntry(artFilePath, artFileSize);
                    return true;
                }
                _albumArtInfos[artFilePath] = new WmpAlbumArtCacheEntry(null, 0);
                return false;
            }

            /// <summary>
            /// The result of one art-file probe: the path found and its size, or null and 0 when
            /// the file was missing.
            /// </summary>
            class WmpAlbumArtCacheEntry
            {
                public IFilePath ArtFilePath { get; set; }
                public long AlbumArtSize { get; set; }

                public WmpAlbumArtCacheEntry(IFilePath artFilePath, long albumArtSize)
                {
                    ArtFilePath = artFilePath;
                    AlbumArtSize = albumArtSize;
                }
            }

            /// <summary>
            /// Yields playlist media items that are treated as audio and have a source URL.
            /// Auto-playlists found in the player's own folders are dropped, apart from the first
            /// one whose WPL reports IsAllMusic, which is also stored in _builtInAllMusicPlaylist.
            /// </summary>
            private IEnumerable<IWMPMedia> GetWmpAudioPlaylistsAsWmpMedia()
            {
                var wmpPlaylists = _getPlaylistsAsIwmpPlaylist();

                // The count is read on every loop iteration, not once.
                for (int i = 0; i < wmpPlaylists.count; i++)
                {
                    IWMPMedia item = null;
                    try
                    {
                        // A COMException is logged and leaves item null, so the entry is skipped;
                        // any other exception is logged and rethrown.
                        item = wmpPlaylists[i];
                    }
                    catch (COMException ce)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ce, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    }
                    catch (Exception e)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                        throw;
                    }

                    if (item == null)
                    {
                        continue;
                    }

                    bool isAudioPlaylist = false;
                    try
                    {
                        // Values below 4 are treated as audio; Convert.ToInt32 returns 0 for a
                        // null string, so a missing value also counts as audio.
                        if (Convert.ToInt32(item.getItemInfo("MediaContentTypes")) < 4)
                        {
                            isAudioPlaylist = true;
                        }
                    }
                    catch (FormatException)
                    {
                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_UBER_DEBUG,
                            "Playlist content type not set: " + item.name);

                        // Text that is not a number is also treated as audio, so such playlists
                        // are kept.
                        isAudioPlaylist = true;
                    }

                    if (!isAudioPlaylist)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(item.sourceURL))
                    {
                        LogManager.FENRETOLogger.WriteToLog(
                            LogConstants.LOG_ID_UBER_DEBUG,
                            "Missing sourceURL for playlist: " + item.name);
                        continue;
                    }

                    var playlistSourceUrl = new FilePath(item.sourceURL);
                    // Only playlists in the player's auto-playlist folders have their WPL file
                    // parsed; all others are yielded without parsing.
                    if (IsInWmpAutoPlaylistLocation(playlistSourceUrl))
                    {
                        var wplBuilder = new WPLBuilder();
                        WPLFile wplFile;
                        try
                        {
                            // An IOException means the file is missing or unreadable, so the
                            // playlist is logged and skipped.
                            wplFile = wplBuilder.Build(playlistSourceUrl);
                        }
                        catch (IOException)
                        {
                            LogManager.FENRETOLogger.WriteToLog(
                                       LogConstants.LOG_ID_UBER_DEBUG,
                                       "WMP returned an autoplaylist that does not exist: ", playlistSourceUrl.ToString());
                            continue;
                        }

                        // Only the first all-music auto-playlist is kept; every later
                        // auto-playlist in those folders, all-music or not, is skipped.
                        if (_builtInAllMusicPlaylist == null && wplFile.IsAllMusic)
                        {
                            _builtInAllMusicPlaylist = item;
                        }
                        else
                        {
                            // filter out wmp playlists
                            continue;
                        }
                    }

                    yield return item;                        
                }
            }

            /// <summary>
            /// On systems where IsAtLeastVista holds, the playlist's great-grandparent folder is
            /// compared with the two local-data folders and the Music known folder. For example,
            /// Sync Playlists\X\Y\list.wpl climbs Y, X, then Sync Playlists. Otherwise the
            /// grandparent folder is compared with the two common-music folders.
            /// </summary>
            private bool IsInWmpAutoPlaylistLocation(IFilePath path)
            {
                try
                {
                    if (SpecialFolders.IsAtLeastVista)
                    {
                        _wmpAutoPlaylistPathVista3 = SpecialFolders.VistaKnownFolderPath(KnownFolder.Music);

                        // A null parent at any step means the path is too shallow, and the
                        // comparison below is skipped.
                        IFolderPath playlistParent = path.Parent;
                        if (playlistParent != null)
                        {
                            playlistParent = playlistParent.Parent;
                            if (playlistParent != null)
                            {
                                playlistParent = playlistParent.Parent;
                            }
                        }

                        if (playlistParent != null &&
                            (_wmpAutoPlaylistPathVista1.Equals(playlistParent) ||
                                _wmpAutoPlaylistPathVista2.Equals(playlistParent) ||
                                _wmpAutoPlaylistPathVista3.Equals(playlistParent)))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        IFolderPath playlistParent = path.Parent;
                        if (playlistParent != null)
                        {
                            playlistParent = playlistParent.Parent;
                        }

                        if (playlistParent != null)
                        {
                            if (_wmpAutoPlaylistPathXp1.Equals(playlistParent) ||
                                _wmpAutoPlaylistPathXp2.Equals(playlistParent))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (DirectoryNotFoundException)
                {
                    // Permissions issue.
                    return false;
                }

                // Also the result when no folder matched on either branch.
                return false;
            }

            #endregion
        }

        #endregion
    }
}
