using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
    ///
    /// Migration status enum.
    ///
    public enum MigrationStatus
    {
        /// <summary>
        /// Default member; a status that was never set reads as Unknown.
        /// </summary>
        Unknown,
        Complete,       // Migration completed.
        NoData,         // No data to migrate.
        Skipped,        // Failed because isn't known on source device (old version?).
        Error, // Error occurred (device space or installation problem).
        // Names the callers use.
        DatabaseMigrationInvalid,
        Warning,
        DatabaseMigrationComplete = Complete,
        DatabaseMigrationNoData = NoData,
        DatabaseMigrationSkipped = Skipped,
        DatabaseMigrationError = Error
    }

    ///
    /// IMigrationResults provides a way to access IDatabaseMigrationResults and IMediaCardBackupRestoreResults.
    ///
    public interface IMigrationResults
    {
        /// <summary>
        /// Covers the migration of device databases; files are reported separately by
        /// FileMigratonResults.
        /// </summary>
        IDatabaseMigrationResults DatabaseMigratonResults { get; }
        /// <summary>
        /// Reuses the media card backup and restore result type to report file migration.
        /// </summary>
        IMediaCardBackupRestoreResults FileMigratonResults { get; }
    }

    ///
    /// IDatabaseMigrationResults holds object indicathing the state of the database migration.
    ///
    public interface IDatabaseMigrationResults : IEnumerable<IDatabaseMigrationResult>
    {
        /// Checks if database migration completed successfully or there were some errors.
        bool Succeeded { get; }

        /// Get the error code.
        int ErrorId { get; }

        /// Get the error description if Succeeded returns false.
        string ErrorDescription { get; }
    }

    /// <summary>
    /// One entry per database, yielded when enumerating IDatabaseMigrationResults.
    /// </summary>
    public interface IDatabaseMigrationResult
    {
        /// Database name to which this result corresponds .
        string Name { get; }

        /// Status of the migration of the corresponding database.
        MigrationStatus Status { get; }
    }
}
