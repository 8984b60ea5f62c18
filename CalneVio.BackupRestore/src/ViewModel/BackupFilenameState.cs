/*
 * Three backup file name states: OK, name required, invalid character.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum BackupFilenameState
    {
        OK,
        NAME_REQUIRED,
        INVALID_CHAR
    }
}
