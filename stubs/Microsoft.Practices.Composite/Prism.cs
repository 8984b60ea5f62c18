// Stand-in for the Prism 4 names (Microsoft.Practices.Prism.*) that later-version classes use.
// They are the Composite WPF stand-in's own classes under the Prism names (subclasses with no
// code of their own, or thin hand-ons), so both namespaces share one event aggregator, one region
// manager, one command family and one module catalog.
using System;

namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload> : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<TPayload>
    {
    }
}

namespace Microsoft.Practices.Prism.Regions
{

    /// <summary>The Composite region manager under its Prism name (the bootstrapper registers one instance as both).</summary>
    public interface IRegionManager : Microsoft.Practices.Composite.Regions.IRegionManager
    {
    }

    public class RegionManager : Microsoft.Practices.Composite.Presentation.Regions.RegionManager, IRegionManager
    {
    }

    public static class RegionManagerExtensions
    {
        public static Microsoft.Practices.Composite.Regions.IRegionManager RegisterViewWithRegion(this Microsoft.Practices.Composite.Regions.IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            return Microsoft.Practices.Composite.Regions.RegionManagerExtensions.RegisterViewWithRegion(regionManager, regionName, getContentDelegate);
        }

        public static Microsoft.Practices.Composite.Regions.IRegionManager AddToRegion(this Microsoft.Practices.Composite.Regions.IRegionManager regionManager, string regionName, object view)
        {
            regionManager.Regions[regionName].Add(view);
            return regionManager;
        }
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<T>
    {
        public DelegateCommand(Action<T> executeMethod) : base(executeMethod)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : base(executeMethod, canExecuteMethod)
        {
        }
    }

    /// <summary>A command without a parameter.</summary>
    public class DelegateCommand : Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) : base(o => executeMethod(), o => canExecuteMethod())
        {
        }

        public void Execute()
        {
            Execute(null);
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }
    }
}

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module under its Prism name; the Composite module catalog finds it as its own IModule.</summary>
    public interface IModule : Microsoft.Practices.Composite.Modularity.IModule
    {
    }

    /// <summary>Names a module class; the Composite module catalog reads it like its own [Module].</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    /// <summary>A module loaded before the marked one; the Composite module catalog reads it like its own.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}

namespace Microsoft.Practices.Prism.Logging
{
    public interface ILoggerFacade : Microsoft.Practices.Composite.Logging.ILoggerFacade
    {
    }
}
