namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// E-mail settings of the BES user profile (CalneVio.Services.BesIntegration BesEmailSettings). Members are those CalneVio.CertSync uses.
    /// </summary>
    public interface IBesEmailSettings
    {
        string EmailAddress { get; }

        bool IsSMIMEEnabledServer { get; }

        bool IsDeviceSMIMECapable { get; }

        /// <summary>Write-only: the certificate bundle is handed to the mail configuration.</summary>
        byte[] UserCertificateData { set; }
    }
}
