namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Unique Ids for help menu items.
    /// </summary>
    public static class HelpMenuItems
    {
        /// <summary>
        /// unique id for Support Resource
        /// </summary>
        public const string SupportResources = "SupportResources";

        /// <summary>
        /// unique id for wifi help
        /// </summary>
        public const string WifiHelp = "WifiHelp";

        /// <summary>
        /// unique id for device sync
        /// </summary>
        public const string SyncDataHelp = "SyncDataHelp";

    }
}
