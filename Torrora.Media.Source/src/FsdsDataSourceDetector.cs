/*
 * Detector for filesystem media libraries. The constructor marks the source as supported outright,
 * with version "1" and three supported item types. The hooks create the Fsds loader, watcher,
 * modifier and change detector, and `ConstructDataSource` wraps them in a `FilesystemDataSource`
 * together with the media source and event aggregator. One loader instance serves both library
 * info and data source creation, because it is built only when absent. On disposal the folder
 * library session is disposed here and the loader reference is dropped before the base class runs.
 */
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Source.Filesystem;

namespace Torrora.Media.Source
{
    internal class FsdsDataSourceDetector :
        DataSourceDetector
    {
        private MediaSource _mediaSource;
        private IFolderLibrarySession _folderLibrarySession;

        internal FsdsDataSourceDetector(MediaSource mediaSource,
            IFolderLibrarySession folderLibrarySession,
            IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _version = new VersionInfo("1");
            // Set unconditionally, so the base methods always proceed until a hook throws
            // `DataSourceUnavailableException`.
            _status = DataSourceStatus.VersionSupported;
            // Items of these three interface types are the ones this source declares it can
            // handle.
            _supportedTypes = new SupportedTypes(new[]
                                                {
                                                    typeof (IFsdsFileItem),
                                                    typeof (IFsdsList),
                                                    typeof (ILibraryFolder)
                                                });
            _mediaSource = mediaSource;
            _folderLibrarySession = folderLibrarySession;
        }

        // The node-based sync engine (Torrora.Media.Sync) hands in the library the data source is to load.
        private readonly IFsdsLibrary _library;

        /// <summary>
        /// Chains to the first constructor and then stores the library. With the first constructor
        /// `_library` stays null, and the loader falls back to choosing a picture or video library
        /// by media source.
        /// </summary>
        internal FsdsDataSourceDetector(MediaSource mediaSource, IFolderLibrarySession folderLibrarySession,
            IEventAggregator eventAggregator, IFsdsLibrary library)
            : this(mediaSource, folderLibrarySession, eventAggregator)
        {
            _library = library;
        }

        #region Overrides of DataSourceDetector

        public override int VersionAsInteger
        {
            get { return _version.MajorVersion; }
        }

        public IFolderLibrarySession FolderLibrarySession
        {
            get { return _folderLibrarySession; }
        }

        protected override void InitializeSourceLibraryInfo()
        {
            // Builds the loader if needed; `CreateDataSource` later reuses this same instance
            // because `InitializeLibraryLoader` only builds when the field is null.
            InitializeLibraryLoader();
            // `FsdsDataSourceLoader.GetLibraryInfo` returns a new empty `LibraryInfo`.
            _libraryInfo = _libraryLoader.GetLibraryInfo();
        }

        protected override void InitializeLibraryLoader()
        {
            if (_libraryLoader == null)
            {
                _libraryLoader = new FsdsDataSourceLoader(_folderLibrarySession, _library);
            }
        }

        protected override void InitializeLibraryWatcher()
        {
            // Unlike the loader, a new watcher is created on every call, with no check for an
            // existing one.
            _libraryWatcher = new FsdsDataSourceWatcher(_mediaSource);
        }

        protected override void InitializeLibraryModifier()
        {
            _libraryModifier = new FsdsLibraryModifier();
        }

        protected override void InitializeLibraryChangeDetector()
        {
            _libraryChangeDetector = new FsdsLibraryChangeDetector();
        }

        /// <summary>
        /// Does nothing if no watcher was ever created. Otherwise it disposes the current watcher
        /// and stores a fresh one with an empty watcher dictionary; references handed out earlier
        /// through `ConstructDataSource` are not changed.
        /// </summary>
        public void ResetLibraryWatcher()
        {
            if (_libraryWatcher != null)
            {
                _libraryWatcher.Dispose();
                InitializeLibraryWatcher();
            }
        }

        protected override DataSource ConstructDataSource(
            ILibraryChangeDetector changeDetector,
            ILibraryModifier modifier,
            IDataSourceLoader loader,
            IDataSourceChangeWatcher watcher)
        {
            return new FilesystemDataSource(changeDetector,
                modifier,
                loader,
                watcher,
                _mediaSource,
                _eventAggregator);
        }

        public virtual void ProcessFileItemsChangeEvent(object sender, System.EventArgs args)
        {
        }

        #endregion

        #region Disposable Pattern

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _folderLibrarySession.Dispose();
                _folderLibrarySession = null;
                // Clearing the field before `base.Dispose` means the base class finds no loader to
                // dispose.
                _libraryLoader = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
