/*
 * Parameterless callback type used to cancel a running operation.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public delegate void CancelOperation();
}
