namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// This enum contains different servers
    /// </summary>
    /// 
    public enum ServerType
    {
        /// <summary>
        /// Crl Server
        /// </summary>
        CrlServer = 0,

        /// <summary>
        /// Ocsp Server
        /// </summary>
        OcspServer,

        /// <summary>
        /// Ldap Server
        /// </summary>
        LdapServer,

        /// <summary>
        /// Generic Server
        /// </summary>
        GenericServer,

    };
}
