namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     What a folder watcher event reports: a change inside the watched folder, a change of the watched folder
	///     itself, or a watcher failure.
	/// </summary>
	public enum EventSenderType
	{
		FileOrFolderCreate,
		FileOrFolderChange,
		FileOrFolderDelete,
		FileOrFolderRename,
		WatchedFolderDelete,
		WatchedFolderRename,
		WatcherError,
		// Names the media sources (Torrora.Media.Source) use; the watcher reports no creation of the watched folder itself.
		Created = FileOrFolderCreate, Deleted = FileOrFolderDelete, Renamed = FileOrFolderRename, RenameMove = FileOrFolderRename,
		FolderListenerDeleted = WatchedFolderDelete, FolderListenerRenamed = WatchedFolderRename, FolderListenerCreated,
	}
}
