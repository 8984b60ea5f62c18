/*
 * Adapts an IDeviceClient to IDeviceOperationContextStringProvider by asking the client for the
 * ForceMtpToUsbMassStorage operation-context string each time the property is read.
 */
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
    internal class DeviceOperationContextStringProvider : IDeviceOperationContextStringProvider
    {
        private IDeviceClient _client;

        public DeviceOperationContextStringProvider(IDeviceClient client)
        {
            _client = client;
        }

        public string ForceMtpToUsbMassStorage
        {
            get
            {
                // The value starts as null and is passed by ref. It is returned only when the load
                // reports success. On failure, null is returned even if the client wrote something
                // into the value.
                var value = (string)null;
                if (_client.LoadOperationContextString(DeviceClientOperationContextString.ForceMtpToUsbMassStorage, ref value))
                {
                    return value;
                }
                return null;
            }
        }
    }
}
