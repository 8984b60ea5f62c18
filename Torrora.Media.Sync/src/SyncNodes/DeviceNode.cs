using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Notification;
using Torrora.Common.Utilities.Types;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Controllers;
using CalneVio.Common.Resources;
using CalneVio.Common.Settings;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.DeviceMetadataClient;
using Torrora.Media.Import;
using Torrora.Media.Source;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Videos;
using Torrora.Media.Sync.Version_2;
using Torrora.Media.Device.HttpControlChannel;
using Torrora.Media.Device.PathAssignment;
using WorkType = Torrora.Media.Sync.SyncEngine.WorkType;

namespace Torrora.Media.Sync.SyncNodes
{
    /// <summary>
    /// Represents a tangible GallaVia device.
    /// </summary>
    public class DeviceNode : NodeBase, IDeviceNode
    {
        private readonly object _disposedLock = new object();

        private readonly IGallaViaInfo _device;
        private readonly DeviceMetadataSummaryWatcher _deviceMetadataWatcher;
        private readonly DeviceNodeSpaceCalculator _deviceNodeSpaceCalculator;

        private readonly AutoResetEvent _driveMountedResetEvent;
        private readonly AutoResetEvent _connectionResetEvent;
        private readonly ImportFolderInfoHelper _importFolderInfoHelper;
        private CancellationTokenSource _connectionCancellationTokenSource;
        private Task _connectionTask;
        private UnifiedDriveSpaceWatcher _driveSpaceWatcher;
        private bool _isDriveMounted;
        private IDictionary<MediaSource, bool> _syncOffHasBeenShown;

        /// <summary>
        /// The constructor for DeviceNode
        /// </summary>
        /// <param name="container">The Unity container</param>
        /// <param name="device">The device to whom this node refers</param>
        public DeviceNode(IUnityContainer container, IGallaViaInfo device)
            : base(container)
        {
            Validate.AssertNotNull(device);

            // Resolve the import folder info helper (used for managing real and default import paths)
            _importFolderInfoHelper = Container.Resolve<ImportFolderInfoHelper>();

            // Reset events (used when dealing with when a device can be connected to)
            _driveMountedResetEvent = new AutoResetEvent(false);
            _connectionResetEvent = new AutoResetEvent(false);

            _connectionCancellationTokenSource = new CancellationTokenSource();

            _device = device;
            WorkScheduler = new DeviceNodeWorkScheduler(_device.AssociatedDevice.WorkScheduler);

            _deviceNodeSpaceCalculator = new DeviceNodeSpaceCalculator();
            MemoryInfo = new MemoryInfo(_deviceNodeSpaceCalculator, WorkScheduler) { DeviceNode = this };

            _deviceMetadataWatcher = new DeviceMetadataSummaryWatcher(device);

            // This must run before the events are hooked up, so IsLinked and the per-source flags
            // exist before any device callback reads them.
            InitializeSyncEnabledSettings();

            // The loading loop runs on a pool thread for the life of the node. It blocks until
            // both the mount signal and the connection signal are set.
            Task.Factory.StartNew(RunDataSourceLoadingTask);

            // Subscribing last means no handler fires against a node that is only partly built.
            SubscribeToEvents();
        }

        public DeviceMetadataSummaryWatcher MetadataSummaryWatcher
        {
            get { return _deviceMetadataWatcher; }
        }

        public MemoryInfo MemoryInfo { get; private set; }

        public MediaPaths MediaPaths { get; private set; }

        public ImportPaths ImportPaths { get; private set; }

        public IGallaViaInfo Device
        {
            get { return _device; }
        }

        public override uint Pin
        {
            get { return _device.Pin; }
        }

        public IWorkScheduler WorkScheduler { get; private set; }

        #region Events

        public event EventHandler ImportPathsInitialized;
        public event EventHandler<ImportPathChangedEventArgs> ImportPathChanged;
        public event EventHandler DevicePowerStatusChanged;
        public event EventHandler DevicePowerLevelIncreased;
        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;
        public event EventHandler LastSyncTimeUpdated;

        #endregion

        #region public methods (IMediaSource)

        /// <summary>
        /// Method used to return the root path for a particular <see cref="MediaSource"/>
        /// on the device.
        /// </summary>
        /// <param name="mediaSource">The source for which we're looking to find the root path.</param>
        /// <returns>The root path for a given <see cref="MediaSource"/> on the device.</returns>
        public override IFolderPath GetMediaRootPath(MediaSource mediaSource)
        {
            switch (mediaSource)
            {
                case MediaSource.Documents:
                    return MediaPaths.DocumentsFolderPath;
                case MediaSource.Pictures:
                    return MediaPaths.PictureFolderPath;
                case MediaSource.Video:
                    return MediaPaths.VideoFolderPath;
                case MediaSource.Audio:
                    return MediaPaths.MusicFolderPath;
                default:
                    return MediaPaths.HomeFolderPath;
            }
        }

        /// <summary>
        /// Method used to delete a set of media files from a source.
        /// </summary>
        /// <param name="mediaSource">The source containing the files to be deleted.</param>
        /// <param name="mediaItems">The files to be deleted.</param>
        public override void DeleteItems(MediaSource mediaSource, IEnumerable<IMediaItem> mediaItems)
        {
            // Space is reserved in the delete queue before the work is scheduled, so the memory
            // figures reflect the pending deletions straight away.
            MemoryInfo.AddToDeleteQueue(mediaSource, mediaItems);

            // Add a Scheduled Work Item object to our work queue
            var workItems = mediaItems.Select(mediaItem => new NodeWorkItem(
                mediaItem.Location is Torrora.Common.Filesystem.StreamBuilders.FolderLocation ? WorkType.DeleteFolder : WorkType.DeleteFile,
                    mediaItem,
                    mediaItem.Location != null ? mediaItem.Location.FullPath : null)).ToList();
            NodeWorkManager.Schedule(new ScheduledWork(mediaSource, workItems, MediaPaths, WorkOrigin.UserInitiated));
        }

        #endregion

        #region public methods (ICameraImportSupport)

        /// <summary>
        /// Overriding method to always allow the device to automatically add a device-created directory
        /// </summary>
        /// <param name="mediaSource"></param>
        /// <returns>Returns true because we always want to auto-add directories created on the device</returns>
        public override bool ShouldBlacklistNewDeviceMedia(MediaSource mediaSource)
        {
            return true;
        }

        /// <summary>
        /// Stores the blacklist value in the device's settings
        /// </summary>
        /// <param name="mediaSource">The media source to set the flag of</param>
        /// <param name="blacklist">The value of the flag</param>
        public override void SetBlacklistNewDeviceMedia(MediaSource mediaSource, bool blacklist)
        {
            string settingName = GetBlackListSettingName(mediaSource);
            SimpleConfiguration.CommitDeviceSetting(_container, MediaConfiguration.MediaSection,
                _device.Pin.ToString(), settingName, blacklist);
        }

        public override MediaSource GetAssociatedMediaSource(MediaSource sourceMedia)
        {
            switch (sourceMedia)
            {
                case MediaSource.Audio:     // fall through
                case MediaSource.SyncLive:  // fall through
                case MediaSource.ClipArt:   // fall through
                case MediaSource.Playlists:
                    return MediaSource.Audio;
                case MediaSource.Pictures:      // fall through
                case MediaSource.PictureFolder:
                    return MediaSource.Pictures;
                case MediaSource.Videos:    // Video is the same value
                    return MediaSource.Video;
                case MediaSource.Document:
                case MediaSource.Documents:
                    return MediaSource.Documents;
                case MediaSource.WallpaperGallery:
                    return MediaSource.WallpaperGallery;
                default:
                    // Sources with no device equivalent map to 0, which is not one of the named
                    // cases above.
                    return 0;
            }
        }

        #endregion

        #region public methods (IDeviceNode)

        /// <summary>
        /// Public method used to retrieve the camera images path for a given media source.
        /// </summary>
        /// <param name="mediaSource">The media source seeking its associated camera media path.</param>
        /// <returns>The media path associated with the source of camera images for the given media source.</returns>
        public IFolderPath GetDeviceCameraPath(MediaSource mediaSource)
        {
            switch (mediaSource)
            {
                case MediaSource.Pictures:
                    return MediaPaths.CameraPictureFolderPath;
                case MediaSource.Video:
                    return MediaPaths.CameraVideoFolderPath;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Public method used to retrieve the import media path for a given media source.
        /// </summary>
        /// <param name="mediaSource">The media source seeking its associated import media path.</param>
        /// <returns>The media path associated with the source of import images.</returns>
        public IFolderPath GetImportPath(MediaSource mediaSource)
        {
            switch (mediaSource)
            {
                case MediaSource.Pictures:
                    return MediaPaths.PictureImportPath;
                case MediaSource.Video:
                    return MediaPaths.VideoImportPath;
                case MediaSource.Documents:
                    return MediaPaths.DocumentImportPath;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Public method used to determine the device's power status (charging or not) for this device node.
        /// </summary>
        /// <returns>True if the device is currently charging.</returns>
        public bool DeviceHasPower
        {
            get { return _deviceMetadataWatcher.DeviceHasPower; }
        }

        /// <summary>
        /// Public method used to determine the device's power strength for this device node.
        /// </summary>
        /// <returns>The current power level (255 is full power; 0 is no power) of the device.</returns>
        public uint? DevicePowerLevel
        {
            get { return _deviceMetadataWatcher.DevicePowerLevel; }
        }

        /// <summary>
        /// Gets or sets the time of the last synchronization with this device.
        /// </summary>
        /// <returns>The last synchronization time in UTC, or null if the device has never been synchronized.</returns>
        public DateTime? LastSyncTime
        {
            get
            {
                long ticks = SimpleConfiguration.GetDeviceSetting(Container,
                    MediaConfiguration.MediaSection, Pin.ToString(),
                    DeviceMediaSection.LastSyncTime, 0L);
                // Zero ticks is the stored default and means "never synced". DateTime.MinValue
                // therefore cannot be stored as a real time.
                if (ticks == 0L) { return default(DateTime?); }
                return new DateTime(ticks, DateTimeKind.Utc);
            }
            set
            {
                // A null value is ignored, so the last sync time can never be cleared through this
                // setter.
                if (value != null)
                {
                    SimpleConfiguration.CommitDeviceSetting(Container,
                        MediaConfiguration.MediaSection, Pin.ToString(),
                        DeviceMediaSection.LastSyncTime, ((DateTime)value).ToUniversalTime().Ticks);
                    Eventer.Raise(this, LastSyncTimeUpdated);
                }
            }
        }

        public bool VideoCameraImportNeedsInitialized
        {
            get
            {
                bool? value = SimpleConfiguration.GetDeviceSetting(Container,
                    MediaConfiguration.MediaSection, Pin.ToString(), "VideoCameraImportInitialized", default(bool?));
                // Returns true only when the setting was written as false. A missing setting means
                // no initialization is needed.
                return value != null && (((bool)value) == false);
            }
            set
            {
                SimpleConfiguration.CommitDeviceSetting(Container,
                    MediaConfiguration.MediaSection, Pin.ToString(), "VideoCameraImportInitialized", value == false);
            }
        }

        public bool PictureCameraImportNeedsInitialized
        {
            get
            {
                bool? value = SimpleConfiguration.GetDeviceSetting(Container,
                    MediaConfiguration.MediaSection, Pin.ToString(), "PictureCameraImportInitialized", default(bool?));
                // Same inverted rule as the video flag. True only when the stored value is
                // explicitly false.
                return value != null && (((bool)value) == false);
            }
            set
            {
                SimpleConfiguration.CommitDeviceSetting(Container,
                    MediaConfiguration.MediaSection, Pin.ToString(), "PictureCameraImportInitialized", value == false);
            }
        }

        /// <summary>
        /// Flags both picture and video camera imports as needing initialization when automatic camera import is on
        /// </summary>
        /// <param name="autoCameraImport">Whether automatic camera import is enabled</param>
        public void FlagForAutomaticCameraImport(bool autoCameraImport)
        {
            // When autoCameraImport is false nothing is written, so flags that were set earlier
            // are left as they are.
            if (autoCameraImport)
            {
                PictureCameraImportNeedsInitialized = true;
                VideoCameraImportNeedsInitialized = true;
            }
        }

        #endregion

        #region Private and Protected Methods

        private void SubscribeToEvents()
        {
            _device.DeviceActive += OnDeviceActive;
            _device.DeviceInactive += OnDeviceInactive;
            _device.TransportAvailable += OnDeviceStorageMounted;
            _device.TransportUnavailable += OnDeviceStorageUnmounted;
            _device.TransportFailed += OnDeviceStorageFailed;

            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            _deviceMetadataWatcher.DeviceHasPowerChanged += OnDevicePowerStatusChanged;
            _deviceMetadataWatcher.DevicePowerLevelIncreased += OnDevicePowerLevelIncreased;
        }

        private void OnDevicePowerLevelIncreased(object sender, EventArgs eventArgs)
        {
            Eventer.Raise(this, DevicePowerLevelIncreased);
        }

        private void UnsubscribeFromEvents()
        {
            _device.DeviceActive -= OnDeviceActive;
            _device.DeviceInactive -= OnDeviceInactive;
            _device.TransportAvailable -= OnDeviceStorageMounted;
            _device.TransportUnavailable -= OnDeviceStorageUnmounted;
            _device.TransportFailed -= OnDeviceStorageFailed;

            _device.DeviceConnected -= OnDeviceConnected;
            _device.DeviceDisconnected -= OnDeviceDisconnected;

            _deviceMetadataWatcher.DeviceHasPowerChanged -= OnDevicePowerStatusChanged;
            _deviceMetadataWatcher.DevicePowerLevelIncreased -= OnDevicePowerLevelIncreased;

            if (ImportPaths != null)
            {
                ImportPaths.ImportPathChanged -= OnImportPathChanged;
            }
        }

        /// <summary>
        /// Dispose method used to release unmanaged resources held by this object.
        /// </summary>
        /// <param name="disposing">True if this method was called by IDisposable.Dispose method; false if called by finalize.</param>
        protected override void Dispose(bool disposing)
        {
            // The lock stops the connect handler from running halfway through disposal. The token
            // source is disposed without being cancelled.
            lock (_disposedLock)
            {
                if (disposing)
                {
                    _importFolderInfoHelper.Dispose();
                    UnsubscribeFromEvents();

                    if (_connectionCancellationTokenSource != null)
                    {
                        _connectionCancellationTokenSource.Dispose();
                    }

                    MemoryInfo.Dispose();

                    ((DeviceNodeWorkScheduler)WorkScheduler).Dispose();
                    _deviceNodeSpaceCalculator.Dispose();

                    _deviceMetadataWatcher.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        public event EventHandler<MemoryArgs> MemoryInformationChanged;

        protected override void RaiseDataSourceLoadComplete(MediaSource mediaSource, IDataSource dataSource)
        {
            base.RaiseDataSourceLoadComplete(mediaSource, dataSource);

            MemoryInfo.UpdateLibrarySpace(mediaSource, dataSource.Library);

            // While device work is queued, thumbnails are not started. OnWorkQueueIdle starts them
            // for loaded sources once the queue drains.
            if (WorkScheduler.IsWorkQueueBusy)
            {
                return;
            }

            GetDataSource<DeviceDataSource>(mediaSource).StartLoadingThumbnails();
        }

        protected override void TurnOffWatcherForDataSource(MediaSource mediaSource)
        {
            _deviceMetadataWatcher.DisableMediaSource(mediaSource);
        }

        private void RunDataSourceLoadingTask()
        {
            while (!IsDisposed)
            {
                // Waits for two signals in order: storage mounted, then connection. Both events
                // auto-reset, so each pass needs a fresh mount and a fresh connect before the
                // libraries load again.
                _driveMountedResetEvent.WaitOne();
                _connectionResetEvent.WaitOne();

                // A new token source is made for every connection. A disconnect cancels only the
                // load for that connection, and the next connection starts with a token that is
                // not cancelled.
                _connectionCancellationTokenSource = new CancellationTokenSource();
                // The task is created first and started afterwards, so _connectionTask is set
                // before any work runs. OnDeviceDisconnected can then wait on it.
                _connectionTask = new Task(() =>
                    {
                        try
                        {
                            // With no metadata service there is nothing to authenticate against.
                            // The load is skipped and no failure events are raised.
                            if (_device.MetaDataService == null)
                            {
                                return;
                            }

                            bool isAuthenticated = _device.MetaDataService.EnsureAuthenticated();

                            if (isAuthenticated)
                            {
                                // The four libraries load at the same time. An exception from any
                                // of them arrives here wrapped in an AggregateException.
                                Parallel.Invoke(
                                    () => LoadDataSource(MediaSource.Audio, _connectionCancellationTokenSource.Token),
                                    () => LoadDataSource(MediaSource.Pictures, _connectionCancellationTokenSource.Token),
                                    () => LoadDataSource(MediaSource.Video, _connectionCancellationTokenSource.Token),
                                    () => LoadDataSource(MediaSource.Documents, _connectionCancellationTokenSource.Token)
                                );
                            }
                            else
                            {
                                RaiseDataSourceLoadFailed(MediaSource.Audio);
                                RaiseDataSourceLoadFailed(MediaSource.Pictures);
                                RaiseDataSourceLoadFailed(MediaSource.Video);
                                RaiseDataSourceLoadFailed(MediaSource.Documents);
                            }
                        }
                        catch (AggregateException exception)
                        {
                            // Every inner exception is marked as handled, so a failed load is
                            // logged and is never rethrown on the task.
                            exception.Flatten().Handle(innerException =>
                                                       {
                                                           LogManager.Logger.Error("AggregateException was thrown while trying to load media");
                                                           return true;
                                                       });
                        }
                    },
                    _connectionCancellationTokenSource.Token);

                _connectionTask.Start();
            }
        }

        public AddFolderFailureReason IsValidImportFolder(IFolderPath folderPath)
        {
            if (folderPath.Volume.IsCdRom())
            {
                return AddFolderFailureReason.CdRomVolume;
            }

            if (!folderPath.HasWriteAccess())
            {
                // A folder without write access is reported as not found, not given a reason of
                // its own.
                return AddFolderFailureReason.FolderNotFound;
            }

            return IsValidMediaFolder(folderPath);
        }

        protected AddFolderFailureReason IsValidMediaFolder(IFolderPath folderPath)
        {
            // Check volume status
            bool volumeReady = folderPath.Volume.IsReady();
            // If the volume is not ready, a host filesystem path gives VolumeNotReady and any
            // other path type gives FolderNotFound.
            if (!volumeReady && (folderPath.PathType == PathType.HostFileSystem))
            {
                return AddFolderFailureReason.VolumeNotReady;
            }
            if (!volumeReady)
            {
                return AddFolderFailureReason.FolderNotFound;
            }

            // Check for system drive root
            if (folderPath.IsRoot && FolderPath.IsAncestor(new FolderPath(Environment.SystemDirectory), folderPath))
            {
                return AddFolderFailureReason.FolderNotFound;
            }

            // Check for device volumes
            if (_device != null && _device.IsPathOnGallaVia(folderPath))
            {
                return AddFolderFailureReason.DevicePath;
            }

            // Check for volume read-only status - - - allow network drives because their media can be downloaded
            if (!folderPath.Volume.IsFixed() && (folderPath.PathType != PathType.HostFileSystem))
            {
                return AddFolderFailureReason.ReadOnlyVolume;
            }

            // All done
            return AddFolderFailureReason.None;
        }

        protected override void LoadDataSourceDetectors()
        {
            var loader = new DeviceDataSourceDetectorLoader(Container, this, Device);
            loader.Load();
        }

        protected override bool IsValidMediaSource(MediaSource source)
        {
            switch (source)
            {
                case MediaSource.Pictures:
                case MediaSource.Audio:
                case MediaSource.Video:
                case MediaSource.Documents:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Used to validate whether source can be monitored for change.
        /// </summary>
        /// <param name="mediaSource">Media Source to verify</param>
        /// <exception cref="ArgumentException"> is thrown if the mediaSource does not support SourceChange.
        /// <list type="bullet">
        ///     <item><description>This exception can be thrown if an invalid source is passed to the method</description></item>
        /// </list></exception>
        private void ValidateMediaSource(MediaSource mediaSource)
        {
            if (IsValidMediaSource(mediaSource) == false)
            {
                throw new ArgumentException(
                    string.Format(
                        "{0} is not a valid media source.",
                        mediaSource));
            }
        }

        /// <summary>
        /// Determines if MediaPaths has been determined and initialized so we can load.  This is a result of the new SyncDevice
        /// architecture which waits until the DeviceDriveMounted event fires to create the MediaPaths object.
        /// </summary>
        /// <param name="source">The media source to verify</param>
        /// <returns>whether or not the paths are ready for loading</returns>
        protected override bool MediaSourceReadyForLoading(MediaSource source)
        {
            switch (source)
            {
                case MediaSource.Pictures:
                    // Each source is ready only after a connection has built MediaPaths and the
                    // matching import path is set.
                    return MediaPaths != null && MediaPaths.PictureImportPath != null;
                case MediaSource.Video:
                    return MediaPaths != null && MediaPaths.VideoImportPath != null;
                case MediaSource.Documents:
                    return MediaPaths != null && MediaPaths.DocumentImportPath != null;
                case MediaSource.Audio:
                    return MediaPaths != null && MediaPaths.MusicImportPath != null;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Used to turn on synchronization to this device
        /// </summary>
        public void SetLinkStatus(bool isLinked)
        {
            IsLinked = isLinked;

            // Unlinking is persisted as a one-time connection. Linking does not clear that
            // setting, so a reload in InitializeSyncEnabledSettings still treats the device as
            // unlinked.
            if (!isLinked)
            {
                SimpleConfiguration.CommitDeviceSetting(_container, MediaConfiguration.MediaSection,
                    _device.Pin.ToString(), DeviceMediaSection.OneTimeConnection, true);
            }
        }

        /// <summary>
        /// Gets the string representation of the setting for the passed MediaSource
        /// </summary>
        /// <param name="mediaSource">The MediaSource to get the setting for</param>
        /// <returns>string representation of the setting</returns>
        private static string GetBlackListSettingName(MediaSource mediaSource)
        {
            switch (mediaSource)
            {
                case MediaSource.Audio:
                    return MediaConfiguration.BlacklistNewDeviceMusic;
                case MediaSource.Pictures:
                    return MediaConfiguration.BlacklistNewDevicePictures;
                case MediaSource.Video:
                    return MediaConfiguration.BlacklistNewDeviceVideo;
                case MediaSource.Documents:
                    return MediaConfiguration.BlacklistNewDeviceDocuments;
                default:
                    // Only the four device library sources have a blacklist setting. Any other
                    // source throws.
                    throw new ArgumentException("Passed value for mediaSource is not valid");
            }
        }

        private void InitializeSyncEnabledSettings()
        {
            _syncOffHasBeenShown = new Dictionary<MediaSource, bool>
                {
                    {MediaSource.Audio, false},
                    {MediaSource.Pictures, false},
                    {MediaSource.Video, false},
                    {MediaSource.Documents, false},
                };

            // IsLinked is the inverse of the stored one-time-connection flag. A missing setting
            // counts as linked.
            IsLinked = !(SimpleConfiguration.GetDeviceSetting(_container, MediaConfiguration.MediaSection,
                _device.Pin.ToString(), DeviceMediaSection.OneTimeConnection, false));
        }

        private void NotifyDesktopOfNewImportPaths()
        {
            var api = _container.Resolve<IBBMusicSyncAPI>();
            var desktop = api.NodeRegistry.Desktop;
            // The desktop gets the device import folders under its own source types so that its
            // file watchers can filter them.
            desktop.AddImportPathToDataSource(MediaSource.PictureFolder, ImportPaths.PictureImportPath.FolderPath);
            desktop.AddImportPathToDataSource(MediaSource.Videos, ImportPaths.VideoImportPath.FolderPath);
            desktop.AddImportPathToDataSource(MediaSource.Document, ImportPaths.DocsImportPath.FolderPath);
        }

        private void OnDeviceConnected(object sender, EventArgs e)
        {
            // This takes the same lock as Dispose, so a connection cannot set up paths and
            // subscriptions on a node that is being torn down.
            lock (_disposedLock)
            {
                if (IsDisposed)
                {
                    return;
                }

                // A device that disallows computer access never signals a connection, so its
                // libraries are never loaded.
                if (_device.AssociatedDevice != null && _device.AssociatedDevice.IsComputerAccessDisallowed)
                {
                    return;
                }

                Eventer.Raise(sender, DeviceConnected, e);

                // ImportPaths is built before MediaPaths. MediaPaths is made from it, and the
                // import-path events must be hooked before listeners are told the paths exist.
                ImportPaths = new ImportPaths(_device.Pin, _device.FriendlyName, _container);
                _importFolderInfoHelper.InitializeForDevice(ImportPaths, _device.Pin);
                ImportPaths.ImportPathChanged += OnImportPathChanged;

                Eventer.Raise(sender, ImportPathsInitialized, e);

                // Let the desktop know of these certain device folders so that the file watchers can be properly filtered
                NotifyDesktopOfNewImportPaths();

                MediaPaths = new MediaPaths(_device.UnifiedFolderPath, ImportPaths);
                // This releases the loading loop only after MediaPaths is set.
                // MediaSourceReadyForLoading returns false while MediaPaths is null.
                _connectionResetEvent.Set();
            }
        }

        /// <summary>
        /// Device work and metadata watching or thumbnail loading do not run together. Both pause
        /// when a work item starts and resume when the queue is idle.
        /// </summary>
        private void OnWorkItemStarted(object sender, WorkItemArgs e)
        {
            // Suspend the metadata watcher
            _deviceMetadataWatcher.Stop();
            foreach (MediaSource mediaSource in MediaSourceClass.Device)
            {
                GetDataSource<DeviceDataSource>(mediaSource).StopLoadingThumbnails();
            }
        }

        private void OnWorkQueueIdle(object sender, EventArgs e)
        {
            // Resume the metadata watcher
            _deviceMetadataWatcher.Start();
            foreach (MediaSource mediaSource in MediaSourceClass.Device.Where(IsDataSourceLoaded))
            {
                GetDataSource<DeviceDataSource>(mediaSource).StartLoadingThumbnails();
            }
        }

        private void OnDeviceStorageMounted(object sender, EventArgs e)
        {
            var device = (IGallaViaInfo)sender;

            // The mount signal is still set here, but the connection handler never sets its signal
            // for this device, so the loader stays blocked.
            if (device.AssociatedDevice.IsComputerAccessDisallowed)
            {
                _driveMountedResetEvent.Set();
                return;
            }

            _deviceMetadataWatcher.Start();

            // The work manager is created only once per node and reused on later mounts. Its path
            // assigner keeps the MediaPaths that existed when it was first created.
            if (_nodeWorkManager == null)
            {
                // Initialize path assignment for device synchronization
                var devicePathAssigner = new DevicePathAssigner(MediaPaths);
                devicePathAssigner.DocsPathAssigner.FileIdentityDetector = new LibraryFileIdentityDetector(this, MediaSource.Documents);
                devicePathAssigner.PicturePathAssigner.FileIdentityDetector = new LibraryFileIdentityDetector(this, MediaSource.Pictures);
                devicePathAssigner.VideoPathAssigner.FileIdentityDetector = new LibraryFileIdentityDetector(this, MediaSource.Video);

                _nodeWorkManager =
                    new DeviceNodeWorkManager(devicePathAssigner, WorkScheduler,
                        new DeviceNodeWorkFactory(_device.AssociatedDevice.WorkFactory, null), Container, _device);
            }

            // These handlers are added on every mount and removed on unmount. A mount without an
            // unmount in between would attach them twice.
            _nodeWorkManager.WorkQueueIdle += OnWorkQueueIdle;
            _nodeWorkManager.WorkItemStarted += OnWorkItemStarted;

            var btmsInfo = device.UnifiedDrive;
            // Without a unified drive, no space figures are set, no free-space watcher is started
            // and no queue status is published, but the drive is still marked as mounted.
            if (btmsInfo != null)
            {
                MemoryInfo.UpdateDriveSpace(btmsInfo.Capacity, btmsInfo.FreeSpace);

                _driveSpaceWatcher = ((UnifiedFileVolume)device.UnifiedFolderPath.Volume).WatchDriveSpace();
                _driveSpaceWatcher.FreeSpaceUpdated += OnFreeSpaceUpdated;

                PublishWorkQueueStatus(true);
            }

            // The flag is set before the signal, so memory updates report the drive as mounted by
            // the time loading can start.
            _isDriveMounted = true;
            _driveMountedResetEvent.Set();
        }

        /// <summary>
        /// Device memory is unmounted via this method.
        /// </summary>
        /// <param name="sender">The IGallaViaInfo object that sent this event</param>
        /// <param name="e">Never populated</param>
        private void OnDeviceStorageUnmounted(object sender, EventArgs e)
        {
            // If no work manager exists, nothing was hooked up during a mount, so only the mounted
            // flag and the signal are cleared.
            if (_nodeWorkManager != null)
            {
                _deviceMetadataWatcher.Stop();
                _deviceMetadataWatcher.ClearDisabledMediaSources();

                _nodeWorkManager.WorkQueueIdle -= OnWorkQueueIdle;
                _nodeWorkManager.WorkItemStarted -= OnWorkItemStarted;
                if (_driveSpaceWatcher != null)
                {
                    _driveSpaceWatcher.FreeSpaceUpdated -= OnFreeSpaceUpdated;
                }

                PublishWorkQueueStatus(false);
            }

            _isDriveMounted = false;
            // Reset clears any mount signal that was set but not yet consumed, so the loader
            // cannot go ahead on storage that is already gone.
            _driveMountedResetEvent.Reset();
        }

        private void OnDeviceStorageFailed(object sender, DeviceStatusEventArgs e)
        {
            INotifier notifier = _container.Resolve<INotifier>();
            var message = new NotificationMessage
                {
                    Id = NotificationId.NullNotification,
                    Summary = Language.___AccessToDeviceVolumesFailedSummary,
                    Title = Language.___AccessToDeviceVolumesFailedTitle,
                    Message = Language.___AccessToDeviceVolumesFailedMessage,
                    Severity = NotificationSeverity.Warning,
                    Target = e.Device.AssociatedDevice
                };
            notifier.Notify(message);
        }

        /// <summary>
        /// Called when a GallaVia is physically unplugged from the PC
        /// </summary>
        /// <param name="sender">The device the raised this event</param>
        /// <param name="e">Not populated</param>
        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            Eventer.Raise(sender, DeviceDisconnected, e);
            // The loaded-source list is cleared under the base class lock before unloading, so
            // concurrent readers do not see libraries from a device that was removed.
            lock (_dataSourceLock)
            {
                _loadedDataSources.Clear();
            }

            // Cancels the in-progress load and then blocks the event thread until that task ends.
            // Only after that are the import paths torn down.
            _connectionCancellationTokenSource.Cancel();
            if (_connectionTask != null)
            {
                try
                {
                    _connectionTask.Wait();
                }
                catch (AggregateException exception)
                {
                    exception.Handle(innerException => innerException is OperationCanceledException);
                }
            }

            if (ImportPaths != null)
            {
                ImportPaths.ImportPathChanged -= OnImportPathChanged;
                ImportPaths = null;
            }

            UnloadDataSources(true, false);

            _isDriveMounted = false;
            _driveMountedResetEvent.Reset();

            // Both signals are cleared, so the next load needs a new mount and a new connect.
            _connectionResetEvent.Reset();
        }

        private void OnDeviceInactive(object sender, EventArgs e)
        {
            MemoryInfo.MemoryChanged -= OnDeviceNodeMemoryInfoChanged;
        }

        private void OnDeviceActive(object sender, EventArgs e)
        {
            // The current figures are pushed first so the bar is correct at once, before any
            // change notifications arrive.
            UpdateMemoryBar(MemoryInfo);
            MemoryInfo.MemoryChanged += OnDeviceNodeMemoryInfoChanged;
        }

        private void OnFreeSpaceUpdated(object sender, DriveSpaceEventArgs e)
        {
            MemoryInfo.UpdateDriveSpace(e.FreeSpace);
        }
        private void OnDeviceNodeMemoryInfoChanged(object sender, EventArgs e)
        {
            UpdateMemoryBar((MemoryInfo)sender);
        }

        private void OnDevicePowerStatusChanged(object sender, EventArgs e)
        {
            Eventer.Raise(sender, DevicePowerStatusChanged, e);
        }

        private void UpdateMemoryBar(MemoryInfo memoryInfo)
        {
            var args = new MemoryArgs
                {
                    Capacity = memoryInfo.Capacity,
                    MusicSize = memoryInfo.MusicSize,
                    PictureSize = memoryInfo.PictureSize,
                    VideoSize = memoryInfo.VideoSize,
                    DocumentSize = memoryInfo.DocumentSize,
                    FreeSpace = memoryInfo.FreeSpace,
                    IsDriveMounted = _isDriveMounted,
                };

            Eventer.Raise(this, MemoryInformationChanged, args);

            // The same memory figures also go out through the shared command, keyed by device PIN,
            // for listeners outside this node.
            InternalCommands.DeviceMemoryInformationUpdated.Execute(new InternalCommands.MemoryEventArgs
                {
                    PIN = _device.Pin,
                    MemoryArgs = args
                });
        }

        private void OnImportPathChanged(object sender, ImportPathChangedEventArgs e)
        {
            // The desktop-side source type in the event is mapped back to the device library
            // before the helper records the new folder.
            _importFolderInfoHelper.ChangeCurrentImportFolder(GetAssociatedMediaSource(e.MediaSource), _device.Pin, e.OriginalPath, e.NewPath);

            Eventer.Raise(sender, ImportPathChanged, e);
        }
        #endregion
    }
}
