namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Type of command used for sync
    /// </summary>
    ///
    public enum CommandType
    {
        /// <summary>
        /// Add
        /// </summary>
        Add,
        
        /// <summary>
        /// Edit
        /// </summary>
        Edit
    };
}
