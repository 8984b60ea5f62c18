/*
 * Tells whether a file path is already known to the library of the node's data source for one
 * media source. The path is turned into two location keys, one for the Hdd volume type and one for
 * Cdd, and a match on either counts as present.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncEngine;

namespace Torrora.Media.Sync.SyncNodes
{
    public class LibraryFileIdentityDetector : IFileIdentityDetector
    {
        private readonly NodeBase _node;
        private readonly MediaSource _mediaSource;
        
        /// <summary>
        /// The node supplies the data source on each call, so the library is looked up afresh every
        /// time rather than held here.
        /// </summary>
        public LibraryFileIdentityDetector(NodeBase node, MediaSource mediaSource)
        {
            _node = node;
            _mediaSource = mediaSource;
        }

        #region Implementation of IFileIdentityDetector

        public MediaSource MediaSource
        {
            get
            {
                return _mediaSource;
            }
        }

        public bool Exists(IFilePath desiredPath)
        {
            IMediaItem mediaItem;

            IDataSource dataSource = _node.GetDataSource<IDataSource>(MediaSource);

            // Both keys come from the same path string; only the volume type differs.
            string hddPath = DriveMapping.AssignLocationKey(desiredPath.ToString(), UnifiedVolumeType.Hdd);
            string cddPath = DriveMapping.AssignLocationKey(desiredPath.ToString(), UnifiedVolumeType.Cdd);

            // False when the data source or its library is null; the Cdd lookup runs only when the
            // Hdd lookup misses, and the found item is discarded.
            return dataSource != null && dataSource.Library != null &&
                   (dataSource.Library.TryGetMediaItemByPath(new FilePath(hddPath), out mediaItem) ||
                    dataSource.Library.TryGetMediaItemByPath(new FilePath(cddPath), out mediaItem));
        }

        /// <summary>As the file-exists detector does: the desired path is taken when the library already holds it.</summary>
        public bool AreTheSame(IFilePath actualPath, IFilePath desiredPath)
        {
            // actualPath is not read, so the answer depends on desiredPath alone.
            return Exists(desiredPath);
        }

        #endregion
    }
}
