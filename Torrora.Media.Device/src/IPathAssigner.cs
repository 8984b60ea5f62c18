using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Interface for components that assign paths on a device.
    /// </summary>
    public interface IPathAssigner
    {
        /// <summary>
        /// With avoidDiskChecks true, the path is chosen without checking the disk for existing
        /// files.
        /// </summary>
        IFullPath GetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath, bool avoidDiskChecks);
        void SetUsedPath(IMediaRef id, IFullPath existingPath);
        /// <summary>
        /// This returns what GetPathOnDevice would choose, presumably without recording the path as
        /// used.
        /// </summary>
        IFullPath PeekGetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath);
        IFullPath GetPathWithinRootFolder(IMediaItem item, IFullPath path);
    }
}
