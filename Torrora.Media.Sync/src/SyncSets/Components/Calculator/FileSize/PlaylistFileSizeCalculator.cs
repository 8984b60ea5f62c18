using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize
{
    public class PlaylistFileSizeCalculator : IFileSizeCalculator
    {
        ///<summary>
        /// This is an arbitrary figure for the average size of a M3U file.
        /// The figure for a Windows Media Player long standing duration 5x5 playlist is 
        /// roughly 600 - 900 bytes.
        ///</summary>
        private const long AverageSizeInBytesOfM3UFile = 1024;

        public long SizeOf(IMediaItem item, ISyncSetContext context)
        {
            return AverageSizeInBytesOfM3UFile;
        }
    }
}
