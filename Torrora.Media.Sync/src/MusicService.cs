using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;
using Torrora.Application;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities.Exceptions;
using Torrora.Application.Utilities.Helpers;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Events;
using CalneVio.HttpServerSetup.Interfaces;
using CalneVio.Services;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.Music;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncProviders.Desktop.Source.Music;
using Torrora.Media.Sync.SyncProviders.Device;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Represents a CalneVio.Services.Music service.
    /// </summary>
    public sealed class MusicService : MobileMediaSyncService, IMusicService
    {
        /// <summary>
        /// This lock is used for the RequestMusicSource method.
        /// </summary>
        private readonly object _requestMusicSourceLock = new object();

        /// <summary>
        /// Keeps track of the source combinations that have been sync after a Mobile Sync completes.
        /// </summary>
        private readonly DataSourceSnapshotManager _snapshotManager;

        /// <summary>
        /// True if iTunes Album Art Import process failed. The sync operation will continue in spite of Album Art Import error.
        /// </summary>
        private bool _albumArtImportFailure;

        /// <summary>
        /// The amount of space which will be automatically populated for the user.
        /// </summary>
        private long _autofillSize;

        /// <summary>
        /// The last music source requested by the user.
        /// </summary>
        private MediaSource _lastMusicSourceRequested;

        /// <summary>
        /// The background task responsible for loading request music source.
        /// </summary>
        private Task _loadMusicSourceTask;

        /// <summary>
        /// Is music synchronization autofill mode selected?
        /// </summary>
        private bool _musicAutofillMode;

        /// <summary>
        /// Used for synchronization of non-desktop tracks
        /// </summary>
        private TrackDiscoverer _trackDiscoverer;

        /// <summary>
        /// Useful for easier manipulation of music related settings.
        /// </summary>
        private MusicSourceSettings _settings;

        /// <summary>
        /// Used for cancelling iTunes importing Album Art
        /// </summary>
        private ITunesArtCacheWorker _artCacheWorker;

        /// <summary>
        /// Used by the import Album Art and sync code paths to determine if either has been cancelled. If either
        /// has been cancelled the sync abort process is ignored
        /// </summary>
        private bool _syncCancelled;

        /// <summary>
        /// Used to prevent the Import Album Art dialog from ever appearing in normal, non-sync operations of Media Sync.
        /// </summary>
        private bool _discoverThirdPartyTracksEnabled;

        /// <summary>
        /// Settings used to initially import Album Art when Media Sync is first run
        /// </summary>
        private readonly ConfigurationSetting _firstRunAlbumArtImportSetting;

        /// <summary>
        /// The user’s selection for how music is selected for sync is stored here. It is changed while the user
        /// changes the music selection mode until the selection mode is saved to the user’s device settings.
        /// </summary>
        private MusicSelectionMode _selectionMode;

        /// <summary>
        /// Raised when new Album Art is imported from iTunes.
        /// </summary>
        public event EventHandler<CacheWorkerEventArgs> AlbumArtImportCompleted;

        /// <summary>
        /// Raised when iTunes library creation progress has occurred.
        /// </summary>
        public event EventHandler<CacheProgressUpdateArgs> AlbumArtImportProgress;

        /// <summary>
        /// Raised when Album Art has started being import from iTunes.
        /// </summary>
        public event EventHandler AlbumArtImportStarted;

        /// <summary>
        /// Raised when a track page of the manual track selection dialog has loaded
        /// </summary>
        public event EventHandler<DiscoveredFileStatusArg> DiscoveredTracksLoadProgress;

        /// <summary>
        /// Raised when the media source has changed.
        /// </summary>
        public event EventHandler<MediaSourceEventArgs> MusicDataSourceChanging;

        /// <summary>
        /// Raised when the music source has not loaded successfully.
        /// </summary>
        public event EventHandler<MusicSourceStatusEventArgs> MusicSourceUnsupported;

        /// <summary>
        /// Raised when the ‘All Music’ playlist sync selection changes state.
        /// </summary>
        public event EventHandler AllMusicSelectionStarted;

        /// <summary>
        /// Raised when the ‘All Music’ playlist sync selection changes state.
        /// </summary>
        public event EventHandler AllMusicSelectionFinished;

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicService"/> class.
        /// </summary>
        /// <param name="container">The unity dependency container.</param>
        public MusicService(IUnityContainer container)
            : this(
                container,
                new Torrora.Media.Sync.SyncControllers.DesktopToDevice.Music.MusicSyncControllerFactory(),
                container.Resolve<AccessorCachedTransactionFiles>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicService"/> class.
        /// </summary>
        /// <param name="container">The unity dependency container.</param>
        /// <param name="controller">The sync controller factory.</param>
        /// <param name="transactionFileCache">The transaction file cache accessor.</param>
        internal MusicService(IUnityContainer container, ISyncControllerFactory controller, AccessorCachedTransactionFiles transactionFileCache)
            : base(container, controller, transactionFileCache)
        {
            // These are static events on ITunesDataSource, so this instance stays referenced by
            // them until Dispose removes the handlers.
            ITunesDataSource.CacheProgressUpdate += this.OnAlbumArtProgressUpdate;
            ITunesDataSource.CacheProgressCompleted += this.OnAlbumArtImportCompleted;
            ITunesDataSource.CacheProgressStarted += this.OnAlbumArtImportStarted;

            this._snapshotManager = new DataSourceSnapshotManager();
            this._mediaSource = MediaSource.Unknown;

            this._albumArtImportFailure = false;

            //
            // We need to know if this is the first run of Media Sync after installing it.
            //
            this._firstRunAlbumArtImportSetting = SimpleConfiguration.GetConfigurationSetting<bool>(
                container,
                MediaConfiguration.MediaSection,
                ConfigurationLevel.User,
                MediaConfiguration.AlbumArtImportedOnFirstRun,
                true);

            // Enabled by default and switched off only between the new device wizard's
            // initialization and uninitialization commands.
            this._discoverThirdPartyTracksEnabled = true;

            //
            // Register for Device Manager New Device Setup Wizard events so that we can disable 
            // searching for 3rd party tracks and launching iTunes for Album Art on a background 
            // thread while the device setup wizard is running.
            //
            InternalCommands.NewDeviceWizardInitialization.RegisterCommand(new CommandBase((arg) =>
            {
                // While the wizard runs, OnRefreshComplete will not start third-party track
                // discovery.
                this._discoverThirdPartyTracksEnabled = false;
            }));

            InternalCommands.NewDeviceWizardUninitialization.RegisterCommand(new CommandBase((arg) =>
            {
                this._discoverThirdPartyTracksEnabled = true;
            }));
        }

        /// <summary>
        /// Gets the default music source.
        /// </summary>
        public MediaSource DefaultMusicSource
        {
            get 
            {
                // This returns None until InitializeMusicSettings creates the settings.
                // RequestMusicSource writes to _settings directly and so requires that
                // initialization to have happened first.
                return this._settings == null 
                    ? MediaSource.None 
                    : this._settings.DefaultMusicSource; 
            }
        }

        /// <summary>
        /// Initializes the music source and the default music source.
        /// </summary>
        internal void InitializeMusicSettings()
        {
            // This must run before LoadDataSource or RequestMusicSource, which both rely on
            // _settings and DefaultMusicSource.
            this._settings = new MusicSourceSettings(DataSourceDetectors);
            this._lastMusicSourceRequested = this._settings.DefaultMusicSource;
            
            this.Raise(this.MusicDataSourceChanging, new MediaSourceEventArgs(this._lastMusicSourceRequested));
        }

        /// <inheritdoc />
        public override void InitializeServiceEnabledSetting()
        {
            this.InitializeServiceEnabledSetting("IsMusicSyncEnabled");
            base.InitializeServiceEnabledSetting();
        }

        /// <summary>
        /// Gets a value indicating whether there are unsynced changes in the user's music selection.
        /// </summary>
        public bool HasUnsyncedSelectionChanges
        {
            get 
            { 
                var controller = this.Controller;
                if (controller != null)
                {
                    var proxy = controller.Proxy;
                    if (proxy != null)
                    {
                        return proxy.HasUnsyncedSelectionChanges;
                    }
                }

                return false; 
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are items available for sync.
        /// </summary>
        public override bool HasItemsForSync
        {
            // New album art alone counts as something to sync, even when no tracks changed.
            get { return base.HasItemsForSync || this.IsNewAlbumArtAvailable(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an attempt has been made to scan for third party tracks
        /// </summary>
        public bool HasScanForTracksBeenAttempted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the first run.
        /// </summary>
        public bool IsFirstRun
        {
            get { return this._firstRunAlbumArtImportSetting.GetValue<bool>(); }
            set { this._firstRunAlbumArtImportSetting.SetValue(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether music synchronization autofill mode is selected.
        /// </summary>
        public bool IsMusicAutofillSelected
        {
            get
            {
                return this._musicAutofillMode;
            }

            set
            {
                // Work happens only on an actual change, so repeated assignments from
                // OnRefreshComplete do not recompute the warning or raise memory events.
                if (this._musicAutofillMode != value)
                {
                    this._musicAutofillMode = value;
                    this.UpdateNothingToSyncWarningFlag();

                    var controller = this.Controller;
                    if (controller != null)
                    {
                        // Memory information changes with the mode, because DoAutofillSelection
                        // reserves space only while autofill is on.
                        this.RaiseMemoryInformationChanged(controller.Proxy);
                    }
                }
            }
        }

        /// <summary>
        /// Starts loading the art cache in the background
        /// </summary>
        public void AlbumArtCacheBeginLoading()
        {
            var dataSource = this.ActiveDataSource as ITunesDataSource;
            if (dataSource != null)
            {
                dataSource.BeginLoadingAlbumArt();
            }
        }

        /// <summary>
        /// Stops loading the art cache in the background
        /// </summary>
        public void AlbumArtCacheCancelLoading()
        {
            var dataSource = this.ActiveDataSource as ITunesDataSource;
            if (dataSource != null)
            {
                dataSource.CancelLoadingAlbumArt();
            }
        }

        /// <summary>
        /// Cancels the non-desktop tracks discovery process
        /// </summary>
        public void CancelDiscoveredTracksLoad()
        {
            // Nothing happens if discovery never ran. The discoverer is kept after cancelling and
            // can be reused by ManageDiscoveredThirdPartyTracks.
            if (this._trackDiscoverer != null)
            {
                this._trackDiscoverer.CancelDiscoveredTrackManagement();
                this.RefreshDestinationProvider();
            }
        }

        /// <summary>
        /// Starts a task to find third party tracks for the currently connected device drive only if the music selection mode
        /// currently enabled in the user settings support 3rd party music (Collections/Tracks).
        /// </summary>
        public void DiscoverThirdPartyTracks()
        {
            var controller = this.Controller;
            if (controller != null)
            {
                var proxy = controller.Proxy;
                if (proxy != null)
                {
                    // Replaces any previous discoverer without disposing it. Only the last one is
                    // disposed in Dispose.
                    this._trackDiscoverer = new TrackDiscoverer(
                        this._container, 
                        proxy.Source.Library as IMusicLibrary,
                        this.GetDeviceCapability(),
                        proxy.DestinationProvider.Content as DeviceMediaContent,
                        proxy.DestinationProvider.AssignedPaths);

                    this._trackDiscoverer.LoadDiscoveredTracks();
                }
            }
        }

        /// <inheritdoc />
        public override SyncResult ExecuteSync(SyncInfo info)
        {
            // Pending mobile tasks must finish before the art import reads the selection and
            // before the sync starts.
            this.WaitForMobileTasksToFinish();

            bool cancelImportAlbumArt;
            info.AlbumArtImportFailure = this.LaunchiTunesForAlbumArt(out cancelImportAlbumArt);

            // Only a user cancel during the art import aborts the sync. An import failure is
            // recorded in info, and the sync continues.
            if (!cancelImportAlbumArt)
            {
                // The selection mode is committed to device settings only when a sync actually
                // runs. Until then it lives only in _selectionMode, except for None, which the
                // setter persists at once.
                this.SetMusicSelectionModeSetting(this.MusicSelectionMode);
                return base.ExecuteSync(info);
            }
            else
            {
                // If the user cancels iTunes Album Art Import operation, the sync operation has to be aborted.
                return new SyncResult()
                {
                    Status = SyncResultStatus.Aborted
                };
            }
        }

        /// <inheritdoc />
        protected override void HandleSingleItemSelectionStateChange(IMediaItem item, bool isStarting)
        {
            var playlist = item as MusicPlaylist;
            // Only the all-media playlist raises the All Music started and finished events. Other
            // items are ignored.
            if (playlist != null && playlist.IsAllMediaList)
            {
                this.Raise(isStarting ? this.AllMusicSelectionStarted : this.AllMusicSelectionFinished);
            }
        }

        /// <summary>
        /// Gets the playlist corresponding to all tracks for the current library.
        /// </summary>
        /// <returns>
        /// The playlist of all music tracks within the library.
        /// </returns>
        public IMusicPlaylist GetAllMusicPlaylist()
        {
            IEnumerable<IMusicPlaylist> musicPlaylists = this.GetLists<IMusicPlaylist>();

            // DefaultIfEmpty(null) followed by SingleOrDefault gives null when there is no
            // all-media list, and throws if there is more than one.
            IMusicPlaylist result = musicPlaylists
                .Where(x => x.IsAllMediaList)
                .DefaultIfEmpty(null)
                .SingleOrDefault();

            if (result == null)
            {
                return null;
            }

            return result;
        }

        /// <summary>Each music source the service knows, with its detector's status.</summary>
        public IEnumerable<KeyValuePair<MediaSource, DataSourceStatus>> GetMusicSources()
        {
            foreach (var pair in DataSourceDetectors)
            {
                yield return new KeyValuePair<MediaSource, DataSourceStatus>(pair.Key, pair.Value.Status);
            }
        }

        /// <summary>
        /// Gets the current music source.
        /// </summary>
        public MediaSource GetCurrentMusicSource()
        {
            var controller = this.Controller;
            // Returns None when either the controller or its proxy is missing.
            return controller == null || controller.Proxy == null
                ? MediaSource.None 
                : controller.Proxy.Source.MediaSource;
        }

        /// <summary>
        /// Returns a list of content for a given media category.
        /// </summary>
        /// <typeparam name="T">The type of music content.</typeparam>
        /// <remarks>
        /// Note that during synchronization, all <typeparamref name="T"/> are returned, regardless
        /// of whether they are included in the current selection.
        /// </remarks>
        public IList<T> GetLists<T>() where T : IMediaItemList<IMusicTrack>
        {
            var proxy = this.ControllerProxy;
            if (proxy == null)
            {
                // Without a proxy, callers get an empty read-only list instead of null.
                return ReadOnlyList<T>.Empty;
            }

            return proxy.GetList<T>(this.GetDeviceCapability());
        }

        /// <summary>
        /// Returns a list of content for a given media category without including the all media list.
        /// </summary>
        /// <typeparam name="T">The type of music content.</typeparam>
        /// <remarks>
        /// Note that during synchronization, all <typeparamref name="T"/> are returned, regardless
        /// of whether they are included in the current selection.
        /// </remarks>
        public IEnumerable<T> GetListsExcludingAllMedia<T>() where T : IMediaItemList<IMusicTrack>
        {
            return this.GetLists<T>().Where(x => !x.IsAllMediaList);
        }

        /// <summary>
        /// Returns a list of content for a given media category without including the "Unknown" item
        /// </summary>
        /// <typeparam name="T">The type of music content.</typeparam>
        /// <remarks>
        /// Note that during synchronization, all <typeparamref name="T"/> are returned, regardless
        /// of whether they are included in the current selection.
        /// </remarks>
        public IEnumerable<T> GetListsExcludingUnknown<T>() where T : IMediaItemList<IMusicTrack>
        {
            // The name is compared exactly and case-sensitively with the literal "Unknown".
            return this.GetLists<T>().Where(x => x.Name != "Unknown");
        }

        /// <summary>
        /// Gets the list of selected lists for a media category.
        /// </summary>
        public IList<T> GetSelectedLists<T>() where T : class, IMediaItemList<IMusicTrack>
        {
            var proxy = this.ControllerProxy;
            if (proxy != null)
            {
                return proxy.GetSelectedLists<T>();
            }

            return ReadOnlyList<T>.Empty;
        }

        /// <summary>
        /// Gets all tracks found from the Music selector.
        /// </summary>
        public IEnumerable<IMusicTrack> GetAllTracks()
        {
            var proxy = this.ControllerProxy;
            if (proxy != null)
            {
                return proxy.GetAllTracks();
            }

            return Enumerable.Empty<IMusicTrack>();
        }

        /// <summary>
        /// Validates the User's new selection is different than before.
        /// </summary>
        public void ChangeMusicSelectionMode(MusicSelectionMode newMode)
        {
            var currentDevice = this._deviceManager.CurrentDevice;
            // Nothing happens with no device connected, because the mode is stored per device PIN.
            if (currentDevice == null || this.MusicSelectionMode == newMode)
            {
                return;
            }

            // If the music source is changed then the selection information which was assigned to tracks will no longer apply
            // since the tracks are re-read from the newly selected source. The source becomes the active source of music (collections, tracks or everything)
            if (newMode != this.MusicSelectionMode)
            {
                // Touched items are cleared before switching modes, so selections made under the
                // old mode do not carry over to items reloaded by Refresh.
                this.ClearTouchedItems();
                this.MusicSelectionMode = newMode;
                this.Refresh();
            }
        }

        private void InitializeMusicSelectionMode()
        {
            var currentDevice = this._deviceManager.CurrentDevice;
            if (currentDevice == null)
            {
                return;
            }

            // Defaults to Collections when the device has no stored mode. With no device, the
            // previous in-memory mode is kept.
            this._selectionMode = SimpleConfiguration.GetDeviceSetting(
                this._container,
                MediaConfiguration.MediaSection,
                currentDevice.Pin.ToString(),
                MediaConfiguration.MusicSelectionMode,
                MusicSelectionMode.Collections);
        }

        /// <summary>
        /// Gets the currently assigned music selection mode
        /// </summary>
        public MusicSelectionMode MusicSelectionMode
        {
            get
            {
                return this._selectionMode;
            }

            private set
            {
                if (this._selectionMode != value)
                {
                    this._selectionMode = value;

                    // Only persist the value right away when the selection mode is None
                    if (this._selectionMode == MusicSelectionMode.None)
                    {
                        this.SetMusicSelectionModeSetting(value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the currently assigned music selection mode setting as well as the music selection lists.
        /// </summary>
        /// <param name="selectionMode">The music selection mode to be assigned for device.</param>
        private void SetMusicSelectionModeSetting(MusicSelectionMode selectionMode)
        {
            // This assumes a current device. With none connected, CurrentDevice.Pin throws.
            SimpleConfiguration.CommitDeviceSetting(
                this._container,
                MediaConfiguration.MediaSection,
                this._deviceManager.CurrentDevice.Pin.ToString(),
                MediaConfiguration.MusicSelectionMode,
                selectionMode);
        }

        /// <summary>
        /// Returns a list of supported content for the current device for a given media category.
        /// </summary>
        /// <typeparam name="T">The type of music content.</typeparam>
        public IList<T> GetSupportedListsForDevice<T>() where T : class, IMediaItemList<IMusicTrack>
        {
            var proxy = this.ControllerProxy;
            if (proxy != null)
            {
                return proxy.GetSupportedListsForDevice<T>();
            }

            return ReadOnlyList<T>.Empty;
        }

        /// <summary>
        /// Returns a value indicating whether the user has any playlists.
        /// </summary>
        public bool HasPlaylists()
        {
            var proxy = this.ControllerProxy;
            return proxy != null && proxy.HasPlaylists(this.GetDeviceCapability());
        }

        /// <summary>
        /// Returns whether the library has content.
        /// </summary>
        public bool IsLibraryEmpty()
        {
            // A missing data source counts as an empty library.
            if (this.Library == null)
            {
                return true;
            }

            if (!this.Library.HasContent())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a value indicating whether new album art exists.
        /// </summary>
        public bool IsNewAlbumArtAvailable()
        {
            var proxy = this.ControllerProxy;
            return proxy != null && proxy.IsNewAlbumArtAvailable();
        }

        
        /// <summary>
        /// Gets whether the iTunes source is available to use.
        /// </summary>
        public bool IsiTunesAlbumArtSupported()
        {
            return this._mediaSource == MediaSource.iTunes &&
                   DataSourceDetectors.TryGetValue(MediaSource.iTunes, out var detector) &&
                   detector.Status == DataSourceStatus.Success;
        }

        /// <summary>
        /// When album art was previously imported from iTunes, last import update time is returned as string.
        /// Otherwise, null is returned
        /// </summary>
        /// <returns>last album art imported date</returns>
        public string LastArtCacheSettingsUpdate()
        {
            IFolderPath userMediaSyncArtCache = Application.Utilities.Constants.MediaSyncConstantFolders.UserMediaSyncArtCache;
            // The file's last write time stands for the last import. A missing file returns null.
            IFilePath cacheSettings = userMediaSyncArtCache.Combine<IFilePath>("AlbumArt.fenreto");

            if (!cacheSettings.Exists)
            {
                return null;
            }

            // The "D" format gives the long date in the current culture.
            return cacheSettings.FileSystemInfo.LastWriteTime.ToString("D");
        }

        /// <summary>
        /// If the TrackDiscoverer is present, management of the items is passed to it.
        /// </summary>
        public void ManageDiscoveredThirdPartyTracks()
        {
            if (this._trackDiscoverer != null)
            {
                // this is the first touch the tracks will have if deleted/unmanaged
                // remove it now to prevent an over-allocation from being performed.
                this._touchedMediaItems.RemoveItem(SpecialMediaIds.DiscoveredPlaylistId);

                // Subscribed only while tracks are being managed and removed afterward, so
                // progress events are forwarded only during that call.
                this._trackDiscoverer.DiscoveredTracksLoadProgress += this.OnDiscoveredTrackLoadProgress;

                // allow the discovered tracks to be selected by the user
                this._trackDiscoverer.ManageDiscoveredTracks();

                // update the content for the device's pool with reselection of existing items and the newly managed tracks.
                this.RefreshDestinationProvider();
                // done with the discoverer
                this._trackDiscoverer.DiscoveredTracksLoadProgress -= this.OnDiscoveredTrackLoadProgress;
            }
        }

        /// <summary>
        /// Updates the status of the tracks.
        /// </summary>
        /// <param name="checkExistence">Whether to check the track existence.</param>
        public void UpdateTrackStatus(bool checkExistence)
        {
            var item = this.GetAllMusicPlaylist();
            if (item != null)
            {
                var updater = new MediaItemStatusUpdater();

                foreach (var track in item.Items)
                {
                    // Synchronous checks block the caller for each track. Otherwise, existence is
                    // updated in the background.
                    updater.UpdateExistenceStatus(track, checkExistence ? ExistsStatusUpdateType.Synchronous : ExistsStatusUpdateType.Aysnchronous);
                }
            }
        }

        /// <summary>
        /// Prepares this instance for a potential multi-service sync by gathering relevant data
        /// in the background.
        /// </summary>
        /// <param name="info">The sync information object.</param>
        /// <remarks>
        /// If successful, follow this method call by the Post_ and Pre_Sync methods to finish and
        /// then call ExecuteSync to perform the sync.
        /// </remarks>
        public override void PrepareTasksForMultiSync(SyncInfo info)
        {
            // Follows the same art import sequence as ExecuteSync. On cancel, base preparation is
            // skipped, so the caller must not go on to ExecuteSync.
            this.WaitForMobileTasksToFinish();

            bool cancelImportAlbumArt;
            info.AlbumArtImportFailure = this.LaunchiTunesForAlbumArt(out cancelImportAlbumArt);

            if (!cancelImportAlbumArt)
            {
                base.PrepareTasksForMultiSync(info);
            }
        }

        /// <summary>
        /// Refreshes the device media and library.
        /// </summary>
        public override void Refresh()
        {
            // Only the destination provider is refreshed here, on the thread pool, so this returns
            // before the refresh completes.
            var parentTask = new Task("Refresh Music Service");
            
            // This picks up all the changes on the device from other services
            parentTask.AddOperation(this.RefreshDestinationProvider);
            parentTask.RunOnThreadPool();
        }

        /// <summary>
        /// Gets the media source's destination resources.
        /// </summary>
        /// <param name="mediaSource">The given media source.</param>
        /// <param name="gallaViaInfo">The gallavia info of the device.</param>
        protected override DestinationResources GetDestinationResources(MediaSource mediaSource, IGallaViaInfo gallaViaInfo)
        {
            // The final flag tells the resources whether the Collections selection mode is in use.
            return new DestinationResourcesSyncMusic(
                gallaViaInfo,
                mediaSource,
                this._selectionInfoCache,
                this._transactionFileCache,
                this._syncEventManager,
                this.GetOptimizationSetting(),
                this.MusicSelectionMode == MusicSelectionMode.Collections);
        }

        /// <summary>
        /// Requests for the a given source.
        /// </summary>
        /// <param name="musicSource">The given music source.</param>
        public void RequestMusicSource(MediaSource musicSource)
        {
            // None skips the duplicate check, the settings write and stopping the running load,
            // and goes straight to processing.
            if (musicSource != MediaSource.None)
            {
                lock (this._requestMusicSourceLock)
                {
                    // A source already requested is ignored. The lock makes the check and the
                    // update a single step for concurrent callers.
                    if (this._lastMusicSourceRequested == musicSource)
                    {
                        return;
                    }

                    // store the music source and update it in the registry.
                    this._lastMusicSourceRequested = musicSource;
                    this._settings.DefaultMusicSource = musicSource;
                }

                // A load still running for the previous source is stopped before the new one
                // begins.
                Task.Stop(this._loadMusicSourceTask);
            }

            this.ProcessMusicSourceRequest(musicSource);
        }

        /// <summary>
        /// Performs the autofill selection.
        /// </summary>
        /// <param name="memoryInformation">The memory information.</param>
        public void DoAutofillSelection(MemoryInformation memoryInformation)
        {
            // Without autofill, memory information is left unchanged and _autofillSize keeps its
            // last value.
            if (this._musicAutofillMode)
            {
                if (memoryInformation != null)
                {
                    var controller = this.Controller;
                    if (controller != null)
                    {
                        var proxy = controller.Proxy;
                        if (proxy != null)
                        {
                            var autofillSet = proxy.ActiveSyncSet;
                            if (autofillSet != null)
                            {
                                // Starts from an empty set of the same kind as the active one, so
                                // the active selection is not changed.
                                autofillSet = autofillSet.GetEmptySet();
                                long requiredSpace = memoryInformation.Capacity;

                                foreach (IMediaItem item in proxy.Library.GetLeafMediaItems())
                                {
                                    autofillSet.AddItem(item);

                                    // Items are added until the total reaches capacity, so the
                                    // result can exceed capacity by up to one item. For example,
                                    // with a capacity of 100 and items of 60 and 50, the total is
                                    // 110.
                                    if (autofillSet.TotalSyncSize >= requiredSpace)
                                    {
                                        break;
                                    }
                                }

                                this._autofillSize = autofillSet.TotalSyncSize;
                            }
                        }
                    }
                }

                // When the set could not be built, the previously computed autofill size is still
                // applied.
                if (memoryInformation != null)
                {
                    memoryInformation.AdjustMemoryInformationForAutofill(this._autofillSize);
                }
            }
        }

        /// <summary>
        /// Creates the source provider for the given data source.
        /// </summary>
        /// <param name="dataSource">The given <see cref="DataSource"/>.</param>
        /// <param name="supportedTypes">The list of supported types for the given data source.</param>
        protected override ISyncSourceProvider CreateSourceProvider(DataSource dataSource, SupportedTypes supportedTypes)
        {
            // The active sync set is cleared before a new selector is built, so items from the
            // previous mode do not remain.
            this.ResetSyncSet();

            IMusicSelector musicSelector;
            switch (this.MusicSelectionMode)
            {
                case MusicSelectionMode.Collections:
                    musicSelector = new MusicSelectorCollections(dataSource, this._container);
                    break;
                case MusicSelectionMode.Tracks:
                    musicSelector = new MusicSelectorTracks(dataSource, this._container);
                    break;
                case MusicSelectionMode.Everything:
                    musicSelector = new MusicSelectorAllMusic(dataSource, this._container);
                    break;
                case MusicSelectionMode.None:
                    musicSelector = new MusicSelectorNoMusic(dataSource, this._container);
                    break;
                default:
                    // Any mode value outside the four listed ones is rejected.
                    throw new InvalidOperationException($"Cannot initialize a source provider for mode {this.MusicSelectionMode}");
            }

            return new DesktopSyncSourceProvider(
                musicSelector,
                dataSource, 
                supportedTypes);
        }

        private void ResetSyncSet()
        {
            var controller = this.Controller;
            if (controller != null)
            {
                var proxy = controller.Proxy;
                if (proxy != null)
                {
                    var device = proxy.DestinationProvider.Device;
                    var currentDevice = this._deviceManager.CurrentDevice;
                    // Resets only when the proxy's destination is the current device, so a stale
                    // proxy for another device keeps its set.
                    if (currentDevice == device)
                    {
                        var activeSyncSet = proxy.ActiveSyncSet;
                        if (activeSyncSet != null)
                        {
                            activeSyncSet.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the synchronizer.
        /// </summary>
        protected override ISynchronizer CreateSynchronizer()
        {
            // Assumes a controller with a MusicSyncProxy. Otherwise, this throws a null reference.
            return this.ControllerProxy.CreateSynchronizer();
        }

        /// <summary>
        /// Deletes the media.
        /// </summary>
        /// <param name="drive">The gallavia drive.</param>
        protected override void DeleteMedia(IGallaViaDriveInfo drive)
        {
            var deviceCleaner = new DeviceMediaCleaner(this._transactionFileCache);

            // Clean the GallaVia device of temporary and managed files
            deviceCleaner.ClearManagedMusic(drive, this._mediaSource, this.IsCurrentDeviceEnabledForWms());

            // Clean out the Sync Set more efficiently without constructs needed by the sync change scan to reduce
            // memory usage and decrease the chance for an Out of Memory Exception
            if (MediaSyncConstantFolders.DeviceFenretoCache.Exists)
            {
                // Deleting the cache folder directly avoids loading the sync set into memory.
                var deleteCommand = new DeleteCommand(
                    new Torrora.Common.Filesystem.StreamBuilders.FolderLocation(MediaSyncConstantFolders.DeviceFenretoCache),
                    null, /* byte offsets are not necessary => null references */
                    new DataTransportConnectionManager());

                deleteCommand.Execute();
            }

            base.DeleteMedia(drive);
        }

        /// <inheritdoc />
        protected override bool GetOptimizationSetting()
        {
            return false;
        }

        /// <summary>
        /// Handles the DeviceConnected event of the DeviceManager control.
        /// </summary>
        protected override void OnDeviceConnected(object sender, EventArgs e)
        {
            // An unsuccessful source detector stops device connect handling here. The selection
            // mode is not loaded and the base handler is not called.
            if (DataSourceDetectors.TryGetValue(this._mediaSource, out var detector) && detector.Status != DataSourceStatus.Success)
            {
                this.Raise(this.MusicSourceUnsupported, new MusicSourceStatusEventArgs(detector.Status, this._mediaSource));
            }
            else
            {
                // The per-device selection mode must be loaded before the base handler, which may
                // build providers that depend on the mode.
                this.InitializeMusicSelectionMode();
                base.OnDeviceConnected(sender, e);
            }
        }

        /// <summary>
        /// Handles the DeviceDisconnected event of the DeviceManager control.
        /// </summary>
        protected override void OnDeviceDisconnected(object sender, EventArgs e)
        {
            base.OnDeviceDisconnected(sender, e);

            // Reset so the next connected device is scanned for third-party tracks again.
            this.HasScanForTracksBeenAttempted = false;
            this.TakeInitialDataSourceSnapshot();
        }

        /// <summary>
        /// Takes the initial snapshot of a data source if it is used either for sync or for background tasks for displaying status
        /// on the Media Sync Home screen.
        /// </summary>
        private void TakeInitialDataSourceSnapshot()
        {
            var activeDataSource = this.ActiveDataSource;
            if (activeDataSource != null)
            {
                this._snapshotManager.TakeSnapshotIfNeverTakenBefore(activeDataSource);
            }
        }

        /// <inheritdoc />
        protected override void LoadDataSource(Task parentTask)
        {
            this.RaiseDataSourceLoadStarting();

            try
            {
                // DefaultMusicSource must have a detector entry, or the indexer throws.
                this._mediaSource = this.DefaultMusicSource;
                IDataSourceDetector detector = DataSourceDetectors[this._mediaSource];

                if (detector.Status == DataSourceStatus.Success)
                {
                    DataSource dataSource = DataSourceDetectors[this._mediaSource].CreateDataSource();
                    DataSourceInitializer initialization = new DataSourceInitializer(this._eventAggregator);
                    initialization.LoadDataSource(dataSource, this._mediaSource, parentTask);

                    // The snapshot is taken only after the active source is set, because it reads
                    // ActiveDataSource.
                    this.ActiveDataSource = dataSource;
                    this.TakeInitialDataSourceSnapshot();

                       // Only Windows Media Player starts library monitoring. Dispose stops it.
                       if (this._mediaSource == MediaSource.WindowsMediaPlayer &&
                           this.DataSourceDetectors[MediaSource.WindowsMediaPlayer] is WMPDetector wmp)
                       {
                           wmp.StartMonitoringLibraryUpdates();
                       }
               
                    SupportedTypes types = DataSourceDetectors[this._mediaSource].SupportedTypes;
                    this.RefreshSourceProvider(dataSource, types);

                    this.RaiseDataSourceLoadComplete();
                }
                else
                {
                    // MusicSourceUnsupported event handler will open a message box to display reason for failure to the user.
                    this.Raise(this.MusicSourceUnsupported, new MusicSourceStatusEventArgs(detector.Status, this._mediaSource));
                }
            }
            catch (DataSourceLoadCancelledException cancelEx)
            {
                // We can ignore this exception. It does not need to notify the UI.
                LogManager.FENRETOLogger.WriteExceptionToLog(cancelEx, LogConstants.LOG_ID_DATASOURCE_LOAD_CANCELLED);
            }
            catch (Exception)
            {
                this.RaiseDataSourceLoadFailed();
                // The exception is rethrown after the UI is notified, so the parent task still
                // sees the failure.
                throw;
            }
        }

        /// <inheritdoc />
        protected override void OnMobileSyncCompleted(VoidType obj)
        {
            base.OnMobileSyncCompleted(obj);

            var proxy = this.ControllerProxy;
            if (proxy != null)
            {
                this._snapshotManager.TakeSnapshot(proxy.Source);
                // The watcher is stopped while a mobile sync runs and restarted afterward. This
                // keeps the sync's own changes from being picked up.
                proxy.Watcher.Start();
            }
        }

        /// <inheritdoc/>
        protected override void OnMobileSyncStarted(VoidType obj)
        {
            base.OnMobileSyncStarted(obj);

            var proxy = this.ControllerProxy;
            if (proxy != null)
            {
                proxy.Watcher.Stop();
            }

        }

        /// <inheritdoc/>
        protected override void OnRefreshComplete()
        {
            var device = this._deviceManager.CurrentDevice;
            if (device == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, "Device was null in OnRefreshComplete.");
                return;
            }

            var drive = device.CurrentDrive;
            if (drive == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, "Drive was null in OnRefreshComplete.");
                return;
            }

            var driveSettings = drive.Settings;
            if (driveSettings == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, "drive.Settings was null in OnRefreshComplete.");
                // When the drive has no settings, autofill is off.
                this.IsMusicAutofillSelected = false;
            }
            else
            {
                this.IsMusicAutofillSelected = drive.Settings.Autofill;
            }

            // Cleared so that DoAutofillSelection recomputes the autofill size for the refreshed
            // device.
            this._autofillSize = 0L;

            // only if the user is allowing their music to be sync'd to their device
            if (!this.HasScanForTracksBeenAttempted && 
                this._selectionMode != MusicSelectionMode.None)
            {
                // Marked as attempted before checking the settings, so discovery runs at most once
                // per connection, even when it is disabled.
                this.HasScanForTracksBeenAttempted = true;

                // Check if the third-party track discovery is enabled and will run only once during the session
                bool scanForThirdPartyTracksOnConnect = SimpleConfiguration.GetSetting(
                    this._container,
                    MediaConfiguration.MediaSection,
                    ConfigurationLevel.User,
                    MediaConfiguration.ScanForThirdPartyTracks,
                    true);

                if (scanForThirdPartyTracksOnConnect && this._discoverThirdPartyTracksEnabled)
                {
                    // enable a handler which will allow the user to select
                    // the appropriate tracks
                    this.DiscoverThirdPartyTracks();
                }
            }

            base.OnRefreshComplete();
        }

        /// <summary>
        /// Updates the destination provider.
        /// </summary>
        protected override void PostSyncOperations()
        {
            // Re-create managed list that got lost during the cleanup.
            var controller = this.Controller;
            if (controller != null)
            {
                var proxy = controller.Proxy;
                if (proxy == null)
                {
                    return;
                }

                try
                {
                    var deviceInfo = this._deviceManager.CurrentDevice;
                    if (deviceInfo != null)
                    {
                        var drive = deviceInfo.CurrentDrive;
                        if (drive != null && drive.IsReady)
                        {
                            this.RefreshDestinationProvider();
                        }
                    }

                    // Touched items are kept after a sync only in Tracks mode. Every other mode
                    // starts again from the synced selection.
                    if (this.MusicSelectionMode != MusicSelectionMode.Tracks)
                    {
                        this.ClearTouchedItems();
                    }
                    this.ReselectTouchedItems(proxy);
                }
                catch (Exception ex)
                {
                    // A refresh failure after sync is logged and swallowed, so the snapshot below
                    // is still taken.
                    LogManager.FENRETOLogger.WriteToLog(
                        LogConstants.LOG_ID_SYNCH_INTERRUPTED_ERROR,
                        "Destination provider initialization failed");
                    LogManager.FENRETOLogger.WriteExceptionToLog(
                        ex,
                        LogConstants.LOG_ID_DEVICE_CONNECT_ERROR);
                }

                this._snapshotManager.TakeSnapshot(proxy.Source);
            }
        }

        /// <summary>
        /// Refreshes the destination provider for the given music source asynchronously.
        /// </summary>
        /// <param name="mediaSource">The music source.</param>
        protected override void RefreshDestinationProvider(MediaSource mediaSource)
        {
            if (this.IsValidDestinationAvailable())
            {
                base.RefreshDestinationProvider(mediaSource);
            }
        }

        /// <inheritdoc/>
        protected override void SetOptimizationSetting(bool value)
        {
            // do nothing
        }

        /// <inheritdoc />
        protected override void UpdateNothingToSyncWarningFlag()
        {
            // The warning shows only when autofill is off and nothing at all is selected or
            // pending.
            this.WarnIfNothingToSync =
                !this._musicAutofillMode &&
                this.HasItemsForSync == false &&
                this.GetSelectedLists<IMusicPlaylist>().Count == 0 &&
                this.GetSelectedLists<IMusicGenre>().Count == 0 &&
                this.GetSelectedLists<IMusicAlbum>().Count == 0 &&
                this.GetSelectedLists<IMusicArtist>().Count == 0 &&
                this.GetSelectedMediaItems<IMusicTrack>().Count() == 0;
        }

        /// <summary>
        /// Gets the controller's proxy of a MusicSync service.
        /// </summary>
        private MusicSyncProxy ControllerProxy
        {
            get
            {
                return this.Controller == null ? null : this.Controller.Proxy as MusicSyncProxy;
            }
        }

        private IMusicLibrary Library
        {
            // The cast throws if the active source's library is not an IMusicLibrary.
            get { return this.ActiveDataSource == null ? null : (IMusicLibrary)this.ActiveDataSource.Library; }
        }

        /// <summary>
        /// Imports the Album Artwork from iTunes during a music sync
        /// </summary>
        /// <returns>true if the user cancelled the operation, false if the operation completed</returns>
        private bool CacheArtwork()
        {
            // Reset before the worker runs, because CancelImportAlbumArtAndSync only ever sets
            // this flag to true.
            this._syncCancelled = false;

            // Grab only the tracks that are selected by the user for sync
            var proxy = this.ControllerProxy;
            if (proxy != null)
            {
                // Art is imported only when the proxy exposes an iTunes data source. For any other
                // source the method returns the reset flag, which is false.
                var iTunesDataSource = proxy.GetITunesDataSource();
                if (iTunesDataSource != null)
                {
                    var allTracks = new List<IMusicTrack>();

                    var selectedItems = this.GetSelectedMediaItems<IMediaItem>();
                    IList<IMediaItem> items = selectedItems.ToList();

                    // Each selected item is cast to IMusicTrack by the foreach, so every item
                    // returned by GetSelectedMediaItems here must be a track, or the cast throws.
                    foreach (IMusicTrack track in items)
                    {
                        // Only tracks whose CopyAlbumArt is false are passed to the art worker.
                        if (!track.CopyAlbumArt)
                        {
                            allTracks.Add(track);
                        }
                    }

                    // With no qualifying tracks, the progress screen is never told about an art
                    // import and the sync is not cancelled.
                    if (allTracks.Count == 0)
                    {
                        return false;
                    }

                    // Inform the Media Sync Progress Screen to change the "Synchronizing..." progress text
                    // and to display the progress bar. No status messages will be displayed. The user can
                    // abort the sync operation to cancel importing Album Art.
                    var eventArgsProgress = new FileSyncStatusEventArgs()
                    {
                        FileName = string.Empty,
                        CurrentOperation = FileSyncStatusEventArgs.Operation.Other,
                        TotalProgressTicks = 0,
                        CurrentProgressIncrement = 5,
                        DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.AlbumArtImport)
                    };
                    // The progress screen switches to the album art import status before the
                    // worker starts. TotalProgressTicks of 0 with an increment of 5 moves the bar
                    // without showing per-file messages.
                    this._syncEventManager.RaiseTransferStatusUpdated(eventArgsProgress);

                    var iTunesComAdapter = new ITunesComAdapter(iTunesDataSource);

                    this._artCacheWorker = new ITunesArtCacheWorker(
                        iTunesComAdapter,
                        allTracks);

                    // The worker reports exceptions to the iTunes data source. Failure then
                    // arrives through the completion event and never stops the sync.
                    this._artCacheWorker.ExceptionDelegate = iTunesDataSource.AlbumArtImportException;

                    this._artCacheWorker.ReportProgress += iTunesDataSource.ArtCacheWorkerReportProgress;
                    this._artCacheWorker.Complete += iTunesDataSource.OnSyncArtCacheWorkerComplete;

                    // Subscribed only for the duration of Run, so a cancelled sync cancels the art
                    // worker. Outside this window the handler sees a null worker and does nothing.
                    this._syncEventManager.SyncCancelled += this.CancelImportAlbumArtAndSync;
                    try
                    {
                        this._artCacheWorker.Run();
                    }
                    finally
                    {
                        this._artCacheWorker.ReportProgress -= iTunesDataSource.ArtCacheWorkerReportProgress;
                        this._artCacheWorker.Complete -= iTunesDataSource.OnSyncArtCacheWorkerComplete;

                        this._syncEventManager.SyncCancelled -= this.CancelImportAlbumArtAndSync;

                        this._artCacheWorker = null;
                    }
                }
            }

            return this._syncCancelled;
        }

        private void CancelImportAlbumArtAndSync(object sender, EventArgs e)
        {
            // The field is copied to a local first because the finally block in CacheArtwork can
            // set it to null on another thread between the check and the Cancel call.
            var updater = this._artCacheWorker;
            if (updater != null)
            {
                updater.Cancel();

                // determine if the user cancelled the sync operation while iTunes was auto-importing album art
                this._syncCancelled = true;
            }
        }

        /// <summary>
        /// Runs the optional album art import before a sync. Returns whether the import reported a
        /// failure, and sets cancelImportAlbumArt when the user cancelled the sync while art was
        /// importing. Both results are reset first so nothing carries over from an earlier sync.
        /// </summary>
        private bool LaunchiTunesForAlbumArt(out bool cancelImportAlbumArt)
        {
            // OnAlbumArtImportCompleted sets this flag while CacheArtwork runs, so it must be
            // cleared before the import starts and read only after it returns.
            this._albumArtImportFailure = false;
            cancelImportAlbumArt = false;

            bool cacheAlbumArt = SimpleConfiguration.GetSetting(
                this._container,
                MediaConfiguration.MediaSection,
                ConfigurationLevel.User,
                MediaConfiguration.LaunchiTunesForAlbumArt,
                true);

            // When the LaunchiTunesForAlbumArt user setting is off, no import runs, cancellation
            // stays false and the failure flag stays false.
            if (cacheAlbumArt)
            {
                cancelImportAlbumArt = this.CacheArtwork();
            }

            return this._albumArtImportFailure;
        }

        private bool MusicSourceLoadFailed(Exception exception)
        {
            // log the information and report the failure.
            LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            // The return value tells the task whether to retry the operation.
            this.RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedSourceError);

            // no retry
            return false;
        }

        private void OnAlbumArtImportCompleted(object sender, CacheWorkerEventArgs e)
        {
            // Runs under the UI sync lock so refreshing the destination does not overlap UI-driven
            // updates.
            lock (this._uiSyncLock)
            {
                if (this._deviceManager.CurrentDevice != null)
                {
                    this.RefreshDestinationProvider();
                }

                // Forward any failure to caller. The iTunes Album Art Import failure
                // should be ignored during the sync operation.
                if (e.Result != CacheStatus.Success)
                {
                    this._albumArtImportFailure = true;
                }
            }

            this.Raise(this.AlbumArtImportCompleted, e);
        }

        private void OnAlbumArtImportStarted(object sender, EventArgs e)
        {
            if (this.AlbumArtImportStarted != null)
            {
                this.AlbumArtImportStarted(this, e);
            }
        }

        private void OnAlbumArtProgressUpdate(object sender, CacheProgressUpdateArgs e)
        {
            // forward the event
            if (this.AlbumArtImportProgress != null)
            {
                this.AlbumArtImportProgress(this, e);
            }
        }

        private void OnDiscoveredTrackLoadProgress(object sender, DiscoveredFileStatusArg args)
        {
            // pass along the track discoverer progress events
            sender.Raise(this.DiscoveredTracksLoadProgress, args);
        }

        private void ProcessMusicSourceRequest(MediaSource musicSource)
        {
            // automatic selection should not be active while this occurs!
            this._autofillSize = 0L;

            this.UnsubscribeFromLibraryUpdateEvents();

            // suspend event handling until the items are reloaded into the sync pool from the data source.
            this.SetSelectionChangeStatus(SelectionChangedStatus.Disabled);

            // Clear previously known touched items.
            // Sync selection record will still retain touched songs for source switching.
            this._touchedMediaItems.Clear();

            // raise the change event for the drop down starting its operations to update the UI.
            MediaSourceEventArgs e = new MediaSourceEventArgs(musicSource);
            this.Raise(this.MusicDataSourceChanging, e);

            IDataSourceDetector detector = DataSourceDetectors[musicSource];

            if (detector.Status == DataSourceStatus.Success)
            {
                // raise the event for handling in the UI threads.
                this.RaiseSourceRefreshStarting();

                // otherwise, begin a new task thread to load the music source.
                this._loadMusicSourceTask = new Task("LoadMusicSourceTask", LogManager.Logger);
                this._loadMusicSourceTask.ExceptionDelegate = this.MusicSourceLoadFailed;
                this._loadMusicSourceTask.AddOperation(() =>
                {
                    // The source is assigned inside the task, so the media source changes only
                    // when the load actually starts.
                    this._mediaSource = musicSource;
                    this.Restart();
                });

                this._loadMusicSourceTask.RunOnThreadPool();
            }
            else
            {
                this.ServiceRefreshFailureReason = ServiceRefreshFailedReason.UnexpectedSourceError;
                // This cast is direct, not an "as" cast. A controller of another type throws here
                // instead of being skipped.
                var controller = (SyncController)this.Controller;
                if (controller != null)
                {
                    controller.SetUnsupportedSourceCondition();
                }
                // this is required so the RefreshComplete logic can operate properly and raise 
                // any events related to the failure state.
                this._mediaSource = musicSource;
                this.Raise(this.MusicSourceUnsupported, new MusicSourceStatusEventArgs(detector.Status, musicSource));
            }

            // restore library change event notification so that library changes can be picked up on the device
            this.SetSelectionChangeStatus(SelectionChangedStatus.Normal);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // clean up event registration for album art import
                ITunesDataSource.CacheProgressUpdate -= this.OnAlbumArtProgressUpdate;
                ITunesDataSource.CacheProgressCompleted -= this.OnAlbumArtImportCompleted;
                ITunesDataSource.CacheProgressStarted -= this.OnAlbumArtImportStarted;

                // clean up resources for track discoverer
                if (this._trackDiscoverer != null)
                {
                    // Only the most recent discoverer is disposed.
                    this._trackDiscoverer.Dispose();
                }

                // clean up the loading music source task
                Task.Stop(this._loadMusicSourceTask);
                this._loadMusicSourceTask = null;

                // clean up the windows media player registry watcher
                if (this.DataSourceDetectors.ContainsKey(MediaSource.WindowsMediaPlayer))
                {
                    var detector = this.DataSourceDetectors[MediaSource.WindowsMediaPlayer] as WMPDetector;
                    if (detector != null)
                    {
                        detector.StopMonitoringLibraryUpdates();
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
