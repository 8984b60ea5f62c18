namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Sync results (EndSyncEventArgs.SyncResult) by the names the organizer facade uses: success, and
    /// the cancel the engine reports when the user stopped the sync.
    /// </summary>
    public static class SyncError
    {
        public const int OK = 0;
        public const int UnknownCancelTransactionFailed = ErrorID.ERR_UserCancel;
    }
}
