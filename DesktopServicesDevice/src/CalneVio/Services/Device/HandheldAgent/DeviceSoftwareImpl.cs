/*
 * Reads a native tagHandheldSoftware record and builds display versions from it. Flash sizes are
 * 4-byte values at 8, 12 and 16, HasPassword is the byte at 20, and strings run from 24 with a
 * 28-byte stride. JavaRuntimeVersion, DisplayLocale and CurrentNetwork check the native length and
 * return null when it is zero, while the other strings return empty. BundleNumber comes from a
 * flagged integer at 248. DisplayShortVersion and DisplayFullVersion pass these values to
 * Utilities.
 */
using System;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Describes information about the software on the device.
    /// </summary>
    internal unsafe partial class DeviceSoftwareImpl : IDeviceSoftware, IDisposable
    {
        private unsafe tagHandheldSoftware* m_handheldSoftware;
        /// <summary>
        /// A managed wrapper returned as-is by ITPolicy. Free releases only m_handheldSoftware and
        /// does not dispose this object.
        /// </summary>
        private IDeviceITPolicy m_itpolicy;

        #region Disposable support

        private void Free()
        {
            this.FreeHandheldSoftware();
        }
        /// <summary>
        /// The null check and nulling make repeated calls harmless. Properties must not be read
        /// after this runs.
        /// </summary>
        private unsafe void FreeHandheldSoftware()
        {
            if (this.m_handheldSoftware != null)
            {
                Module1.DestroyHandheldSoftware(this.m_handheldSoftware, 1u);
                this.m_handheldSoftware = null;
            }
        }
        #endregion

        #region IDeviceSoftware Members

        public virtual unsafe uint ApplicationFlashSize
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldSoftware + 8)); return result; }
        }

        public virtual unsafe uint DataFlashSize
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldSoftware + 12)); return result; }
        }

        public virtual unsafe uint ReservedFlashSize
        {
            get { uint result = (uint)(*(int*)((byte*)this.m_handheldSoftware + 16)); return result; }
        }

        public virtual unsafe bool HasPassword
        {
            // Any nonzero byte counts as true.
            get { bool result = *((byte*)this.m_handheldSoftware + 20) != 0; return result; }
        }

        public virtual unsafe string PlatformVersion
        {
            // Native strings sit 28 bytes apart (24, 52, 80, 108, 136, ...), matching the
            // StdWString width, so a new field shifts every later offset.
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 24))); return result; }
        }

        public virtual unsafe string GallaViaVersion
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 52))); return result; }
        }

        public virtual unsafe string PhoneNumber
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 80))); return result; }
        }

        public virtual unsafe string HomeNetwork
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 108))); return result; }
        }

        public virtual unsafe string Dcid
        {
            get { string result = new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 136))); return result; }
        }

        public virtual unsafe IDeviceITPolicy ITPolicy
        {
            get { IDeviceITPolicy result = m_itpolicy; return result; }
        }

        public virtual unsafe string JavaRuntimeVersion
        {
            get 
            { 
                // The length check turns an empty native string into null, unlike PlatformVersion
                // or Dcid, which return "" in the same case.
                return Module1.GetNativeStringLength((StdWString*)((byte*)this.m_handheldSoftware + 164)) != 0u ? new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 164))) : null; 
            }
        }

        public virtual unsafe string DisplayLocale
        {
            get 
            { 
                // DisplayLocale at 192 continues the 28-byte stride after JavaRuntimeVersion at
                // 164.
                return Module1.GetNativeStringLength((StdWString*)((byte*)this.m_handheldSoftware + 192)) != 0u ? new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 192))) : null; 
            }
        }

        public virtual unsafe string LegalLocale
        {
            get 
            {
                // LegalLocale is not read from the record and is always null.
                return null; 
            }
        }

        public virtual unsafe string CurrentNetwork
        {
            get
            {
                // CurrentNetwork at 220 is the last string and is followed by the flagged integer
                // at 248.
                return Module1.GetNativeStringLength((StdWString*)((byte*)this.m_handheldSoftware + 220)) != 0u ? new string((char*)Module1.GetNativeStringChars((StdWString*)((byte*)this.m_handheldSoftware + 220))) : null;
            }

        }

        public virtual unsafe uint? BundleNumber
        {
            get
            {
                // HasFlaggedIntValue is checked first, so a missing bundle number gives null
                // rather than whatever value is stored.
                uint? result = Module1.HasFlaggedIntValue((FlaggedInt*)((byte*)this.m_handheldSoftware + 248)) ? (uint?)(uint)Module1.GetFlaggedIntValue((FlaggedInt*)((byte*)this.m_handheldSoftware + 248)) : null;
                return result;
            }
        }

        public virtual string DisplayShortVersion
        {
            get
            { 
                // BundleVersion is read only when BundleNumber has a value. Otherwise null goes to
                // Utilities alongside GallaViaVersion.
                string bundleVersion = BundleNumber.HasValue ? BundleVersion : null;
                return Utilities.GetDisplayShortVersion(bundleVersion, GallaViaVersion);
            }
        }

        public virtual string DisplayFullVersion
        {
            get
            { 
                string bundleVersion = BundleNumber.HasValue ? BundleVersion : null;
                // The full form also passes PlatformVersion, under the same bundle rule as the
                // short form.
                return Utilities.GetDisplayFullVersion(bundleVersion, GallaViaVersion, PlatformVersion);
            }
        }

        public virtual string SlsAuthorizationToken
        {
            get
            {
                // SlsAuthorizationToken is always null.
                return null;
            }
        }

        /// <summary>
        /// Both branches free only the native software record. m_itpolicy is left to its own owner.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
            else
            {
                this.FreeHandheldSoftware();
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
