namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Configuration commit section for user configuration.
    /// </summary>
    public static class UserConfigurationSection
    {
        #region Constants

        /// <summary>
        /// Section of configuration that contains application options.
        /// </summary>
        public const string ApplicationOptionsSection = "ApplicationOptions";

        /// <summary>
        /// Section of configuration that contains common device options.
        /// </summary>
        public const string ApplicationDeviceSection = "Device";

        /// <summary>
        /// Section of configuration that contains application message options.
        /// </summary>
        public const string MessageSection = "Message";

        /// <summary>
        /// Section of configuration that contains application preconfigured settings.
        /// </summary>
        public const string PreconfiguredSettingsSection = "PreconfiguredSettings";

        #endregion
    }
}
