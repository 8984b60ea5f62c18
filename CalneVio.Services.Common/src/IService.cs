/*
 * Contract for a Prism module that also exposes a Unity container.
 */
namespace CalneVio.Services.Common
{
    using Microsoft.Practices.Composite.Modularity;
    using Microsoft.Practices.Unity;

    public interface IService : IModule
    {
        IUnityContainer UnityContainer { get; }
    }
}
