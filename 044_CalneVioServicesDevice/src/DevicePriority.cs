namespace CalneVio.Services.Device
{
    /// <summary>
    /// Priority values for AcquireDeviceRequest. Lower numbers are shared first.
    /// </summary>
    public class DevicePriority
    {
        public static readonly int NewDeviceWizard = (int)0;
        public static readonly int High = (int)10;
        public static readonly int Normal = (int)20;
        public static readonly int Low = (int)30;
        /// <summary>
        /// 10 * 100 = 1000, so media sync clients are served after Low (30) and every other value
        /// here.
        /// </summary>
        public static readonly int MediaSync = (int)(High * 100); // Mediasync device clients scheduled evenly after high priority clients

    }
}
