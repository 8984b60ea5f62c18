/*
 * Exposes one native ALX group record as managed strings. Each property finds a native wide string
 * at a fixed byte offset from m_alxGroup and copies its characters into a new managed string on
 * every read. The record is released through DestroyHandheldAlxGroup on both dispose paths, and
 * the pointer is then nulled.
 */
using System;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes ALX (application/service package) on GallaVia Handheld(BIP format).  On devices without a packaging abstraction
    /// format such as ALX or BIP, properties relating to ALX will return null and ALX count will be zero.
    /// </summary>
    internal unsafe partial class DeviceALXGroup : IDeviceALXGroup, IDisposable
    {
        private unsafe HandheldALXGroup* m_alxGroup;

        #region Disposable support

        private void Free()
        {
            this.FreeALXGroup();
        }
        /// <summary>
        /// The null check and the nulling that follows make a repeated Dispose harmless. Properties
        /// must not be read after this runs, because they dereference m_alxGroup without a null
        /// check.
        /// </summary>
        private unsafe void FreeALXGroup()
        {
            if (this.m_alxGroup != null)
            {
                Module1.DestroyHandheldAlxGroup(this.m_alxGroup, 1u);
                this.m_alxGroup = null;
            }
        }
        #endregion

        #region IDeviceALXGroup Members

        public virtual unsafe string Uid
        {
            // String offsets go 12, 40, 68 and so on up to 208, each 28 bytes apart, so inserting
            // a field shifts every later offset. new string(char*) copies characters up to the
            // first null character.
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 12))); return result; }
        }

        public virtual unsafe string DisplayName
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 40))); return result; }
        }

        public virtual unsafe string Description
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 68))); return result; }
        }

        public virtual unsafe string Version
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 96))); return result; }
        }

        public virtual unsafe string Vendor
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 124))); return result; }
        }

        public virtual unsafe string Copyright
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 152))); return result; }
        }

        public virtual unsafe string Dependencies
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 180))); return result; }
        }

        public virtual unsafe string Modules
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_alxGroup + 208))); return result; }
        }

        /// <summary>
        /// Both branches reach the same release: disposing only adds the Free indirection, and the
        /// finalizer path calls FreeALXGroup directly.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeALXGroup();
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
