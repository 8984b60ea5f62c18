/*
 * Treats two files as the same when both sizes can be read, using the AlwaysRefreshInfo policy,
 * and the sizes are equal; names and contents are not compared.
 */
using CalneVio.Services.FileSystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// null implementation, defaults to previous behavior
    /// </summary>
    public class ImportFileIdentityDetector : IFileIdentityDetector
    {
        public bool AreTheSame(Torrora.Common.Filesystem.IFilePath actualPath, Torrora.Common.Filesystem.IFilePath desiredPath)
        {
            long lhSize, rhSize;
            // The && chain stops early, so if the desired path's size cannot be read, the actual
            // path is never queried and the result is false.
            return (desiredPath.TryGetFileSizeInBytes(Torrora.Common.Filesystem.FileInfoRefreshPolicy.AlwaysRefreshInfo, out rhSize)
                    && actualPath.TryGetFileSizeInBytes(Torrora.Common.Filesystem.FileInfoRefreshPolicy.AlwaysRefreshInfo, out lhSize)
                    && lhSize == rhSize);
        }
    }
}
