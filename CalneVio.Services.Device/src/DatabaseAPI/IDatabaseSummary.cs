namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The IDatabaseSummary Interface Definition. Summarizes a database record.
    /// </summary>
    public interface IDatabaseSummary
    {
        /// <summary>
        /// Gets or sets the record handle.
        /// </summary>
        RecordHandle Handle { get; set; }

        /// <summary>
        /// Gets or sets the record version.
        /// </summary>
        DatabaseVersion Version { get; set; }

        /// <summary>
        /// Gets or sets the record UID.
        /// </summary>
        UniqueId Uid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record is dirty.
        /// </summary>
        bool Dirty { get; set; }

        /// <summary>
        /// Gets or sets the record state.
        /// </summary>
        uint State { get; set; }
    }
}
