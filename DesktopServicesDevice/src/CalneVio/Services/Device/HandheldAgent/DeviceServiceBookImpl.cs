/*
 * Wraps a native service book record. Name, Uid and Cid are wide strings at 8, 36 and 64, and Data
 * copies the buffer at 92. Four optional fields are guarded by a bitmask at offset 144: bit 1
 * EncryptionType, bit 2 UserId, bit 4 DataSourceId and bit 8 ServiceId. Each returns null when its
 * bit is clear. The record is freed by DestroyHandheldServiceBook.
 */
using System;
using System.Runtime.InteropServices;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes a static service data for a provisioned service instance.  This includes SVCB
    /// records and RAPI data records.
    /// </summary>
    internal unsafe partial class DeviceServiceBookImpl : IDeviceServiceBook, IDisposable
    {
        private unsafe HandheldServiceBook* m_servicebook;

        #region Disposable support

        private void Free()
        {
            this.FreeServiceBook();
        }
        /// <summary>
        /// Nulling after the destroy call makes repeated disposal harmless. Properties must not be
        /// read afterward.
        /// </summary>
        private unsafe void FreeServiceBook()
        {
            if (this.m_servicebook != null)
            {
                Module1.DestroyHandheldServiceBook(this.m_servicebook, 1u);
                this.m_servicebook = null;
            }
        }
        #endregion

        #region IDeviceServiceBook Members

        public virtual unsafe string Name
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_servicebook + 8))); return result; }
        }

        public virtual unsafe string Uid
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_servicebook + 36))); return result; }
        }

        public virtual unsafe string Cid
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_servicebook + 64))); return result; }
        }

        public virtual unsafe byte[] Data
        {
            get { 
                // A zero-length buffer yields an empty array rather than null, and Marshal.Copy is
                // skipped.
                byte* serviceBooksData = Module1.GetDataBufferData((DataBuffer*)((byte*)this.m_servicebook + 92));
                uint dataSize = (uint)Module1.GetDataBufferLength((DataBuffer*)((byte*)this.m_servicebook + 92));
                byte[] result = new byte[(int)dataSize];
                if (dataSize > 0)
                {
                    Marshal.Copy((IntPtr)serviceBooksData, result, 0, (int)dataSize);
                }
                return result; }
        }

        public virtual unsafe uint? EncryptionType
        {
            // For example, a mask of 5 sets bits 1 and 4, so EncryptionType (from offset 104) and
            // DataSourceId have values while UserId and ServiceId are null.
            get { uint? result = (*(int*)((byte*)this.m_servicebook + 144) & 1) != 0 ? (uint?)(uint)(*(int*)((byte*)this.m_servicebook + 104)) : null; return result; }
        }

        public virtual unsafe uint? UserId
        {
            // When bit 2 is set, the value comes from offset 108. Otherwise the value stored there
            // is ignored.
            get { uint? result = (*(int*)((byte*)this.m_servicebook + 144) & 2) != 0 ? (uint?)(uint)(*(int*)((byte*)this.m_servicebook + 108)) : null; return result; }
        }

        public virtual unsafe string DataSourceId
        {
            // When bit 4 is set but the native string is empty, the result is an empty string, not
            // null.
            get { string result = (*(int*)((byte*)this.m_servicebook + 144) & 4) != 0 ? new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_servicebook + 112))) : null; return result; }
        }

        public virtual unsafe uint? ServiceId
        {
            // ServiceId is read from offset 140, just before the mask at 144.
            get { uint? result = (*(int*)((byte*)this.m_servicebook + 144) & 8) != 0 ? (uint?)(uint)(*(int*)((byte*)this.m_servicebook + 140)) : null; return result; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeServiceBook();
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
