/*
 * Treats two files as the same music track when both sizes can be read from the file system and
 * are equal. Content is not compared, so two different files of equal size also match.
 */
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities.Registration;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Filesystem;

namespace Torrora.Media.Device
{
    public class MusicTrackFileIdentityDetector : IFileIdentityDetector
    {
        public bool AreTheSame(IFilePath actualPath, IFilePath desiredPath)
        {
            long actualSize;
            long desiredSize;
            // The desired file's size is read first, and the result is false if either size can't
            // be read. Both reads refresh the cached size.
            return desiredPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.GetFromFileSystemAndUpdateCachedValue, out desiredSize) && actualPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.GetFromFileSystemAndUpdateCachedValue, out actualSize) && actualSize == desiredSize;
        }
    }
}
