/*
 * Wraps one attached handheld device, reached through a native IDevice pointer, and hands out
 * per-purpose service objects for the file system, desktop channel, database, backup/restore,
 * loaders and data modem. It also coordinates exclusive access through cookie-checked device and
 * filesystem locks held under m_lockDeviceLock. TransportUpdate sets and resets manual-reset
 * events for USB and Bluetooth, and WaitForTransport and WaitForInstallEventComplete block on them
 * through WaitWhileValid, which also watches the invalidation event so InvalidateDevice wakes
 * those waiters. Desktop channel ownership lives in m_connectionDesktopService; on release a
 * one-shot timer is armed with a timeout that batch mode raises from 3000 to 20000 ms. Mass
 * storage volumes are kept in m_massStorageVolumes and copied out to callers under m_lockVolume.
 */
using System;
using desktop_device_connection;
using Torrora.Common.Filesystem;
using CalneVio.Services.Common;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.AppLoader;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.DesktopChannel;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.Device.Support;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Logging;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
	internal unsafe partial class DeviceInternal :
		IDeviceInternal, IDisposable
	{
		/// <summary>
		/// Native device handle; exposed through RawDevice and used to build capabilities while the
		/// device is not invalidated.
		/// </summary>
		private desktop_device_connection.IDevice* m_device;
		private string m_uid;
		private string m_sPin;
		private bool m_currentInoperativeState;
		private object m_lockConnectionFileAccess;
		private System.Collections.Generic.List<object> m_listFileAccessServiceClient;
		private global::device_file_access* m_connectionFileAccess;
		private global::FileAccessDeviceConnectionProxy* m_connectionFileAccessProxy;
		private DeviceFileSystemManager m_filesystemManager;
		/// <summary>
		/// Guards the desktop channel owner, the open connection check and the release timer in
		/// EnableBatchOperationMode and ReleaseDesktopChannelInterface.
		/// </summary>
		private object m_lockConnectionDesktop;
		/// <summary>
		/// Current owner of the desktop channel; null means no service holds it, though a
		/// connection may still be open until the release timer fires.
		/// </summary>
		private object m_connectionDesktopService;
		private global::DesktopDeviceConnectionProxy* m_connectionDesktopProxy;
		private desktop_device_connection.IDesktopChannelConnection* m_desktopConnection;
		private global::IDeviceDatabaseAccess* m_databaseConnection;
		/// <summary>
		/// Started when the owner releases the channel; EnableBatchOperationMode reads its elapsed
		/// time to work out how much of the release window is left.
		/// </summary>
		private TickCountStopWatch m_stopwatchDesktopServiceRelease;
		/// <summary>
		/// One-shot timer: every Change call passes Timeout.Infinite as the period, so it fires at
		/// most once per arming.
		/// </summary>
		private System.Threading.Timer m_timerDesktopChannel;
		private DeviceMonitorService m_monitorService;
		private DeviceModemController m_modemController;
		private MassStorageVolumes m_massStorageVolumes;
		/// <summary>
		/// Guards m_massStorageVolumes for the copying getter and RemoveVolumes.
		/// </summary>
		private object m_lockVolume;
		/// <summary>
		/// Guards the three lock fields below so LockDevice, UnlockDevice, the filesystem lock
		/// methods and Locked see them consistently.
		/// </summary>
		private object m_lockDeviceLock;
		/// <summary>
		/// Service that holds the device lock; non-null means locked, which also makes a channel
		/// release disconnect at once.
		/// </summary>
		private object m_serviceDeviceLock;
		/// <summary>
		/// Cookie handed out by LockDevice; UnlockDevice accepts only an object that Equals it.
		/// </summary>
		private object m_cookieDeviceLock;
		/// <summary>
		/// Filesystem lock cookie shared by LockDevice and LockDeviceFileSystem, so only one
		/// filesystem lock exists at a time whichever path took it.
		/// </summary>
		private object m_cookieFileSystemLock;
		/// <summary>
		/// Install scans that started before this time are ignored by InstallEventsCompleted.
		/// </summary>
		private DateTime m_timeAttached;
		private bool m_batchOperationModeEnabled;
		/// <summary>
		/// Milliseconds the desktop channel stays open after release: 3000 normally, 20000 in batch
		/// mode.
		/// </summary>
		private uint m_desktopChannelConnectionTimeout;
		/// <summary>
		/// Manual-reset events stay signalled until reset, so waiters arriving after a transport
		/// appears return at once.
		/// </summary>
		private System.Threading.ManualResetEvent m_eventUsbTransportAvailable;
		private System.Threading.ManualResetEvent m_eventBluetoothTransportAvailable;
		private System.Threading.ManualResetEvent m_eventInvalidated;
		private System.Threading.ManualResetEvent m_eventInstallEventsCompleted;
		/// <summary>
		/// Backs DeviceSoftware, DeviceHardware and DeviceStatus and is shared with each
		/// HandheldAgentImpl created by HandheldAgentService.
		/// </summary>
		private HandheldAgentCache m_handheldAgentCache;
		private IDeviceOperationContextStringProvider m_operationContextStringProvider;
		private Nullable<UInt32> m_nHardwareId;
		private Nullable<UInt32> m_nHardwareVariant;

		/// <summary>
		/// Capabilities built without a device handle; Capabilities falls back to this once the
		/// device is invalidated.
		/// </summary>
		public static IDeviceServiceCapabilities capabilities()
		{
			return new DeviceServiceCapabilitiesImpl();
		}

		public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler is copied to a local first so an unsubscribe on another thread between the
		/// null check and the call cannot leave a null delegate to invoke.
		/// </summary>
		protected virtual void RaisePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(sender, args);
			}
		}

		#region IDeviceInternal Members

		public virtual string sPin { get { return m_sPin; } }

		/// <summary>
		/// Always returns an empty Nullable, so HasValue is false for every caller.
		/// </summary>
		public virtual Nullable<UInt32> IPv4Address
		{
			get
			{
				return new Nullable<UInt32>();
			}
		}

		public virtual IDataModemConnection DataModemConnection
		{
			get { return m_modemController.Connection; }
		}

		/// <summary>
		/// Returns a new collection filled under m_lockVolume, so callers can enumerate without
		/// holding the lock; volumes added or removed later do not show up in the returned copy.
		/// </summary>
		public virtual IMassStorageVolumes MassStorageVolumes
		{
			get
			{
				MassStorageVolumes volumes = null;

				volumes = new MassStorageVolumes();

				lock (m_lockVolume)
				{
					// Copy volumes if already available.
					foreach (MassStorageVolume volume in m_massStorageVolumes)
					{
						volumes.Add(volume);
					}
				}

				return volumes;
			}
		}

		/// <summary>
		/// Builds a fresh FileSystemService on each read. Without USB both modes come back
		/// Disabled; otherwise it connects, reads both modes, may add the content store volume, and
		/// disconnects. On DeviceConnectionException it logs and returns whatever was read before
		/// the failure, so a failed Connect yields Disabled/Disabled.
		/// </summary>
		public virtual IExtendedProperties ExtendedProperties
		{
			get
			{
				bool needsCheck = true;
				FileSystemService fileSystem = null;
				EncryptionState currentEncryptionMode = EncryptionState.EncryptionState_Disabled;
				EncryptionState currentMediaEncryptionMode = EncryptionState.EncryptionState_Disabled;

				LogService.Logger.DebugFormat("[{0}::ExtendedProperties::get|{1}] Extended device properties requested.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);

				fileSystem = new FileSystemService(this, null);

				LogService.Logger.DebugFormat("[{0}::ExtendedProperties::get|{1}] Acquiring media encryption properties.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				currentEncryptionMode = EncryptionState.EncryptionState_Disabled;
				currentMediaEncryptionMode = EncryptionState.EncryptionState_Disabled;

				// Encryption mode only supported over USB
				if (!TransportSupported(TransportType.TransportType_Usb))
				{
					return new ExtendedPropertiesImpl(currentEncryptionMode, currentMediaEncryptionMode);
				}

				try
				{
					fileSystem.Connect();

					currentEncryptionMode = fileSystem.EncryptionMode;
					currentMediaEncryptionMode = fileSystem.MediaEncryptionMode;

					// This is a hack. The device does not report the Content Store.
					// As a result there is no way to initially enable and access the
					// the store. This is a temporary solution. The content store
					// should be listed before we get here.
					if ((fileSystem.HasContentStoreVolume == needsCheck)
						&& (!m_massStorageVolumes.HasVolume(MassStorageVolumeType.MassStorageVolumeType_ContentStore)))
					{
						LogService.Logger.DebugFormat("[{0}::ExtendedProperties::get|{1}] Adding content store volume.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
						// Added only when the device reports a content store and the list has no
						// volume of that type yet, so repeated reads do not add duplicates.
						m_massStorageVolumes.Add(new MassStorageVolume(this, MassStorageVolumeType.MassStorageVolumeType_ContentStore));
					}

					fileSystem.Disconnect();

					LogService.Logger.InfoFormat("[{0}::ExtendedProperties::get:{1}] Media properties. Encryption Mode: {2} Media Encryption Mode: {3}", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, currentEncryptionMode, currentMediaEncryptionMode);
				}
				catch (DeviceConnectionException e)
				{
					LogService.Logger.Error(String.Format("[{0}::ExtendedProperties::get:{1}] Error occured obtaining Media Encryption properties", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid), e);
				}

				return new ExtendedPropertiesImpl(currentEncryptionMode, currentMediaEncryptionMode);
			}
		}

		public virtual string Uid { get { return m_uid; } }

		public IDeviceOperationContextStringProvider OperationContextStringProvider
		{
			get { return m_operationContextStringProvider; }
			set { m_operationContextStringProvider = value; }
		}

		/// <summary>
		/// Once invalidated, the native handle is no longer passed in and the device-less default
		/// capabilities are returned instead.
		/// </summary>
		public virtual IDeviceServiceCapabilities Capabilities { get { return DeviceInvalidated ? capabilities() : new DeviceServiceCapabilitiesImpl(m_device); } }

		public virtual desktop_device_connection.IDevice* RawDevice { get { return m_device; } }

		public virtual bool DeviceSupported { get { return true; } }
		public virtual bool DeviceSetupRequired { get { return false; } }

		public virtual IDeviceSoftware DeviceSoftware
		{
			get { return m_handheldAgentCache.DeviceSoftware; }
		}

		public virtual IDeviceHardware DeviceHardware
		{
			get { return m_handheldAgentCache.DeviceHardware; }
		}

		public virtual IDeviceStatus DeviceStatus
		{
			get { return m_handheldAgentCache.DeviceStatus; }
		}

		/// <summary>
		/// Reinitialize is passed straight through; the implicit validator is used because no
		/// caller-supplied validator is available here.
		/// </summary>
		public virtual void InitializeDevice(bool reinitialize) 
        {
            RefreshHandheldAgentProperties(new ImplicitDeviceServiceValidator(), reinitialize);
        }

		/// <summary>
		/// The invalidation event is manual-reset and stays set, so every WaitWhileValid call,
		/// pending or later, returns WaitDeviceDetached unless its own lower-indexed handle is also
		/// signalled, and DeviceInvalidated reads true from then on.
		/// </summary>
		public virtual void InvalidateDevice(bool isShutdown)
		{
			LogService.Logger.InfoFormat("[{0}::InvalidateDevice:{1}] Invalidating device object.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
			m_eventInvalidated.Set();
		}

		/// <summary>
		/// Edge-triggered: WaitOne(0) tests an event without blocking, so the added branch runs
		/// only when USB goes from unavailable to available. Repeated calls while USB stays present
		/// therefore do not restart the modem or reread characteristics. The removal branch runs on
		/// every call without USB. Passing isLocked true skips the inoperative-state update, and
		/// DefaultTransport is raised on every call.
		/// </summary>
		public virtual void TransportUpdate(bool isLocked)
		{
			// USB Transport Available use enabled.
			if (TransportSupported(TransportType.TransportType_Usb) && !m_eventUsbTransportAvailable.WaitOne(0))
			{
				LogService.Logger.InfoFormat("[{0}::TransportUpdate|{1}] TransportUpdate USB Transport Added.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				m_eventUsbTransportAvailable.Set();

				// Only available over usb.
				m_modemController.Start();

				// Volumes are refreshed only when UpdateDeviceCharacteristics returns true.
				if (UpdateDeviceCharacteristics() == true)
				{
					UpdateVolumes();
				}

				if (!isLocked)
				{
					LogService.Logger.InfoFormat("[{0}::TransportUpdate|{1}] TransportUpdate Updating Inoperative State.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
					UpdateInoperativeState();
				}
			}
			else if (!TransportSupported(TransportType.TransportType_Usb))
			{
				LogService.Logger.InfoFormat("[{0}::TransportUpdate|{1}] TransportUpdate USB Transport Removed.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				m_eventUsbTransportAvailable.Reset();

				// Only available over usb.
				m_modemController.Stop(true);
			}

			if (TransportSupported(TransportType.TransportType_Bluetooth) && !m_eventBluetoothTransportAvailable.WaitOne(0))
			{
				LogService.Logger.InfoFormat("[{0}::TransportUpdate|{1}] TransportUpdate Bluetooth Transport Added.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				m_eventBluetoothTransportAvailable.Set();
			}
			else if (!TransportSupported(TransportType.TransportType_Bluetooth))
			{
				LogService.Logger.InfoFormat("[{0}::TransportUpdate|{1}] TransportUpdate Bluetooth Transport Removed.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				m_eventBluetoothTransportAvailable.Reset();
			}

			RaisePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DefaultTransport"));
		}

		/// <summary>
		/// For example, a scan that began before m_timeAttached cannot release
		/// WaitForInstallEventComplete for this device; a later scan sets the event and wakes it.
		/// </summary>
		public virtual void InstallEventsCompleted(DateTime startScanTime)
		{
			if (startScanTime < m_timeAttached)
			{
				LogService.Logger.ErrorFormat("[{0}::InstallEventsCompleted:{1}] Ignore. Scan started before device was attached.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				return;
			}

			LogService.Logger.InfoFormat("[{0}::InstallEventsCompleted:{1}] Device install events complete.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
			m_eventInstallEventsCompleted.Set();
		}

		/// <summary>
		/// Holds m_lockVolume for the whole pass so the MassStorageVolumes getter cannot copy the
		/// list part way through. The entries are snapshotted first and then processed one by one
		/// through RemoveVolume.
		/// </summary>
		public virtual void RemoveVolumes()
		{
			lock (m_lockVolume)
			{
				LogService.Logger.DebugFormat("[{0}::RemoveVolumes|{1}] Removing volumes", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);

				System.Collections.Generic.List<MassStorageVolume> volumeRemoveList = new System.Collections.Generic.List<MassStorageVolume>();

				foreach (MassStorageVolume vol in m_massStorageVolumes)
				{
					volumeRemoveList.Add(vol);
				}

				foreach (MassStorageVolume vol in volumeRemoveList)
				{
					RemoveVolume(vol);
				}
			}
		}

		public virtual void EnableUsbMassStorage(MassStorageVolumeType type, bool enable)
		{
			var enableString = (enable == true) ? "True" : "False";
			LogService.Logger.InfoFormat("[{0}::EnableUsbMassStorage|{1}] Mass Storage request. Volume: {2} Enable: {3}", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, type, enableString);

			FileSystemService service = null;

			service = new FileSystemService(this, null);
			service.EnableUsbMassStorage(type, enable);
		}

		/// <summary>
		/// Only volume.Type is used, so this does the same as EnableUsbMassStorage with that type.
		/// </summary>
		public virtual void EnableVolumeMassStorage(IMassStorageVolume volume, bool enable)
		{
			var enableString = (enable == true) ? "True" : "False";
			LogService.Logger.InfoFormat("[{0}::EnableVolumeMassStorage|{1}] Mass Storage request. Volume: {2} Enable: {3}", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, volume.Type, enableString);

			FileSystemService service = null;

			service = new FileSystemService(this, null);
			service.EnableUsbMassStorage(volume.Type, enable);
		}

		public virtual IDataModemConnection RequestDataModemConnection(IDataModemConnectionProfile profile, IDataModemConnectionEventNotify connectionEventHandler, EventHandler<ConnectionEventArgs> connectionStatusHandler)
		{
			return m_modemController.RequestConnection(profile, connectionEventHandler, connectionStatusHandler);
		}

		public virtual ILoaderClient CreateLoaderClient(IDeviceServiceValidator validator, ILoaderClientEventHandler clientEventHandler, bool isBricked)
		{
			return new LoaderClient(this, validator, clientEventHandler, isBricked);
		}

		/// <summary>
		/// Casts to the concrete LoaderClient, so passing any other ILoaderClient implementation
		/// throws InvalidCastException; a null loader client returns false.
		/// </summary>
		public virtual bool ValidateDeviceAccess(IDeviceServiceValidator validator, ILoaderClient loaderClient)
		{
			LoaderClient loaderClientImpl = null;

			if (loaderClient != null)
			{
				loaderClientImpl = (LoaderClient)loaderClient;
				return loaderClientImpl.ValidateDeviceAccess(this, validator);
			}

			return false;
		}

		public virtual IAlxLoader CreateAlxLoader(IDeviceServiceValidator validator, IAlxLoaderEventHandler clientEventHandler)
		{
			return new AlxLoader(this, validator, clientEventHandler);
		}

		public virtual bool SecurityWipeDevice(IDeviceServiceValidator validator)
		{
			return false;
		}

		/// <summary>
		/// Runs under m_lockConnectionDesktop and does nothing when the mode is unchanged. While
		/// the channel has no owner but the connection is still open, it re-arms the release timer
		/// for the time left under the new timeout. For example, turning batch mode on 1200 ms
		/// after release schedules the release in 18800 ms. Turning it off 5000 ms after release,
		/// which is past 3000, fires the timer at once.
		/// </summary>
		public virtual unsafe void EnableBatchOperationMode(bool enable)
		{
			lock (m_lockConnectionDesktop)
			{
				string currentMode;
				string newMode;

				if (enable == true)
				{
					newMode = "True";
				}
				else
				{
					newMode = "False";
				}

				if (m_batchOperationModeEnabled == true) 
				{
					currentMode = "True";
				} 
				else 
				{
					currentMode = "False";
				}

				LogService.Logger.DebugFormat("[{0}::EnableBatchOperationMode:{1}] Enable Batch Operation Mode: Current: {2} New: {3}.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, currentMode, newMode);

				// Only process mode changes
				if (enable == m_batchOperationModeEnabled)
				{
					return;
				}

				m_batchOperationModeEnabled = enable;

				if (m_batchOperationModeEnabled == true)
				{
					m_desktopChannelConnectionTimeout = 20000;
				}
				else
				{
					m_desktopChannelConnectionTimeout = 3000;
				}

				// If desktop channel not owned force connection release based on new timeout.
				if ((m_connectionDesktopService == null) && (m_desktopConnection != null))
				{
					// Elapsed time since the last release, measured by the stopwatch that
					// ReleaseDesktopChannelInterface starts.
					TimeSpan elapsed = m_stopwatchDesktopServiceRelease.Elapsed;

					if (elapsed.TotalMilliseconds < m_desktopChannelConnectionTimeout)
					{
						LogService.Logger.DebugFormat("[{0}::EnableBatchOperationMode|{1}] Resetting connection timer. Time: {2}", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, (m_desktopChannelConnectionTimeout - elapsed.TotalMilliseconds));
						// Restart desktop channel release timer based on new timeout.
						m_timerDesktopChannel.Change((Int32)(m_desktopChannelConnectionTimeout - elapsed.TotalMilliseconds), System.Threading.Timeout.Infinite);
					}
					else
					{
						LogService.Logger.DebugFormat("[{0}::EnableBatchOperationMode|{1}] Force connection timer.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
						// Force a release.
						m_timerDesktopChannel.Change(0, System.Threading.Timeout.Infinite);
					}
				}
			}
		}

		/// <summary>
		/// Fails with DeviceServiceException if any service, including the same one, already holds
		/// the lock; service must be non-null since its ToString is logged. The desktop channel is
		/// released before the monitor service is told, then the owner is recorded.
		/// </summary>
		public virtual void LockDevice(object service, DeviceUpdateEventDelegate updateDeviceDelegate, ref object cookie)
		{
			LogService.Logger.InfoFormat("[{0}::LockDevice|{1}] Device Lock requested by \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service.ToString());

			lock (m_lockDeviceLock)
			{
				if (m_serviceDeviceLock != null)
				{
					LogService.Logger.ErrorFormat("[{0}::LockDevice|{1}] Unable to lock device. Currently locked by  \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, m_serviceDeviceLock.ToString());
					throw new DeviceServiceException(String.Format("Device currently locked by service: {0}", m_serviceDeviceLock.ToString()));
				}

				ForceDesktopChannelInterfaceRelease(this);
				m_monitorService.LockDevice(this, updateDeviceDelegate);

				m_serviceDeviceLock = service;

				var lockedFilesystem = false;

				if (m_cookieFileSystemLock == null)
				{
					// Lock the filesystem if we are not already locked.
					m_filesystemManager.LockFileSystem(ref m_cookieFileSystemLock);
					lockedFilesystem = true;
				}

				// The cookie records whether this call took the filesystem lock. If
				// LockDeviceFileSystem already held it, LockedFileSystem is false and UnlockDevice
				// leaves that filesystem lock in place.
				m_cookieDeviceLock = new DeviceLockCookie(lockedFilesystem);
				cookie = m_cookieDeviceLock;

				LogService.Logger.InfoFormat("[{0}::LockDevice|{1}] Device locked by \"{2}\". Cookie: \"{3}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, m_serviceDeviceLock.ToString(), cookie.ToString());
			}
		}

		/// <summary>
		/// Any failed check throws DeviceServiceException and leaves the lock state untouched. On
		/// success the filesystem lock is dropped only if LockDevice took it, the monitor service
		/// is released, the owner and cookie are cleared, and the inoperative state is updated
		/// last.
		/// </summary>
		public virtual void UnlockDevice(object cookie)
		{
			LogService.Logger.InfoFormat("[{0}::UnlockDevice|{1}] Device Unlock requested. Cookie: \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, cookie.ToString());

			lock (m_lockDeviceLock)
			{
				if (m_cookieDeviceLock == null)
				{
					LogService.Logger.ErrorFormat("[{0}::UnlockDevice|{1}] Unlock Device requested for unlocked device. Cookie: \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, cookie.ToString());
					throw new DeviceServiceException("Device not currently locked.");
				}

				if (!m_cookieDeviceLock.Equals(cookie))
				{
					LogService.Logger.ErrorFormat("[{0}::UnlockDevice|{1}] Invalid cookie for unlock Device. Cookie: \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, cookie.ToString());
					throw new DeviceServiceException("Invalid cookie used to unlock device.");
				}

				DeviceLockCookie unlockCookie = cookie as DeviceLockCookie;

				// If the filesystem lock was acquired during device lock, remove that lock as well.
				if (unlockCookie.LockedFileSystem == true)
				{
					m_filesystemManager.UnlockFileSystem(m_cookieFileSystemLock);
					m_cookieFileSystemLock = null;
				}

				m_monitorService.UnlockDevice(this);

				m_serviceDeviceLock = null;
				m_cookieDeviceLock = null;

				UpdateInoperativeState();

				LogService.Logger.InfoFormat("[{0}::UnlockDevice|{1}] Device unlocked. Cookie: \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, cookie.ToString());
			}
		}

		/// <summary>
		/// Resolves the password provider from the Unity container on each call and returns its
		/// result; the password comes back through the ref parameter.
		/// </summary>
		public virtual unsafe bool HandlePasswordRequest(string client, desktop_device_connection.ITransportInstance* transport_instance, uint attemptsRemaining, uint maxAttempts, ref System.Security.SecureString password)
		{
			LogService.Logger.DebugFormat("[{0}::HandlePasswordRequest|{1}] Device password requested by \"{2}\" channel.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, client);

			IDevicePasswordProvider passwordProvider = null;

			passwordProvider = DeviceModule.UnityContainer.Resolve<IDevicePasswordProvider>();

			// Get Password
			return passwordProvider.PasswordRequired(this, new DevicePasswordRequestContext(transport_instance), attemptsRemaining, maxAttempts, ref password);
	   }

		/// <summary>
		/// Same provider lookup as HandlePasswordRequest, but asks only for a cached password
		/// without prompting.
		/// </summary>
		public virtual bool GetCachedPassword(string client, ref System.Security.SecureString password)
		{
			LogService.Logger.DebugFormat("[{0}::GetCachedPassword|{1}] Device cached password retrieved by \"{2}\" channel.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, client);

			IDevicePasswordProvider passwordProvider = null;

			passwordProvider = DeviceModule.UnityContainer.Resolve<IDevicePasswordProvider>();

			// Get Password
			return passwordProvider.GetCachedPassword(this, ref password);
		}

		/// <summary>
		/// Only the current owner may release: no owner, or a service that does not Equal the
		/// owner, throws DeviceConnectionException. After the owner is cleared, a locked device has
		/// its channel forced closed at once. Otherwise the connection is left open and the
		/// one-shot timer is armed for the current timeout.
		/// </summary>
		public virtual void ReleaseDesktopChannelInterface(object service)
		{
			LogService.Logger.DebugFormat("[{0}::ReleaseDesktopChannelInterface|{1}] Desktop connection release requested by \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service.ToString());

			lock (m_lockConnectionDesktop)
			{
				if (service == null)
				{
					throw new ArgumentException("service must not be empty", "service");
				}

				// No current owner.
				if (m_connectionDesktopService == null)
				{
					LogService.Logger.ErrorFormat("[{0}::ReleaseDesktopChannelInterface:{1}] No active connection to device. \"{2}\" requested release.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service.ToString());
					throw new DeviceConnectionException(String.Format("Device not in use by service: {0}", service.ToString()), DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
				}

				// Invalid release
				if (!m_connectionDesktopService.Equals(service))
				{
					LogService.Logger.ErrorFormat("[{0}::ReleaseDesktopChannelInterface:{1}] \"{2}\" does not currently own the desktop connection.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service.ToString());
					throw new DeviceConnectionException(String.Format("Device connected released by invalid service: {0} expected: {1}", service.ToString(), m_connectionDesktopService.ToString()), DeviceConnectionErrorCode.DeviceConnectionErrorCode_DeviceConnectionLost);
				}

				LogService.Logger.DebugFormat("[{0}::ReleaseDesktopChannelInterface|{1}] Desktop connection released requested by \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service.ToString());

				// Clear the current owner.
				m_connectionDesktopService = null;

				// Force release of desktop connection
				if (m_serviceDeviceLock != null)
				{
					// Force disconnect
					ForceDesktopChannelInterfaceRelease(this);

					return;
				}

				// Starting the stopwatch alongside the timer lets EnableBatchOperationMode later
				// compute the remaining window from the same release moment.
				m_stopwatchDesktopServiceRelease.Start();
				m_timerDesktopChannel.Change((Int32)m_desktopChannelConnectionTimeout, System.Threading.Timeout.Infinite);
			}
		}

		public virtual IDeviceSupportService DeviceSupportService(IDeviceServiceValidator serviceValidator)
		{
			return new DeviceSupport(serviceValidator, this);
		}

		public virtual IHandheldAgentService HandheldAgentService(IDeviceServiceValidator serviceValidator)
		{
			// The loader and the new service share m_handheldAgentCache with this device's
			// DeviceSoftware, DeviceHardware and DeviceStatus getters.
			return new HandheldAgentImpl(serviceValidator, new HandheldAgentLoader(serviceValidator, this), m_handheldAgentCache);
		}
		
		public virtual IBackupRestoreDeviceService BackupRestoreService(IDeviceServiceValidator serviceValidator, IDeviceBackupRestoreEventHandler eventHandler)
		{
			return new BackupRestoreDeviceService(serviceValidator, this, eventHandler);
		}

		/// <summary>
		/// Connects before returning; on any failure it logs and rethrows with the original stack
		/// via throw;, so callers never receive an unconnected service.
		/// </summary>
		public virtual IFileSystemService FileSystemService(IDeviceServiceValidator serviceValidator, HandleProgressDelegate handler)
		{
			IFileSystemService service = null;

			service = new FileSystemService(this, handler);

			try
			{
				service.Connect();
			}
			catch (Exception e)
			{
				LogService.Logger.ErrorFormat("[{0}::FileSystemService|{1}] FileSystem connect failed.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				LogService.Logger.Error("Filesystem Connect Exception", e);
				service = null;

				throw;
			}

			return service;
		}

		public virtual IDatabaseService DatabaseService(IDeviceServiceValidator serviceValidator)
		{
			return new DatabaseAccess(serviceValidator, this);
		}
		
		/// <summary>
		/// Same connect-or-rethrow pattern as FileSystemService, so a returned channel has already
		/// connected.
		/// </summary>
		public virtual IDesktopChannel DesktopChannel(IDeviceServiceValidator serviceValidator, IDesktopChannelEventHandler handler)
		{
			DesktopChannelImpl service = null;

			service = new DesktopChannelImpl(serviceValidator, this, handler);

			try
			{
				service.Connect();
			}
			catch (Exception e)
			{
				LogService.Logger.ErrorFormat("[{0}::DesktopChannel|{1}] DesktopChannel connect failed.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
				LogService.Logger.Error("Desktop Channel Connect Exception", e);
				service = null;

				throw;
			}

			return service;
		}

		public virtual IActivationService ActivationService(IDeviceServiceValidator serviceValidator)
		{
			return new ActivationServiceImpl(serviceValidator, this);
		}

		public virtual IConfigurationService ConfigurationService(IDeviceServiceValidator serviceValidator)
		{
			return new ConfigurationServiceImpl(serviceValidator, this);
		}

		public virtual IFileSystem VolumeFileSystemDepreciated(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume)
		{
			LogService.Logger.DebugFormat("[{0}::VolumeFileSystemDepreciated|{1}] Requesting Depreciated Filesystem Access.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);

			return m_filesystemManager.RequestVolumeAccessDepreciated(serviceValidator, volume);
		}

		public virtual IFileSystem VolumeFileSystem(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
		{
			LogService.Logger.DebugFormat("[{0}::VolumeFileSystem|{1}] Requesting Exclusive Filesystem.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);

			// Exclusive mode; InterruptibleVolumeFileSystem below asks the same manager for
			// interruptible access instead.
			return m_filesystemManager.RequestVolumeAccess(serviceValidator, volume, mode, InterruptibleFileSystem.Mode.Exclusive);
		}

		public virtual IInterruptibleFileSystem InterruptibleVolumeFileSystem(IDeviceServiceValidator serviceValidator, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
		{
			IFileSystem fileSystem = null;

			LogService.Logger.DebugFormat("[{0}::InterruptibleVolumeFileSystem|{1}] Requesting Interruptible Filesystem.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
			fileSystem = m_filesystemManager.RequestVolumeAccess(serviceValidator, volume, mode, InterruptibleFileSystem.Mode.Interruptible);

			// The as cast yields null if the manager's object does not implement
			// IInterruptibleFileSystem.
			return fileSystem as IInterruptibleFileSystem;
		}

		#endregion

		public override string ToString()
		{
			return this.m_uid;
		}

		internal void OnModemConnectionChanged()
		{
			RaisePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DataModemConnection"));
		}

		/// <summary>
		/// Returns true only when a transport event fires; WaitTimeout (0x102) and
		/// WaitDeviceDetached (0x103) are never below the handle count, so both give false.
		/// TransportType_Any waits on both events and returns on whichever is first. For any other
		/// transport value the list is empty, WaitAny watches only invalidation, and the result is
		/// always false. A timeout of UInt32.MaxValue becomes -1, Infinite, under the unchecked int
		/// cast.
		/// </summary>
		internal bool WaitForTransport(TransportType transport, UInt32 timeout)
		{
			System.Collections.Generic.List<System.Threading.WaitHandle> waitHandles = null;

			waitHandles = new System.Collections.Generic.List<System.Threading.WaitHandle>();

			// Wait for the first available transport type.
			if (transport == TransportType.TransportType_Usb || transport == TransportType.TransportType_Any)
			{
				waitHandles.Add(m_eventUsbTransportAvailable);
			}

			if (transport == TransportType.TransportType_Bluetooth || transport == TransportType.TransportType_Any)
			{
				waitHandles.Add(m_eventBluetoothTransportAvailable);
			}

			if(WaitWhileValid(waitHandles.ToArray(), (int)timeout) < waitHandles.Count)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Logs at error level only when it will actually block, then waits with no timeout. It
		/// returns true only for index 0, the install event; invalidation gives 0x103 and false.
		/// </summary>
		internal bool WaitForInstallEventComplete()
		{
			if (m_eventInstallEventsCompleted.WaitOne(0) == false)
			{
				LogService.Logger.ErrorFormat("[{0}::WaitForInstallEventComplete:{1}] Waiting for device install events to complete.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
			}

			// Return status only if the device has not been invalidated.
			if (WaitWhileValid(m_eventInstallEventsCompleted, System.Threading.Timeout.Infinite) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 0x102 equals WaitHandle.WaitTimeout, so a WaitAny timeout passes through unchanged.
		/// 0x103 is the next value and replaces the invalidation index; WaitAny accepts at most 64
		/// handles, so real indices never reach either value.
		/// </summary>
		internal static Int32 WaitTimeout = 0x102;
		internal static Int32 WaitDeviceDetached = 0x103;
		/// <summary>
		/// The invalidation event is appended last, so its index equals waitHandles.Length. For
		/// example, with the USB and Bluetooth events it sits at index 2, and a return of 2 becomes
		/// WaitDeviceDetached. WaitAny reports the lowest signalled index, so a caller's own handle
		/// wins when it fires together with invalidation.
		/// </summary>
		internal Int32 WaitWhileValid(System.Threading.WaitHandle[] waitHandles, Int32 timeout)
		{
			System.Threading.WaitHandle[] eventsWithInvalidated = null;

			// append the invalidated event to the end of the array.
			eventsWithInvalidated = new System.Threading.WaitHandle[(waitHandles.Length + 1)];
			waitHandles.CopyTo(eventsWithInvalidated, 0);
			eventsWithInvalidated.SetValue(m_eventInvalidated, waitHandles.Length);

			int result = System.Threading.WaitHandle.WaitAny(eventsWithInvalidated, timeout);

			if (result == (waitHandles.Length))
			{
				return WaitDeviceDetached;
			}
			else if (result == WaitTimeout)
			{
				return WaitTimeout;
			}

			return result;
		}

		/// <summary>
		/// Single-handle form: the invalidation event is at index 1, so 1 maps to
		/// WaitDeviceDetached and 0 means the given handle fired.
		/// </summary>
		internal Int32 WaitWhileValid(System.Threading.WaitHandle waitHandle, Int32 timeout)
		{
			System.Threading.WaitHandle[] waitHandles = { waitHandle, m_eventInvalidated };

			int result = System.Threading.WaitHandle.WaitAny(waitHandles, timeout);

			if (result == 0x01)
			{
				return WaitDeviceDetached;
			}
			else if (result == WaitTimeout)
			{
				return WaitTimeout;
			}

			return result;
		}

		/// <summary>
		/// Shares m_cookieFileSystemLock with LockDevice, so it throws if a device lock already
		/// took the filesystem. If it runs first, a later LockDevice records LockedFileSystem as
		/// false and leaves this lock to UnlockDeviceFileSystem.
		/// </summary>
		internal void LockDeviceFileSystem(object service, ref object cookie)
		{
			LogService.Logger.InfoFormat("[{0}::LockDeviceFileSystem|{1}] Device Filesystem lock requested by \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, service.ToString());

			lock (m_lockDeviceLock)
			{
				if (m_cookieFileSystemLock != null)
				{
					LogService.Logger.ErrorFormat("[{0}::LockDeviceFileSystem|{1}] Unable to lock device filesystem.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid);
					throw new DeviceServiceException("Device filesystem currently locked");
				}

				m_filesystemManager.LockFileSystem(ref m_cookieFileSystemLock);
				cookie = m_cookieFileSystemLock;
			}
		}

		/// <summary>
		/// The cookie must Equal the stored filesystem cookie; a failed check throws and keeps the
		/// lock.
		/// </summary>
		internal void UnlockDeviceFileSystem(object cookie)
		{
			lock (m_lockDeviceLock)
			{
				if (m_cookieFileSystemLock == null)
				{
					LogService.Logger.ErrorFormat("[{0}::UnlockDeviceFileSystem|{1}] Unlock Device filesystem requested for unlocked device. Cookie: \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, cookie.ToString());
					throw new DeviceServiceException("Device filesystem not currently locked.");
				}

				if (!m_cookieFileSystemLock.Equals(cookie))
				{
					LogService.Logger.ErrorFormat("[{0}::UnlockDeviceFileSystem|{1}] Unlock Device filesystem. Invalid Cookie: \"{2}\".", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, cookie.ToString());
					throw new DeviceServiceException("Unlock Device filesystem. Invalid Cookie.");
				}

				m_filesystemManager.UnlockFileSystem(m_cookieFileSystemLock);
				m_cookieFileSystemLock = null;
			}
	   }

		/// <summary>
		/// True only while a service holds LockDevice; a filesystem-only lock from
		/// LockDeviceFileSystem does not count.
		/// </summary>
		internal bool Locked
		{
			get
			{
				bool state;

				lock (m_lockDeviceLock)
				{
					if (m_serviceDeviceLock != null)
						state = true;
					else
						state = false;
				}

				return state;
			}
		}

		/// <summary>
		/// A non-blocking test of the invalidation event; once set it stays true.
		/// </summary>
		internal bool DeviceInvalidated
		{
			get
			{
				if (m_eventInvalidated.WaitOne(0) == true)
					return true;
				else
					return false;
			}
		}

		#region Private Methods

		/// <summary>
		/// Matches on DeviceName and stops at the first hit.
		/// </summary>
		private bool HasVolume(string deviceName)
		{
			foreach(MassStorageVolume volume in m_massStorageVolumes)
			{
				if (volume.DeviceName == deviceName)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Native volumes with no path elements are logged and skipped. Otherwise only a volume
		/// already in m_massStorageVolumes whose type matches is linked, the first such match; a
		/// native volume with no matching entry is ignored and no new entry is created. The monitor
		/// registration cookie is stored only when RegisterVolume succeeds.
		/// </summary>
		private unsafe void AssociateVolume(global::_tag_gallavia_mass_storage_information* volume)
		{
			MassStorageVolume existingVolume = null;

			if (global::NativeModule.GetElementCount((global::ElementVector*)volume) == 0)
			{
				LogService.Logger.ErrorFormat("[{0}::AssociateVolume|{1}] Volume does not have any path information. {2}", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, new String((char*)global::NativeModule.GetCharacters((global::StdWString*)((byte*)volume + 32))));
				return;
			}
		   
			existingVolume = null;

			// Query for a match.
			foreach (MassStorageVolume current in m_massStorageVolumes)
			{
				if (current.IsType(volume))
				{
					existingVolume = current;
					break;
				}
			}

			if (existingVolume != null)
			{
				existingVolume.AssociatePhysicalVolume(volume);
				IntPtr cookie = default(IntPtr);
				if (m_monitorService.RegisterVolume(this, existingVolume, ref cookie) == false)
				{
					LogService.Logger.ErrorFormat("[{0}::AssociateVolume|{1}] RegisterVolume failed. Name: {2} Type: {3} Mounted: {4}.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, existingVolume.DeviceName, existingVolume.Type, existingVolume.IsMounted);
				}
				else
				{
					existingVolume.RegisterCookie = cookie;
					LogService.Logger.InfoFormat("[{0}::AssociateVolume|{1}] VolumeAdded Name: {2} Type: {3} Mounted: {4}.", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, existingVolume.DeviceName, existingVolume.Type, existingVolume.IsMounted);
				}
			}
		}

		/// <summary>
		/// Unmounts first, then unregisters with the monitor using the stored cookie, then drops
		/// the physical association. The cookie is copied to a local because a property cannot be
		/// passed by ref.
		/// </summary>
		private void RemoveVolume(MassStorageVolume volume)
		{
			LogService.Logger.InfoFormat("[{0}::RemoveVolume|{1}]  Device: {2} Type: {3} Mounted: {4}", "Torrora::Desktop::Services::Device::DeviceInternal", m_uid, volume.DeviceName, volume.Type, volume.IsMounted);

			volume.SetMounted(false);
		 
			IntPtr cookie = volume.RegisterCookie;
			m_monitorService.UnregisterVolume(this, ref cookie);

			volume.UnassociatePhysicalVolume();
		}

		#endregion

		/// <summary>
		/// The managed path invalidates the device, waking every waiter, and disposes the modem
		/// controller before releasing unmanaged resources. The false path, as from a finalizer,
		/// touches only unmanaged resources because other managed objects may already be finalized.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InvalidateDevice(false);

				if (m_modemController != null)
				{
					((IDisposable)m_modemController).Dispose();
				}

				ReleaseUnmanagedResources();
			}
			else
			{
				ReleaseUnmanagedResources();
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);

			// Finalization is suppressed because Dispose(true) has already released the unmanaged
			// resources.
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Scoped wrapper over LockDevice and UnlockDevice for use in a using block; m_locked
		/// tracks whether this instance holds the lock, and Dispose unlocks only in that case.
		/// </summary>
		internal class UtilityDeviceLock
			: IDisposable
		{ 
			private IDeviceInternal m_device;
			private object m_cookie;
			private object m_service;
			private DeviceUpdateEventDelegate m_eventDelegate;
			private bool m_locked;

			/// <summary>
			/// Locks at construction only when initialLockState is true; otherwise Lock must be
			/// called later.
			/// </summary>
			public UtilityDeviceLock(IDeviceInternal device, bool initialLockState, object service, DeviceUpdateEventDelegate updateDeviceDelegate)
			{
				m_device = device;
				m_service = service;
				m_eventDelegate = updateDeviceDelegate;

				if (initialLockState)
					Lock();
			}

			/// <summary>
			/// Always locks, so a failure in LockDevice propagates out of the constructor.
			/// </summary>
			public UtilityDeviceLock(IDeviceInternal device, object service, DeviceUpdateEventDelegate updateDeviceDelegate)
			{
				m_device = device;
				m_service = service;
				m_eventDelegate = updateDeviceDelegate;

				Lock();
			}

			public void Lock()
			{
				if (m_locked)
				{
					throw new InvalidOperationException("Device already locked");
				}

				// The cookie is written by ref into m_cookie. m_locked is set only after
				// LockDevice returns, so if it throws, Dispose will not try to unlock a lock held
				// by someone else.
				m_device.LockDevice(m_service, m_eventDelegate, ref m_cookie);

				m_locked = true;
			}

			public void Unlock()
			{
				if (!m_locked)
				{
					throw new InvalidOperationException("Device not locked");
				}

				// If UnlockDevice throws, m_locked stays true and a later Unlock or Dispose
				// retries with the same cookie.
				m_device.UnlockDevice(m_cookie);

				m_locked = false;
			}

			#region IDisposable Members

			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (m_locked)
					{
						Unlock();
					}
				}
			}

			public void Dispose()
			{
				Dispose(true);

				GC.SuppressFinalize(this);
			}

			#endregion
		}
	}
}
