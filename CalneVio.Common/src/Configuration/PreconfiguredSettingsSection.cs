namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Configuration per-user section for Preconfigured Settings.
    /// </summary>
    public static class PreconfiguredSettingsSection
    {
        #region Constants

        /// <summary>
        /// Entry holding the PIN of the target device.
        /// </summary>
        public const string TargetDevicePin = "TargetDevicePin";

        #endregion
    }
}
