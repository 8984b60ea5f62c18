using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// The device properties window's data: the current device, whose properties the window shows.
    /// </summary>
    public class DevicePropertiesViewModel : ViewModelBase
    {
        public DevicePropertiesViewModel()
        {
            Device = DesktopApplication.Resolver.Resolve<IDeviceManager>().CurrentDevice;
        }

        public string Title
        {
            get { return Resources.Language.DevicePropertiesTitle; }
        }

        public IDevice Device { get; private set; }
    }
}
