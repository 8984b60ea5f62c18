namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Describes the action needed to bring a synced item up to date.
    /// </summary>
    internal enum ActionRequired
    {
        /// <summary>
        /// None means the item is already up to date.
        /// </summary>
        None,
        Copy,
        Rename,
    }
}
