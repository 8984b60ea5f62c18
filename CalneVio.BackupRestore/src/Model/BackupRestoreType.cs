/*
 * Lists the three kinds of backup or restore: quick, full and custom.
 */
namespace CalneVio.BackupRestore.Model
{
    public enum BackupRestoreType
    {
        Quick,
        Full,
        Custom
    }
}
