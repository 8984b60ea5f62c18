/*
 * Wraps a native HandheldModule record. Name, Version and Group are wide strings at offsets 0, 28
 * and 56. Size, Flags and CodeSigningData are 4-byte values at 92, 96 and 100. The record is freed
 * by DestroyHandheldModule on either dispose path, and the pointer is then nulled so later frees
 * do nothing.
 */
using System;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Handheld Module: describes the static information about a module on the handheld.  A module can be
    /// an edge, service, or storage module
    /// </summary>
    internal unsafe partial class DeviceModuleImpl : IDeviceModule, IDisposable
    {
        private unsafe HandheldModule* m_module;

        #region Disposable support

        private void Free()
        {
            this.FreeModule();
        }
        /// <summary>
        /// Properties read through m_module without a null check, so they must not be used after
        /// this has run.
        /// </summary>
        private unsafe void FreeModule()
        {
            if (this.m_module != null)
            {
                Module1.DestroyHandheldModule(this.m_module, 1u);
                this.m_module = null;
            }
        }
        #endregion

        #region IDeviceModule Members

        public virtual unsafe string Name
        {
            // Offset 0 means the record pointer is cast directly to the string type.
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)this.m_module)); return result; }
        }

        public virtual unsafe string Version
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_module + 28))); return result; }
        }

        public virtual unsafe string Group
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_module + 56))); return result; }
        }

        public virtual unsafe uint Size
        {
            // The integer fields start at 92, not at 84 where the 28-byte string stride would
            // continue. Their offsets cannot be worked out by extending that stride.
            get { uint result = (uint)(*(int*)((byte*)this.m_module + 92)); return result; }
        }

        public virtual unsafe uint Flags
        {
            // Flags are returned raw, and no bits are decoded here.
            get { uint result = (uint)(*(int*)((byte*)this.m_module + 96)); return result; }
        }

        public virtual unsafe uint CodeSigningData
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_module + 100)); return result; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeModule();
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
