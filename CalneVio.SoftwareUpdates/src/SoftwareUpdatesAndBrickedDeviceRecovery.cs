using CalneVio.Services.Logging;
using CalneVio.SoftwareUpdates.ViewModel;
using log4net;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace CalneVio.SoftwareUpdates
{
    /// <summary>
    /// The module: keeps the container its classes resolve from and makes the manager that waits for the
    /// device list (InternalCommands.DeviceListUpdatedCommand).
    /// </summary>
    [Module(ModuleName = "CalneVio.SoftwareUpdates")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    public class SoftwareUpdatesAndBrickedDeviceRecovery : IModule
    {
        private DeviceSoftwareUpdatesManager _deviceSoftwareUpdatesManager;

        public SoftwareUpdatesAndBrickedDeviceRecovery(IUnityContainer unityContainer)
        {
            Resolver = unityContainer;
        }

        /// <summary>The container the module was loaded with.</summary>
        public static IUnityContainer Resolver { get; private set; }

        public void Initialize()
        {
            _deviceSoftwareUpdatesManager = new DeviceSoftwareUpdatesManager();
        }
    }

    /// <summary>
    /// Provides the logger of this module.
    /// </summary>
    internal static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.SoftwareUpdates");
    }
}
