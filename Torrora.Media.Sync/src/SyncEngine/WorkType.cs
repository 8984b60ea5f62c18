namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Identifies the various types of work the sync engine can queue on the nodes.
    /// </summary>
    public enum WorkType
    {
        /// <summary>
        /// Copies specified files to their associated <see cref="SyncRelationship.ForwardMappedPath"/>.
        /// Specifying a destination folder has no such effect.
        /// </summary>
        Copy,

        /// <summary>
        /// Copies files to destination folder for items that do sync relationships, maintaining the file layout.
        /// Request paths unrelated to a sync relationship are treated like a regular copy
        /// </summary>
        Sync,

        /// <summary>
        /// Deletes the specified files. If the containing folder for the deleted item is empty after
        /// the deletion, then that folder will also be deleted. If the containing parent folder becomes 
        /// empty, its parent folder will also be removed and so on until a non-empty folder or a specific
        /// top-level directory is reached.
        /// </summary>
        Delete,

        /// <summary>
        /// <para>Takes a device item and assigns it to a discovered item on the desktop OR adds a new
        /// item to the desktop synchronization repository and associates the item with it.</para>
        /// <para>Always uses <see cref="WorkOrigin.SyncEngine"/></para>
        /// <para>May produce <see cref="WorkType.Copy"/>.</para>
        /// </summary>
        Assignment,

        /// <summary>
        /// Imports the playlists located on the device in the proper device playlists folder location.
        /// </summary>
        DevicePlaylistImport,

        /// <summary>
        /// <para>Show a notification messages on a device media feature for a high level system wide event.</para>
        /// <para>Always uses <see cref="WorkOrigin.UserInitiated"/>.</para>
        /// <para>Never produces any work.</para>
        /// </summary>
        Notify,

        /// <summary>
        /// <para>Removes from the various locations the associated temporary cache that is no longer used.</para>
        /// <para>Always uses <see cref="WorkOrigin.SyncEngine"/>.</para>
        /// <para>Never produces any work.</para>
        /// </summary>
        Cleanup,

        /// <summary>
        /// <para>Update the last modified time (only) for SyncRelationships in the <see cref="SyncRelationshipCollection"/>.</para>
        /// <para>Always uses <see cref="WorkOrigin.SyncEngine"/>.</para>
        /// <para>Never produces any work.</para>
        /// </summary>
        Update,

        /// <summary>
        /// Rename path for a file specified so a copy request initiated by the user does not go to the unnamed location
        /// but to the named location.
        /// </summary>
        Rename,

        /// <summary>
        /// There is no work. Should be treated as a null case.
        /// </summary>
        None,
        Edit, DeleteFile, DeleteFolder,
    }
}
