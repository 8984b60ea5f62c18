namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// State of a device's mail server session. The settings class sets the first names; the
    /// wizard pages and converters also use later names for the same states, declared as aliases
    /// at the end (after them implicit numbering would continue from the aliased value).
    /// </summary>
    public enum IntegrationSessionStatus
    {
        NotInitialized = 0,
        Ready,
        Disabled,
        VerifiedConnection,
        NotBESUser,
        ConflictResolvableDevicePolicyDenied,
        ConflictNotResolvable,
        Cancelled,
        Error,
        ExceptionOccurred,
        ExceptionMissingServiceRecord,
        ExceptionNoNetwork,
        ExceptionNoRemote,
        ExceptionPolicy,
        AlreadyActivated,
        NoBesAccount,
        Offline,
        NONFUNCTIONAL,
        NotAuthenticating,
        NotLoggedIn,
        SessionUnavailable,
        NoEmailSoftware,
        NoProfile,
        NoMSEMSProfile,
        NoOutlook64BitSupport,

        // Session online and validated: e-mail settings can be loaded and services injected.
        Online = VerifiedConnection,
        AbleToActivate = VerifiedConnection,
        // BES active device is another device and policy allows the switch (ConfirmDeviceSwitch).
        DeviceConflict = ConflictResolvableDevicePolicyDenied,
        // The same, with the switch denied by IT policy.
        DeniedByPolicy = ConflictNotResolvable,
        NotABesUser = NotBESUser,
        ERROR = Error
    }
}
