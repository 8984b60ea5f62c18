namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// This interface is used to get device IT Policy restrictions.
    /// </summary>
    public interface IDevicePolicyRestrictions
    {
        /// <summary>
        /// Check if device is Corporate liable
        /// </summary>
        bool IsCorpLiable { get; }

        /// <summary>
        /// Check if PC access is blocked
        /// </summary>
        bool IsComputerAccessBlocked { get; }

        /// <summary>
        /// Check if back-up restore is blocked
        /// </summary>
        bool IsBackupRestoreBlocked { get; }
    }
}
