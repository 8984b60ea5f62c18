/*
 * Builds import-folder accessors, one for each media kind: music, pictures, videos and documents.
 * Each getter pairs an InfoType with its archive file path from the shared AccessorFilePaths. It
 * then asks DataAccessFactory for ImportFolderInfo storage at that path and wraps the storage in
 * an ImportFolderDataAccess. The factory holds nothing but the paths, so the getters can be called
 * in any order and any number of times.
 */
using Torrora.Media.DataAccess.Transport;

namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryImportFolders
    {
        #region Fields

        /// <summary>
        /// Supplies the archive file path for each kind; it is set once, in the constructor.
        /// </summary>
        private readonly AccessorFilePaths _accessorFilePaths;

        #endregion

        #region Constructors and Destructors

        public AccessorFactoryImportFolders(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns a new accessor on every call. That accessor disposes its storage when it is
        /// disposed, so the caller owns it and should dispose it.
        /// </summary>
        public ImportFolderDataAccess GetMusicImportFolderDataAccess()
        {
            var importFolderDataApi = DataAccessFactory.GetDataAccess<ImportFolderInfo>(InfoType.MusicImportFolders, _accessorFilePaths.ImportPathArchiveFilePathMusic.ToString());
            return new ImportFolderDataAccess(importFolderDataApi);
        }

        public ImportFolderDataAccess GetPictureImportFolderDataAccess()
        {
            var importFolderDataApi = DataAccessFactory.GetDataAccess<ImportFolderInfo>(InfoType.PictureImportFolders, _accessorFilePaths.ImportPathArchiveFilePathPictures.ToString());
            return new ImportFolderDataAccess(importFolderDataApi);
        }

        public ImportFolderDataAccess GetVideoImportFolderDataAccess()
        {
            var importFolderDataApi = DataAccessFactory.GetDataAccess<ImportFolderInfo>(InfoType.VideoImportFolders, _accessorFilePaths.ImportPathArchiveFilePathVideos.ToString());
            return new ImportFolderDataAccess(importFolderDataApi);
        }

        public ImportFolderDataAccess GetDocsImportFolderDataAccess()
        {
            var importFolderDataApi = DataAccessFactory.GetDataAccess<ImportFolderInfo>(InfoType.DocsImportFolders, _accessorFilePaths.ImportPathArchiveFilePathDocs.ToString());
            return new ImportFolderDataAccess(importFolderDataApi);
        }

        #endregion
    }
}
