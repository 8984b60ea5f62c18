using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// The application initialized event.
    /// </summary>
    public class ApplicationInitializedEvent : CompositePresentationEvent<VoidType>
    {
    }
}
