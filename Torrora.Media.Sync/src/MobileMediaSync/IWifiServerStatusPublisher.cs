/*
 * WCF contract for publishing Wi-Fi server status and for asking whether the desktop is running.
 */
using Torrora.Media.MobileMediaSync;
using ServiceModel = System.ServiceModel;

namespace Torrora.Media.Sync.MobileMediaSync
{
  [ServiceModel.ServiceContract]
  public interface IWifiServerStatusPublisher
  {
    /// <summary>
    /// One-way operation, so the caller does not wait for a reply.
    /// </summary>
    [ServiceModel.OperationContract( IsOneWay = true )]
    void PublishStatus( WifiServerStatus status );

    [ServiceModel.OperationContract]
    bool IsDesktopRunning();
  }
}
