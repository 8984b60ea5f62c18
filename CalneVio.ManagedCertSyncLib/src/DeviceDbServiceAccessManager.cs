/*
 * Lazily created singleton that lends one device's database service to one holder at a time, with
 * the device, its access token and the service guarded by a single lock. GrantDeviceAccess claims
 * the free slot, connects, checks that the device's string encodings match the local UTF16LE and
 * RecordedString set, and starts a database operation. RemoveDeviceAccess frees the slot only for
 * the exact device and token that claimed it. GetDeviceId and AcquireDeviceDbService read the
 * current holder and return null while the slot is free.
 */
using System;
using log4net;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;

namespace CalneVio.CertSync
{
    //This class allows the DB sharing between the device manager and the CERT sync process
    public sealed class DeviceDbServiceAccessManager
    {
		private DeviceDbServiceAccessManager()
		{
            m_accessLock = new Object();
        }
        private static DeviceDbServiceAccessManager s_instance = null;
        private static Object s_padlock = new Object();
        private Object m_accessLock;
		private IDatabaseService m_dbService;
        private IDevice m_device;
        private Object m_deviceAccessToken;
        
        public static DeviceDbServiceAccessManager Instance
		{
			get
			{
				// Locking before the null check means concurrent first callers still create
				// exactly one instance.
				lock(s_padlock)
				{
					if(s_instance == null)
					{
						LogService.Logger.DebugFormat("[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::Instance::get] Create singleton", new object[0]);
						s_instance = new DeviceDbServiceAccessManager();									
					}
					return s_instance;
				}
			}
		}

        public bool GrantDeviceAccess(IDevice device, Object token)
        {
			lock (m_accessLock)
			{
				// While a device is held, any further grant, even for the same device and token,
				// skips to the failure log and returns false without touching the held state.
				if(m_device == null)
				{
					// Stored before the service is fetched so the RemoveDeviceAccess calls in the
					// failure paths below match and clear them.
					m_device = device;
					m_deviceAccessToken = token;
					try
					{
						m_dbService = m_device.GetDatabaseService(m_deviceAccessToken);
					
						if(m_dbService != null)
						{
							m_dbService.Connect();
							IDatabaseEncoding local_encoding = DatabaseFactory.CreateEncoding();
							local_encoding.AddEncoding(DatabaseEncodingType.UTF16LE);
							local_encoding.AddEncoding(DatabaseEncodingType.RecordedString);
							// The device answers with its own encodings for the local set; if they
							// are not compatible the claim is undone.
							IDatabaseEncoding remote_encoding = m_dbService.HostDeviceListEncodings(local_encoding);

							if (!remote_encoding.IsCompatible(local_encoding))
							{
								LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Incompatible device encoding");
								// The lock is re-entrant for the same thread, so calling
								// RemoveDeviceAccess while holding it here does not deadlock.
								RemoveDeviceAccess(device, token);
								return false;
							}
						}
						m_dbService.StartDatabaseOperation();
						LogService.Logger.DebugFormat( "[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Granted access to device {0:X8}", m_device.PIN);
						return true;
					}
					catch (Exception e)
					{
						LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Exception: ", e);
						// After clearing the claim, control falls through to the failure log and
						// false.
						RemoveDeviceAccess(device, token);
					}
				}
				
				// The PIN prints as eight hex digits (PIN 0x1A2B gives "00001A2B"), and the token
				// appears only as its hash code.
				LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::GrantDeviceAccess] Failed to grant access to device {0:X8} with access token {1}",  device != null ? device.PIN : (uint)0, token != null ? token.GetHashCode() : 0);
				return false;
			}
		}
        
        public bool RemoveDeviceAccess(IDevice device, Object token)
        {
			lock (m_accessLock)
			{
				// Both are compared by reference, so a different token for the held device leaves
				// everything in place and returns false.
				if(device == m_device && token == m_deviceAccessToken)
				{
					Exception thrownEx = null;
					
					try
					{
						if(m_dbService != null)
						{
							m_dbService.StopDatabaseOperation();
							m_dbService.Disconnect();
						}
					}
					catch (Exception e)
					{
						thrownEx = e;
						LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::RemoveDeviceAccess] Exception: ", e);
					}
					
					// Cleared whether or not stopping or disconnecting threw, so the slot is
					// always freed and a new grant can follow.
					m_dbService = null;
					m_device = null;
					m_deviceAccessToken = null;
					LogService.Logger.DebugFormat( "[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::RemoveDeviceAccess] Removed access to device {0:X8} with access token {1}", device != null ? device.PIN : (uint)0, token != null ? token.GetHashCode() : 0);
					return true;
				}

				LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbServiceAccessManager::RemoveDeviceAccess] Failed to remove access to device {0:X8} with access token {1}",  device != null ? device.PIN : (uint)0, token != null ? token.GetHashCode() : 0);
				return false;
			}
		}
        
        public string GetDeviceId()
        {
            lock (m_accessLock)
            {
                if (m_device != null)
                {
                    // Same eight-digit form as the logs, e.g. PIN 255 gives "000000FF".
                    return string.Format("{0:X8}", m_device.PIN);
                }
                else
                {
                    return null;
                }
            }
        }
        
        public IDatabaseService AcquireDeviceDbService()
        {
			lock (m_accessLock)
			{
				// The lock covers only this read; a service obtained here can still be stopped and
				// disconnected by a later RemoveDeviceAccess.
				return m_dbService;
			}
		}                
    }
}
