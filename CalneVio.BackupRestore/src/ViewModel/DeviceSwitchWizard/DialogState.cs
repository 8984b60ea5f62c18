/*
 * Outcome levels for device switch wizard dialogs: error, warning or success.
 */
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    public enum DialogState
    {
        Error,
        Warning,
        Success
    }
}
