// Stand-in for Composite WPF v2's module manager (Microsoft.Practices.Composite.Modularity), written from the
// start's calls: loads the catalog and initializes its modules in dependency order, each module built by the
// Unity container (so its constructor gets the container, region manager, event aggregator ...). Touches no WPF type.
using System;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModuleManager
    {
        /// <summary>Initializes every module of the catalog that is not initialized yet.</summary>
        void Run();
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IUnityContainer _container;
        private readonly IModuleCatalog _catalog;

        public ModuleManager(IUnityContainer container, IModuleCatalog catalog)
        {
            _container = container;
            _catalog = catalog;
        }

        public void Run()
        {
            _catalog.Initialize();
            foreach (ModuleInfo module in ModuleCatalog.InLoadOrder(_catalog.Modules))
            {
                if (module.IsInitialized)
                {
                    continue;
                }
                Type type = module.Type ?? Type.GetType(module.ModuleType, true);
                var instance = (IModule)_container.Resolve(type);
                instance.Initialize();
                module.IsInitialized = true;
            }
        }
    }
}
