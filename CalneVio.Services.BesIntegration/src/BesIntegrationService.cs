using System;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.Common;
using CalneVio.Services.Interfaces.BesIntegration;

namespace CalneVio.Services.BesIntegration
{
    /// <summary>
    /// Provides BES integration services for devices that need it. 
    /// </summary>
    [Module(ModuleName = "CalneVio.Services.BesIntegration")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    [ModuleDependency("CalneVio.Services.PolicyManager")]
    public class BesIntegrationService : ServiceBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unityContainer">
        /// The Unity container owning this instance.
        /// </param>
        public BesIntegrationService(IUnityContainer unityContainer) : base(unityContainer)
        {
        }

        /// <summary>
        /// Registers the services and merges the module's resource dictionary. 
        /// </summary>
        public override void Initialize()
        {
            // Services are registered before the resources are merged, so that the manager
            // singleton exists by the time anything built from the merged resources resolves
            // IBesIntegrationManager.
            RegisterServices();

            System.Windows.ResourceDictionary commonControlsResources = new 
                System.Windows.ResourceDictionary();
            // The pack URI names this module's assembly. Renaming the assembly or moving the XAML
            // file breaks the load at startup.
            commonControlsResources.Source = new Uri(
                "pack://application:,,,/CalneVio.Services.BesIntegration;" +
                "Component/ApplicationResourceDictionary.xaml");
            // The dictionary is appended after the existing ones, so on a key clash its resources
            // win over those merged earlier.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(commonControlsResources);
        }

        /// <summary>
        /// Register services provided by this module for others to use. 
        /// </summary>
        private void RegisterServices()
        {
            // The instance is built right away, not lazily. Its constructor registers commands,
            // subscribes to events and registers a login handler, so all of this runs during
            // Initialize.
            UnityContainer.RegisterInstance(typeof(IBesIntegrationManager), new BesIntegrationManager(UnityContainer), new ContainerControlledLifetimeManager());
        }
    }
}
