namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Different types of filters based on certificate type
    /// </summary>
    ///
    public enum CertificateFilterType
    {
        /// <summary>
        /// default filter
        /// </summary>
        Default = 0,

        FilterByNone = Default,

        /// <summary>
        /// filter personal certificates
        /// </summary>
        FilterPersonal = 0x1,

        /// <summary>
        /// filter others certificates
        /// </summary>
        FilterOthers = 0x2,

        /// <summary>
        /// filter CA certificates
        /// </summary>
        FilterCa = 0x3,

        /// <summary>
        /// filter ROOT certificates
        /// </summary>
        FilterRoot = 0x4,
    };
}
