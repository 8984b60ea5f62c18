/*
 * Names the stages of the backup options flow: options, backup, automatic backup.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum BackupOptionsState
    {
        OPTIONS,
        BACKUP,
        AUTOBACKUP
    }
}
