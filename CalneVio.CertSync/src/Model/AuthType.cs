namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Used for binding to Authentication value of LdapSyncDataManager.xml
    /// </summary>
    ///
    public enum AuthType
    {
        /// <summary>
        /// Anonymous Authentication
        /// </summary>
        AuthAnonymous,

        /// <summary>
        /// Simple Authentication
        /// </summary>
        AuthSimple,

    };
}
