/*
 * Choice passed to NotificationActionDelegate handlers: none, do all, skip or cancel.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum BackupRestoreAction
    {
        None,
        DoAll,
        DoSkip,
        Cancel
    }
}
