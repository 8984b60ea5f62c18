namespace CalneVio.CertSync.Model
{
    /// <summary>
    /// Security level of the device identified by the device security attribute in the device configuration.
    /// If the device configuration does not specify the security attribute, 
    /// then Medium is used as the default security level.
    /// </summary>
    public enum SecurityLevel
    {
        /// <summary>
        /// Low - Expect to store the private and public keys on the device. The private key will be stored in wrapped 
        /// format and if the device is password protected, then it will be encrypted in 256-bit AES with the 
        /// hashed device password (16KB of data is collected from for this). During private key decryption, 
        /// the MDP component will first prompt the user for the device password by displaying the appropriate device's 
        /// lock/unlock screen and will proceed with decrypting the private key only if the user enters the correct password.
        /// <p/>
        /// Note: The user must be given a certain number (2) of retries to enter the password. After the user fails to 
        /// enter the correct password within the given limit, the device will be locked. Once the device is locked, 
        /// a destructive wipe can be initiated by the IT Admin via the clientless wipe feature; otherwise, 
        /// the user is expected to contact the IT Admin via customer support to initiate a destructive wipe action.
        /// <p/>
        /// If the device is not protected by the platform, then the private key will be stored wrapped (not encrypted) in the device. 
        /// The master encryption key for wrapping the private key could still be stored in a 256-bit AES key on the device until 
        /// a wrapped key storage scheme is developed. 
        /// </summary>
        Low = 1,

        /// <summary>
        /// High - Expect to store only the public key on the device. The private key will be stored only 
        /// on the smartcard/token on the device. During initial provisioning of the device, an existing 
        /// smartcard/token (with pre-populated certificate or pre-provisioned with an enrolled certificate) 
        /// would be expected (something inserted into the media slot). This method will be chosen when the 
        /// IT Admin is set up the device (via policy) to use smartcard based authentication.
        /// </summary>
        High = 2,

        /// <summary>
        /// Medium - Expect to store the private and public keys on the device. At least DC Data will be enabled 
        /// by the device via policy thus ensuring that the private key will be stored wrapped (not encrypted) in 
        /// the device. The master encryption key for wrapping the private key could still be stored in a 
        /// 256-bit AES key on the device until a wrapped key storage scheme is developed. 
        /// </summary>
        Medium = 3
    };
}
