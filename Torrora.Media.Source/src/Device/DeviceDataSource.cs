using System;
using System.Threading;

using Microsoft.Practices.Prism.Logging;

using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.DeviceAutoSync;
using Torrora.Media.Library;
using Torrora.Media.Source.DesktopThumbnailDb;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// Base class for device-specific data sources
    /// </summary>
    public abstract class DeviceDataSource : DataSource
    {
        #region Member Variables

        /// <summary>
        /// Specific data source
        /// </summary>
        private readonly MediaSource _mediaSource;

        /// <summary>
        /// Device
        /// </summary>
        private readonly IGallaViaInfo _device;

        /// <summary>
        /// Library updater for performing quick incremental updates
        /// </summary>
        protected IDeviceLibraryUpdater _libraryUpdater;

        /// <summary>
        /// Loads the thumbnails for the items in the library
        /// </summary>
        private readonly IThumbnailLoaderClient _thumbnailLoaderClient;

        /// <summary>
        /// Token source for canceling loading the original data source
        /// </summary>
        private readonly CancellationTokenSource _loadOriginalTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The library loader
        /// </summary>
        protected readonly IDeviceDataSourceLoader _libraryLoader;

        #endregion

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="mediaSource">The specific data source</param>
        /// <param name="libraryLoader">The underlying library loader</param>
        /// <param name="device">GallaVia device tied to the data source</param>
        /// <param name="libraryWatcher">Update watcher for the device data source</param>
        /// <param name="changeDetector">Detects the changes between library versions</param>
        protected DeviceDataSource(
            MediaSource mediaSource, 
            IDataSourceLoader libraryLoader,
            IGallaViaInfo device,  
            IDataSourceChangeWatcher libraryWatcher,
            ILibraryChangeDetector changeDetector)
        {
            _mediaSource = mediaSource;
            _libraryWatcher = libraryWatcher;
            _libraryLoader = (IDeviceDataSourceLoader)libraryLoader;
            _device = device;
            _thumbnailLoaderClient = new ThumbnailLoaderClient();
            _libraryChangeDetector = changeDetector;
            SubscribeToEvents();
        }

        /// <summary>
        /// Creates the updater for device library changes
        /// </summary>
        protected abstract IDeviceLibraryUpdater CreateLibraryUpdater();

        #region DataSource overrides and properties

        /// <summary>
        /// The data source for which this instance is created
        /// </summary>
        public override MediaSource MediaSource
        {
            get { return _mediaSource; }
        }

        /// <summary>
        /// The Watcher instance monitoring changes
        /// </summary>
        public override IDataSourceChangeWatcher Watcher
        {
            get { return null; }
        }

        /// <summary>
        /// Access to the thumbnails of the data source
        /// </summary>
        public IThumbnailAccess ThumbnailAccess
        {
            get { return _thumbnailLoaderClient; }
        }

        /// <summary>
        /// Start loading thumbnails
        /// </summary>
        public void StartLoadingThumbnails()
        {
            _libraryLoader.StartLoadingThumbnails();
        }

        /// <summary>
        /// Stop loading thumbnails
        /// </summary>
        public void StopLoadingThumbnails()
        {
            _libraryLoader.StopLoadingThumbnails();
        }

        /// <summary>
        /// The device
        /// </summary>
        protected IGallaViaInfo Device
        {
            get { return _device; }
        }


        /// <summary>
        /// Called when the device reconnects and might have different data
        /// </summary>
        protected override void OnLibraryChanged(object sender, EventArgs args)
        {
            // Reloads and incremental updates are serialized on one lock, so a reconnect reload
            // cannot interleave with another update.
            lock (_synchronizeUpdates)
            {
                // Dispose may run while a reload waits for the lock; checking here avoids touching
                // a torn-down loader.
                if (IsDisposed)
                {
                    return;
                }

                LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateStarted));

                // The old library is kept so the change inspection can compare it with the
                // reloaded one.
                IMediaLibrary oldDeviceLibrary = _library;
                IMediaLibrary newDeviceLibrary;
                try
                {
                    bool wasDataSourceLoaded = _libraryLoader.LoadLibraryAndWait(_loadOriginalTokenSource.Token,
                                                                                 out newDeviceLibrary);
                    // A load that did not finish, for example after a failure, leaves the old
                    // library and updater in place. UpdateComplete is still sent, unless the
                    // source is being disposed.
                    if (!wasDataSourceLoaded)
                    {
                        if (!IsDisposeRequested)
                        {
                            LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateComplete));
                        }
                        return;
                    }
                    
                    _library = newDeviceLibrary;

                    // The updater is rebuilt only for a non-null library, so force add, update and
                    // remove keep aiming at the library that is current.
                    if (_library != null)
                    {
                        SetLibraryUpdater();
                    }
                }
                catch (DataSourceException)
                {
                    // A failed reload is swallowed, but UpdateComplete is still sent so listeners
                    // leave the update-started state.
                    LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateComplete));
                    return;
                }

                InspectAndNotify(oldDeviceLibrary, newDeviceLibrary);

                // Inspection may take long enough for the source to be disposed, so the completion
                // status is suppressed in that case.
                if (IsDisposed)
                {
                    return;
                }

                LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateComplete));
            }
        }

        /// <summary>
        /// Initialize must run first: it creates the library and the thumbnail resource that
        /// LoadLibrary fills.
        /// </summary>
        protected override void LoadOriginalDataSource()
        {
            _library = _libraryLoader.Initialize(_thumbnailLoaderClient);
            _libraryLoader.LoadLibrary(_library, _loadOriginalTokenSource.Token);
            SetLibraryUpdater();
        }

        /// <summary>
        /// Sets the library updater
        /// </summary>
        private void SetLibraryUpdater()
        {
            // The handler is detached from the old updater before it is replaced, so an updater
            // that is no longer used cannot still raise structure changes.
            if (_libraryUpdater != null)
            {
                _libraryUpdater.LibraryUpdated -= OnLibraryUpdated;
            }

            _libraryUpdater = CreateLibraryUpdater();
            if (_libraryUpdater != null)
            {
                _libraryUpdater.LibraryUpdated += OnLibraryUpdated;
            }
        }


        #region Add/update/remove actions

        /// <summary>
        /// Adds a media item to the library.
        /// </summary>
        /// <param name="mediaItem">The media item to add.</param>
        /// <param name="destinationPath">The destination path of the item.</param>
        public void ForceAddToLibrary(IMediaItem mediaItem, IFullPath destinationPath)
        {
            // Calls made before a library has loaded, or with a null item, are ignored without
            // notice.
            if (_libraryUpdater == null || mediaItem == null)
            {
                return;
            }

            _libraryUpdater.ForceAddItem(mediaItem, destinationPath);
        }

        /// <summary>
        /// Updates an item in the library
        /// </summary>
        /// <param name="oldDeviceMediaItem">The current version on the device</param>
        /// <param name="desktopMediaItem">The new version on the PC</param>
        /// <param name="destinationPath">The destination path of the item.</param>
        public void ForceUpdateLibrary(IMediaItem oldDeviceMediaItem, IMediaItem desktopMediaItem, IFullPath destinationPath)
        {
            if (_libraryUpdater == null)
            {
                return;
            }

            _libraryUpdater.ForceUpdateItem(oldDeviceMediaItem, desktopMediaItem, destinationPath);
        }

        /// <summary>
        /// Removes a media item from the library.
        /// </summary>
        /// <param name="mediaItem">The media item to remove.</param>
        internal void ForceRemoveFromLibrary(IDeviceMediaItem mediaItem)
        {
            if (_libraryUpdater == null || mediaItem == null)
            {
                return;
            }

            _libraryUpdater.ForceRemoveItem(mediaItem);
        }
        #endregion

        private void OnLibraryUpdated(object sender, LibraryStructureChangeEventArgs args)
        {
            RaiseLibraryStructureChanged(args);
        }

        #region Setup and Tear down

        /// <summary>
        /// Subscribe to events
        /// </summary>
        private void SubscribeToEvents()
        {
            // Set up from the constructor, so the loader and watcher can raise events before any
            // load starts; Dispose removes these same three handlers.
            _libraryWatcher.DataSourceChanged += OnLibraryChanged;
            _libraryLoader.LibraryLoadProgressUpdate += LibraryLoadStatusUpdate;
            _libraryLoader.LibraryStructureChanged += OnLibraryUpdated;
        }


        /// <summary>
        /// Unsubscribe from events
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _libraryWatcher.DataSourceChanged -= OnLibraryChanged;
            _libraryLoader.LibraryLoadProgressUpdate -= LibraryLoadStatusUpdate;
            _libraryLoader.LibraryStructureChanged -= OnLibraryUpdated;
        }

        protected virtual DateTime GetDateAdded(IDiscreteMediaItem item)
        {
            return ((DeviceMediaItem)item).DateCreated;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="isDisposing">Disposing</param>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Handlers are removed before the loader is disposed, so no late event reaches a
                // source being torn down.
                UnsubscribeFromEvents();
                _loadOriginalTokenSource.Cancel();
                _loadOriginalTokenSource.Dispose();
                _libraryLoader.Dispose();
                _thumbnailLoaderClient.Dispose();
            }
            base.Dispose(isDisposing);
        }

        #endregion

        #endregion
    }
}
