namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// The contact archive's interface to the engine: the archive calls of IArchive.
    /// </summary>
    public interface IGoogleContactArchive : IArchive
    {
    }

    /// <summary>
    /// The calendar archive's interface to the engine: the archive calls of IArchive.
    /// </summary>
    public interface IGoogleCalendarArchive : IArchive
    {
    }
}
