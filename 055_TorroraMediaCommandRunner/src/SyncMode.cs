namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// Whether the synchronisation covers individual items or all of them.
    /// </summary>
    public enum SyncMode
    {
        Individual,
        All
    }
}
