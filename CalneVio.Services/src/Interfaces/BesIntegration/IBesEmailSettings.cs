namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// E-mail settings of the BES user profile (039 BesEmailSettings). Members are those 029 uses.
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
