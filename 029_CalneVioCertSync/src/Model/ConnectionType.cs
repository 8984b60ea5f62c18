namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// This class encapsulates the connection type with ldap server
    /// </summary>
    ///
    public enum ConnectionType
    {
        /// <summary>
        /// Default connection type
        /// </summary>
        ConnectionDefault,

        /// <summary>
        /// Secure connection type (Secure Socket Layer(SSL))
        /// </summary>
        ConnectionSsl,

    };
}
