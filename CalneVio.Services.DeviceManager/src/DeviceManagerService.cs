/*
 * Registers the device manager as a module that depends on the device module. When the module
 * loader calls Initialize, it maps IDeviceManager to DeviceManager in the Unity container. The
 * container-controlled lifetime means each resolve returns one shared instance.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using CalneVio.Services.Common;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.DeviceManager
{
   [ModuleAttribute(ModuleName = "CalneVio.Services.DeviceManager")]
   [ModuleDependency("CalneVio.Services.Device")]
    public class DeviceManagerService : ServiceBase
    {
        public DeviceManagerService(IUnityContainer unityContainer) : base(unityContainer)
        {
        }

        public override void Initialize()
        {
            RegisterServices();            
        }


        private void RegisterServices()
        {
            this.UnityContainer.RegisterType<IDeviceManager, DeviceManager>(new ContainerControlledLifetimeManager());
        }
    }
}
