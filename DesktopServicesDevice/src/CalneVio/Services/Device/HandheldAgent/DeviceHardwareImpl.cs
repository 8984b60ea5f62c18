/*
 * Reads fields of a native tagHandheldHardware record straight through a pointer, so every read
 * reflects native memory at that moment. Numeric fields are 4-byte values at offsets 8 through 36,
 * SecureBootrom is the byte at 40, and strings start at 56 with a 28-byte stride. The record is
 * freed by DestroyHandheldHardware and the pointer is nulled.
 */
using System;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes the hardware on the device.
    /// </summary>
    internal unsafe partial class DeviceHardwareImpl : IDeviceHardware, IDisposable
    {
        private unsafe tagHandheldHardware* m_handheldHardware;
        #region Disposable support

        private void Free()
        {
            this.FreeHandheldHardware();
        }
        /// <summary>
        /// The null check plus nulling makes repeated frees harmless. Properties dereference the
        /// pointer without a check, so they must not be read after this runs.
        /// </summary>
        private unsafe void FreeHandheldHardware()
        {
            if (this.m_handheldHardware != null)
            {
                Module1.DestroyHandheldHardware(this.m_handheldHardware, 1u);
                this.m_handheldHardware = null;
            }
        }
        #endregion

        #region IDeviceHardware Members

        /// <summary>
        /// The (uint)(int) cast keeps the bits unchanged. For example, a stored -1 reads as
        /// 4294967295.
        /// </summary>
        public virtual unsafe uint HardwareId
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 8)); return result; }
        }

        public virtual unsafe uint VendorId
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 12)); return result; }
        }

        /// <summary>
        /// Only a 4-byte value at offset 16 is read and then widened to ulong. The wider return
        /// type does not mean an 8-byte field is read.
        /// </summary>
        public virtual unsafe ulong FlashSize
        {
            get { ulong result = (ulong)(*(int*)((byte*)this.m_handheldHardware + 16)); return result; }
        }

        public virtual unsafe uint ColorDepth
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 20)); return result; }
        }

        /// <summary>
        /// ResolutionHorizontal, ResolutionVertical, ScreenWidth and ScreenHeight are consecutive
        /// 4-byte fields at 24, 28, 32 and 36.
        /// </summary>
        public virtual unsafe uint ResolutionHorizontal
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 24)); return result; }
        }

        public virtual unsafe uint ResolutionVertical
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 28)); return result; }
        }

        public virtual unsafe uint ScreenWidth
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 32)); return result; }
        }

        public virtual unsafe uint ScreenHeight
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldHardware + 36)); return result; }
        }

        public virtual unsafe bool SecureBootrom
        {
            // Any nonzero byte counts as true. For example, a stored 2 gives true.
            get { bool result = *((byte*)this.m_handheldHardware + 40) != 0; return result; }
        }

        public virtual unsafe string Pin
        {
            // String fields sit at 56, 84, 112, 140, 168 and 196, each 28 bytes apart. Every read
            // builds a new managed string.
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldHardware + 56))); return result; }
        }

        public virtual unsafe string BootromVersion
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldHardware + 84))); return result; }
        }

        public virtual unsafe string ModelName
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldHardware + 112))); return result; }
        }

        public virtual unsafe string NetworkType
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldHardware + 140))); return result; }
        }

        public virtual unsafe string Imei
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldHardware + 168))); return result; }
        }

        public virtual unsafe string NetworksSupported
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldHardware + 196))); return result; }
        }

        public virtual string BoardSerialNumber
        {
            get { 
                // BoardSerialNumber is not read from the native record and is always null.
                return null; }
        }

        /// <summary>
        /// Both paths release the record. The disposing path only goes through Free first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeHandheldHardware();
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
