#region Using Directives

using NativeDevice;
#endregion

namespace CalneVio.Services.Device.DatabaseAPI
{   
    #region DatabaseFactory
    public static class DatabaseFactory
    {
        /// <summary>
        /// Returns a summary with default fields, which callers fill in through its setters.
        /// </summary>
        public static IDatabaseSummary CreateSummary()
        {
            return new IDatabaseSummaryImpl();
        }

        /// <summary>
        /// Returns an empty encoding set, which callers fill through AddEncoding.
        /// </summary>
        public static unsafe IDatabaseEncoding CreateEncoding()
        {
            return new IDatabaseEncodingImpl(encoding_tag.Create());
        }

        /// <summary>
        /// Returns an empty record, which callers fill and then add to a database.
        /// </summary>
        public static unsafe IDatabaseRecord CreateRecord()
        {
            return new IDatabaseRecordImpl(NativeDevice.Utilities.CreateRecord());
        }
    }
    #endregion
}
