/*
 * Prism module that registers PolicyManager as the container's IPolicyManager singleton once the
 * DeviceManager module has loaded.
 */
using CalneVio.Services.Common;
using CalneVio.Services.DeviceManager;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace CalneVio.Services.PolicyManager
{
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    [Module(ModuleName = "CalneVio.Services.PolicyManager")]
    public class PolicyManagerService : ServiceBase
    {
        public PolicyManagerService(IUnityContainer unityContainer)
            : base(unityContainer)
        {
        }

        public override void Initialize()
        {
            RegisterServices();
        }

        private void RegisterServices()
        {
            // ContainerControlledLifetimeManager returns one instance per container, so the
            // constructor's one-time setup runs on the first resolve.
            UnityContainer.RegisterType<IPolicyManager, CalneVio.Services.PolicyManager.PolicyManager>(new ContainerControlledLifetimeManager());
        }
    }
}
