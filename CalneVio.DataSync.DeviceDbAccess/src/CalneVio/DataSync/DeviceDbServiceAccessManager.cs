/*
 * Process-wide singleton that holds at most one device, its access token and its connected
 * database service, all guarded by one lock. GrantDeviceAccess succeeds only while nothing is
 * held. It gets the service for the token, connects, checks that the device's encodings are
 * compatible with binary and XML, and starts a database operation. Any failure rolls back through
 * RemoveDeviceAccess. RemoveDeviceAccess releases only when the device and token are the same
 * references as those held. The getters read the held state under the same lock and give null or 0
 * when nothing is held.
 */
using System;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.DataSync
{
    /// <summary>
    /// Singleton that can grant exclusive access to one device IDatabaseService.
    /// </summary>
    public sealed class DeviceDbServiceAccessManager
    {
        private static DeviceDbServiceAccessManager s_instance    = null;
        private static object                       s_padlock     = new object();

        /// <summary>
        /// Private default constructor prevents external instance generation.
        /// Use internal static method 'Instance' to obtain the singleton instance.
        /// </summary>
        private DeviceDbServiceAccessManager()
        {
            m_accessLock = new object();
        }

        /// <summary>
        /// Internal static method to retrieve the singleton instance.
        /// </summary>
        public static DeviceDbServiceAccessManager Instance
        {
            get
            {
                // Every read takes the lock, so only one instance is ever created even when
                // several threads ask first at the same time.
                lock ( s_padlock )
                {
                    if ( s_instance == null )
                    {
                        LogService.Logger.DebugFormat( "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::Instance::get] Create singleton" );

                        s_instance = new DeviceDbServiceAccessManager();
                    }

                    return s_instance;
                }
            }
        }

        public bool GrantDeviceAccess( IDevice device, object token )
        {
            IDatabaseEncoding hostEncoding   = null;
            IDatabaseEncoding deviceEncoding = null;

            lock ( m_accessLock )
            {
                // While any device is held, a grant fails, even one for the same device and token.
                if ( m_device == null )
                {
                    // These are stored before connecting, so the rollback's reference checks in
                    // RemoveDeviceAccess match.
                    m_device            = device;
                    m_deviceAccessToken = token;

                    try
                    {
                        m_dbService = m_device.GetDatabaseService( m_deviceAccessToken );
                        if ( m_dbService != null )
                        {
                            m_dbService.Connect();

                            hostEncoding = DatabaseFactory.CreateEncoding();
                            hostEncoding.AddEncoding( DatabaseEncodingType.Binary );
                            hostEncoding.AddEncoding( DatabaseEncodingType.Xml );

                            // The device is offered the host's binary and XML encodings; its
                            // answer must be compatible with them, or access is rolled back.
                            deviceEncoding = m_dbService.HostDeviceListEncodings( hostEncoding );
                            if ( !deviceEncoding.IsCompatible( hostEncoding ) )
                            {
                                LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Incompatible device encoding" );
                                // Monitor locks are reentrant, so calling RemoveDeviceAccess while
                                // holding m_accessLock does not block.
                                RemoveDeviceAccess( device, token );

                                return false;
                            }
                        }

                        m_dbService.StartDatabaseOperation();

                        LogService.Logger.DebugFormat( "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Granted access to device {0:X8}",
                                                       m_device.PIN );

                        return true;
                    }
                    catch ( Exception ex )
                    {
                        LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Exception: ", ex );
                        // After rollback, control falls through to the failure log and false.
                        RemoveDeviceAccess( device, token );
                    }
                }

                // A null device or token is logged as 0, and the token is identified only by its
                // hash code.
                LogService.Logger.ErrorFormat(
                    "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Failed to grant access to device {0:X8} with access token {1}",
                    ( device != null ) ? device.PIN : 0u,
                    ( token != null  ) ? token.GetHashCode() : 0
                    );

                return false;
            }
        }

        public bool RemoveDeviceAccess( IDevice device, object token )
        {
            lock ( m_accessLock )
            {
                // Both tests compare references, so an equal but different token object is refused
                // and nothing changes.
                if ( ( device != m_device ) || ( token != m_deviceAccessToken ) )
                {
                    LogService.Logger.ErrorFormat(
                        "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::RemoveDeviceAccess] Failed to remove access to device {0:X8} with access token {1}",
                        ( device != null ) ? device.PIN : 0u,
                        ( token != null  ) ? token.GetHashCode() : 0
                        );

                    return false;
                }

                // Errors from stopping or disconnecting are only logged. The fields are still
                // cleared, so a matching call always releases the slot.
                try
                {
                    if ( m_dbService != null )
                    {
                        m_dbService.StopDatabaseOperation();
                        m_dbService.Disconnect();
                    }
                }
                catch ( Exception ex )
                {
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::RemoveDeviceAccess] Exception: ", ex );
                }

                m_dbService         = null;
                m_device            = null;
                m_deviceAccessToken = null;

                LogService.Logger.DebugFormat(
                    "[Torrora::Desktop::DataSync::DeviceDbServiceAccessManager::RemoveDeviceAccess] Removed access to device {0:X8} with access token {1}",
                    ( device != null ) ? device.PIN : 0u,
                    ( token != null  ) ? token.GetHashCode() : 0
                    );

                return true;
            }
        }

        public string GetDeviceId()
        {
            lock ( m_accessLock )
            {
                if ( m_device == null )
                {
                    return null;
                }

                // The PIN is shown as eight uppercase hex digits: for example, 0x2A becomes
                // "0000002A".
                return string.Format( "{0:X8}", m_device.PIN );
            }
        }

        public string GetGallaViaAppsVersion()
        {
            lock ( m_accessLock )
            {
                if ( m_device == null )
                {
                    return null;
                }

                return m_device.GallaViaAppsVersion;
            }
        }

        public ushort GetCoreApplicationVersion()
        {
            lock ( m_accessLock )
            {
                if ( m_device == null )
                {
                    return 0;
                }

                // 0 stands for both no device and no version reported.
                ushort? version = m_device.CoreApplicationVersion;
                if ( !version.HasValue )
                {
                    return 0;
                }

                return version.Value;
            }
        }

        public IDatabaseService AcquireDeviceDbService()
        {
            lock ( m_accessLock )
            {
                // The lock guards only this read; a later RemoveDeviceAccess can stop and
                // disconnect the service while a caller still holds it.
                return m_dbService;
            }
        }

        /// <summary>
        /// Guards m_device, m_deviceAccessToken and m_dbService, so they change together.
        /// </summary>
        private object           m_accessLock;

        /// <summary>
        /// Global reference to the device corresponding to the active token.
        /// </summary>
        private IDevice          m_device;

        /// <summary>
        /// Global reference to the active device access token that represents the power user for this device.
        /// </summary>
        private object           m_deviceAccessToken;

        /// <summary>
        /// Global reference to the power user's device database service.
        /// </summary>
        private IDatabaseService m_dbService;
    }
}
