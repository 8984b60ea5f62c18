/*
 * Parameterless callback type for asking a view to refresh itself.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public delegate void UpdateView();
}
