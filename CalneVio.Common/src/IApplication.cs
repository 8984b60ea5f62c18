/*
 * A module contract that also exposes the composite region manager and the Unity dependency
 * container.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace CalneVio.Common
{
    public interface IApplication : IModule
    {
        IRegionManager RegionManager { get; }

        IUnityContainer UnityContainer { get; }
    }
}
