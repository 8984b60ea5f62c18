namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    using System.Collections.Specialized;
    using System.Text;

    using log4net;

    using Torrora.Common.Utilities;
    using CalneVio.Services.Logging;

    /// <summary>
    /// A helper class to instantiate a log4net log
    /// </summary>
    internal static class LogService
    {
        /// <summary>
        /// Logger object used to log messages
        /// </summary>
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Services.ControlChannelWebClient");
    }

    /// <summary>
    /// Helper functions to get collection information.
    /// </summary>
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// Converts the collection to a string
        /// </summary>
        /// <param name="collection">NameValueCollection to convert to a string</param>
        /// <returns>string representing the nameValue collection</returns>
        public static string LogToString(this NameValueCollection collection)
        {
            var builder = new StringBuilder();
            foreach (string key in collection.AllKeys)
            {
                // The output is for logging only; values are written without escaping, so output
                // can be ambiguous when keys or values contain "=" or brackets.
                builder.Append(" [ ").Append(key).Append("=").Append(collection[key]).Append(" ] ");
            }

            return builder.ToString();
        }
    }
}
