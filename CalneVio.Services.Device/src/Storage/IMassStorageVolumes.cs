using System.Collections.Generic;

namespace CalneVio.Services.Device.Storage
{
    /// <summary>
    /// A collection of volumes representing the mass storage volumes on the device.
    /// </summary>
    public interface IMassStorageVolumes : IEnumerable<IMassStorageVolume>
    {
        /// <summary>
        /// Gets the number of volumes in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a specific volume with a specific type.
        /// </summary>
        /// <param name="type">the volume type</param>
        /// <returns>the volume, or null if it doesn't exist</returns>
        IMassStorageVolume GetVolume(MassStorageVolumeType type);

        /// <summary>
        /// Determines whether the the device has a particular mass storage volume.
        /// </summary>
        /// <param name="type">the volume type</param>
        /// <returns>true if the device has the volume, false otherwise</returns>
        bool HasVolume(MassStorageVolumeType type);
    }
}
