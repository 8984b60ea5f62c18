/*
 * Adapts the shared file-system import service to videos. The constructor sets the video media
 * source, marks the service as an import service and installs a VideoInfoUpdater. Visibility
 * settings for camera-only and managed items are read from, and committed to, per-device
 * configuration keyed by the device Pin. Video info updates from the source library are queued on
 * the updater and flushed to the controller on each event and after every refresh.
 * RefreshSourceProvider moves the handler to the new library, BeforeStop disposes the updater and
 * unhooks it, and Pause and Resume forward to the source library's information-gathering tasks.
 */
using Microsoft.Practices.Unity;
using CalneVio.Common.Configuration;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Source;
using Torrora.Media.Source.Video;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop;
using Torrora.Media.Videos;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Import service for videos
    /// </summary>
    public sealed class VideoImportService : FsdsImportService
    {
        /// <summary>
        /// Resolves the transaction file cache from the container, builds the default controller
        /// factory and path helper, then chains to the internal constructor.
        /// </summary>
        public VideoImportService(IUnityContainer container)
            : this(container, new VideoImportControllerFactory(), container.Resolve<AccessorCachedTransactionFiles>(), new VideoImportPathHelper())
        {
        }

        /// <summary>
        /// For testing
        /// </summary>
        /// <param name="container"></param>
        /// <param name="controller"></param>
        /// <param name="transactionFileCache"></param>
        /// <param name="importPathHelper"></param>
        internal VideoImportService(IUnityContainer container, 
            ISyncControllerFactory controller, 
            AccessorCachedTransactionFiles transactionFileCache,
            IImportPathHelper importPathHelper) : base(container, controller, transactionFileCache, importPathHelper)
        {
            // These assignments run after the base constructor has returned, so the video-specific
            // values hold only from here on.
            _mediaSource = MediaSource.VideoImport;
            _isImportService = true;
            _fileItemInfoUpdater = new VideoInfoUpdater();
        }

        #region IImportService implementation
        /// <summary>
        /// Indicate whether or not the import service is enabled based on the setting in
        /// MDSync.exe.config
        /// </summary>
        public override void InitializeServiceEnabledSetting()
        {
            // Calls the keyed overload with the video setting name first, then the parameterless
            // base version.
            base.InitializeServiceEnabledSetting("IsVideoImportEnabled");
            base.InitializeServiceEnabledSetting();
        }

        /// <summary>
        /// Items are filtered only when a device is connected, the camera-only option is on and the
        /// device can discover camera videos. In every other case each item is importable.
        /// </summary>
        public override bool IsImportableItem(IFsdsFileItem item)
        {
            var device = _deviceManager.CurrentDevice;
            if (device == null)
            {
                return true;
            }

            if (!IsOnlyCameraItemsVisible || !device.AreCameraVideosDiscoverable)
            {
                return true;
            }
            foreach (var drive in device.Drives)
            {
                // Each drive is checked separately, so one drive that is not ready does not stop
                // the search on the others.
                try
                {
                    var cameraFolder = drive.MediaPaths.CameraVideoFolderPath;
                    if (Torrora.Common.Filesystem.FolderPath.IsAncestor(item.FilePath, cameraFolder))
                    {
                        return true;
                    }
                }
                catch (Torrora.Common.Filesystem.DriveNotReadyException)
                {
                    // A drive that is not ready is skipped; the item may lie on another drive.
                }
            }

            // Reached only when no ready drive's camera video folder is an ancestor of the item's
            // path.
            return false;
        }

        /// <summary>
        /// Returns silently when there is no controller or source provider. Only a source library
        /// that is an IVideoLibrary is paused.
        /// </summary>
        public void PauseInfoGathering()
        {
            var controller = this.Controller;
            if (controller == null)
            {
                return;
            }

            var sourceProvider = controller.SourceProvider;
            if (sourceProvider == null)
            {
                return;
            }

            var dataSource = sourceProvider.Selector.Source;

            if (dataSource != null && dataSource.Library is IVideoLibrary library)
            {
                library.PauseInformationGatheringTasks();
            }
        }

        /// <summary>
        /// The handler is removed from the library held by the controller's proxy and added to the
        /// new data source's library before the base refresh runs. If both are the same library,
        /// the remove and add leave exactly one subscription.
        /// </summary>
        public override bool RefreshSourceProvider(DataSource dataSource, SupportedTypes supportedTypes)
        {
            var library = dataSource.Library as IVideoLibrary;

            IVideoLibrary deviceLibrary = null;
            SyncControllerProxy deviceProxy = null;
            if (Controller != null)
            {
                deviceProxy = Controller.Proxy;
            }

            if (deviceProxy != null)
            {
                deviceLibrary = deviceProxy.Library as IVideoLibrary;
            }

            // Unhook event
            if (deviceLibrary != null)
            {
                deviceLibrary.VideoInfoUpdated -= OnVideoInfoUpdated;
            }

            if (library != null)
            {
                library.VideoInfoUpdated += OnVideoInfoUpdated;
            }

            return base.RefreshSourceProvider(dataSource, supportedTypes);
        }

        /// <summary>
        /// Mirrors PauseInfoGathering: it returns early on the same missing objects and resumes
        /// only an IVideoLibrary source.
        /// </summary>
        public void ResumeInfoGathering()
        {
            var controller = this.Controller;
            if (controller == null)
            {
                return;
            }

            var sourceProvider = controller.SourceProvider;
            if (sourceProvider == null)
            {
                return;
            }

            var dataSource = sourceProvider.Selector.Source;

            if(dataSource != null && dataSource.Library is IVideoLibrary library)
            {
                library.ResumeInformationGatheringTasks();
            }
        }
        #endregion

        /// <summary>
        /// The updater is disposed before the early returns, so its pending updates are cleared
        /// even when there is no controller or source provider.
        /// </summary>
        protected override void BeforeStop()
        {
            if (_fileItemInfoUpdater != null)
            {
                _fileItemInfoUpdater.Dispose();
            }

            var controller = this.Controller;
            if (controller == null)
            {
                return;
            }

            var sourceProvider = controller.SourceProvider;
            if (sourceProvider == null)
            {
                return;
            }

            var dataSource = sourceProvider.Selector.Source;

            if (dataSource != null && dataSource.Library is IVideoLibrary library)
            {
                library.VideoInfoUpdated -= OnVideoInfoUpdated;
            }
        }

        /// <summary>
        /// Get source provider appropriate list of destination resources
        /// </summary>
        /// <param name="mediaSource"></param>
        /// <param name="gallaViaInfo"></param>
        /// <returns></returns>
        protected override DestinationResources GetDestinationResources(MediaSource mediaSource, Media.Device.IGallaViaInfo gallaViaInfo)
        {
            // Builds video import destinations from the shared selection and transaction caches,
            // the event manager, the import path and the current optimization setting.
            return new DestinationResourcesImportVideo(gallaViaInfo, _selectionInfoCache, _transactionFileCache, _syncEventManager, ImportPath,
                GetOptimizationSetting());
        }

        /// <summary>
        /// When nothing is stored for the device, the value falls back to whether the device can
        /// discover camera videos. It is then committed, so later reads find a stored value. With
        /// no device, the property is left unchanged.
        /// </summary>
        protected override void InitalizeOnlyCameraItemsVisibleSettings()
        {
            var device = _deviceManager.CurrentDevice;
            if (device != null)
            {
                bool? result =
                    SimpleConfiguration.GetDeviceSetting<bool?>(_container, "Media",
                                                                device.Pin.ToString(), "IsOnlyCameraVideosVisible", null);

                if (!result.HasValue)
                {
                    IsOnlyCameraItemsVisible = device.AreCameraVideosDiscoverable;
                    SetOnlyCameraItemsVisibleSettings(IsOnlyCameraItemsVisible);
                }
                else
                {
                    IsOnlyCameraItemsVisible = result.Value;
                }
            }
        }

        /// <summary>
        /// A missing stored value becomes false, but unlike the camera-only setting it is not
        /// written back.
        /// </summary>
        protected override void InitializeManagedItemsVisibleSettings()
        {
            var device = _deviceManager.CurrentDevice;
            if (device != null)
            {
                bool? result =
                    SimpleConfiguration.GetDeviceSetting<bool?>(_container, "Media",
                        device.Pin.ToString(), "IsVideosManagedVisible", null);

            if (!result.HasValue)
            {
                IsManagedItemsVisible = false;        
            }
            else
            {
                IsManagedItemsVisible = result.Value;
            }

            }
        }

        /// <summary>
        /// The base refresh completes first, then any updates queued while the controller or proxy
        /// was unavailable are flushed.
        /// </summary>
        protected override void OnRefreshComplete()
        {
            base.OnRefreshComplete();
            _fileItemInfoUpdater.ProcessInfoUpdates(Controller);
        }

        protected override void SetManagedItemsVisibleSettings(bool value)
        {
            SimpleConfiguration.CommitDeviceSetting<bool>(_container, "Media",
                _deviceManager.CurrentDevice.Pin.ToString(), "IsVideosManagedVisible", value);
        }

        /// <summary>
        /// Writes under the same device key that InitalizeOnlyCameraItemsVisibleSettings reads.
        /// </summary>
        protected override void SetOnlyCameraItemsVisibleSettings(bool value)
        {
            SimpleConfiguration.CommitDeviceSetting<bool>(_container, "Media",
                _deviceManager.CurrentDevice.Pin.ToString(), "IsOnlyCameraVideosVisible", value);
        }

        /// <summary>
        /// Each event is queued and then flushed at once. If the flush finds no controller or
        /// proxy, the update waits for the next event or refresh.
        /// </summary>
        private void OnVideoInfoUpdated(object sender, Media.FileSystem.FileItemInfoUpdatedEventArgs e)
        {
            _fileItemInfoUpdater.AddInfoUpdate(e);
            _fileItemInfoUpdater.ProcessInfoUpdates(Controller);
        }
    }
}
