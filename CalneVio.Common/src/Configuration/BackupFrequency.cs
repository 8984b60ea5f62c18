using Torrora.Common.Utilities.Attributes;
using CalneVio.Services.Configuration;

namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// The backup frequency
    /// </summary>
    public enum BackupFrequency
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Daily
        /// </summary>
        Daily,

        /// <summary>
        /// Weekly
        /// </summary>
        Weekly,

        /// <summary>
        /// BiWeekly (every two weeks)
        /// </summary>
        BiWeekly,

        /// <summary>
        /// Monthly
        /// </summary>
        Monthly,
    }
}
