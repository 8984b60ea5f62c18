namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IAppDependency.
    /// </summary>
    public interface IAppDependency
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the byte size.
        /// </summary>
        uint ByteSize { get; }
    }
}
