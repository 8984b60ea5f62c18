/*
 * Contract for checking which devices are supported and enabled for mobile media sync, either for
 * a given device or the current one, and for enabling or disabling the current one.
 */
using Torrora.Media.Device;

namespace Torrora.Media.Sync.MobileMediaSync
{
  public interface IMobileMediaSyncDeviceConfigurationManager
  {
    int GetNumberOfEnabledDevices();
    bool AreAnyDevicesEnabled();
    bool IsDeviceSupported( IGallaViaInfo device );
    bool IsDeviceEnabled( IGallaViaInfo device );
    bool IsCurrentDeviceEnabled();
    bool IsCurrentDeviceSupported();
    void EnableCurrentDevice();
    void DisableCurrentDevice();
  }
}
