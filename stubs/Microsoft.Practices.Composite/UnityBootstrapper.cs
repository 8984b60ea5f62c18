// Stand-in for Composite WPF v2's Unity bootstrapper (Microsoft.Practices.Composite.UnityExtensions), written
// from the project's calls (the Shell's and the helper program's Bootstrapper): Run creates the container,
// registers the logger, module catalog, event aggregator, region manager and module manager, creates the shell,
// gives it the region manager and creates its regions, then initializes the modules in dependency order.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        private readonly ILoggerFacade _logger = new TraceLogger();

        /// <summary>The container, set by Run.</summary>
        protected IUnityContainer Container { get; private set; }

        protected virtual ILoggerFacade LoggerFacade
        {
            get { return _logger; }
        }

        public void Run()
        {
            ILoggerFacade logger = LoggerFacade;
            logger.Log("Creating the Unity container.", Category.Debug, Priority.Low);
            Container = CreateContainer();
            if (Container == null)
            {
                throw new InvalidOperationException("CreateContainer returned no container.");
            }
            ConfigureContainer();
            logger.Log("Creating the shell.", Category.Debug, Priority.Low);
            DependencyObject shell = CreateShell();
            if (shell != null)
            {
                AttachRegionManager(shell);
            }
            logger.Log("Initializing the modules.", Category.Debug, Priority.Low);
            InitializeModules();
            logger.Log("The bootstrapper has run.", Category.Debug, Priority.Low);
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>
        /// Registers the bootstrapper's services. The event aggregator is made here, on the thread that runs the
        /// bootstrapper, so that UIThread subscriptions run on that thread.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            IModuleCatalog catalog = GetModuleCatalog();
            if (catalog == null)
            {
                throw new InvalidOperationException("GetModuleCatalog returned no module catalog.");
            }
            var regionManager = new Prism.Regions.RegionManager();
            Container.RegisterInstance<ILoggerFacade>(LoggerFacade);
            Container.RegisterInstance<IModuleCatalog>(catalog);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            Container.RegisterInstance<IRegionManager>(regionManager);
            Container.RegisterInstance<Prism.Regions.IRegionManager>(regionManager);
            Container.RegisterInstance<IModuleManager>(new ModuleManager(Container, catalog));
        }

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }

        /// <summary>Kept out of Run so that a run without a shell never touches WPF.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachRegionManager(DependencyObject shell)
        {
            Presentation.Regions.RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
            Presentation.Regions.RegionManager.UpdateRegions();
        }
    }
}
