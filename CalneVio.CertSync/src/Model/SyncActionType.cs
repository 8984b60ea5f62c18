namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Type of Action / result
    /// </summary>
    public enum SyncActionType
    {
        /// <summary>
        /// Add sync action type
        /// </summary>
        Add = 1,

        /// <summary>
        /// Delete sync action type
        /// </summary>
        Del = 2,

        /// <summary>
        /// Update sync action type
        /// </summary>
        Update = 3,
    }
}
