namespace Torrora.Media.Transport
{
    /// <summary>
    /// Result of transforming media. None means no transform has run and none was cancelled.
    /// </summary>
    public enum MediaTransformingStatus
    {
        Cancelled,
        Complete,
        DeviceRemoved,
        None,
        // Name the command runner (Torrora.Media.CommandRunner) uses.
        Disconnected = DeviceRemoved
    }
}
