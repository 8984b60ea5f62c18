using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class DialogEvent.
    /// </summary>
    internal class DialogEvent : CompositePresentationEvent<DesktopDialogEventArgs>
    {
    }
}
