namespace CalneVio.Services.GallaViaId
{
    /// <summary>
    /// ServiceNotAvailable is zero, so a default-valued code reads as that error.
    /// </summary>
    public enum GallaViaIdError
    {
        ServiceNotAvailable = 0,
        LogoutRequired,
        InternalError,
        InvalidParameter,
        InvalidState,
        AccountLocked
    }
}
