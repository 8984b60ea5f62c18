// ReSharper disable once CheckNamespace
namespace Torrora.Media.CommandRunner.SyncEvents
{
    /// <summary>
    /// Why a synchronisation was cancelled.
    /// </summary>
    public enum SyncCanceledReason
    {
        CancelClicked,
        DeviceDisconnected,
        // Name the media sync engine (061) uses.
        DeviceDisconnect = DeviceDisconnected,
        // Names the media feature module (038) uses.
        Cancelled = CancelClicked, UserCanceled = CancelClicked
    }
}
