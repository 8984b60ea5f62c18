/// <summary>
/// The native half of BesConfiguration: copies the settings from and to the native configuration.
/// </summary>
internal partial class BesConfiguration
{
    /// <summary>
    /// Copies every value of the native configuration into the managed fields.
    /// </summary>
    public unsafe void Load()
    {
        MailServer.Configuration.Values values = m_pConfig->Data;
        m_AutoSignature = values.AutoSignature;
        m_ServiceName = values.ServiceName;
        m_ServiceUID = values.ServiceUID;
        m_IsSentItemsSaveEnabled = values.SentItemsSave;
        m_UserId = values.UserId;
        m_GetSMIMEEnabledServer = values.SMIMEEnabledServer;
        m_GetDeviceSMIMECapable = values.DeviceSMIMECapable;
        m_EmailAddress = values.EmailAddress;
    }

    /// <summary>
    /// Writes back only the auto-signature, service name, sent-items flag and user certificate
    /// data; the user id, the SMIME flags and the e-mail address are not written.
    /// </summary>
    public virtual unsafe void Save()
    {
        MailServer.Configuration.Values values = m_pConfig->Data;
        values.AutoSignature = m_AutoSignature;
        values.ServiceName = m_ServiceName;
        values.SentItemsSave = m_IsSentItemsSaveEnabled;
        values.UserCertificateData = m_UserCertificateData;
    }
}
