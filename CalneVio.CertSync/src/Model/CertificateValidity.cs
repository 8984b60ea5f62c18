namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Indicates certificate validity
    /// </summary>
    ///
    public enum CertificateValidity
    {
        /// <summary>
        /// Validity is unknown
        /// </summary>
        VALIDITY_UNKNOWN = 0,
        
        /// <summary>
        /// Certificate is valid
        /// </summary>
        VALIDITY_VALID,
        
        /// <summary>
        /// Certificate has expired
        /// </summary>
        VALIDITY_EXPIRED,
        
        /// <summary>
        /// Certificate is not yet valid
        /// </summary>
        VALIDITY_NOT_YET_VALID,

        /// <summary>
        /// Certificate valitdity is invalid
        /// </summary>
        VALIDITY_INVALID
    };
}
