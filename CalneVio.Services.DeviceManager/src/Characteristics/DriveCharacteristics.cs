using CalneVio.Services.Device.DeviceCharacteristics;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// A plain holder for drive sizes with no checks, so zero or negative values are stored as
    /// given.
    /// </summary>
    public class DriveCharacteristics : IDriveCharacteristics
    {
        #region IDriveCharacteristics Members
        /// <summary>
        /// Gets or sets the minimum reserved space.
        /// </summary>
        /// <value>
        /// The minimum reserved space.
        /// </value>
        public long MinimumReservedSpace { get; set; }

        /// <summary>
        /// Gets or sets the internal capacity.
        /// </summary>
        /// <value>
        /// The internal capacity.
        /// </value>
        public long InternalCapacity { get; set; }
        #endregion
    }
}
