/*
 * Declares a fixed set of QNX device service capabilities. Device-image backup, backup
 * transfer-size estimates, the backup, handheld agent and loader client services are reported as
 * supported; every other flag is false. The transfer-rate estimates are created lazily as a
 * QNXTransferRates object whose two rates are constants.
 */
using CalneVio.Services.Device;

/// <summary>
/// Both backup and restore report the same constant rate, 3495; nothing is measured.
/// </summary>
public class QNXTransferRates : ITransferRateEstimates
{
    public QNXTransferRates()
    {
    }

    public virtual uint DatabaseBackupTransferRate
    {
        get { return 3495U; }
    }

    public virtual uint DatabaseRestoreTransferRate
    {
        get { return 3495U; }
    }
}

internal class QNXDeviceServiceCapabilitiesImpl : IDeviceServiceCapabilities
{
    public QNXDeviceServiceCapabilitiesImpl()
    {
        // The estimates object is created on first use instead of in the constructor.
        m_transferRateEstimates = null;
    }

    /// <summary>
    /// Capability flags are constants, so the answers never change over the object's lifetime.
    /// </summary>
    public virtual bool BackupDatabaseBackupSupported
    {
        get { return false; }
    }

    public virtual bool BackupMediacardBackupSupported
    {
        get { return false; }
    }

    public virtual bool BackupDeviceImageBackupSupported
    {
        get { return true; }
    }

    public virtual bool BackupTransferSizeEstimatesSupported
    {
        get { return true; }
    }

    public virtual bool LoaderApplicationManagementSupported
    {
        get { return false; }
    }

    public virtual bool DeviceSwitchedByLoaderClient
    {
        get { return false; }
    }

    public virtual bool ServiceDatamodemSupported
    {
        get { return false; }
    }

    public virtual bool ServiceBackupSupported
    {
        get { return true; }
    }

    public virtual bool ServiceHandheldAgentSupported
    {
        get { return true; }
    }

    public virtual bool ServiceDatabaseSupported
    {
        get { return false; }
    }

    public virtual bool ServiceLoaderClientSupported
    {
        get { return true; }
    }

    public virtual bool ServiceActivationSupported
    {
        get { return false; }
    }

    public virtual bool ServiceConfigurationSupported
    {
        get { return false; }
    }

    public virtual bool ServiceDesktopChannelSupported
    {
        get { return false; }
    }

    public virtual bool ServiceAlxLoaderSupported
    {
        get { return false; }
    }

    public virtual bool ServiceIsEmailSubscriptionSupported
    {
        get { return false; }
    }

    public virtual ITransferRateEstimates TransferRateEstimates
    {
        get
        {
            // The first read creates the QNXTransferRates object, and later reads return that same
            // cached instance.
            if (m_transferRateEstimates == null)
            {
                m_transferRateEstimates = new QNXTransferRates();
            }
            return m_transferRateEstimates;
        }
    }

    private ITransferRateEstimates m_transferRateEstimates;
}
