namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Why the restore password is requested: to restore, or only to list the backup's content.
    /// </summary>
    public enum RestorePasswordType
    {
        RESTORE,
        SHOW_CONTENT,
        // Name the callers use.
        Backup = RESTORE
    }
}
