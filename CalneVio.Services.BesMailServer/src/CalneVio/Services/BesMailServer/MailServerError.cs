namespace CalneVio.Services.BesMailServer
{
    /// <summary>
    /// Defines the errors reported by the mail server layer.
    /// </summary>
    public enum MailServerError
    {
        MailSystem64bitNotSupported = 22,
        MailSystemNotSupported = 21,
        NoMSEMSProfile = 20,
        NoProfile=19,
        ProxyRecoverFailed=18,
        ProxyExisted=17,
        NotHomeMailServer = 16,
        FilterSizeOverflow = 15,
        NoPolicies = 14,
        NotesMsgStoreOpenFailure = 10,
        NotesMsgStoreUnavail = 8,
        BadArgument = 7,
        UserOffline = 6,	// getting bes policy fails due to offline
        NotImpl = 5,
        UserCancel = 4,
        Network = 2,
        NotLoggedIn = 1,
        None = 0,
        System = 3,
        /// <summary>
        /// Also used as the fallback for codes that have no member of their own.
        /// </summary>
        Unknown = 255,
        // Names CalneVio.Services.BesIntegration uses for the results of session set-up and login.
        LoginFailedException = 23,
        LoginAbortedException,
        ProfileOperationFailedException,
        InvalidMailServerNameException,
        DominoServerInvalidException,
        NoServiceBookRecordMatchFoundException,
        NoNetworkAccessException,
        NoRemoteServerResponseException
    }
}
