using System.Diagnostics.CodeAnalysis;

using Torrora.Common.Utilities;

using Torrora.Media.Library;
using Torrora.Media.Source.DesktopThumbnailDb;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// Contains functionality to load thumbnails on a device data source.
    /// </summary>
    /// <remarks>
    /// Thumbnail resources are assigned to a specific caching framework.
    /// For example, <see cref="DeviceMusicLibraryThumbnailResource" /> references the Music album art
    /// caching framework, <see cref="AlbumArtThumbnailCacheLoader" />.  Because of this, these
    /// resources should be treated as non-interchangeable (for example: if the 
    /// music resource was being used to cache another type of media item)
    /// </remarks>
    public abstract class DeviceLibraryThumbnailResource<T> : DisposableBase, IDeviceThumbnailResource
        where T : IMediaItem
    {
        /// <summary>
        /// Each resource opens a single database session, owned here and closed in Dispose.
        /// </summary>
        private readonly IThumbnailDatabase _thumbnailDatabase;
        /// <summary>
        /// Thumbnail service for this data source
        /// </summary>
        protected readonly IThumbnailService _thumbnailService;

        /// <summary>
        /// The thumbnail database session that this resource is tied to 
        /// </summary>
        protected readonly IThumbnailDatabaseSession _thumbnailDatabaseSesssion;

        /// <summary>
        /// Loads the thumbnails asynchronously
        /// </summary>
        protected IThumbnailLoaderClient _thumbnailLoaderClient;

        /// <summary>
        /// Loads the thumbnails asynchronously
        /// </summary>
        protected ThumbnailCacheLoader<T> _thumbnailCacheLoaderLoader;

        /// <summary>
        /// Provides thumbnail and scaled thumbnail images
        /// </summary>
        protected DeviceThumbnailFetcher<T> _thumbnailFetcher;

        protected IMediaLibrary _mediaLibrary;

        /// <summary>
        /// Dispose holds this lock while it releases the fetcher, cache loader and session
        /// together.
        /// </summary>
        private readonly object _resetLock = new object();

        /// <summary>
        /// Default contructor
        /// </summary>
        protected DeviceLibraryThumbnailResource(IThumbnailLoaderClient thumbnailLoaderClient,
            IThumbnailDatabase thumbnailDatabase,
            IThumbnailService thumbnailService, IMediaLibrary mediaLibrary)
        {
            _thumbnailLoaderClient = thumbnailLoaderClient;
            _thumbnailDatabase = thumbnailDatabase;
            _thumbnailService = thumbnailService;
            _thumbnailLoaderClient = thumbnailLoaderClient;
            _thumbnailDatabaseSesssion = _thumbnailDatabase.GetSession();
            _mediaLibrary = mediaLibrary;
        }


        /// <summary>
        /// Retrieves cached thumbnails as they are needed for the UI
        /// </summary>
        public IDeviceThumbnailFetcher ThumbnailFetcher
        {
            get { return _thumbnailFetcher; }
        }

        /// <summary>
        /// Dispose the current object
        /// </summary>
        /// <param name="disposing">True if current class is disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_resetLock)
                {
                    // Subclasses must assign both the fetcher and the cache loader in their
                    // constructors; Dispose calls both with no null check.
                    _thumbnailFetcher.Dispose();
                    _thumbnailCacheLoaderLoader.Dispose();
                    _thumbnailDatabaseSesssion.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Uses both the device thumbnail service and the desktop service, so a synced file can get a
    /// thumbnail from the PC copy.
    /// </summary>
    public class DeviceVisualMediaLibraryThumbnailResource : DeviceLibraryThumbnailResource<IVisualMediaItem>
    {
        private readonly IThumbnailService _desktopThumbnailService;

        public DeviceVisualMediaLibraryThumbnailResource(IThumbnailLoaderClient thumbnailLoaderClient,
            IThumbnailDatabase deviceThumbnailDatabase,
            IThumbnailService deviceThumbnailService, IThumbnailService desktopThumbnailService, IMediaLibrary mediaLibrary)
            : base(thumbnailLoaderClient, deviceThumbnailDatabase, deviceThumbnailService, mediaLibrary)
        {
            _desktopThumbnailService = desktopThumbnailService;
            // The cache loader is built before the fetcher because the fetcher wraps it.
            _thumbnailCacheLoaderLoader = GetThumbnailCache();
            _thumbnailFetcher = new DeviceThumbnailFetcher<IVisualMediaItem>(_thumbnailCacheLoaderLoader);
        }

        private DeviceVisualThumbnailCacheLoader GetThumbnailCache()
        {
            return new DeviceVisualThumbnailCacheLoader(_thumbnailService, _thumbnailDatabaseSesssion, _thumbnailLoaderClient, _desktopThumbnailService, _mediaLibrary);
        }

    }

    /// <summary>
    /// Bound to the album art cache, so it is only for music albums and cannot stand in for other
    /// media.
    /// </summary>
    public class DeviceMusicLibraryThumbnailResource : DeviceLibraryThumbnailResource<Torrora.Media.Music.IMusicAlbum>
    {
        public DeviceMusicLibraryThumbnailResource(IThumbnailLoaderClient thumbnailLoaderClient,
            IThumbnailDatabase thumbnailDatabase,
            IThumbnailService thumbnailService, IMediaLibrary mediaLibrary)
            : base(thumbnailLoaderClient, thumbnailDatabase, thumbnailService, mediaLibrary)
        {
            _thumbnailCacheLoaderLoader = GetThumbnailCache();
            _thumbnailFetcher = new DeviceThumbnailFetcher<Torrora.Media.Music.IMusicAlbum>(_thumbnailCacheLoaderLoader);
        }

        private AlbumArtThumbnailCacheLoader GetThumbnailCache()
        {
            return new AlbumArtThumbnailCacheLoader(_thumbnailService, _thumbnailDatabaseSesssion, _thumbnailLoaderClient, _mediaLibrary);
        }
    }
}
