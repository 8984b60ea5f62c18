/*
 * Holds a device and a native transport-notify pointer, both set once in the constructor and kept
 * as public fields for other code to read.
 */
using System.Runtime.Remoting;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DesktopChannel;


internal partial class DesktopChannelEventHandler : IDesktopChannelEventHandler
{
  public unsafe desktop_device_connection.ITransportNotify* m_notify;
  public IDevice m_device;

  public unsafe DesktopChannelEventHandler(IDevice device, desktop_device_connection.ITransportNotify* notify) 
  {
    m_notify = notify; m_device = device; 
  }
}
