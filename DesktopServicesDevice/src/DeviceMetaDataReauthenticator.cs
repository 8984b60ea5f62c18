/*
 * Lets a device's reauthentication be passed around as a delegate that takes a channel, calls
 * AuthenticateDevice, and only logs failure.
 */
using System;
using CalneVio.Services.Device;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;

internal class DeviceMetaDataReauthenticator {
 private QNXDeviceInternal m_device;

 private void Run( WebClientTorroraTablet channel ) {
  // The session id filled in by authentication is discarded.
  string session_id = null;

  if( m_device.AuthenticateDevice( channel, ref session_id, false ) == false ) {
   LogService.Logger.ErrorFormat( "[MetadataClient] Unable to reauthenticate" );
  }
 }

 public DeviceMetaDataReauthenticator( QNXDeviceInternal device ) {
  m_device = device;
 }

 public Action<WebClientTorroraTablet> ToDelegate() {
  return Run;
 }
}
