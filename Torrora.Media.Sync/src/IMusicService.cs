using System;
using System.Collections.Generic;
using Torrora.Media.Source;
using Torrora.Media.Music;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// This interface collects the methods and events that are designed for services that have the ability to sync music,
    /// and to adjust music sync settings.
    /// </summary>
    public interface IMusicService : IMobileMediaSyncService
    {
        /// <summary>
        /// Raised when a type of music source is detected but it is not supported by the plugin architecture
        /// </summary>
        event EventHandler<MusicSourceStatusEventArgs> MusicSourceUnsupported;
        /// <summary>
        /// Raised before the music data source is switched.
        /// </summary>
        event EventHandler<MediaSourceEventArgs> MusicDataSourceChanging;
        event EventHandler<CacheProgressUpdateArgs> AlbumArtImportProgress;
        event EventHandler AlbumArtImportStarted;
        event EventHandler<CacheWorkerEventArgs> AlbumArtImportCompleted;
        event EventHandler AllMusicSelectionStarted;
        event EventHandler AllMusicSelectionFinished;

        /// <summary>
        /// Every music source together with its current status.
        /// </summary>
        IEnumerable<KeyValuePair<MediaSource, DataSourceStatus>> GetMusicSources();

        MediaSource GetCurrentMusicSource();

        void RequestMusicSource(MediaSource musicSource);

        bool IsMusicAutofillSelected { get; set; }

        bool HasScanForTracksBeenAttempted { get; set; }

        bool IsFirstRun { get; set; }

        //Types of Music Source to retrieve
        MediaSource DefaultMusicSource { get; }

        /// <summary>
        /// True when selection changes exist that have not yet been synced.
        /// </summary>
        bool HasUnsyncedSelectionChanges { get; }

        IMusicPlaylist GetAllMusicPlaylist();

        bool IsLibraryEmpty();
        bool HasPlaylists();

        IList<T> GetLists<T>() where T : IMediaItemList<IMusicTrack>;

        IList<T> GetSelectedLists<T>() where T : class, IMediaItemList<IMusicTrack>;

        IEnumerable<IMusicTrack> GetAllTracks();
        IList<T> GetSupportedListsForDevice<T>() where T : class, IMediaItemList<IMusicTrack>;


        /// <summary>
        /// Progress of loading discovered third-party tracks; can be stopped with
        /// CancelDiscoveredTracksLoad.
        /// </summary>
        event EventHandler<DiscoveredFileStatusArg> DiscoveredTracksLoadProgress;
        void DiscoverThirdPartyTracks();
        void CancelDiscoveredTracksLoad();

        IEnumerable<T> GetListsExcludingAllMedia<T>() where T : IMediaItemList<IMusicTrack>;

        IEnumerable<T> GetListsExcludingUnknown<T>() where T : IMediaItemList<IMusicTrack>;

        void ManageDiscoveredThirdPartyTracks();

        /// <summary>
        /// checkExistence also rechecks whether each track still exists.
        /// </summary>
        void UpdateTrackStatus(bool checkExistence);

        void ChangeMusicSelectionMode(MusicSelectionMode selectionMode);

        MusicSelectionMode MusicSelectionMode { get; }
    }
}
