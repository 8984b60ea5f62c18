using Microsoft.Practices.Unity;

namespace Torrora.Media.Device
{
    /// <summary>
    /// The device service that features resolve when no IDeviceService is registered (the Documents
    /// feature, the sync API): the DeviceManager, which registers itself as the IDeviceService.
    /// </summary>
    public class DeviceService : DeviceManager
    {
        public DeviceService(IUnityContainer unityContainer)
            : base(unityContainer)
        {
        }
    }
}
