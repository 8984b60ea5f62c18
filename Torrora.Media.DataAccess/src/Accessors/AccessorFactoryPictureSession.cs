/*
 * Returns the picture session data access after asking LibraryIdVersionManager to upgrade from the
 * V602-named session file to the current file name.
 */
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryPictureSession
    {
        private readonly AccessorFilePaths _accessorFilePaths;

        public AccessorFactoryPictureSession(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        public PictureSessionDataAccess GetPictureSessionDataAccess()
        {
            LibraryIdVersionManager manager = new LibraryIdVersionManager();
            // The upgrade runs before the store is opened, so the store at the current path is
            // opened only after any move from the older path.
            manager.UpgradeFilePath(_accessorFilePaths.PictureSessionFilePathV602, _accessorFilePaths.PictureSessionFilePath);

            DataAccessApi<MediaSessionInfo> storage = DataAccessFactory.GetDataAccess<MediaSessionInfo>(InfoType.PictureSession, _accessorFilePaths.PictureSessionFilePath.ToString());
            return new PictureSessionDataAccess(storage);
        }
    }
}
