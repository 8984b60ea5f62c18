namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Configuration per-user section for Messages.
    /// </summary>
    public static class MessageSection
    {
        #region Constants

        /// <summary>
        /// Boolean entry whether to show the device detected prompt related to a BES.
        /// </summary>
        public const string ShowDeviceDetectedPrompt = "ShowDeviceDetectedPrompt";

        /// <summary>
        /// Enumeration entry whether to show the device detected prompt related to a BES and in which way.
        /// </summary>
        public const string DeviceDetectedPromptSetting = "DeviceDetectedPromptSetting";

        #endregion
    }
}
