/*
 * Builds the parts of a data source for one kind of device media (pictures, videos, documents or
 * music) and assembles them into the matching data source type. The Initialize overrides fill the
 * base class's loader, watcher and change detector fields according to _mediaSource, and
 * ConstructDataSource passes the loader and detector it receives, plus the _libraryWatcher field,
 * to the data source class for the same kind. A MediaSource outside the four device kinds leaves
 * the loader and detector unset and makes ConstructDataSource throw.
 */
using Microsoft.Practices.Prism.Events;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source.Videos;
using Torrora.Media.Videos;

namespace Torrora.Media.Source.Device
{
    public class DeviceDataSourceDetector : DataSourceDetector
    {
        /// <summary>
        /// Device handed to every loader and data source built here.
        /// </summary>
        private readonly IGallaViaInfo _device;
        /// <summary>
        /// Selects the loader, change detector and data source type; every switch below branches on
        /// it.
        /// </summary>
        private readonly MediaSource _mediaSource;

        /// <summary>
        /// Used only to build the library watcher.
        /// </summary>
        private readonly DeviceMetadataSummaryWatcher _metadataSummaryWatcher;

        public DeviceDataSourceDetector(IGallaViaInfo device, MediaSource mediaSource,
            IEventAggregator eventAggregator, DeviceMetadataSummaryWatcher metadataSummaryWatcher)
        {
            _device = device;
            _mediaSource = mediaSource;

            _metadataSummaryWatcher = metadataSummaryWatcher;
            EventAggregator = eventAggregator;
        }

        private IEventAggregator EventAggregator { get; set; }

        public override int VersionAsInteger
        {
            get { return 1; }
        }

        /// <summary>
        /// Does nothing for device sources.
        /// </summary>
        protected override void InitializeSourceLibraryInfo()
        {
        }

        protected override void InitializeLibraryLoader()
        {
            // There is no default case, so any other MediaSource leaves _libraryLoader unchanged.
            switch (_mediaSource)
            {
                case MediaSource.DevicePictures:
                    _libraryLoader = new DevicePicturesDataSourceLoader(_device);
                    break;

                case MediaSource.DeviceVideos:
                    _libraryLoader = new DeviceVideosDataSourceLoader(_device);
                    break;

                case MediaSource.DeviceDocs:
                    _libraryLoader = new DeviceDocsDataSourceLoader(_device);
                    break;

                case MediaSource.DeviceMusic:
                    _libraryLoader = new DeviceMusicDataSourceLoader(_device);
                    break;
            }
        }

        protected override void InitializeLibraryWatcher()
        {
            // Built for every media kind, including kinds the other switches do not handle.
            _libraryWatcher = new DeviceDataSourceWatcher(_metadataSummaryWatcher, _mediaSource);
        }

        /// <summary>
        /// Does nothing for device sources.
        /// </summary>
        protected override void InitializeLibraryModifier()
        {
        }

        protected override void InitializeLibraryChangeDetector()
        {
            switch (_mediaSource)
            {
                case MediaSource.DeviceMusic:
                    // The ?? keeps a detector that is already set, so a repeated call does not
                    // replace it.
                    _libraryChangeDetector = _libraryChangeDetector ?? new MusicLibraryChangeDetector();
                    break;

                case MediaSource.DevicePictures:
                    _libraryChangeDetector =
                        _libraryChangeDetector ?? new DeviceVisualMediaLibraryChangeDetector<DevicePicture>();
                    break;

                case MediaSource.DeviceVideos:
                    _libraryChangeDetector =
                        _libraryChangeDetector ?? new DeviceVisualMediaLibraryChangeDetector<DeviceVideo>();
                    break;

                case MediaSource.DeviceDocs:
                    _libraryChangeDetector =
                        _libraryChangeDetector ?? new DeviceVisualMediaLibraryChangeDetector<DeviceDocument>();
                    break;
            }
        }

        /// <summary>
        /// The watcher parameter is not used; the data source receives the _libraryWatcher field
        /// instead, and the modifier is ignored.
        /// </summary>
        protected override DataSource ConstructDataSource(ILibraryChangeDetector changeDetector,
            ILibraryModifier modifier, IDataSourceLoader loader, IDataSourceChangeWatcher watcher)
        {
            switch (_mediaSource)
            {
                case MediaSource.DeviceMusic:
                    return new DeviceMusicDataSource(_mediaSource, loader, _device,
                                                     _libraryWatcher, changeDetector);

                case MediaSource.DevicePictures:
                    return new DevicePictureDataSource(_mediaSource, loader, _device, 
                                                     _libraryWatcher, changeDetector);

                case MediaSource.DeviceVideos:
                    return new DeviceVideoDataSource(_mediaSource, loader, _device,
                                                     _libraryWatcher, changeDetector);

                case MediaSource.DeviceDocs:
                    return new DeviceDocsDataSource(_mediaSource, loader, _device,
                                                    _libraryWatcher, changeDetector);

                default:
                    // The message ends with the enum value's name.
                    throw new System.NotSupportedException("Media Source not supported for Device Data Sources: " +
                                                           _mediaSource);
            }
        }
    }
}
