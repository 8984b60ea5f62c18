// Stand-in for the Prism 4 names (Microsoft.Practices.Prism.*) that later-version classes use.
// They are the Composite WPF stand-in's own classes under the Prism names (subclasses with no
// code of their own), so both namespaces share one event aggregator and one region manager.
namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload> : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<TPayload>
    {
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    public class RegionManager : Microsoft.Practices.Composite.Presentation.Regions.RegionManager
    {
    }
}
