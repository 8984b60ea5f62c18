namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Different values the Certificate OverAllStatus can have
    /// </summary>
    ///
    public enum CertificateOverallStatus
    {
        // This is an overall Status of the Certificate
        // Irrespective of all geneie properties

        /// <summary>
        /// Default 
        /// </summary>
        NO_STATUS = -1,

        /// <summary>
        /// Status Unknown
        /// </summary>
        STATUS_UNKNOWN = 0,

        /// <summary>
        /// Status is Good
        /// </summary>
        STATUS_GOOD = 1,

        /// <summary>
        /// Status is Bad
        /// </summary>
        STATUS_BAD = 2
    } ;
}
