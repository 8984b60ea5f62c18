namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Indicates the current status of the Keystore password
    /// </summary>
    public enum KeyStorePasswordStatus
    {
        /// <summary>
        /// Status: password not set for the keystore
        /// </summary>
        StatusPasswordUnset = 1,


        /// <summary>
        /// Status: password not specified for the keystore
        /// </summary>
        StatusPasswordRequired,

        /// <summary>
        /// Stattus: password is valid
        /// </summary>
        StatusPasswordOkay,
    }
}
