using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.GallaViaId.Events
{
    /// <summary>
    /// Prism event carrying login and logout notices; subscribers receive an
    /// IGallaViaIdLoginEventData payload.
    /// </summary>
    public class GallaViaIdLoginEvent : CompositePresentationEvent<IGallaViaIdLoginEventData>
    {
    }
}
