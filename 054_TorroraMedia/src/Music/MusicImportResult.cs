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
    }
}
