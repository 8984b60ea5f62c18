/*
 * Disposal for the data sync channel: calling Dispose releases the native channel pointers through
 * ReleaseChannels and suppresses finalization.
 */
using System;
using CalneVio.Services.Device.DataChannel;

namespace CalneVio.Services.QNXDevice {
 public partial class DataSyncChannel : IDataSyncChannel, IDisposable {
 protected unsafe QNXControlChannelProxy* m_controlChannel;

 protected unsafe desktop_device_connection.IDataSyncControlChannel* m_dataSyncChannel;

 protected virtual void Dispose( bool disposing ) {
  if(disposing) {
   ReleaseChannels();
  }
 }

 public void Dispose() {
  Dispose(true);
  GC.SuppressFinalize(this);
 }
 }
}
