/*
 * Callback type that passes a target device status to update wizard commands.
 */
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    public delegate void DeviceWizardCommandUpdateStatusDelegate(TargetDeviceStatus status);
}
