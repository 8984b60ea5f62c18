namespace Torrora.Media.Music
{
    /// <summary>
    /// Numbers are explicit; ImportPending is separate from both a started task and an error.
    /// </summary>
    public enum MusicImportResult
    {
        ImportTaskStarted = 0,
        ImportPending = 1,
        Error = 2,
        // Names the sync engine's importers (Torrora.Media.Sync) use.
        ImportInitiated = ImportTaskStarted, ImportQueued = ImportPending,
        // Name the media sources (Torrora.Media.Source) use: the import server could not be reached.
        FailureDest = Error,
    }
}
