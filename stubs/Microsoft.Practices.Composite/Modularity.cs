// Stand-in for the Composite WPF v2 module contract (Microsoft.Practices.Composite.Modularity),
// written from the project's calls.
namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>A module: initialized once when the module catalog loads it.</summary>
    public interface IModule
    {
        void Initialize();
    }
}
