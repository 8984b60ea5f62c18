/*
 * Reads device status values from a native tagHandheldStatus record. RadioSignalStrengthIndicator
 * and BatteryLevel are 4-byte values at 8 and 24, while FreeApplicationSpace and UpTime are 8-byte
 * values at 16 and 32. Unlike the other wrappers, the record is released with Module1.delete
 * rather than a type-specific destroy function, and the pointer is then nulled so a second Dispose
 * does nothing.
 */
using System;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes the device status.
    /// </summary>
    internal unsafe partial class DeviceStatusImpl : IDeviceStatus, IDisposable
    {
        private unsafe tagHandheldStatus* m_status;

        #region Disposable support

        private void Free()
        {
            this.FreeDeviceSStatus();
        }
        /// <summary>
        /// Properties read m_status without a null check, so they must not be used after this runs.
        /// </summary>
        private unsafe void FreeDeviceSStatus()
        {
            if (this.m_status != null)
            {
                Module1.delete((void*)this.m_status);
                this.m_status = null;
            }
        }
        #endregion

        #region IDeviceStatus Members

        public virtual unsafe uint RadioSignalStrengthIndicator
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_status + 8)); return result; }
        }

        public virtual unsafe ulong FreeApplicationSpace
        {
            // The (ulong)(long) cast keeps all 64 bits unchanged. For example, a stored -1 reads
            // as 18446744073709551615.
            get { ulong result = (ulong)(*(long*)((byte*)this.m_status + 16)); return result; }
        }

        public virtual unsafe uint BatteryLevel
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_status + 24)); return result; }
        }

        public virtual unsafe ulong UpTime
        {
            // UpTime is a full 8-byte read, unlike the 4-byte reads at 8 and 24.
            get { ulong result = (ulong)(*(long*)((byte*)this.m_status + 32)); return result; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeDeviceSStatus();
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
