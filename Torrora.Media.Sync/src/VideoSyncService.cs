/*
 * Specializes the file-system sync service for videos. It fixes the media source to Videos and
 * keeps a per-device transcoding ("optimization") flag that is persisted in configuration. It
 * builds a synchronizer whose command generator gets a VideoTransformer only when that flag is on.
 * It subscribes to the active video library's VideoInfoUpdated event, queues each update in the
 * info updater and processes it against the current controller; the subscription moves in
 * RefreshSourceProvider and is removed in Dispose. BeforeStartup fetches the transcoder pool that
 * CreateSynchronizer later hands to each transformer.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using CalneVio.Common.Configuration;
using Torrora.Media.CommandRunner;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.FileSystem;
using Torrora.Media.Source;
using Torrora.Media.Source.Videos;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Device;
using Torrora.Media.Videos;
using Videos;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Transport;
using Torrora.Media.Videos.Interface;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Sync
{
    public sealed class VideoSyncService : FsdsSyncService
    {
        /// <summary>
        /// Cached copy of the per-device transcode setting; GetOptimizationSetting reads it and
        /// only SetOptimizationSetting writes it.
        /// </summary>
        private bool _isVideoTranscodingEnabled;
        /// <summary>
        /// Fetched in BeforeStartup and stays null if that lookup throws; passed unchanged to every
        /// VideoTransformer.
        /// </summary>
        private IVideoTranscoderServicePool _videoTranscoderServicePool;

        /// <summary>
        /// Resolves the transaction file cache from the container and supplies the video controller
        /// factory and import path helper.
        /// </summary>
        public VideoSyncService(IUnityContainer container)
            : this(container,
            new VideoSyncControllerFactory(),
            container.Resolve<AccessorCachedTransactionFiles>(),
            new VideoImportPathHelper()) { }

        internal VideoSyncService(
            IUnityContainer container,
            ISyncControllerFactory controller,
            AccessorCachedTransactionFiles transactionFileCache,
            IImportPathHelper importPathHelper)
            : base(container, controller, transactionFileCache, importPathHelper)
        {
            // These run after the base constructor has finished, so the base constructor sees
            // neither the Videos source nor this updater.
            _mediaSource = MediaSource.Videos;
            _fileItemInfoUpdater = new VideoInfoUpdater();
        }

        protected override bool GetOptimizationSetting()
        {
            return _isVideoTranscodingEnabled;
        }

        protected override void SetOptimizationSetting(bool value)
        {
            _isVideoTranscodingEnabled = value;
            // Requires a current device, because its Pin keys the setting in the Media section;
            // the whole configuration is saved right after the commit.
            SimpleConfiguration.CommitDeviceSetting<bool>(
                _container,
                "Media",
                _deviceManager.CurrentDevice.Pin.ToString(),
                "IsTranscodeEnabled", _isVideoTranscodingEnabled);
            SimpleConfiguration.SaveConfiguration(_container);
        }

        /// <summary>
        /// With no current device, the cached flag keeps its previous value.
        /// </summary>
        protected override void InitializeOptimizationSetting()
        {
            var currentDevice = _deviceManager.CurrentDevice;
            if (currentDevice != null)
            {
                var isTranscodeEnabled = SimpleConfiguration.GetDeviceSetting<bool?>(
                    _container,
                    "Media",
                    currentDevice.Pin.ToString(),
                    "IsTranscodeEnabled",
                    null);
                // When nothing is stored yet, the capability default is applied, and
                // SetOptimizationSetting writes it back so later reads find a stored value.
                if (!isTranscodeEnabled.HasValue)
                {
                    SetOptimizationSetting(DeviceCapability.DefaultIsTranscodeEnabled);
                }
                else
                {
                    SetOptimizationSetting(isTranscodeEnabled.Value);
                }
            }
        }

        /// <summary>
        /// Delegates to the base overload with the configuration key for the video service's
        /// enabled flag.
        /// </summary>
        public override void InitializeServiceEnabledSetting()
        {
            this.InitializeServiceEnabledSetting(
                "IsVideoSyncEnabled");
        }

        /// <summary>
        /// Commits the folder library session only if the active data source exists, its library is
        /// a VideoLibrary and that library has a session.
        /// </summary>
        protected override void BeforeStop()
        {
            var activeDataSource = ActiveDataSource;
            if (activeDataSource != null)
            {
                var videoLibrary = activeDataSource.Library as VideoLibrary;
                if (videoLibrary != null)
                {
                    var folderLibrarySession = videoLibrary.FolderLibrarySession;
                    if (folderLibrarySession != null)
                    {
                        folderLibrarySession.Commit();
                    }
                }
            }
        }

        protected override Torrora.Media.Sync.SyncControllers.ISynchronizer CreateSynchronizer()
        {
            // MaxFps below is read from DestinationProvider.Device.Capability, while the other
            // settings come from this cast compatibility capability.
            var capability = (DeviceCapability)ControllerProxy.DestinationProvider.Compatibility.Capability;
            VideoTransformer videoTransformer = null;

            // With optimization off, the transformer stays null and the generator receives null.
            if (IsOptimizationOn)
            {
                videoTransformer = new VideoTransformer(
                    VideoUtilities.GetVideoScreenDimensions(capability.IsDeviceScreenRotatable,
                        capability.VideoSettings.TranscodeTargetVideoHeight,
                        capability.VideoSettings.TranscodeTargetVideoWidth),
                    GetVideoBitrate(),
                    ControllerProxy.DestinationProvider.Device.Capability.VideoSettings.MaxFps,
                    ControllerProxy.ProgressDataEventManager,
                    _videoTranscoderServicePool,
                    capability.VideoSettings.PreferredEncoder,
                    capability.AudioSettings.NumberOfAudioChannels);
            }

            var generator = new VideoCommandGeneratorHelper(_transformBroker, videoTransformer,
                _mediaSource, capability);

            // The sync API is resolved from the container on each call in order to get the import
            // coordinator for this service type.
            var syncApi = _container.Resolve<IBBMusicSyncAPI>();
            var importCoordinator = syncApi.GetFsdsServiceCoordinator<VideoSyncService>();

            return ControllerProxy.CreateSynchronizer(generator, importCoordinator);
        }

        protected override void RefreshTransformBroker()
        {
            var capability = (DeviceCapability)ControllerProxy.DestinationProvider.Compatibility.Capability;
            // A new broker is built from the destination capability and the current flag;
            // IsTransformRequired and later synchronizers use whichever broker is current.
            _transformBroker = new VideoTransformBroker(capability, IsOptimizationOn);
        }

        protected override DestinationResources GetDestinationResources(
            MediaSource mediaSource, IGallaViaInfo gallaViaInfo)
        {
            // The import path is looked up for this device, and the resources also get the current
            // optimization flag.
            var importPath = _importPathHelper.GetImportPath(_container,
                gallaViaInfo);
            return new DestinationResourcesSyncVideo(gallaViaInfo,
                _selectionInfoCache, _transactionFileCache, _syncEventManager, importPath,
                GetOptimizationSetting());
        }

        public override TransformRequired IsTransformRequired(IFsdsFileItem fileItem)
        {
            // Delegates entirely to the current broker, passing true as the third argument.
            return _transformBroker.IsTransformRequired(fileItem.Id, fileItem.FilePath, true);
        }

        /// <summary>
        /// Decision order: without cached video info the item's last known status is returned; a
        /// proxy that is not a VideoSyncProxy gives HasNoStatus; with optimization off, a video
        /// that needs transcoding gives UnsupportedForOriginalDevice; otherwise the proxy decides
        /// using the video info.
        /// </summary>
        public override MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem)
        {
            VideoInfo videoInfo = VideoInfoLibrary.Instance.GetVideoInfo(fileItem.FilePath);
            if (videoInfo == null)
            {
                return fileItem.LastKnownStatus;
            }
            var proxy = ControllerProxy as VideoSyncProxy;
            if (proxy == null)
            {
                return MediaItemStatus.HasNoStatus;
            }
            if (!IsOptimizationOn && VideoUtilities.DoesVideoRequireTranscoding(fileItem.Id, fileItem.FilePath,
                (DeviceCapability)proxy.DestinationProvider.Compatibility.Capability, null) == TransformRequired.Yes)
            {
                return MediaItemStatus.UnsupportedForOriginalDevice; // no transcoding in this mode
            }
            return proxy.IsItemSupportedForSync(fileItem, videoInfo);
        }

        public override bool RefreshSourceProvider(DataSource dataSource, SupportedTypes supportedTypes)
        {
            var videoLibrary = dataSource.Library as IVideoLibrary;
            IVideoLibrary oldVideoLibrary = null;
            SyncControllerProxy oldControllerProxy = null;

            // Moves the VideoInfoUpdated subscription from the library of the current controller's
            // proxy to the new data source's library before the base refresh. If both are the same
            // library, the -= then += leaves exactly one handler.
            var controller = Controller; // grab a reference because it may become nulled from a thread change
            if (controller != null)
            {
                oldControllerProxy = controller.Proxy;
            }
            if (oldControllerProxy != null)
            {
                oldVideoLibrary = oldControllerProxy.Library as IVideoLibrary;
            }
            if (oldVideoLibrary != null)
            {
                oldVideoLibrary.VideoInfoUpdated -= OnVideoInfoUpdated;
            }
            if (videoLibrary != null)
            {
                videoLibrary.VideoInfoUpdated += OnVideoInfoUpdated;
            }
            return base.RefreshSourceProvider(dataSource, supportedTypes);
        }

        protected override void BeforeStartup()
        {
            try
            {
                // On failure the exception is logged and reported as an UnexpectedError refresh
                // failure instead of being rethrown, and the pool stays null.
                _videoTranscoderServicePool = this.Api.GetVideoTranscoderServicePool();
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(
                    ex,
                    LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                this.RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedError);
            }
        }

        /// <summary>
        /// Each library update is queued and the queue is processed at once against whatever
        /// controller is current.
        /// </summary>
        private void OnVideoInfoUpdated(object sender, FileItemInfoUpdatedEventArgs e)
        {
            _fileItemInfoUpdater.AddInfoUpdate(e);
            _fileItemInfoUpdater.ProcessInfoUpdates(Controller);
        }

        /// <summary>
        /// Does nothing unless a proxy exists and its library is a VideoLibrary; otherwise the
        /// library prioritizes file-info work for the selected items.
        /// </summary>
        public void ExpediteFileInfoStatusForItems()
        {
            var proxy = ControllerProxy;
            if (proxy != null)
            {
                var videoLibrary = proxy.Library as VideoLibrary;
                if (videoLibrary != null)
                {
                    var items = GetSelectedItems();
                    videoLibrary.ExpediteFileInfoStatusForItems(items);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no proxy or its library is not a VideoLibrary.
        /// </summary>
        public FileInfoStatus GetFileInfoStatusForSelectedItems()
        {
            var proxy = ControllerProxy;
            if (proxy != null)
            {
                var videoLibrary = proxy.Library as VideoLibrary;
                if (videoLibrary != null)
                {
                    var items = GetSelectedItems();
                    return videoLibrary.GetInProgressFileInfoStatusForItems(items);
                }
            }
            return null;
        }

        public override void Refresh()
        {
            // Adds a one-shot handler that removes itself on the next RefreshComplete and then
            // rescans unsupported videos. The rescan therefore follows the first completion after
            // this call.
            RefreshComplete += OnUserInitiatedRefreshComplete;
            base.Refresh();
        }

        private void OnUserInitiatedRefreshComplete(object sender, MediaSourceEventArgs e)
        {
            RefreshComplete -= OnUserInitiatedRefreshComplete;

            var proxy = ControllerProxy;
            if (proxy != null)
            {
                var videoLibrary = proxy.Library as VideoLibrary;
                if (videoLibrary != null)
                {
                    videoLibrary.RescanUnsupportedVideos();
                }
            }
        }

        /// <summary>
        /// Paths are reassigned before the base completion logic runs, and queued info updates are
        /// processed after it.
        /// </summary>
        protected override void OnRefreshComplete()
        {
            var proxy = ControllerProxy as VideoSyncProxy;
            if (proxy != null)
            {
                proxy.ReassignPaths();
            }
            base.OnRefreshComplete();
            _fileItemInfoUpdater.ProcessInfoUpdates(Controller);
        }

        public int VideoBitrate
        {
            get
            {
                var currentBitrateFactor = RegistryManagerMediaSync.GetVideoQualityBitrateFactor();

                // Reading also stores the factor when the registry key is missing, so the value
                // returned on first read becomes the persisted one.
                if (!RegistryManagerMediaSync.DoesVideoQualityBitrateFactorKeyExist())
                {
                    RegistryManagerMediaSync.SetVideoQualityBitrateFactor(currentBitrateFactor);
                }

                return currentBitrateFactor;
            }
            set
            {
                RegistryManagerMediaSync.SetVideoQualityBitrateFactor(value);
            }
        }

        private uint GetVideoBitrate()
        {
            // Combines the stored quality factor with the device's low and high video bitrates;
            // requires a controller proxy with a destination device.
            return VideoUtilities.CalculateVideoQualityBitrate(
                RegistryManagerMediaSync.GetVideoQualityBitrateFactor(),
                ControllerProxy.DestinationProvider.Device.Capability.VideoSettings.LowBitrate,
                ControllerProxy.DestinationProvider.Device.Capability.VideoSettings.HighBitrate);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The updater is disposed first; the library is then reached through the
                // controller's source provider selector to remove the VideoInfoUpdated handler.
                _fileItemInfoUpdater.Dispose();
                var oldController = Controller;
                if (oldController != null)
                {
                    var sourceProvider = oldController.SourceProvider;
                    if (sourceProvider != null)
                    {
                        var dataSource = sourceProvider.Selector.Source;
                        if (dataSource != null)
                        {
                            var videoLibrary = dataSource.Library as IVideoLibrary;
                            if (videoLibrary != null)
                            {
                                videoLibrary.VideoInfoUpdated -= OnVideoInfoUpdated;
                            }
                        }
                    }
                }

                // A failed save of the video info library is logged and not rethrown, so base
                // disposal still runs.
                try
                {
                    VideoInfoLibrary.Instance.Save();
                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(
                        ex,
                        LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                }
            }
            base.Dispose(disposing);
        }
    }
}
