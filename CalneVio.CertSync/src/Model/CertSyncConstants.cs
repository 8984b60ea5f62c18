/*
 * Holds the device database names and LDAP port numbers used by the sync code. It also defines the
 * context object given to each per-database command and the minimal device-client identity passed
 * when a device is acquired.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalneVio.CertSync.Model
{
    internal class CertSyncConstants
    {
        #region Constructor

        public CertSyncConstants()
        {
        }

        #endregion

        #region Database Names

        public static string KeyStoreManagerDatabaseName = "KeyStoreManager";
        public static string CertOptionsDatabaseName = "Certificate Options";
        public static string AddressBookDatabaseName = "Address Book";
        public static string RandomPoolDatabaseName = "Random Pool";

        public static string HandheldKeyStore = "Handheld Key Store";
        public static string TrustedKeyStore = "Trusted Key Store";
        #endregion

        #region Port Definitions
        /// <summary>
        /// Standard LDAP port for plain connections; 636 below is the standard port for LDAP over
        /// SSL.
        /// </summary>
        public static int LDAPPort = 389;

        public static int SSLLDAPPort = 636;

        #endregion
    }

    #region DatabaseOperationContext
    /// <summary>
    /// Built once per matched database by CertSyncModel.DeviceDatabaseOperation and passed as the
    /// parameter to that database's command, so the command can reach the access objects, the
    /// database description and the device. Private setters keep the values fixed after
    /// construction.
    /// </summary>
    internal class DatabaseOperationContext
    {
        public DatabaseOperationContext(DeviceDbAccess dbAccess,
                        CalneVio.Services.Device.DatabaseAPI.IDatabaseInformation dbInfo,
                        DeviceDbServiceAccessManager dbSrvAccessMgr, CalneVio.Services.Device.IDevice currentDevice)
        {
            DbAccess = dbAccess;
            DbInfo = dbInfo;
            DbServiceAccessMgr = dbSrvAccessMgr;
            CurrentDevice = currentDevice;
        }
        public DeviceDbAccess DbAccess
        {
            get;
            private set;
        }
        public CalneVio.Services.Device.DatabaseAPI.IDatabaseInformation DbInfo
        {
            get;
            private set;
        }
        public DeviceDbServiceAccessManager DbServiceAccessMgr
        {
            get;
            private set;
        }
        public CalneVio.Services.Device.IDevice CurrentDevice
        {
            get;
            private set;
        }

    }
    #endregion

    #region IDeviceClientImpl
    /// <summary>
    /// Passed to AcquireDeviceRequest to identify the caller as "CertSync"; it reports no status
    /// and supplies no operation-context strings, so the ref argument is left unchanged.
    /// </summary>
    internal class IDeviceClientImpl : CalneVio.Services.Device.IDeviceClient
    {
        public string Name
        {
            get { return "CertSync"; }
        }

        public string Status
        {
            get { return null; }  //we return nothing as we don't have a requirement
        }

        public bool LoadOperationContextString(CalneVio.Services.Device.DeviceClientOperationContextString id, ref string v)
        {
            return false;  //we always return false since we don't need these settings
        }
    }
    #endregion
}
