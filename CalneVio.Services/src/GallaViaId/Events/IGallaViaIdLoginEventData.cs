/*
 * Login event payload: the event kind and the principal it concerns.
 */
namespace CalneVio.Services.GallaViaId.Events
{
    public enum EventType
    {
        Login,
        Logout
    }

    public interface IGallaViaIdLoginEventData
    {
        EventType Event { get; }
        IGallaViaIdPrincipal Principal { get; }
    }
}
