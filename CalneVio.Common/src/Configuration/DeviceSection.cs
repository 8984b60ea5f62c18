namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Configuration commit section for device (per user, per machine).
    /// </summary>
    public static class DeviceSection
    {

		#region Fields

		#region string fields
        /// <summary>
        /// Public key of the current device.
        /// </summary>
        public const string CurrentDevice = "CurrentDevice";
		#endregion
        /// <summary>
        /// IsFirstDevice depreciated
        /// </summary>
        public const string LegacySilentInstallFirstDevice = "FirstDevice";
        #endregion
        
    }
}
