namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Restore everything, or only the selected parts.
    /// </summary>
    public enum RestoreType
    {
        FULL,
        PARTIAL,
        // Name the callers use: nothing can be chosen.
        RESTORE_NONE
    }
}
