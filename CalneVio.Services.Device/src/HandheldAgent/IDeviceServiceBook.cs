namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device servicebook info.
    /// </summary>
    public interface IDeviceServiceBook
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the uid.
        /// </summary>
        string Uid { get; }

        /// <summary>
        /// Gets the cid.
        /// </summary>
        string Cid { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// Gets the encryption type.
        /// </summary>
        uint? EncryptionType { get; }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        uint? UserId { get; }

        /// <summary>
        /// Gets the data source id.
        /// </summary>
        string DataSourceId { get; }

        /// <summary>
        /// Gets the service id.
        /// </summary>
        uint? ServiceId { get; }
    }
}
