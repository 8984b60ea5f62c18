namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The IDatabaseRecord Interface Definition.
    /// </summary>
    public interface IDatabaseRecord : IDatabaseFieldContainer
    {
        /// <summary>
        /// Gets or sets the record version.
        /// </summary>
        DatabaseVersion Version { get; set; }

        /// <summary>
        /// Gets or sets the record UID.
        /// </summary>
        UniqueId Uid { get; set; }

        /// <summary>
        /// Gets or sets the record handle.
        /// </summary>
        RecordHandle Handle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record is dirty.
        /// </summary>
        bool Dirty { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record has non-CP1252 characters.
        /// </summary>
        bool NonCP1252 { get; set; }
    }
}
