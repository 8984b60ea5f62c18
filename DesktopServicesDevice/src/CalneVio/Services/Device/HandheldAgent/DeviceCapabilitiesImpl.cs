/*
 * Presents native device capability data held in two records, a tagHandheldCaps block and an
 * optional DeviceCapabilityInfo. ServiceBookProtocol reads a 4-byte value, CapabilityData copies a
 * native data buffer into a fresh managed array, and IsWebSLEnabled queries the info record. Both
 * records are freed together on either dispose path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes the device capabilities.
    /// </summary>
    internal unsafe partial class DeviceCapabilitiesImpl : IDeviceCapabilities, IDisposable
    {
        private unsafe tagHandheldCaps* m_capabilities;
        private unsafe DeviceCapabilityInfo* m_capabilitiesInfo;

        #region Disposable support

        private void Free()
        {
            this.FreeCapabilities();
        }

        /// <summary>
        /// Each pointer is freed and nulled on its own, so a null info record does not stop the
        /// caps record from being released, and calling this again does nothing.
        /// </summary>
        private unsafe void FreeCapabilities()
        {
            if (this.m_capabilities != null)
            {
                Module1.DestroyHandheldCaps(this.m_capabilities, 1u);
                this.m_capabilities = null;
            }
            if (this.m_capabilitiesInfo != null)
            {
                Module1.DestroyDeviceCapabilityInfo(this.m_capabilitiesInfo, 1u);
                this.m_capabilitiesInfo = null;
            }
        }
        #endregion

        #region IDeviceCapabilities Members

        public virtual unsafe uint ServiceBookProtocol
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_capabilities + 8)); return result; }
        }

        public virtual unsafe byte[] CapabilityData
        {
            get 
            {
                byte[] capabilityData = null;
                // The buffer lives at offset 12 and its length is read separately. A length of 0
                // yields an empty array rather than null, and Marshal.Copy is skipped.
                byte* capabilityDataBuffer = Module1.GetDataBufferData((DataBuffer*)((byte*)this.m_capabilities + 12));
                uint capabilityDataSize = (uint)Module1.GetDataBufferLength((DataBuffer*)((byte*)this.m_capabilities + 12));
                capabilityData = new byte[(int)capabilityDataSize];
                if (capabilityDataSize > 0)
                {
                    Marshal.Copy((IntPtr)capabilityDataBuffer, capabilityData, 0, (int)capabilityDataSize);
                }
                return capabilityData; 
            }
        }

        public virtual unsafe int IsWebSLEnabled
        {
            get 
            { 
                // Returns -1 when no info record is attached. Otherwise the native getter's value
                // is passed through unchanged.
                return m_capabilitiesInfo!=null?Module1.GetWebSLEnabled(this.m_capabilitiesInfo):-1;
            }
        }

        public virtual IEnumerable<string> UpdatePatchTypesSupported
        {
            get 
            { 
                // Always returns null, so callers must handle null rather than expect an empty
                // sequence.
                return null;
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
                this.FreeCapabilities();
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
