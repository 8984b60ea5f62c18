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
            IDatabaseSummary summary = new IDatabaseSummaryImpl();
            return summary;
        }
    }
    #endregion
}
