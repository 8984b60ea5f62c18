/*
 * WCF service contract that extends IMediaSharing with operations to start the Wi-Fi server for a
 * media source, shut it down, and read its status.
 */
using Torrora.Media.MobileMediaSync;
using ServiceModel = System.ServiceModel;

namespace Torrora.Media.Sync.MobileMediaSync
{
  [ServiceModel.ServiceContract]
  public interface IWifiServerChannel : IMediaSharing
  {
    [ServiceModel.OperationContract]
    void StartWifiServer( MediaSource mediaSource );

    [ServiceModel.OperationContract]
    void ShutDownWifiServer();

    [ServiceModel.OperationContract]
    WifiServerStatus GetCurrentWifiStatus();
  }
}
