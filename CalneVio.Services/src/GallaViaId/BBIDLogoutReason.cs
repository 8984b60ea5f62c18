/*
 * Logout reasons; Unknown is 0, the default, and User is 1.
 */
namespace CalneVio.Services.GallaViaId
{
    public enum BBIDLogoutReason
    {
        Unknown = 0,
        User
    }
}
