namespace CalneVio.CertSync.Model
{
	/// <summary>
	/// Error codes returned during certificate sync and results
	/// </summary>
	/// 
	public enum CertificateErrorCode
	{
		/// <summary>
		/// Error to indicate Failure to extract private key due 
		/// to cryptographic failure
		/// </summary>
		ERROR_CANNOT_EXTRACT_PRIVATE_KEY = 32,

		/// <summary>
		/// Error to indicate Private key not available
		/// </summary>
		ERROR_PRIVATE_KEY_NOT_AVAILABLE = 33,

        /// <summary>
        /// Error to indicate Failure to sync cert with Handheld
        /// </summary>
        ERROR_CANNOT_SYNC_CERTIFICATE = 34
	}
}
