/*
 * Returns the video session data access. LibraryIdVersionManager is first asked to upgrade from
 * the V602-named session file to the current name, and only then is the store opened at the
 * current path.
 */
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    public class AccessorFactoryVideoSession
    {
        private readonly AccessorFilePaths _accessorFilePaths;

        public AccessorFactoryVideoSession(AccessorFilePaths accessorFilePaths)
        {
            _accessorFilePaths = accessorFilePaths;
        }

        public VideoSessionDataAccess GetVideoSessionDataAccess()
        {
            LibraryIdVersionManager manager = new LibraryIdVersionManager();
            // The upgrade must come before opening the store so that the current path reflects any
            // move from the older file.
            manager.UpgradeFilePath(_accessorFilePaths.VideoSessionFilePathV602, _accessorFilePaths.VideoSessionFilePath);

            DataAccessApi<MediaSessionInfo> storage = DataAccessFactory.GetDataAccess<MediaSessionInfo>(InfoType.VideoSession, _accessorFilePaths.VideoSessionFilePath.ToString());
            return new VideoSessionDataAccess(storage);
        }
    }
}
