/*
 * Operation kinds; NULL shares NONE's zero value, and REBOOT through MIGRATION_BACKUP take 4 to 6.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum Operation
    {
        NONE,
        BACKUP,
        RESTORE,
        CLEAR,
        // Names the callers use.
        REBOOT,
        MIGRATION,
        MIGRATION_BACKUP,
        NULL = NONE,
    }
}
