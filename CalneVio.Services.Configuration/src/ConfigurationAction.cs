namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// The actions performed on the configuration.
    /// </summary>
    public enum ConfigurationAction
    {
        /// <summary>
        /// Committing the configuration saves the configuration 
        /// and replaces the original configuration with the new configuration.
        /// </summary>
        Commit = 0,
        
        /// <summary>
        /// Rolling back the configuration deletes all changes made
        /// and leaved the original configuration intact.
        /// </summary>
        Rollback,
        
        /// <summary>
        /// Abandoning the transaction causes the configuration
        /// to continue to run with the set of new configuration values,
        /// but the original configuration remains unchanged.
        /// </summary>
        Abandon,

        /// <summary>
        /// The configuration has been loaded.
        /// </summary>
        Load,

        /// <summary>
        /// Updating the settings has completed.
        /// </summary>
        UpdateSettingsComplete,

        // The names callers of this version use for Commit and Rollback (CalneVio.Shell, CalneVio.Media).
        ApplyChanges = Commit,
        Saving = Commit,
        Revert = Rollback,
        Cancel = Rollback,
        Closing = Rollback,
    }
}
