/*
 * Builds the data source detectors for a source node and adds each one to the node's
 * DataSourceDetectors collection under a media source key. The desktop loader builds an
 * FsdsDataSourceDetector for each of videos, pictures and documents. Each of those detectors is
 * wired to its own thumbnail database, thumbnail service, cache loader factory and folder library
 * session. The desktop loader then adds a NullDetector for music and two remote music detectors,
 * one for iTunes and one for WMP. Last, it starts a background attempt to share the user profile
 * folder for remote access. The device loader adds one DeviceDataSourceDetector per device media
 * source, and all of them use the node's metadata summary watcher. Load is the entry point, and
 * each key is added once per call.
 */
using System;
using Torrora.Common.Utilities;
using CalneVio.Common.DataSources.Cache;
using CalneVio.Common.Directory;
using CalneVio.Common.Exceptions;
using CalneVio.Common.Global;
using CalneVio.Common.Settings;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Pictures;
using Torrora.Media.Source.Device;
using Torrora.Media.Source.Docs;
using Torrora.Media.Source.Pictures;
using Torrora.Media.Videos;
using Torrora.Media.Docs;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using CalneVio.Common.Directory.DataSourceMetadataSessions;
using CalneVio.Common.Files;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Source.TemporaryCache;
using Torrora.Media.Source.Videos;
using Torrora.Media.FileSystem;
using Torrora.Media.Source.DesktopThumbnailDb;
using Torrora.Media.Sync.SyncNodes;
using System.Threading.Tasks;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities.Log;
using Torrora.Common.Filesystem;
using CalneVio.Services.Configuration;
using CalneVio.Services.Interfaces;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common.Configuration;
using OperatingSystem = Torrora.Common.Utilities.OperatingSystem;
namespace Torrora.Media.Sync
{
    /// <summary>
    /// (Re)load all desktop <see cref="IFsdsLibrary"/> objects. A lot of the work in this class
    /// is the instantiation of objects -- the constructors for which have complicated effects.
    /// </summary>
    public class DesktopDataSourceDetectorLoader : DataSourceDetectorLoaderBase
    {
        #region Fields

        /// <summary>
        /// Kept alongside the base class because SetDefaultRemoteFileShare reads and commits
        /// settings and resolves a service through the container itself, while the base keeps only
        /// the event aggregator it resolved.
        /// </summary>
        private readonly IUnityContainer _container;
        #endregion // Fields

        #region Constructor
        
        /// <summary>
        /// The base constructor tolerates a null container, but SetDefaultRemoteFileShare passes
        /// _container to SimpleConfiguration and Resolve without a null check.
        /// </summary>
        public DesktopDataSourceDetectorLoader(IUnityContainer container, INode sourceNode)
            : base(container, sourceNode)
        {
            _container = container;
        }

        #endregion // Constructor

        #region Internal methods

        internal override void Load()
        {
            // The OS version is read once and handed to each desktop thumbnail service; the music
            // step does not take it.
            OperatingSystem platform = SystemEnvironment.Instance.GetOsVersion();

            // The call order is the order in which entries are added to DataSourceDetectors; the
            // remote share step comes last and returns at once because its work is queued on a
            // task.
            LoadVideoDetectors( platform );
            LoadPictureDetectors( platform );
            LoadDocsDetectors( platform );
            LoadMusicDetectors();
            
            SetDefaultRemoteFileShare();
        }

        /// <summary>
        /// Reads a user-and-computer flag whose default is false; when it is unset, queues a task
        /// that adds the user profile folder as a shared folder and commits the flag as true only
        /// if ApplyChanges returns true, so an attempt that fails is repeated on a later Load.
        /// </summary>
        private void SetDefaultRemoteFileShare()
        {
            bool wasDefaultFolderAddedBefore = SimpleConfiguration.GetSetting(
                _container,
                MediaConfiguration.MediaSection,
                ConfigurationLevel.ConfigurationLevelUserAndComputer,
                MediaConfiguration.DefaultRemoteFileSharingFolderAdded,
                false);

            // Example: on a first run the setting is absent, the default false comes back and the
            // task is queued; once a successful apply has stored true, this branch is skipped.
            if(!wasDefaultFolderAddedBefore)
            {
                // Schedule the work on a thread because it will access the registry.
                //
                Task.Factory.StartNew(() =>
                {
                    // Every exception, including one from Resolve, ends in the empty catch, which
                    // leaves the flag uncommitted.
                    try
                    {
                        IRemoteFileAccessConfiguration remoteFileAccessConfiguration =
                            _container.Resolve<IRemoteFileAccessConfiguration>();

                        // The folder is shared for both access categories at once.
                        remoteFileAccessConfiguration.AddSharedFolder(RemoteFileAccessCategory.Both, Environment.SpecialFolder.UserProfile.ToFolderPath());

                        // Committing only after ApplyChanges succeeds keeps the flag from
                        // recording a share that was not applied.
                        if(remoteFileAccessConfiguration.ApplyChanges())
                        {
                            SimpleConfiguration.CommitSetting(
                                _container,
                                MediaConfiguration.MediaSection,
                                ConfigurationLevel.ConfigurationLevelUserAndComputer,
                                MediaConfiguration.DefaultRemoteFileSharingFolderAdded,
                                true);
                        }
                    }
                    catch
                    {
                        // Ignore all exceptions because this is best effort.
                    }
                });
            }
        }
        
        /// <summary>
        /// Each desktop media type gets its own thumbnail database in the shared desktop thumbnail
        /// cache folder; the databases are told apart by their ThumbnailSource value.
        /// </summary>
        private void LoadVideoDetectors( OperatingSystem operatingSystem )
        {
            IThumbnailDatabase thumbnailDb =
                new ThumbnailDatabase(MediaSyncConstantFolders.DesktopThumbnailCache,
                ThumbnailSource.VideoDesktop);
            IThumbnailService thumbnailService =
                new DesktopVideoThumbnailService( operatingSystem );

            IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumbnailCacheLoaderFactory =
                new ThumbnailCacheLoaderFactory<IDiscreteMediaItem>();
            
            // A new AccessorFilePaths is created for each media type rather than shared between
            // the three.
            var accessorFilePaths = new Media.DataAccess.Accessors.AccessorFilePaths();

            // The same session instance goes to both the detector and the library, so both work
            // against one session.
            IFolderLibrarySession folderLibrarySession =
                new Media.DataAccess.Accessors.AccessorFactoryVideoSession(accessorFilePaths).GetVideoSessionDataAccess();

            // The media source given to the detector matches the key it is stored under in
            // DataSourceDetectors.
            var detector = new FsdsDataSourceDetector(Media.MediaSource.Videos,
                folderLibrarySession, EventAggregator,
                                                    new VideoLibrary(folderLibrarySession, thumbnailService,
                                  thumbnailDb, thumbnailCacheLoaderFactory));
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.Videos,
                                               detector);
        }

        /// <summary>
        /// Same construction as the video step, with picture-specific thumbnail source, service,
        /// session and library.
        /// </summary>
        private void LoadPictureDetectors(OperatingSystem operatingSystem )
        {
            IThumbnailDatabase thumbnailDb =
                new ThumbnailDatabase(MediaSyncConstantFolders.DesktopThumbnailCache,
                ThumbnailSource.PictureDesktop);
            IThumbnailService thumbnailService =
                new DesktopPictureThumbnailService( operatingSystem );
            
            IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumbnailCacheLoaderFactory =
                new ThumbnailCacheLoaderFactory<IDiscreteMediaItem>();

            var accessorFilePaths = new Media.DataAccess.Accessors.AccessorFilePaths();

            IFolderLibrarySession folderLibrarySession =
                new Media.DataAccess.Accessors.AccessorFactoryPictureSession(accessorFilePaths).GetPictureSessionDataAccess();
            
            var detector = new FsdsDataSourceDetector(Media.MediaSource.Pictures,
                folderLibrarySession, EventAggregator,
                                                    new PictureLibrary(folderLibrarySession, thumbnailService,
                                                    thumbnailDb, thumbnailCacheLoaderFactory));
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.Pictures,
                                               detector);
        }

        /// <summary>
        /// Same construction as the video step, with document-specific thumbnail source, service,
        /// session and library.
        /// </summary>
        private void LoadDocsDetectors(OperatingSystem operatingSystem )
        {
            IThumbnailDatabase thumbnailDb =
                new ThumbnailDatabase(MediaSyncConstantFolders.DesktopThumbnailCache,
                ThumbnailSource.DocsDesktop);
            IThumbnailService thumbnailService =
                new DesktopDocsThumbnailService(operatingSystem);

            IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumbnailCacheLoaderFactory =
                new ThumbnailCacheLoaderFactory<IDiscreteMediaItem>();

            var accessorFilePaths = new Media.DataAccess.Accessors.AccessorFilePaths();

            IFolderLibrarySession folderLibrarySession =
                new Media.DataAccess.Accessors.AccessorFactoryDocsSession(accessorFilePaths).GetDocsSessionDataAccess();

            var detector = new FsdsDataSourceDetector(Media.MediaSource.Documents,
                folderLibrarySession, EventAggregator,
                                                    new DocsLibrary(folderLibrarySession, thumbnailService,
                                                    thumbnailDb, thumbnailCacheLoaderFactory));
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.Documents,
                                               detector);
        }

        /// <summary>
        /// Music does not use a folder library: the generic Music key gets a NullDetector, while
        /// iTunes and WMP get remote detectors under their own keys. This method is internal, so it
        /// can be called apart from Load.
        /// </summary>
        internal void LoadMusicDetectors()
        {
            var nullDetector = new NullDetector();
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.Music,
                                               nullDetector);

            var iTunesRemoteDataSourceDetector = new ITunesRemoteMusicDataSourceDetector(EventAggregator);

            // Library info is initialized before the detector is added to the node's collection.
            iTunesRemoteDataSourceDetector.InitializeLibraryInfo();

            SourceNode.DataSourceDetectors.Add(Media.MediaSource.ITunes,
                                               iTunesRemoteDataSourceDetector);

            var wmpDataSourceRemoteDetector = new WmpRemoteMusicDataSourceDetector(EventAggregator);

            wmpDataSourceRemoteDetector.InitializeLibraryInfo();

            SourceNode.DataSourceDetectors.Add(Media.MediaSource.WMP,
                                               wmpDataSourceRemoteDetector);
        }
        #endregion // Internal methods
    }

    /// <summary>
    /// (Re)load the device <see cref="IFsdsLibrary"/> objects. A lot of the work in this class
    /// is the instantiation of objects -- the constructors for which have complicated effects.
    /// </summary>
    public class DeviceDataSourceDetectorLoader : DataSourceDetectorLoaderBase
    {
        #region Fields

        /// <summary>
        /// Given to every detector so each one is tied to this device.
        /// </summary>
        private readonly IGallaViaInfo _device;

        #endregion // Fields

        #region Constructor
    
        internal DeviceDataSourceDetectorLoader(IUnityContainer container, INode sourceNode, IGallaViaInfo device)
            : base(container, sourceNode)
        {
            _device = device;
        }

        #endregion // Constructor

        #region Internal methods
        
        /// <summary>
        /// Device loading needs no OS version and adds four detectors, in the order video,
        /// pictures, documents, music.
        /// </summary>
        internal override void Load()
        {
            LoadVideoDetectors();
            LoadPictureDetectors();
            LoadDocsDetectors();
            LoadMusicDetectors();
        }

        private void LoadMusicDetectors()
        {
            // The cast throws InvalidCastException if SourceNode is not a DeviceNode; all four
            // device detectors share that node's MetadataSummaryWatcher.
            var detector = new DeviceDataSourceDetector(_device,
                                                        Media.MediaSource.DeviceMusic,
                                                        EventAggregator,
                                                        ((DeviceNode)SourceNode).MetadataSummaryWatcher);
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.DeviceMusic, detector);
        }

        private void LoadVideoDetectors()
        {
            var detector = new DeviceDataSourceDetector(_device,
                                                        Media.MediaSource.DeviceVideos,
                                                        EventAggregator,
                                                        ((DeviceNode)SourceNode).MetadataSummaryWatcher);
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.DeviceVideos, detector);
        }

        internal void LoadPictureDetectors()
        {
            var detector = new DeviceDataSourceDetector(_device, Media.MediaSource.DevicePictures,
                                                        EventAggregator,
                                                        ((DeviceNode)SourceNode).MetadataSummaryWatcher);
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.DevicePictures, detector);
        }
        internal void LoadDocsDetectors()
        {
            var detector = new DeviceDataSourceDetector(_device, MediaSource.DeviceDocuments,
                                                        EventAggregator,
                                                        ((DeviceNode)SourceNode).MetadataSummaryWatcher);
            SourceNode.DataSourceDetectors.Add(Media.MediaSource.DeviceDocuments, detector);
        }
        #endregion // Internal methods

    }
    
}
