/*
 * Wraps the native sync library pointer copied from CertSyncManager._certSyncServerLib at
 * construction, so later changes to that static field are not seen by existing instances.
 * SynchronizeServers converts the managed records with DbAccessHelper.getNativeRecord and forwards
 * them, with the count unchanged, to synchronize. Dispose follows the standard pattern and
 * suppresses finalization.
 */
using System;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;
using System.Collections;

namespace CalneVio.CertSync
{
    public partial class ICertSyncServerLib : IDisposable
    {
        unsafe CertSyncServerLib* _certSyncServerLib;
        public unsafe ICertSyncServerLib()
        {
            _certSyncServerLib = CertSyncManager._certSyncServerLib;
        }

        private void ReleaseResources()
        {
        }

        public unsafe ArrayList SynchronizeServers(IDatabaseRecord[] records, int numRecords)
        {
            return synchronize(DbAccessHelper.getNativeRecord(records),numRecords);
        }

        protected virtual void Dispose(bool disposingMode)
        {
            if (disposingMode)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
