/*
 * Target device problems as distinct bits, with Ok as zero, so several can be combined; alias
 * names reuse the same values.
 */
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    public enum TargetDeviceStatus
    {
        Ok = 0,
        InitializingDevice = 1,
        LowVersion = 2,
        LowDiskSapce = 4,
        LoginFailed = 8,
        // Names the callers use.
        None = Ok,
        Initializing = InitializingDevice,
        IncompatibleOsVersion = LowVersion,
        IncompatibleUserMemory = LowDiskSapce
    }
}
