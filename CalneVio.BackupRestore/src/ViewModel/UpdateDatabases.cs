/*
 * Parameterless callback type for refreshing the list of databases.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public delegate void UpdateDatabases();
}
