using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class SystemMessageBoxEvent.
    /// </summary>
    internal class SystemMessageBoxEvent : CompositePresentationEvent<SystemMessageBoxEventArgs>
    {
    }
}
