namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// Whether the synchronisation covers individual items or all of them.
    /// </summary>
    public enum SyncMode
    {
        Individual,
        All,
        // Names the media sync engine (Torrora.Media.Sync) uses.
        Multi = All, AutoSync, Import,
        // Names the media feature module (CalneVio.Media) uses: one service's own sync (music; pictures and videos).
        NormalSync = Individual, SyncMedia = Individual
    }
}
