namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Supported Audio Defaults
    /// </summary>
    internal static class SupportedAudioSettingDefaults
    {
        /// <summary>
        /// Two channels are assumed when a device reports none.
        /// </summary>
        public const int AudioChannelSupport = 2;
    }
}
