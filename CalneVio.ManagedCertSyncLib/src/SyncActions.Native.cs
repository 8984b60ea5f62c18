using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.CertSync
{
    /// <summary>
    /// A record the engine wants written to a device database (SyncActionType: 1 add, 2 delete, 3 update), and the
    /// engine's answer to how it went.
    /// </summary>
    public unsafe partial class ISyncAction
    {
        public string getDatabaseId() { return _syncAction->Data.Database; }

        public int GetActionType() { return _syncAction->Data.Type; }

        public IDatabaseRecord GetDatabaseRecord() { return DbAccessHelper.getManagedRecord(_syncAction->Data.Record); }

        public void SyncActionCertificateCallbackSuccess() { Completed(true); }

        public void SyncActionCertificateCallbackFailure() { Completed(false); }

        private void Completed(bool succeeded)
        {
            if (_syncAction->Data.Completed != null)
            {
                _syncAction->Data.Completed(succeeded);
            }
        }

        /// <summary>Releases the records of the whole synchronization, this action's included.</summary>
        public void CleanSyncAction()
        {
            if (CertSyncManager._certSyncLib != null)
            {
                CertSyncManager._certSyncLib->Engine.ReleaseActions();
            }
        }
    }

    public unsafe partial class IBesAction
    {
        public byte[] GetUserCertificateData() { return _besAction->UserCertificateData; }

        private void IBesAction_DtorVoid()
        {
            NativeDevice.Native.Release(_besAction);
            _besAction = null;
        }
    }
}
