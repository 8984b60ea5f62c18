/*
 * NewDevice aliases NewDeviceWizard at 1, so Common is 2.
 */
namespace CalneVio.Common.Constants
{
    public enum WizardType
    {
        DeviceSwitchWizard = 0,
        NewDeviceWizard,
        NewDevice = NewDeviceWizard,
        Common,
        SoftwareConfigurationWizard
    }
}
