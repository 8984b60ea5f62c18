/*
 * Returns a music track's album art size in bytes, after asserting that the track copies album
 * art; any other item type throws InvalidOperationException.
 */
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize
{
    public class AlbumArtFileSizeCalculator : IFileSizeCalculator
    {
        public long SizeOf(IMediaItem item, ISyncSetContext context)
        {
            IMusicTrack track = item as IMusicTrack;
            if (track != null)
            {
                Validate.AssertIsTrue<System.InvalidOperationException>(track.CopyAlbumArt);

                return track.ArtSizeInBytes;
            }

            throw new System.InvalidOperationException("Invalid Media Type");
        }
    }
}
