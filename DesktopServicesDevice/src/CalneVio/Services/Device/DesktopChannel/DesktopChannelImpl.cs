/*
 * Wraps a device's native desktop channel connection and opens it lazily. The constructor stores
 * the device and event handler and sets the connection pointer to null. GetRawChannelConnection
 * runs Connect the first time it is needed, and Dispose runs Disconnect through Free.
 */
using System;
using CalneVio.Services.Logging;
using static CalneVio.Services.Device.LogService;

namespace CalneVio.Services.Device.DesktopChannel
{
    internal unsafe partial class DesktopChannelImpl :
        InternalDeviceServiceValidator, IDesktopChannel, IDisposable
    {
        DeviceInternal m_device;
        IDesktopChannelEventHandler m_eventHandler = null;
        unsafe desktop_device_connection.IDesktopChannelConnection* m_connection;

        #region Constructor
        
        public unsafe DesktopChannelImpl(IDeviceServiceValidator serviceValidator, DeviceInternal device, IDesktopChannelEventHandler eventHandler): base(serviceValidator)
        {
            m_device = device;
            m_eventHandler = eventHandler;
            m_connection = null;
        }

        #endregion

        #region Disposable support

        private void Free()
        {
            Disconnect();
        }



        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDesktopChannelHandler Members

        /// <summary>
        /// Connect runs whenever m_connection is null, not only on the first call. If Connect
        /// leaves it null, this method returns null, so callers must check the pointer before use.
        /// </summary>
        public unsafe desktop_device_connection.IDesktopChannelConnection* GetRawChannelConnection()
        {
            if (m_connection == null)
            {
                this.Connect();
            }

            return m_connection;
        }

        #endregion
    }
}
