/*
 * Answers yes/no questions about a WifiServerStatus by testing it against fixed sets of enum
 * values, and maps a "UsbFinished" status back to its plain state. Each status combines a server
 * state (off, on, transferring) with an optional USB phase, so each check groups the variants of
 * one state or of one phase. NotSupported answers false to every question here, and NotSupported
 * or any unlisted value passes through NextStatusAfterUsbFinished unchanged.
 */
namespace Torrora.Media.MobileMediaSync
{
    /// <summary>
    /// Questions the media feature module (CalneVio.Media) asks of a Wi-Fi server status: whether the server is on, transferring,
    /// supported, in a USB sync or just past one, and which status it goes back to after a USB sync.
    /// </summary>
    public static class WifiServerStatusQueries
    {
        public static bool IsServerOn(this WifiServerStatus status)
        {
            // Transferring counts as on: IsServerOn accepts every status IsServerTransferring
            // accepts, so ServerOnTransferringUsbFinished is on as well.
            return status == WifiServerStatus.ServerOn || status == WifiServerStatus.ServerOnUsbInitializing ||
                   status == WifiServerStatus.ServerOnUsbFinished || status.IsServerTransferring();
        }

        public static bool IsServerTransferring(this WifiServerStatus status)
        {
            return status == WifiServerStatus.ServerOnTransferring || status == WifiServerStatus.ServerOnTransferringUsbInitializing ||
                   status == WifiServerStatus.ServerOnTransferringUsbFinished;
        }

        public static bool IsSupported(this WifiServerStatus status)
        {
            return status != WifiServerStatus.NotSupported;
        }

        public static bool IsUsbActive(this WifiServerStatus status)
        {
            // Only the three "UsbInitializing" variants count as active, and none of them is a
            // "UsbFinished" status, so no status is both IsUsbActive and IsUsbFinished.
            return status == WifiServerStatus.ServerOffUsbInitializing || status == WifiServerStatus.ServerOnUsbInitializing ||
                   status == WifiServerStatus.ServerOnTransferringUsbInitializing;
        }

        public static bool IsUsbFinished(this WifiServerStatus status)
        {
            return status == WifiServerStatus.ServerOffUsbFinished || status == WifiServerStatus.ServerOnUsbFinished ||
                   status == WifiServerStatus.ServerOnTransferringUsbFinished;
        }

        /// <summary>
        /// Drops the "UsbFinished" phase and keeps the server state, e.g. ServerOnUsbFinished gives
        /// ServerOn; every other status, including the "UsbInitializing" ones, is returned as
        /// given.
        /// </summary>
        public static WifiServerStatus NextStatusAfterUsbFinished(this WifiServerStatus status)
        {
            switch (status)
            {
                case WifiServerStatus.ServerOffUsbFinished:
                    return WifiServerStatus.ServerOff;
                case WifiServerStatus.ServerOnUsbFinished:
                    return WifiServerStatus.ServerOn;
                case WifiServerStatus.ServerOnTransferringUsbFinished:
                    return WifiServerStatus.ServerOnTransferring;
                default:
                    return status;
            }
        }
    }
}
