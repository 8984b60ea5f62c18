namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The validation error codes.
    /// </summary>
    public enum ValidationError
    {
        /// <summary>
        /// Unspecified is zero. ErrorCodes is an array, so one validation can report several of
        /// these codes together.
        /// </summary>
        Unspecified,
        /// <summary>
        /// This code goes with EnoughMemory being false on the same result.
        /// </summary>
        NotEnoughMemory,
        MissingAppDependency,
        MissingModuleDependency,
        /// <summary>
        /// This code is for a device that is not upgrade eligible, as in GetBundleSummary's
        /// upgradeEligible flag.
        /// </summary>
        UpgradeIneligible,
        // Names the callers use.
        USER_SELECTION_REQUIRED
    }

    /// <summary>
    /// The interface for IValidationResult.
    /// </summary>
    public interface IValidationResult
    {
        /// <summary>
        /// Gets the error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Gets the warning message.
        /// </summary>
        string WarningMessage { get; }

        /// <summary>
        /// Gets the action summary.
        /// </summary>
        string ActionSummary { get; }

        /// <summary>
        /// Gets a value indicating whether there is enough memory.
        /// </summary>
        bool EnoughMemory { get; }

        /// <summary>
        /// Gets a value indicating whether an erase file system is required.
        /// </summary>
        bool EraseFileSystemRequired { get; }

        /// <summary>
        /// Gets a value indicating whether an erase file system is recommended.
        /// </summary>
        bool EraseFileSystemRecommended { get; }

        /// <summary>
        /// Gets a value indicating whether an erase file system is value.
        /// </summary>
        bool EraseFileSystem { get; }
        /// <summary>
        /// Gets a value indicating whether erase apps is required.
        /// </summary>
        bool EraseAppsRequired { get; }

        /// <summary>
        /// Gets a value indicating whether erase apps is recommended.
        /// </summary>
        bool EraseAppsRecommended { get; }

        /// <summary>
        /// Gets a value indicating whether erase apps is true.
        /// </summary>
        bool EraseApps { get; }

        /// <summary>
        /// Gets a value indicating whether backup is recommended.
        /// </summary>
        bool BackupRecommended { get; }

        /// <summary>
        /// Gets a value indicating whether data should be backed up.
        /// </summary>
        bool BackupData { get; }

        /// <summary>
        /// Gets a value indicating whether email should be backed up.
        /// </summary>
        bool BackupEmails { get; }

        /// <summary>
        /// Gets a value indicating whether encryption should be backed up.
        /// </summary>
        bool BackupEncryption { get; }

        /// <summary>
        /// Gets the error codes.
        /// </summary>
        ValidationError[] ErrorCodes { get; }
    }
}
