using Torrora.Common.Utilities.Attributes;
namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Intervals for automatic backup
    /// </summary>
    [CoverageExclude]
    public static class AutoBackup
    {
        /// <summary>
        /// AutoBackup Daily
        /// </summary>
        public const long Daily = 1;

        /// <summary>
        /// AutoBackup Weekly
        /// </summary>
        public const long Weekly = 7;

        /// <summary>
        /// AutoBackup BiWeekly
        /// </summary>
        public const long BiWeekly = 14;

        /// <summary>
        /// AutoBackup Monthly
        /// </summary>
        public const long Monthly = 30;
    }
}
