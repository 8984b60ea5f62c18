/*
 * Handheld agent loader for QNX devices. Each Load call builds a fresh information object from the
 * stored device, so repeated calls repeat the work, and the perimeter and capability objects
 * reread the dynamic-properties XML each time. Modules, ALX groups and service books return null.
 */
using CalneVio.Services.Device;

using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;

class QNXHandheldAgentLoader : InternalDeviceServiceValidator, IHandheldAgentLoader
{
    QNXDeviceInternal m_device = null;
    /// <summary>
    /// The validator goes to the InternalDeviceServiceValidator base; the device is kept for every
    /// later Load call.
    /// </summary>
    internal QNXHandheldAgentLoader(IDeviceServiceValidator serviceValidator, QNXDeviceInternal device)
        : base(serviceValidator)
    {
        m_device = device;
    }

    #region IHandheldAgentLoader Members

    public IDeviceSoftware LoadDeviceSoftware()
    {
        return new DeviceSoftwareImpl(m_device);
    }

    public IDeviceHardware LoadDeviceHardware()
    {
        return new DeviceHardwareImpl(m_device);
    }

    public IDeviceModules LoadDeviceModules()
    {
        return null;
    }

    public IDeviceALXGroups LoadDeviceALXGroups()
    {
        return null;
    }

    public IDeviceCapabilities LoadDeviceCapabilities()
    {
        return new DeviceCapabilitiesImpl(m_device);
    }

    public IDeviceStatus LoadDeviceStatus()
    {
        return new DeviceStatusImpl(m_device);
    }

    public IDeviceServiceBooks LoadDeviceServiceBooks()
    {
        return null;
    }

    public IDeviceRadio LoadDeviceRadioInformation()
    {
        return new DeviceRadioImpl(m_device);
    }

    public IDevicePerimeters LoadDevicePerimeters()
    {
        return new DevicePerimetersImpl(m_device);
    }
    #endregion
}
