namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Indicates the certificate source.
    /// </summary>
    public enum CertificateSource
    {
        // cert source type
        // refer enum CertSourceType in types.h

        /// <summary>
        /// Certificate was issued by a certificate authority
        /// </summary>
        SourceTypeCapi = 1,

        /// <summary>
        /// Certificate was issued by Handheld
        /// </summary>
        SourceTypeHandheld,

        /// <summary>
        /// Certificate was issued by a smartcard
        /// </summary>
        SourceTypeSmartcard,

        /// <summary>
        /// Certificate was stored in LDAP directory
        /// </summary>
        SourceTypeLdap,

        /// <summary>
        /// Personal Certificate stored in certificate authority database
        /// </summary>
        SourceTypeEntrustPersonal,

        /// <summary>
        /// Certificate stored in certificate authority database
        /// </summary>
        SourceTypeEntrustNonpersonal,

        /// <summary>
        /// Certificate source is unknown
        /// </summary>
        SourceTypeUnknown,

    }
}
