/*
 * Message texts for logging in the characteristics code, all fixed except one that formats a
 * hardware id.
 */
namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Logging messages reused in this class.
    /// </summary>
    internal static class LogMessages
    {
        #region Static and Constant Fields

        /// <summary>
        /// Parsing and reading failures get separate texts, so the log shows whether the file's
        /// content or the file access failed.
        /// </summary>
        internal const string ErrorParsingSupportedDevicesXml = "Error parsing DeviceCharacteristics.xml";
        internal const string ErrorReadingSupportedDevicesXml = "Error reading DeviceCharacteristics.xml";
        internal const string NoCharacteristicsLoaded = "No device characteristics loaded";
        internal const string QueryForModuleExceptionMessage = "Query for ModelInfo raised exception";
        /// <summary>
        /// Pass hwid to string.Format: {0:X} writes it as uppercase hexadecimal, so hwid 255
        /// appears as FF.
        /// </summary>
        internal const string CharacteristicsMissingException = "No device characteristics found for hwid={0:X}";

        #endregion
    }
}
