using Torrora.Media.MobileMediaSync;

namespace Torrora.Media
{
    /// <summary>
    /// The Wi-Fi server's status one step toward a USB sync: while a USB sync runs the server keeps its state (off,
    /// on, transferring) with "UsbInitializing", and when it ends with "UsbFinished". Other statuses stay as they are.
    /// </summary>
    public static class WifiServerStatusExtensions
    {
        public static WifiServerStatus NextStatusTowardUsbActive(this WifiServerStatus status)
        {
            switch (status)
            {
                case WifiServerStatus.ServerOff:
                case WifiServerStatus.ServerOffUsbFinished:
                    return WifiServerStatus.ServerOffUsbInitializing;
                case WifiServerStatus.ServerOn:
                case WifiServerStatus.ServerOnUsbFinished:
                    return WifiServerStatus.ServerOnUsbInitializing;
                case WifiServerStatus.ServerOnTransferring:
                case WifiServerStatus.ServerOnTransferringUsbFinished:
                    return WifiServerStatus.ServerOnTransferringUsbInitializing;
                default:
                    return status;
            }
        }

        public static WifiServerStatus NextStatusTowardUsbFinished(this WifiServerStatus status)
        {
            switch (status)
            {
                case WifiServerStatus.ServerOff:
                case WifiServerStatus.ServerOffUsbInitializing:
                    return WifiServerStatus.ServerOffUsbFinished;
                case WifiServerStatus.ServerOn:
                case WifiServerStatus.ServerOnUsbInitializing:
                    return WifiServerStatus.ServerOnUsbFinished;
                case WifiServerStatus.ServerOnTransferring:
                case WifiServerStatus.ServerOnTransferringUsbInitializing:
                    return WifiServerStatus.ServerOnTransferringUsbFinished;
                default:
                    return status;
            }
        }
    }
}
