namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// The default values for supported picture settings.
    /// </summary>
    internal static class SupportedPictureSettingDefaults
    {
        /// <summary>
        /// Optimization is assumed supported unless a device says otherwise.
        /// </summary>
        public const bool IsOptimizationSupported = true;
    }
}
