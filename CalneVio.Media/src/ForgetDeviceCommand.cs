/*
 * Registers a command that removes everything stored for a device and turns the wireless sync
 * server off when no enabled devices remain. It can execute only when its parameter is an IDevice.
 */
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Services.Device;
using Torrora.Media.Sync.MobileMediaSync;

namespace CalneVio.Media
{
    public class ForgetDeviceCommand : CommandBase
    {
        public ForgetDeviceCommand() : base(ForgetDevice, par => par is IDevice)
        {
        }

        private static void ForgetDevice(object deviceToForget)
        {
            var device = (IDevice)deviceToForget;

            uint devicePIN = device.PIN;
            // The registry key uses the PIN as eight hex digits, while the setting below uses its
            // decimal text. For example, PIN 42 gives "0000002A" and "42".
            RegistryManagerMediaSync.DeleteDeviceWmsKey(devicePIN.ToString("X8"));

            SimpleConfiguration.CommitDeviceSetting<string>(MediaSyncApplication.Resolver, "Media",
                device.PIN.ToString(), MediaConfiguration.WifiMusicSyncVersion, null);

            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();

            // The server is stopped only when no device is still enabled.
            if (!server.DeviceConfiguration.AreAnyDevicesEnabled())
            {
                server.StopMobileSyncServer();
            }
        }
    }

}
