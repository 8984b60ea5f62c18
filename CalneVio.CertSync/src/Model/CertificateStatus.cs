namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Current certificate status
    /// </summary>
    ///
    public enum CertificateStatus
    {
        // Indicates whether a certificate is good or bad
        // This is based on just genie properties and not
        // on cert_expired or not etc

        /// <summary>
        /// Status is unknown
        /// </summary>
        StatusUnknown = 0,
        
        /// <summary>
        /// Status is good
        /// </summary>
        StatusGood = 1,
        
        /// <summary>
        /// Status is bad
        /// </summary>
        StatusBad = 2,

    }
}
