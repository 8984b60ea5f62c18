/*
 * Chooses whether clearing content covers everything or a custom selection.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum ClearContentType
    {
        FULL,
        CUSTOM
    }
}
