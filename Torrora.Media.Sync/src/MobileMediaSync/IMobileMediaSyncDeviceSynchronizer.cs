/*
 * Contract for pushing wireless metadata to the current device through a sync service type, and
 * for checking the device is up to date.
 */
namespace Torrora.Media.Sync.MobileMediaSync
{
  public interface IMobileMediaSyncDeviceSynchronizer
  {
    void UpdateCurrentDeviceWithWirelessMetadata<T>() where T : class, IMobileMediaSyncService;
    bool ValidateCurrentDeviceIsUpToDate();
  }
}
