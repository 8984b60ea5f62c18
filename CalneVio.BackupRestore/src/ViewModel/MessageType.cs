/*
 * Kinds of message: confirm, error, warning or information.
 */
namespace CalneVio.BackupRestore.ViewModel
{
    public enum MessageType
    {
        CONFIRM,
        ERROR,
        WARNING,
        INFORMATION,
    }
}
