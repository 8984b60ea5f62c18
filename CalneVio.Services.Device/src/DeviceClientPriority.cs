using System.Threading;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// How long a client waits for AcquireDeviceRequest (its timeoutMilliseconds argument), by the kind of client.
    /// Named by AppManagement's calls.
    /// </summary>
    public static class DeviceClientPriority
    {
        /// <summary>A user at the screen waits until the device is free, as the other interactive callers (-1).</summary>
        public static readonly int InteractiveUser = Timeout.Infinite;
    }
}
