/*
 * Parameterless callback type for refreshing the backup file name.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public delegate void UpdateBackupFileName();
}
