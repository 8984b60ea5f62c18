using System;

namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// The types of tab filters for an certificate
    /// </summary>
    ///
    [Flags]
    public enum CertTabFiltersTypes : uint
    {
        /// <summary>
        /// filter for personal tab
        /// </summary>
        FilterPersonalTab = 0x1,

        /// <summary>
        /// filter for other tab
        /// </summary>
        FilterOtherTabs = 0xFFFFFFFE
    }
}
