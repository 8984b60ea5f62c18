namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Describes from where an item is selected: from the repository, or from the Windows shell, 
    /// such as when a user does a drag and drop.
    /// </summary>
    public enum WorkOrigin
    {
        /// <summary>
        /// Files selected by the user from the within the media hub interface.
        /// </summary>
        UserInitiated,

        /// <summary>
        /// Files selected by the user from the Windows shell.
        /// </summary>
        UserInitiatedFromShell,

        /// <summary>
        /// Files selected automatically by the sync engine.
        /// </summary>
        SyncEngine,
    }
}
