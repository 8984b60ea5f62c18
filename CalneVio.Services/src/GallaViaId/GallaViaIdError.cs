/*
 * Error codes held by GallaViaIdException.Error; each name in the second group aliases the value
 * of a first-group member, so ToString on either may return either name.
 */
namespace CalneVio.Services.GallaViaId
{
    public enum GallaViaIdError
    {
        /// <summary>
        /// ServiceNotAvailable is 0, so an unset code reads as this one.
        /// </summary>
        ServiceNotAvailable = 0,
        LogoutRequired,
        InternalError,
        InvalidParameter,
        InvalidState,
        AccountLocked,
        // Names the callers use.
        BBIDServiceNotAvailable = ServiceNotAvailable,
        BBIDPrincipalAlreadyAvailable = LogoutRequired,
        BBIDManagerCallFailed = InternalError,
        GeneralFailure_InvalidArgument = InvalidParameter,
        BBIDPrincipalUninitialized = InvalidState,
        BBIDLoginError_Locked = AccountLocked
    }
}
