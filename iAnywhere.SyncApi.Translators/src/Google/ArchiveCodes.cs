namespace iAnywhere.SyncApi.Translators.Google
{
    /// <summary>
    /// Archive types handed to GoogleBaseArchive (GoogleTrans.CreateArchive: 1 = contacts, 2 = calendar).
    /// </summary>
    internal static class MAPPED_TYPE
    {
        public const int MAPPED_CONTACT = 1;
        public const int MAPPED_CALENDAR = 2;
    }

    /// <summary>
    /// Sync error codes reported through ErrorHandler.SetSyncError; the calendar archive reports the
    /// same two failures as 23310 (user name) and 23311 (query failed).
    /// </summary>
    internal enum ErrorCode : uint
    {
        SPC_E_AUTHRATION = 23310,
        SPC_E_GENERIC_APP_ERR = 23311,
    }

    /// <summary>
    /// Error attributes for ErrorHandler.SetSyncError (the other calls pass 1 for an error).
    /// </summary>
    internal static class Trace
    {
        public static class Level
        {
            public const int Error = 1;
        }
    }
}
