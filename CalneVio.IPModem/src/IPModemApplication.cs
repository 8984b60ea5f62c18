/*
 * Declares the IP modem module and its dependencies on the policy manager and device manager
 * modules. It takes the region manager and Unity container through its base class, and on
 * initialization builds the main view model from that container.
 */
using System.Windows;
using CalneVio.Common;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.Modularity;

namespace CalneVio.IPModem
{
    [ModuleDependency("CalneVio.Services.PolicyManager")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    [Module(ModuleName = "CalneVio.IPModem")]
    public class IPModemApplication : ApplicationBase
    {
        public IPModemApplication(IRegionManager regionManager, IUnityContainer unityContainer) : base(regionManager, unityContainer)
        {
            this.LoadResourceDictionary();
            this.SetupApplication();
        }
        void LoadResourceDictionary()
        {
        }

        void SetupApplication()
        {
        }

        public override void InitializeApplication()
        {
            // The new view model is not kept in any field; only the container is passed to it.
            new ViewModel.IPModemMainViewModel(UnityContainer);
        }
    }
}
