namespace CalneVio.Services.Interfaces
{
    public interface IDeviceEventHandler
    {
        /**
        * Called before a device enters mass storage mode.
        * Returns true if the module has closed all connections to the device, false if not.
        */
        bool MtpActiveForceUsbMassStorage(object device, string context);

        void DeviceContentProtectionEvent(object device, bool enabled);
    }
}
