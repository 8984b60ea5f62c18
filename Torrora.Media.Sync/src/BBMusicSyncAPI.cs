using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.PlayBack.Audio;
using IMediaRepResources;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Tasks;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync.MobileMediaSync;
using Videos;

namespace Torrora.Media.Sync {
    /// <summary>
    ///     API for the media sync for GallaVia service.
    /// </summary>
    public sealed class BBMusicSyncAPI : DisposableBase, IBBMusicSyncAPI {
        IVideoTranscoderServicePool _videoTranscoderServicePool;
        IMobileMediaSyncServer _mobileMediaSyncServer;
        // Holds the cached name from the data folder path.
        readonly IFolderPath _dataFolderPath;

        IDeviceService _deviceManager;
        // The task in which services are initialized and device is acquired.
        readonly Task _serviceStartupTask;

        // The registry of syncable services, containing FSDS and Handheld syncs.
        ServiceRegistry _serviceRegistry;
        DataSourceDetectorLoader _dataSourceDetectorLoader;
        SyncLoopManager _syncLoopManager;
        CoordinatorRegistry _coordinatorRegistry;
        MemoryRegistry _memoryRegistry;

        /// <summary>
        ///     Initializes the service in the unityContainer.
        /// </summary>
        /// <param name="unityContainer">Microsoft.Practices.Unity.UnityContainer.</param>
        public BBMusicSyncAPI(IUnityContainer unityContainer) {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Constructing Media Sync API...");
            unityContainer.RegisterInstance(typeof (IBBMusicSyncAPI), this);
            _dataFolderPath = MediaSyncConstantFolders.ApplicationData;
            Resolver = unityContainer;

            // The startup task is only built here; it runs later from Startup. Its operations use
            // _dataSourceDetectorLoader and the service registry, which InitializeServices fills
            // in next, before the task can run.
            _serviceStartupTask = CreateServiceStartupTask();
            InitializeServices(unityContainer);
            InitializeMobileSyncServer(unityContainer);
        }

        /// <summary>
        ///     The unity container responsible for dependency injection.
        /// </summary>
        /// <value></value>
        public static IUnityContainer Resolver { get; private set; }

        /// <summary>
        /// Operations run in order: data source detectors load first, then every service reads its
        /// enabled setting, then only the three sync services start. The import services are
        /// configured but not started here.
        /// </summary>
        Task CreateServiceStartupTask() {
            var task = new Task("Service Startup", LogManager.Logger);

            task.AddOperation(new Operation(() => {
                _dataSourceDetectorLoader.Load();
            }));

            // Initialize Service Enabled Setting
            task.AddOperation(new Operation(() => {
                GetService<MusicService>().InitializeServiceEnabledSetting();
                GetService<PictureSyncService>().InitializeServiceEnabledSetting();
                GetService<VideoSyncService>().InitializeServiceEnabledSetting();
                GetService<PictureImportService>().InitializeServiceEnabledSetting();
                GetService<VideoImportService>().InitializeServiceEnabledSetting();
            }));

            // Startup services
            task.AddOperation(new Operation(() => {
                GetService<MusicService>().StartUp();
                GetService<PictureSyncService>().StartUp();
                GetService<VideoSyncService>().StartUp();
            }));

            // StartupCompleted is raised when the task ends.
            task.WhenEnded(new Operation(() => Eventer.Raise(this, StartupCompleted)));
            return task;
        }

        /// <summary>
        /// Gets the video transcoder service pool.
        /// </summary>
        /// <returns></returns>
        public IVideoTranscoderServicePool GetVideoTranscoderServicePool() {
            // Created lazily on first request. Leftover video worker processes are terminated
            // first so the pool starts without stale workers.
            if (_videoTranscoderServicePool == null) {
                VideoWorkerProcess.TerminateAll();
                _videoTranscoderServicePool = VideoTranscoderServicePool.Instance;
                _videoTranscoderServicePool.Initialize(new VideoTranscoderServiceFactory());
            }
            return _videoTranscoderServicePool;
        }

        /// <summary>
        /// The accessors are registered as single instances so services resolved afterwards share
        /// them; PictureImportService, for one, resolves AccessorCachedTransactionFiles from the
        /// container.
        /// </summary>
        void SetupServiceCreation(IUnityContainer container) {
            var filePathsAccessor = new AccessorFilePaths();
            var transactionFileCacheAccessor = new AccessorCachedTransactionFiles();
            var recentInfoCacheFactory = new AccessorFactoryRecentInfoCache(filePathsAccessor);

            container.RegisterInstance(filePathsAccessor);
            container.RegisterInstance(transactionFileCacheAccessor);
            container.RegisterInstance(recentInfoCacheFactory);
        }
        /// <summary>
        /// SetupServiceCreation must come first, because resolving the services depends on the
        /// instances it registers.
        /// </summary>
        void InitializeServices(IUnityContainer container) {
            SetupServiceCreation(container);

            _serviceRegistry = new ServiceRegistry();
            _serviceRegistry.RegisterService(container.Resolve<MusicService>());
            _serviceRegistry.RegisterService(container.Resolve<PictureSyncService>());
            _serviceRegistry.RegisterService(container.Resolve<PictureImportService>());
            _serviceRegistry.RegisterService(container.Resolve<VideoSyncService>());
            _serviceRegistry.RegisterService(container.Resolve<VideoImportService>());

            // Only the sync services hold memory caches; the import services are left out.
            _memoryRegistry = new MemoryRegistry();
            _memoryRegistry.RegisterService(_serviceRegistry.GetService<MusicService>());
            _memoryRegistry.RegisterService(_serviceRegistry.GetService<PictureSyncService>());
            _memoryRegistry.RegisterService(_serviceRegistry.GetService<VideoSyncService>());

            _syncLoopManager = new SyncLoopManager(_serviceRegistry);
            _coordinatorRegistry = new CoordinatorRegistry(_serviceRegistry);

            _dataSourceDetectorLoader = new DataSourceDetectorLoader(container, _serviceRegistry);
        }

        void InitializeMobileSyncServer(IUnityContainer container) {
            _mobileMediaSyncServer = new MobileMediaSyncServer(container);
            container.RegisterInstance(_mobileMediaSyncServer);
            container.RegisterInstance(new MediaSharingClient() as IMediaSharing);
        }

        /// <summary>
        ///     Access encapsulated DeviceManager instance.
        /// </summary>
        public IDeviceService DeviceManager {
            get { return _deviceManager; }
        }

        /// <summary>
        /// The desktop node and the device nodes of the node-based sync engine; built on first use.
        /// </summary>
        public SyncNodes.NodeRegistry NodeRegistry {
            get { return _nodeRegistry ?? (_nodeRegistry = new SyncNodes.NodeRegistry(Resolver)); }
        }

        private SyncNodes.NodeRegistry _nodeRegistry;

        /// <summary>
        /// A registry holding media services's memory caches.
        /// </summary>
        public MemoryRegistry MemoryRegistry {
            get { return _memoryRegistry; }
        }

        /// <summary>
        ///     Occurring when a device is connected.
        /// </summary>
        public event EventHandler<DeviceStatusEventArgs> DeviceConnected;

        /// <summary>
        ///     Occurring when the device cannot be connected.
        /// </summary>
        public event EventHandler<FailureEventArgs<UsbFailureInfo>> DeviceConnectionFailed;

        /// <summary>
        ///     Occurring when the device is acquiring.
        /// </summary>
        public event EventHandler DeviceAcquiring;

        /// <summary>
        ///     Occurring when device required password.
        /// </summary>
        public event EventHandler<PasswordRequestEventArgs> PasswordRequired;

        /// <summary>
        /// Occurring when the picture destination changes.
        /// </summary>
        public event EventHandler PictureDestinationChanging;

        /// <summary>
        /// Occurring when the video destination changes.
        /// </summary>
        public event EventHandler VideoDestinationChanging;

        /// <summary>
        ///     Occurring when default data place is set.
        /// </summary>
        public event EventHandler DefaultDriveSet;

        /// <summary>
        ///     Occrurring when attempted password is sent.
        /// </summary>
        public event EventHandler PasswordAttemptSubmitted;

        /// <summary>
        ///     Occurring when automix is opted.
        /// </summary>
        public event EventHandler AutoSyncConfirm;

        /// <summary>
        ///     Occurring when automix memory usage is overflow.
        /// </summary>
        public event EventHandler AutoSyncOverflow;

        /// <summary>
        ///     Occurring when a device is disconnected.
        /// </summary>
        public event EventHandler DeviceDisconnected;

        /// <summary>
        ///     Occurring when the startup tasks have been completed.
        /// </summary>
        public event EventHandler StartupCompleted;

        /// <summary>
        /// A registered IDeviceService takes precedence; otherwise the concrete DeviceService is
        /// resolved.
        /// </summary>
        void InitializeDeviceManager(IUnityContainer unityContainer) {
            _deviceManager = unityContainer.IsRegistered<IDeviceService>()
                                 ? unityContainer.Resolve<IDeviceService>()
                                 : unityContainer.Resolve<DeviceService>();

            _deviceManager.DeviceDisconnected += OnDeviceDisconnected;
            _deviceManager.DeviceConnected += OnDeviceConnected;
            _deviceManager.DeviceAcquireFailed += OnDeviceConnectionFailed;
            _deviceManager.DeviceAcquireStarting += OnDeviceAcquireStarting;
        }

        /// <summary>
        ///     Get the connected GallaVia device or null if no device is connected.
        /// </summary>
        public IGallaViaInfo SelectedDevice {
            get { return _deviceManager.CurrentDevice; }
        }

        /// <summary>
        /// Touched items and memory caches are cleared before the drive switch, so nothing computed
        /// for the old drive carries over. With no device connected nothing changes and no event is
        /// raised, although the drive is still logged.
        /// </summary>
        void SetCurrentGallaViaDrive(IGallaViaDriveInfo drive) {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Setting default drive: {0}",
                drive.MediaPaths.HomeFolderPath.OriginalPath);

            var device = _deviceManager.CurrentDevice;
            if (device != null) {
                ClearServiceTouchedItems();
                _memoryRegistry.ClearCachedMemoryInfo();
                device.CurrentDrive = drive;

                Eventer.Raise(this, DefaultDriveSet);
            }
        }

        /// <summary>
        /// Steps run in order: the music source changes first, then the drive, and only then are
        /// destinations refreshed, so refreshes see the new source and drive.
        /// </summary>
        public void RefreshControllers(RefreshControllerArgs controllerArgs) {
            Validate.ParamNotNull(controllerArgs, "controllerArgs");

            bool isMusicSourceChanged = IsMusicSourceChanged(controllerArgs.MusicSource);
            if (isMusicSourceChanged) {
                GetService<IMusicService>().RequestMusicSource(controllerArgs.MusicSource);
            }

            if (controllerArgs.IsDriveChanged) {
                SetCurrentGallaViaDrive(controllerArgs.CurrentUiDriveSelection);
            }

            if (controllerArgs.IsMusicRefreshRequired) {
                GetService<IMusicService>().RefreshDestinationProvider();
            }

            if (controllerArgs.IsPictureSyncRefreshRequired) {
                RefreshDestinationInBackground(GetService<PictureSyncService>());
            }

            if (controllerArgs.IsPictureImportRefreshRequired) {
                GetService<PictureImportService>().RefreshDestinationProvider();
            }

            if (controllerArgs.IsVideoSyncRefreshRequired) {
                RefreshDestinationInBackground(GetService<VideoSyncService>());
            }

            if (controllerArgs.IsVideoImportRefreshRequired) {
                GetService<VideoImportService>().RefreshDestinationProvider();
            }

            // A source or drive change already makes the device state differ, so the wireless
            // metadata update is only pushed when neither changed.
            if (controllerArgs.IsRemoteSyncUpdateRequired && !isMusicSourceChanged && !controllerArgs.IsDriveChanged) {
                _mobileMediaSyncServer.DeviceSynchronizer.UpdateCurrentDeviceWithWirelessMetadata<IMusicService>();
            }
        }

        /// <summary>
        /// Picture and video refreshes raise their "changing" event at once on the caller's thread,
        /// then reload on the thread pool. Any other service type throws.
        /// </summary>
        void RefreshDestinationInBackground(ISyncService service) {
            Task task;

            // PictureService Destination RefreshCheck
            if (service is PictureSyncService) {
                Eventer.Raise(this, PictureDestinationChanging);
                task = new Task("Reload picture destination", LogManager.Logger);
            }

                // VideoService Destination RefreshCheck
            else if (service is VideoSyncService) {
                Eventer.Raise(this, VideoDestinationChanging);
                task = new Task("Reload video destination", LogManager.Logger);
            }

                // MusicService Destination RefreshCheck
            else if (service is IMusicService) {
                task = new Task("Reload music destination", LogManager.Logger);
            }

                // Unhandled service type, throw exception
            else {
                throw new InvalidOperationException();
            }
            task.AddOperation(new Operation(() => {
                service.RefreshDestinationProvider();
            }));
            task.RunOnThreadPool();
        }

        /// <summary>
        /// True whenever the requested source differs from the music service's current one.
        /// </summary>
        bool IsMusicSourceChanged(MediaSource musicSource) {
            return GetService<IMusicService>().GetCurrentMusicSource() != musicSource;
        }

        public IEnumerable<KeyValuePair<MediaSource, DataSourceStatus>> GetMusicSources() {
            foreach (var pair in GetService<IMusicService>().DataSourceDetectors) {
                yield return new KeyValuePair<MediaSource, DataSourceStatus>(pair.Key, pair.Value.Status);
            }
        }

        /// <summary>
        /// Music, MusicTorrora and Playlist all map to the one music service; any other unlisted
        /// source throws.
        /// </summary>
        public ISyncService GetService(MediaSource mediaSource) {
            switch (mediaSource) {
                case MediaSource.Music:
                case MediaSource.MusicTorrora:
                case MediaSource.Playlist:
                    return GetService<IMusicService>();
                case MediaSource.PictureSync:
                    return GetService<PictureSyncService>();
                case MediaSource.PictureImport:
                    return GetService<PictureImportService>();
                case MediaSource.VideoSync:
                    return GetService<VideoSyncService>();
                case MediaSource.VideoImport:
                    return GetService<VideoImportService>();
                default:
                    throw new ArgumentOutOfRangeException("mediaSource", mediaSource, "Unrecognized source.");
            }
        }

        /// <summary>
        ///     Method Sends Music Usage Data to Server
        /// </summary>
        [NoThrow]
        public void UploadProductionUsageData() {
            // Versions are taken from the detector of the chosen music source (iTunes or WMP); this
            // throws if no music source was chosen.
            var service = GetService<IMusicService>();
            uint musicVersion =
                (uint)service.DataSourceDetectors[service.DefaultMusicSource].VersionAsInteger;
            var musicSourcesVersion = service.DataSourceDetectors[service.DefaultMusicSource].Version;

            string versionString = RegistryManager.GetInstalledVersion().ToString();

            var device = (GallaViaInfo) _deviceManager.CurrentDevice;
            // Nothing is uploaded while no device is connected. The upload itself runs on the
            // thread pool so the caller is not held up.
            if (device != null) {
                // A PlayBook reports its associated device's bundle version; other devices report
                // their Java apps version.
                string deviceVersion = (device.DeviceClass == CalneVio.Services.Device.DeviceClassType.GallaViaPlayBook)
                                                       ? device.AssociatedDevice.BundleVersion
                                                       : device.JavaAppsVersion.ToString();

                var uploadData = new UsageData(device.Pin, device.ModelNumber, deviceVersion,
                                                                          musicVersion,
                                                                          musicSourcesVersion.ToString(),
                                                                          versionString,
                                                                          device.VendorId);

                var task = new Task("UploadUsageDataTask", LogManager.Logger);
                task.AddOperation(new Operation(() => LogManager.UsageLogger.UploadUsageData(uploadData)));
                task.RunOnThreadPool();
            }
        }

        /// <summary>
        ///     Perform any startup operations, add core services to the registry.
        /// </summary>
        public void Startup(IUnityContainer unityContainer, LocalizedStrings localizedStrings) {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Initializing Media Sync API...");
            LocalizedResources.Instance.Strings = localizedStrings;

            // The device manager is only hooked up here and not in the constructor, so
            // DeviceManager and SelectedDevice are null until Startup has run.
            InitializeDeviceManager(unityContainer);
            _mobileMediaSyncServer.Startup();

            // Create the data folder if it doesn't exist.
            _dataFolderPath.EnsureExists();

            // The startup task is started last, after the device manager and data folder are
            // ready.
            _serviceStartupTask.RunOnThreadPool();
        }

        // The device service reports a failed acquire with the device's status; its USB failure is handed on.
        void OnDeviceConnectionFailed(object sender, DeviceStatusEventArgs e) {
            OnDeviceConnectionFailed(sender, e.UsbFailureInfo);
        }

        void OnDeviceConnectionFailed(object sender, FailureEventArgs<UsbFailureInfo> e) {
            Eventer.Raise(this, DeviceConnectionFailed, e);
        }

        /// <summary>
        ///     Called on the device starting our to be acquired
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments</param>
        public void OnDeviceAcquireStarting(object sender, EventArgs e) {
            Eventer.Raise(this, DeviceAcquiring);
        }

        /// <summary>
        ///     Upon device connecting, fires the DeviceConnected event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments</param>
        public void OnDeviceConnected(object sender, EventArgs e) {
            IGallaViaInfo device = _deviceManager.CurrentDevice;

            // CurrentDevice may be null if the device failed to connect. 
            if (device == null) {
                return;
            }

            // encrypted and inaccessible drive
            foreach (IGallaViaDriveInfo drive in device.Drives) {
                if (drive.IsContentEncryptedAndInaccessible) {
                    var failure = new UsbFailureInfo {Reason = UsbFailureReason.InaccessibleEncryptedDrive};
                    OnDeviceConnectionFailed(this, new FailureEventArgs<UsbFailureInfo>(failure));
                    return;
                }
            }

            // The upgrade enabling step runs before DeviceConnected, so subscribers see the
            // updated enabled settings.
            EnableSyncServicesOnUpgrade();

            var statusArgs = new DeviceStatusEventArgs();
            statusArgs.Device = device;

            try {
                Eventer.Raise(this, DeviceConnected, statusArgs);
            } catch (ServiceNotFoundException exception) {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_SHUTDOWN);
            }
        }

        /// <summary>
        /// Runs only when some device has synced media before. Only the sync services are affected;
        /// the import services are not.
        /// </summary>
        void EnableSyncServicesOnUpgrade() {
            if (!ServiceEnabledUpgrader.HasAnyDeviceSyncedMedia(Resolver)) {
                return;
            }

            try {
                // Automatically configure the sync service enabled settings when a user upgrades
                ServiceEnabledUpgrader.EnableSyncServiceOnUpgrade(GetService<MusicService>(), _deviceManager.CurrentDevice);
                ServiceEnabledUpgrader.EnableSyncServiceOnUpgrade(GetService<PictureSyncService>(), _deviceManager.CurrentDevice);
                ServiceEnabledUpgrader.EnableSyncServiceOnUpgrade(GetService<VideoSyncService>(), _deviceManager.CurrentDevice);
            } catch (ServiceNotFoundException exception) {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_SHUTDOWN);
            }
        }

        /// <summary>
        /// Set the touched helpers for all services to empty.
        /// </summary>
        void ClearServiceTouchedItems() {
            foreach (ISyncService service in _serviceRegistry) {
                service.ClearTouchedItems();
            }
        }

        void OnAutoSyncConfirm(object sender, EventArgs e) {
            Eventer.Raise(this, AutoSyncConfirm);
        }

        void OnAutoSyncOverflow(object sender, EventArgs e) {
            Eventer.Raise(this, AutoSyncOverflow);
        }

        /// <summary>
        ///     When device is disconnected, the mediaSource change event is handled.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments</param>
        public void OnDeviceDisconnected(object sender, EventArgs e) {
            // Cached sync transactions and memory info belong to the disconnected device and are
            // cleared before subscribers hear of the disconnect.
            Resolver.Resolve<AccessorCachedTransactionFiles>().Clear<SyncTransactionDataAccess>();
            _memoryRegistry.ClearCachedMemoryInfo();
            Eventer.Raise(this, DeviceDisconnected);
        }

        /// <summary>
        ///     Occurring when device requires password authentication.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="request">password request event signaled</param>
        public void OnPasswordRequired(object sender, PasswordRequestEventArgs request) {
            // The password is reset before the handlers run, so an empty string means no handler
            // supplied one.
            request.Password = string.Empty;
            if (PasswordRequired != null) {
                PasswordRequired(this, request);
            }
        }

        /// <summary>
        ///     Occurring when password is entered.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event argument</param>
        public void OnPasswordAttemptSubmitted(object sender, EventArgs e) {
            if (PasswordAttemptSubmitted != null) {
                PasswordAttemptSubmitted(this, null);
            }
        }

        /// <summary>
        /// The startup task is stopped and waited on before the server, the device manager and the
        /// registry are disposed, so its operations cannot touch disposed objects. Device handlers
        /// are detached before the manager is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                _syncLoopManager.Dispose();
                // Dispose of video transcoding units
                if (_videoTranscoderServicePool != null) {
                    _videoTranscoderServicePool.Dispose();
                }

                // Guarantee that startup task has exited.
                Task.Stop(_serviceStartupTask);
                _serviceStartupTask.IsEndedWait();

                _mobileMediaSyncServer.Dispose();

                if (_deviceManager != null) {
                    _deviceManager.DeviceDisconnected -= OnDeviceDisconnected;
                    _deviceManager.DeviceConnected -= OnDeviceConnected;

                    _deviceManager.DeviceAcquireFailed -= OnDeviceConnectionFailed;
                    _deviceManager.DeviceAcquireStarting -= OnDeviceAcquireStarting;

                    _deviceManager.Dispose();
                }

                _serviceRegistry.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Gets the registered service of the given type.
        /// </summary>
        /// <typeparam name="T">Type of the registered service instance</typeparam>
        /// <returns>The registered service of the given type.</returns>
        public T GetService<T>() where T : class, ISyncService {
            return _serviceRegistry.GetService<T>();
        }

        /// <summary>
        ///     Gets the FSDS service coordinator.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public FsdsServiceCoordinator GetFsdsServiceCoordinator<T>() where T : class, IFsdsService {
            return _coordinatorRegistry.GetServiceCoordnator<T>();
        }
    }

    public class ServiceNotFoundException : Exception {
        /// <summary>
        ///     Constructor
        /// </summary>
        public ServiceNotFoundException() {
        }
    }

    /// <summary>
    ///     Holds usage information for media sync for gallavia.
    /// </summary>
    public class SyncUsageData {
        public readonly int AutomixToggled;
        public readonly int OptionsSelected;
        public readonly int PlaylistsDisplayed;
        public readonly int PlaylistsToggled;
        public readonly int ViewedTracks;

        public SyncUsageData(int playlistsDisplayed, int optionsSelected, int automixToggled, int playlistsToggled,
                             int viewedTracks) {
            PlaylistsDisplayed = playlistsDisplayed;
            OptionsSelected = optionsSelected;
            AutomixToggled = automixToggled;
            PlaylistsToggled = playlistsToggled;
            ViewedTracks = viewedTracks;
        }
    }
}
