/*
 * Exposes the policy name held in a native IT policy status record. The record is released once by
 * DestroyPolicyStatusStorage on either dispose path, and the pointer is then nulled.
 */
using System;
using static CalneVio.Services.Device.LogService;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes the ITPolicy that is applied on the device.
    /// </summary>
    internal unsafe partial class DeviceITPolicyImpl : IDeviceITPolicy, IDisposable
    {
        unsafe tagITPolicyStatus* m_ITPolicyStatus;

        #region Disposable support

        private void Free()
        {
            this.FreeITPolicyStatus();
        }
        /// <summary>
        /// Nulling the pointer after the destroy call makes a second Dispose a no-op.
        /// </summary>
        private unsafe void FreeITPolicyStatus()
        {
            if (this.m_ITPolicyStatus != null)
            {
                Module1.DestroyPolicyStatusStorage(this.m_ITPolicyStatus, 1u);
                this.m_ITPolicyStatus = null;
            }
        }
        #endregion

        #region IDeviceITPolicy Members

        public virtual unsafe string Name
        {
            get
            {
                // Unlike the other records in this namespace, the string sits at offset 0, so the
                // record pointer itself is cast to the string type. Each read returns a new copy.
                return new string((char*)Module1.GetNativeStringChars((StdWString*)this.m_ITPolicyStatus));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeITPolicyStatus();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
