/*
 * Holds a raw native packet pointer and follows the dispose pattern: Dispose(true) calls Free to
 * release it and then suppresses finalization.
 */
using System;

namespace CalneVio.Services.Device.DesktopChannel
{
    internal unsafe partial class IDesktopChannelPacketImpl : IDesktopChannelPacket, IDisposable
    {
        unsafe desktop_device_connection.IDesktopChannelPacket* m_packet;

        #region Disposable support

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
    }
}
