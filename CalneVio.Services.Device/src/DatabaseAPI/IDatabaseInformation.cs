namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The IDatabaseInformation Interface Definition.
    /// </summary>
    public interface IDatabaseInformation : IDatabaseFieldContainer
    {
        /// <summary>
        /// Gets the database name.
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// Gets the database handle.
        /// </summary>
        DatabaseHandle Handle { get; }

        /// <summary>
        /// Gets the database version.
        /// </summary>
        DatabaseVersion Version { get; }

        /// <summary>
        /// Gets the database size, in bytes.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Gets the number of records in the database.
        /// </summary>
        int NumberOfRecords { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the database is read-only.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Gets a value indicating whether the database is flagged as the default database.
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Sets the database flags.
        /// </summary>
        /// <value>The flag value.</value>
        ushort Flags { set; }

        /// <summary>
        /// Gets the GallaVia Device service name.
        /// </summary>
        string ServiceName { get; }
        
        /// <summary>
        /// Gets the GallaVia Device service MCID.
        /// </summary>
        string ServiceMCID { get; }
    }
}
