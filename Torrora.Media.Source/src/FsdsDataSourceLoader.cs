/*
 * Loads the media library behind a folder library session. When it was given a
 * `Torrora.Media.FileSystem.FsdsLibrary`, it initializes that library with a thumbnail client and
 * loads it in place. Otherwise it picks a picture or video library by the session's media source.
 * `ThumbnailAccess` stays null until a load takes the library path, and `GetLibraryInfo` returns a
 * new empty `LibraryInfo`.
 */
using System;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.Source.Filesystem;
using Torrora.Media.Source.Pictures;
using Torrora.Media.Source.Videos;

namespace Torrora.Media.Source
{
    public class FsdsDataSourceLoader :
        DisposableBase,
        IDataSourceLoader
    {
        private IFolderLibrarySession _folderLibrarySession;

        public FsdsDataSourceLoader(IFolderLibrarySession folderLibrarySession)
        {
            _folderLibrarySession = folderLibrarySession;
        }

        // A library the node-based sync engine (Torrora.Media.Sync) builds with the desktop thumbnail services: such a library
        // (Torrora.Media's FsdsLibrary) is initialized with this loader's thumbnail client and loaded from its session.
        private readonly IFsdsLibrary _library;
        /// <summary>
        /// Created by the first `LoadLibrary` call that takes the library path, then reused by
        /// later calls through the `??`.
        /// </summary>
        private ThumbnailLoaderClient _thumbnailLoaderClient;

        public FsdsDataSourceLoader(IFolderLibrarySession folderLibrarySession, IFsdsLibrary library)
            : this(folderLibrarySession)
        {
            _library = library;
        }

        /// <summary>
        /// Null until `LoadLibrary` has run with an `FsdsLibrary`.
        /// </summary>
        public IThumbnailAccess ThumbnailAccess
        {
            get { return _thumbnailLoaderClient; }
        }

        #region Implementation of IDataSourceLoader

        public IFilePath DataSourceLocation
        {
            // Always null for this loader.
            get { return null; }
        }

        public IMediaItemProvider LoadLibrary(ICancelable task)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                "Loading datasource for " + _folderLibrarySession.MediaSource);
            // The `as` cast yields null both when no library was given and when it is another
            // `IFsdsLibrary` type; both cases fall through to the media-source checks.
            var engineLibrary = _library as Torrora.Media.FileSystem.FsdsLibrary;
            if (engineLibrary != null)
            {
                _thumbnailLoaderClient = _thumbnailLoaderClient ?? new ThumbnailLoaderClient();
                // Uses `CancellationToken.None`, and the `task` argument is not consulted on this
                // path.
                engineLibrary.Initialize(System.Threading.CancellationToken.None, _thumbnailLoaderClient);
                engineLibrary.LoadLibrary();
                return engineLibrary;
            }
            // Picture and `CameraImage` share one loader. `Video` and `CameraVideo` differ only in
            // the boolean passed to `VideoLibrary.GetLibrary`.
            if (_folderLibrarySession.MediaSource == MediaSource.Picture ||
                _folderLibrarySession.MediaSource == MediaSource.CameraImage)
                return PictureLibrary.GetLibrary(_folderLibrarySession, task);
            if (_folderLibrarySession.MediaSource == MediaSource.Video)
                return VideoLibrary.GetLibrary(_folderLibrarySession, task, true);
            if (_folderLibrarySession.MediaSource == MediaSource.CameraVideo)
                return VideoLibrary.GetLibrary(_folderLibrarySession, task, false);
            // Any other media source ends here; the message carries the source value.
            throw new InvalidOperationException("Cannot load library for " + _folderLibrarySession.MediaSource);
        }

        public LibraryInfo GetLibraryInfo()
        {
            var libraryInfo = new LibraryInfo();

            return libraryInfo;
        }

        #region Event LibraryLoadProgressUpdate
        public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;
        #endregion
        
        #endregion
    }
}
