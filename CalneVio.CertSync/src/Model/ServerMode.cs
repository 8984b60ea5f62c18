using System;

namespace CalneVio.CertSync.Model
{
    /// <summary>
    ///  Used to identify the mode attribute of specific server type.
    ///  The mode attribute specifies the mode of the server on the handheld.
    /// </summary>
    [Flags]
    public enum ServerMode : uint
    {
        /// <summary>
        /// None mode is used when the mode of the server element is not provided on the handheld.
        /// </summary>
        ModeNone = 0x0,

        /// <summary>
        /// If Mode attribute is not specified and the CertExtensions attribute of any other
        /// syncWithServer action is TRUE, then the server mode is set to MODE_CERT_EXTENSIONS.
        /// This indicates that the other server entries are used for servers publishes certificates
        /// in the certificate extensions. They don't have their own server entry.
        /// </summary>
        ModeCertExtensions = 0x1,

        /// <summary>
        /// If mode attribute is to MODE_SPECIFIED,  it indicates that the specific server entry is
        /// Specified in the <SignatureVerifyProps> / <EncryptionProps> element.
        /// </summary>
        ModeSpecified = 0x2,

        /// <summary>
        /// If mode attribute is MODE_ENABLED, it indicates that the specific server entry is Enabled
        /// but not Specified in the <SignatureVerifyProps> / <EncryptionProps> element.
        /// </summary>
        ModeEnabled = 0x4,
    };
}
