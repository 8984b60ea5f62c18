namespace Torrora.Media.MobileMediaSync
{
    /// <summary>The wifi server status.</summary>
    public enum WifiServerStatus
    {
        /// <summary>Whether the plug-in being used does not support querying the server status.</summary>
        NotSupported,
        /// <summary>Used to ping the server.</summary>
        Ping,
        /// <summary>Whether the wifi server is off.</summary>
        ServerOff,
        /// <summary>Whether the server is off due to an error.</summary>
        ServerOffDueToError,
        /// <summary>Whether the wifi server is off because USB is initializing.</summary>
        ServerOffUsbInitializing,
        /// <summary>Whether the wifi server is off because USB has finished.</summary>
        ServerOffUsbFinished,
        /// <summary>Whether the wifi server is on.</summary>
        ServerOn,
        /// <summary>Whether the wifi server is on because USB is initializing.</summary>
        ServerOnUsbInitializing,
        /// <summary>Whether the wifi server is on because USB has finished.</summary>
        ServerOnUsbFinished,
        /// <summary>Whether transfering is on.</summary>
        ServerOnTransferring,
        /// <summary>Whether transfering is on and USB is initializing.</summary>
        ServerOnTransferringUsbInitializing,
        /// <summary>Whether transfering is on and USB has finished.</summary>
        ServerOnTransferringUsbFinished,
        // Names the media sync engine's Wi-Fi server (Torrora.Media.Sync) uses.
        Disabled = ServerOff, StartFailed = ServerOffDueToError, WaitingForServerConfirm = ServerOnTransferringUsbFinished + 1,
        // Names the media feature module (CalneVio.Media) uses: aliases where they mean a status above; the other states its
        // button shows (no status yet, a device-started or cancelled transfer, idle, a transfer error, a finished
        // host transfer, the end of the Wi-Fi session) are new values.
        NotReadyDisabled = ServerOff, NotReadyError = ServerOffDueToError, NotReadyStarting = WaitingForServerConfirm,
        ReadyAvailable = ServerOn, ReadyHostSyncRequestInProgress = ServerOnTransferring, ServerNotAvailable = NotSupported,
        UsbEnd = ServerOffUsbFinished, NotInitialized = WaitingForServerConfirm + 1, ReadyDeviceSyncRequestInProgress,
        ReadyHostSyncRequestCancel, ReadyIdle, ReadyWithTransferError, ReadyHostSyncRequestComplete, WifiEnding,
    }
}
