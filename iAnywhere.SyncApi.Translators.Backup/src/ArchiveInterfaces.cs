namespace iAnywhere.SyncApi.Translators.Backup
{
	// The per-type archives' interfaces to the engine: the archive calls of IBaseArchive.
	// Their COM interface ids are not in the tree.

	public interface IContactArchive : IBaseArchive
	{
	}

	public interface ICalendarArchive : IBaseArchive
	{
	}

	public interface IEmailArchive : IBaseArchive
	{
	}

	public interface ITasksArchive : IBaseArchive
	{
	}

	public interface INotesArchive : IBaseArchive
	{
	}
}
