namespace CalneVio.Services.Device
{
    /// <summary>
    /// Priority values for AcquireDeviceRequest. Lower numbers are shared first.
    /// </summary>
    public class DevicePriority
    {
        public static readonly int NewDeviceWizard = 0;
        public static readonly int High = 10;
        public static readonly int Normal = 20;
        public static readonly int Low = 30;
        /// <summary>
        /// 10 * 100 = 1000, so media sync clients are served after Low (30) and every other value
        /// here.
        /// </summary>
        public static readonly int MediaSync = High * 100; // Mediasync device clients scheduled evenly after high priority clients

    }
}
