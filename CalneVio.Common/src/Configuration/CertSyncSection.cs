namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Setting names read and written under the certificate sync configuration section. Each
    /// constant is the stored key itself, so renaming a value orphans settings already saved under
    /// the old name. The text entries hold X.500 names of signing and decryption certificates used
    /// as defaults; the boolean entries choose which certificate categories are listed and whether
    /// the Entrust store is used.
    /// </summary>
    public static class CertSyncSection
    {
        /// <summary>
        /// Text value; containing x.500 names of signing certificates to use as defaults.
        /// </summary>
        public const string DefaultSigningKeys = "DefaultSigningKeys";

        /// <summary>
        /// Text value; containing x.500 names of decryption certificates to use as defaults.
        /// </summary>
        public const string DefaultDecryptionKeys = "DefaultDecryptionKeys";

        /// <summary>
        /// Boolean value; whether to show the personal certificates.
        /// </summary>
        public const string ShowPersonalCertificatesOnly = "ShowPersonalCertificatesOnly";

        /// <summary>
        /// Boolean value; whether to show the email certificates.
        /// </summary>
        public const string ShowEmailCertificates = "ShowEmailCertificates";

        /// <summary>
        /// Boolean value; whether to show the authentication certificates.
        /// </summary>
        public const string ShowAuthCertificates = "ShowAuthCertificates";

        /// <summary>
        /// Boolean value; whether to show the other certificates.
        /// </summary>
        public const string ShowOtherCertificates = "ShowOtherCertificates";

        /// <summary>
        /// Boolean value; whether to use the Entrust certificate store.
        /// </summary>
        public const string UseEntrust = "UseEntrust";

        /// <summary>
        /// Text value containing the folder location of the recently used or default initialization file (most likely key.ini)
        /// </summary>
        public const string DefaultInitializationPath = "DefaultInitializationPath";
    }
}
