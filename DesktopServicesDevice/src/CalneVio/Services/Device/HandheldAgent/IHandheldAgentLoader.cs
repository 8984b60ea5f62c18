/*
 * Contract for loading one device's information objects, one method per kind; the QNX loader in
 * this program returns null for modules, ALX groups and service books, so callers must check.
 */
namespace CalneVio.Services.Device.HandheldAgent
{
    using System.Runtime.CompilerServices;

    internal interface IHandheldAgentLoader
    {
        IDeviceSoftware LoadDeviceSoftware();
        IDeviceHardware LoadDeviceHardware();
        IDeviceModules LoadDeviceModules();
        IDeviceALXGroups LoadDeviceALXGroups();
        IDeviceCapabilities LoadDeviceCapabilities();
        IDeviceStatus LoadDeviceStatus();
        IDeviceServiceBooks LoadDeviceServiceBooks();
        IDeviceRadio LoadDeviceRadioInformation();
        IDevicePerimeters LoadDevicePerimeters();
    }
}
