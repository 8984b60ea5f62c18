/*
 * Contract for the wireless sync server. It reports whether the server is supported and its
 * current status, and exposes the device configuration and synchronizer. It has calls to
 * initialize it with a data source and change handler, to start it up, and to start or stop the
 * mobile sync server, and it must be disposed.
 */
using System;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Source;
using ServiceModel = System.ServiceModel;

namespace Torrora.Media.Sync.MobileMediaSync
{
  public interface IMobileMediaSyncServer : IDisposable
  {
    bool IsServerSupported { get; }
    WifiServerStatus Status { get; }

    IMobileMediaSyncDeviceConfigurationManager DeviceConfiguration { get; }
    IMobileMediaSyncDeviceSynchronizer DeviceSynchronizer { get; }

    void Initialize( DataSource source, MobileChangeHandler changeHandler );
    void StartMobileSyncServer( DataSource dataSource );
    void StopMobileSyncServer();
    void Startup();
  }
}
