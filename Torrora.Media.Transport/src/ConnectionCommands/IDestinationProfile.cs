using Torrora.Common.Filesystem;

namespace Torrora.Media.Transport.ConnectionCommands
{
    /// <summary>
    /// Per-destination rules controlling how files are written to a device.
    /// </summary>
    public interface IDestinationProfile
    {
        /// <summary>
        /// Determines whether or not to execute an operation to set the last modified time to a file on the device.
        /// There are certain situations where some devices will prevent access to their filesystem as long as we are
        /// setting the last modified time, so we need to be able to abort the operation.
        /// </summary>
        /// <param name="filePath">The filepath to evaluate.</param>
        /// <returns>True if we can set the last modified time, false otherwise.</returns>
        bool IsUpdateLastModifiedTimeRequired(IFilePath filePath);

        /// <summary>
        /// Determines whether or not to use the temporary .tmp filename.
        /// Certain situations will require us to operate on the actual filename.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>True if the .tmp filename will be used, false if the filepath will be operated on instead.</returns>
        bool IsDotTemporaryFileNameRequired(IFilePath filePath);

        /// <summary>
        /// Whether the destination spreads over more than one volume, so a copy must make sure its
        /// folders exist on the volume it lands on.
        /// </summary>
        bool IsMultiVolume { get; }
    }
}
