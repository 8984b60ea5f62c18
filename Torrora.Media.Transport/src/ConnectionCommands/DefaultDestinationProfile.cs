using Torrora.Common.Filesystem;

namespace Torrora.Media.Transport.ConnectionCommands
{
    /// <summary>
    /// Default destination profile defines behaviors of copying files to its destination.
    /// </summary>
    public class DefaultDestinationProfile : IDestinationProfile
    {
        private readonly bool _isMultiVolume;

        public DefaultDestinationProfile()
        {
        }

        /// <summary>A destination of two volumes when isMultiVolume (the media sync engine: a device with an SD card).</summary>
        public DefaultDestinationProfile(bool isMultiVolume)
        {
            _isMultiVolume = isMultiVolume;
        }

        /// <inheritdoc />
        public bool IsUpdateLastModifiedTimeRequired(IFilePath filePath)
        {
            // Timestamps are not copied to tablet or device paths.
            return !IsTabletPath(filePath) && !IsDftpDevicePath(filePath);
        }

        /// <inheritdoc />
        public bool IsDotTemporaryFileNameRequired(IFilePath filePath)
        {
            // Only tablet paths get the leading dot on the temp file name.
            return IsTabletPath(filePath);
        }

        /// <summary>
        /// Verifies if the path given is Tablet or not.
        /// </summary>
        /// <param name="filePath">A filepath to check against.</param>
        /// <returns>True if the path is Tablet, false otherwise.</returns>
        public bool IsMultiVolume
        {
            // The default destination is one drive unless constructed as more.
            get { return _isMultiVolume; }
        }

        private bool IsTabletPath(IFilePath filePath)
        {
            return filePath.OriginalPath.StartsWith(PlaybookFileSystem.FileSystemPrefix, System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Verifies if the path given is DFTP or not.
        /// </summary>
        /// <param name="filePath">A filepath to check against.</param>
        /// <returns>True if the path is DFTP, false otherwise.</returns>
        private bool IsDftpDevicePath(IFilePath filePath)
        {
            return filePath.PathType == PathType.Device;
        }
    }
}
