using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;

namespace Torrora.Media.Sync.SyncSets.Components.Calculator
{
    /// <summary>
    /// Encapsulates the algorithm that calculates the on disk follow taking into account 
    /// other factors. Estimates the size of the media item so it appears as though it will consume 
    /// more disk space.
    /// </summary>
    public sealed class SizeOnDiskCalculator : ISizeOnDiskCalculator
    {
        private readonly ISyncSetContext _context;

        /// <summary>
        /// Instantiates a new instance of the <see cref="SizeOnDiskCalculator"/> class with the 
        /// specified syncset context.
        /// </summary>
        /// <param name="context">A sync set context.</param>
        public SizeOnDiskCalculator(ISyncSetContext context)
        {
            Validate.ParamNotNull(context, "context");
            Validate.AssertNotNull(context.AssignedPaths);
            Validate.AssertNotNull(context.FileSizeCalculator);
            _context = context;
        }

        /// <summary>
        /// Calculates the estimated on disk size of a given media item.
        /// </summary>
        /// <param name="item">A media item whose size is to be estimated.</param>
        /// <returns>The estimated size in bytes.</returns>
        public long SizeOf(IMediaItem item)
        {
            IFullPath assignedPath = _context.AssignedPaths.GetAssignedPathForMediaItem(item);
            // The cluster size is read from the destination volume, with a fresh reading if the
            // device is connected.
            int clusterSize = assignedPath.Volume.GetDriveSpace(DriveRefreshPolicy.WillNeedFreshIfConnected).BytesPerCluster;

            //  How much space is needed to sync
            long fileSize = _context.FileSizeCalculator.SizeOf(item, _context);
            long downScaledSize = RoundUpToNextCluster(fileSize, clusterSize);

            return downScaledSize;
        }

        private long RoundUpToNextCluster(long sizeInBytes, int clusterSize)
        {
            // This rounds up to a whole number of clusters. With clusters of 4096 bytes, 5000
            // gives 8192, 4096 stays 4096, and 0 gives 0.
            return clusterSize * ((sizeInBytes + clusterSize - 1) / clusterSize);
        }
    }
}
