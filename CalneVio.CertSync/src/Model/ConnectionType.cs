namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// This class encapsulates the connection type with ldap server
    /// </summary>
    ///
    public enum ConnectionTypes
    {
        /// <summary>
        /// Default connection type
        /// </summary>
        ConnectionDefault,

        /// <summary>
        /// Secure connection type (Secure Socket Layer(SSL))
        /// </summary>
        ConnectionSsl,

        // Name SyncOptionsViewModel uses.
        SSL = ConnectionSsl,

    };
}
