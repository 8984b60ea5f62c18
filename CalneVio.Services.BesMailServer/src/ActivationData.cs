/*
 * Holds the data for one device activation: service book and policy bytes exposed through
 * IActivationData, plus public fields for PIN, radio type, pending key choice and the injection
 * result, which BesSession.CompleteActivation sets.
 */
using System;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces.BesIntegration;

internal class ActivationData : IActivationData
{
    /// <summary>
    /// Both flags start false and the PIN at zero; the two byte arrays stay null until assigned.
    /// </summary>
    public ActivationData() : base()
    {
        m_pin = 0;
        m_type = default(RadioType);
        m_bUsePendingKey = false;
        m_pendingKeyType = default(MailServer.EncryptKey.KeyType);
        m_bDeviceDataInjectionSucceeded = false;
    }

    #region IActivationData Members

    public virtual Byte[] ServiceBookData
    {
        get
        {
            return m_serviceBookData;
        }
        set
        {
            m_serviceBookData = value;
        }
    }

    public virtual Byte[] PolicyData
    {
        get
        {
            return m_policyData;
        }
        set
        {
            m_policyData = value;
        }
    }

    #endregion

    public UInt32 m_pin;
    public RadioType m_type;
    public Boolean m_bUsePendingKey;
    public MailServer.EncryptKey.KeyType m_pendingKeyType;
    public Boolean m_bDeviceDataInjectionSucceeded;

    protected Byte[] m_serviceBookData;
    protected Byte[] m_policyData;
}
