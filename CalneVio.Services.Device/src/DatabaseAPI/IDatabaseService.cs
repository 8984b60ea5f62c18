namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// Event handler delegate for summary events.
    /// </summary>
    /// <param name="summary">an item summarizing the database record</param>
    /// <returns>true to continue enumeration, false to end the enumeration process</returns>
    public delegate bool HandleSummaryDelegate(IDatabaseSummary summary);

    /// <summary>
    /// Event handler delegate for record events.
    /// </summary>
    /// <param name="record">an item representing a database record</param>
    /// <param name="error">an error code representing any potential errors that occurred</param>
    /// <returns>true to continue enumeration, false to end the enumeration process</returns>
    public delegate bool HandleRecordDelegate(IDatabaseRecord record, DatabaseError error);

    /// <summary>
    /// The interface for the DatabaseService.
    /// </summary>
    public interface IDatabaseService
    {
        /// <summary>
        /// Gets a list of databases on the device managed by the GallaVia core.
        /// </summary>
        IDatabaseInformationList DatabaseInformation { get; }

        /// <summary>
        /// Gets a list of multi-source databases on the device if available.
        /// </summary>
        IDatabaseInformationList MultiSourceDatabaseInformation { get; }

        /// <summary>
        /// Connects to the GallaVia device.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects from the GallaVia device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Gets the DB Protocol minor version.
        /// </summary>
        short ProtocolVersionMinor { get; }

        /// <summary>
        /// Gets the DB Protocol major version.
        /// </summary>
        short ProtocolVersionMajor { get; }
        
        /// <summary>
        /// Query content protection.
        /// </summary>
        /// <param name="handle">the database handle</param>
        void ContentProtectionQuery(DatabaseHandle handle);

        /// <summary>
        /// Summarizes the database.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <param name="callback">the summary callback</param>
        void SummarizeDatabase(DatabaseHandle handle, HandleSummaryDelegate callback);

        /// <summary>
        /// Summarizes the database.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <param name="data">the summary data</param>
        /// <param name="callback">the summary callback</param>
        void SummarizeDatabaseEx(DatabaseHandle handle, byte[] data, HandleSummaryDelegate callback);

        /// <summary>
        /// Sets the summary state.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <param name="summary">the summary</param>
        void SetSummaryState(DatabaseHandle handle, IDatabaseSummary summary);

        /// <summary>
        /// Cleans the database.
        /// </summary>
        /// <param name="handle">the database handle</param>
        void CleanDatabase(DatabaseHandle handle);

        /// <summary>
        /// Clears the database dirty flags.
        /// </summary>
        /// <param name="handle">the database handle</param>
        void ClearDatabaseDirtyFlags(DatabaseHandle handle);

        /// <summary>
        /// Gets the number of database records.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <returns>the number of records within the database</returns>
        uint GetNumberOfDatabaseRecords(DatabaseHandle handle);

        /// <summary>
        /// Gets the records.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <param name="callback">the records callback</param>
        void GetDatabaseRecords(DatabaseHandle handle, HandleRecordDelegate callback);

        /// <summary>
        /// Adds the database record.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <param name="record">the record</param>
        void AddDatabaseRecord(DatabaseHandle handle, IDatabaseRecord record);

        /// <summary>
        /// Adds the database record, and modifies the UID.
        /// </summary>
        /// <param name="handle">the database handle</param>
        /// <param name="record">the record</param>
        /// <param name="uid">the UID to add to the database</param>
        void AddDatabaseRecordEx(DatabaseHandle handle, IDatabaseRecord record, ref UniqueId uid);

        /// <summary>
        /// Gets the database record.
        /// </summary>
        /// <param name="handleDatabase">the database handle</param>
        /// <param name="handleRecord">the record handle</param>
        /// <returns>the database record</returns>
        IDatabaseRecord GetDatabaseRecord(DatabaseHandle handleDatabase, RecordHandle handleRecord);

        /// <summary>
        /// Updates the database record.
        /// </summary>
        /// <param name="handleDatabase">the database handle</param>
        /// <param name="record">the record</param>
        void UpdateDatabaseRecord(DatabaseHandle handleDatabase, IDatabaseRecord record);

        /// <summary>
        /// Deletes the database record.
        /// </summary>
        /// <param name="handleDatabase">the database handle</param>
        /// <param name="handleRecord">the record handle</param>
        void DeleteDatabaseRecord(DatabaseHandle handleDatabase, RecordHandle handleRecord);

        /// <summary>
        /// Start the database operation.
        /// </summary>
        void StartDatabaseOperation();

        /// <summary>
        /// Stop the database operation.
        /// </summary>
        void StopDatabaseOperation();

        /// <summary>
        /// Resolves the host and device database encodings to a mutually compatible coding format.
        /// </summary>
        /// <param name="host">the host encodings available</param>
        /// <returns>the payload/response database encoding</returns>
        IDatabaseEncoding HostDeviceListEncodings(IDatabaseEncoding host);

        /// <summary>
        /// Enables secure data.
        /// </summary>
        /// <param name="writeAccess">whether to enable write access</param>
        void EnableSecureData(bool writeAccess);
    }

    /// <summary>
    /// DatabaseError enumeration.
    /// </summary>
    public enum DatabaseError
    {
        /// <summary>
        /// DbErrOk is the only success value, and it is zero, so default(DatabaseError) reads as
        /// success. A record callback should check for this exact value and not treat any nonzero
        /// code as partial success.
        /// </summary>
        DbErrOk = 0,
        /// <summary>
        /// The members after DbErrOk are numbered implicitly from one in declaration order.
        /// Inserting or reordering members renumbers every later code, which breaks any caller or
        /// interop layer that maps these errors by integer.
        /// </summary>
        DbErrProtocolError,
        DbErrInvalidDeviceData,
        DbErrInvalidRecord,
        DbErrInvalidDatabase,
        DbErrDeviceError,
        /// <summary>
        /// This value is distinct from DbErrDeviceError, so a callback can tell a condition worth
        /// retrying apart from a hard device failure.
        /// </summary>
        DbErrDeviceRetry,
        DbErrDeviceCmdNotSupported,
        DbErrConnectionError,
        /// <summary>
        /// A HandleRecordDelegate that returns false ends the enumeration. This code is the
        /// separate value for a cancelled operation, and it sits apart from the error codes.
        /// </summary>
        DbErrOperationCancelled,
        DbErrDatabaseNotFound,
        DbErrUnsupportedEncoding,
        DbErrCleanFailed,
        DbErrOutOfMemory,
        DbErrDiskFull,
        DbErrEncryptionPasswordRequired,
        DbErrEncryptionOperationFailed,
        DbErrOSUpdateRequired,
        DbErrFileOpenFailed,
        /// <summary>
        /// DbErrGeneral is last, so values appended later go after it; placing new values before it
        /// would shift its number.
        /// </summary>
        DbErrGeneral,
        // Names the callers use.
        EndOfRecords,
        Ok = DbErrOk,
        NoError = DbErrOk,
        NotAvailable = DbErrDeviceCmdNotSupported,
        DatabaseInvalidIndex = EndOfRecords
    };
}
