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
        // Name the media sync engine (Torrora.Media.Sync) uses.
        DeviceDisconnect = DeviceDisconnected,
        // Names the media feature module (CalneVio.Media) uses.
        Cancelled = CancelClicked, UserCanceled = CancelClicked
    }
}
