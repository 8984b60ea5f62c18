/*
 * Creates the data source detectors for music, pictures and videos and adds them to the
 * DataSourceDetectors of the matching services taken from the ServiceRegistry. Load runs music,
 * then pictures, then videos. For pictures and videos, the desktop detector goes to the sync
 * service and reads from an accessor-factory session, while the device detector goes to the import
 * service and reads device folders through the device service. Music gets a NullDetector for the
 * device plus iTunes and WMP detectors, each initialized before it is registered.
 */
#region Namespaces

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync;

#endregion

namespace Torrora.Media.Source
{
    /// <summary>
    /// This class instantiates data source detectors and register them with the media single services
    /// </summary>
    internal class DataSourceDetectorLoader : DisposableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceService _deviceService;
        private readonly ServiceRegistry _serviceRegistry;

        /// <summary>
        /// The constructor for <see cref="DataSourceDetectorLoader"/>
        /// </summary>
        public DataSourceDetectorLoader(IUnityContainer container, ServiceRegistry serviceRegistry)
        {
            // Only the container is checked. The event aggregator and device service are resolved
            // from it and shared by every detector created here, while serviceRegistry is stored
            // as given.
            Validate.AssertNotNull(container);
            _eventAggregator = container.Resolve<IEventAggregator>();
            _deviceService = container.Resolve<IDeviceService>();
            _serviceRegistry = serviceRegistry;

        }

        /// <summary>
        /// Load all the data source detectors and store their instances.
        /// </summary>
        internal void Load()
        {
            // Picture and music loading are internal and can also be called on their own; video
            // loading runs only through Load.
            LoadMusicDetectors();
            LoadPictureDetectors();
            LoadVideoDetectors();
        }

        /// <summary>
        /// Loads all the video data source detectors
        /// </summary>
        private void LoadVideoDetectors()
        {
            VideoSyncService videoSyncService
                = _serviceRegistry.GetService<Torrora.Media.Sync.VideoSyncService>();
            // Each loader builds its own AccessorFilePaths for the factory that creates the
            // desktop session.
            Torrora.Media.DataAccess.Accessors.AccessorFilePaths filePaths = new Torrora.Media.DataAccess.Accessors.AccessorFilePaths();
            FsdsDataSourceDetector desktopVideoFsdsDataSourceDetector
                = new FsdsDataSourceDetector(MediaSource.DesktopVideos,
                    new Torrora.Media.DataAccess.Accessors.AccessorFactoryVideoSession(filePaths).GetVideoSessionDataAccess(), _eventAggregator);
            videoSyncService.DataSourceDetectors
                .Add(MediaSource.DesktopVideos, desktopVideoFsdsDataSourceDetector);
            VideoImportService videoImportService
                = _serviceRegistry.GetService<Torrora.Media.Sync.VideoImportService>();
            // The device detector uses a folder session for the DeviceVideos source, backed by the
            // resolved device service, and is registered with the import service rather than the
            // sync service.
            FsdsDataSourceDetector deviceVideoDsDetector
                = new FsdsDataSourceDetector(
                    MediaSource.DeviceVideos,
                    new DeviceFolderLibrarySession(MediaSource.DeviceVideos, _deviceService),
                    _eventAggregator);
            videoImportService.DataSourceDetectors
                .Add(MediaSource.DeviceVideos, deviceVideoDsDetector);
        }

        /// <summary>
        /// Loads all the picture data source detectors
        /// </summary>
        internal void LoadPictureDetectors()
        {
            PictureSyncService pictureSyncService =
                _serviceRegistry.GetService<Torrora.Media.Sync.PictureSyncService>();
            Torrora.Media.DataAccess.Accessors.AccessorFilePaths filePaths = new Torrora.Media.DataAccess.Accessors.AccessorFilePaths();
            FsdsDataSourceDetector desktopPictureFsdsDataSourceDetector
                = new FsdsDataSourceDetector(MediaSource.DesktopPictures,
                    new Torrora.Media.DataAccess.Accessors.AccessorFactoryPictureSession(filePaths).GetPictureSessionDataAccess(), _eventAggregator);
            pictureSyncService.DataSourceDetectors
                .Add(MediaSource.DesktopPictures, desktopPictureFsdsDataSourceDetector);

            PictureImportService pictureImportService
                = _serviceRegistry.GetService<Torrora.Media.Sync.PictureImportService>();
            // As with videos, the device-side detector is bound to the import service and the
            // desktop-side one to the sync service.
            FsdsDataSourceDetector devicePictureDsDetector
                = new FsdsDataSourceDetector(
                    MediaSource.DevicePictures,
                    new DeviceFolderLibrarySession(MediaSource.DevicePictures, _deviceService),
                    _eventAggregator);
            pictureImportService.DataSourceDetectors
                .Add(MediaSource.DevicePictures, devicePictureDsDetector);
        }

        /// <summary>
        /// Load the music library detectors
        /// </summary>
        internal void LoadMusicDetectors()
        {
            MusicService musicService
                = _serviceRegistry.GetService<Torrora.Media.Sync.MusicService>();
            // The device music source is registered with a NullDetector, so it has an entry
            // without a library-reading detector behind it.
            NullDetector nullMusicDetector = new NullDetector();
            musicService.DataSourceDetectors
                .Add(MediaSource.Device, nullMusicDetector);

            ITunesDetector iTunesDetector = new ITunesDetector(_eventAggregator);
            // Library information is initialized before registration, so the detector is already
            // prepared when the music service receives it.
            iTunesDetector.InitializeLibraryInfo();   

            musicService.DataSourceDetectors
                .Add(MediaSource.iTunes, iTunesDetector);

            WMPDetector wmpDetector = new WMPDetector(_eventAggregator);
            wmpDetector.InitializeLibraryInfo();    

            musicService.DataSourceDetectors
                .Add(MediaSource.WMP, wmpDetector);

            // Runs only after the iTunes and WMP detectors have been initialized and all three
            // music detectors have been added.
            musicService.InitializeMusicSettings();
        }
    }
}
