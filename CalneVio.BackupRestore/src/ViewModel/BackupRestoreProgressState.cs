/*
 * Progress states for backup and restore: done, normal, warning, error.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum BackupRestoreProgressState
    {
        DONE,
        NORMAL,
        WARNING,
        ERROR,
    };
}
