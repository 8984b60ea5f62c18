/*
 * Device-support service for one device, declared as a partial class. Construction registers the
 * shared static s_deviceProxy with the native notification layer for this device, passing the
 * proxy as it stands at that moment. Disposal, whether it starts from Dispose or from the
 * finalizer, ends in FinalDispose.
 */
#region Using Directives
using CalneVio.Services.Device.Events;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;

using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Common;
#endregion

namespace CalneVio.Services.Device.Support
{
    public unsafe partial class DeviceSupport : IDeviceSupportService, IDisposable
    {
        private DeviceInternal m_device;
        private DeviceSupportProxy* m_proxy;

        /// <summary>
        /// Static, so every DeviceSupport instance shares these two pointers.
        /// </summary>
        private static global::IGallaViaDeviceSupport* s_deviceSupport;
        private static DeviceSupportProxy* s_deviceProxy;

        #region Constructors
        internal DeviceSupport( IDeviceServiceValidator serviceValidator, DeviceInternal device )
        {
            this.m_device = device;

            DeviceNotifySupportNative.DeviceSupportNotifyRegisterGallaViaDevice(s_deviceProxy, device);
        }

        private void InternalDispose()
        {
            FinalDispose(); 
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// The body is empty, so an update passed here changes nothing.
        /// </summary>
        internal void LockedDeviceUpdateEvent( DeviceUpdateEventData update )
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Both branches reach FinalDispose: true goes through InternalDispose and false calls it
        /// directly, so the flag does not change what is released.
        /// </summary>
        protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] Boolean finalDispose )
        {
            if ( finalDispose )
            {
                InternalDispose();
            }
            else
            {
                FinalDispose();
            }
        }

        public void Dispose()
        {
            Dispose( true );
            // Suppressing finalization keeps ~DeviceSupport from running FinalDispose a second
            // time after an explicit Dispose.
            GC.SuppressFinalize( this );
        }

        ~DeviceSupport()
        {
            Dispose( false );
        }

        #endregion
    }
}
