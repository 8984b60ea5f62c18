using System;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DataChannel;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync
{
	/// <summary>
	/// Progress types.
	/// </summary>
	public enum ProgressType
	{
		Undefined = 0x00000000,
		GetRecords = 0x00000001,
		GetRecordsLocal = 0x00000002,
		PutRecords = 0x00000003
	}

	/// <summary>
	/// Progress states.
	/// </summary>
	public enum ProgressState
	{
		Progress = 0x00000000,
		Start = 0x00000001,
		End = 0x00000002,
		Interrupted = 0x00000003
	}

	/// <summary>
	/// Service names.
	/// </summary>
	public enum ServiceType
	{
		None = 0x00000000,
		Contacts = 0x00000001,
		Calendar = 0x00000002
	}

	/// <summary>
	/// Arguments for progress event.
	/// </summary>
	public sealed class SyncProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the SyncProgressEventArgs class.
		/// </summary>
		/// <param name="completedRecords">The records already pushed into the device db.</param>
		/// <param name="totalRecords">All the records got from journal</param>
		/// <param name="progressType">The problem type of progress</param>
		/// <param name="progressState">The processing state of progress</param>
		/// <param name="service">The service of the current progress</param>
		public SyncProgressEventArgs( int completedRecords, int totalRecords, pim_progress_type progressType, pim_progress_state progressState, pim_service service )
		{
			m_completedRecords = completedRecords;
			m_totalRecords = totalRecords;
			// The native progress values are cast straight to the managed enums, so both must keep
			// the same numeric values; an unknown native value passes through as an unnamed enum
			// value.
			m_progressType = ( ProgressType )progressType;
			m_progressState = ( ProgressState )progressState;
			m_service = ( ServiceType )service;
		}

		/// <summary>
		/// The records already pushed into the device db.
		/// </summary>
		public int CompletedRecords
		{
			get { return m_completedRecords; }
		}

		/// <summary>
		/// All the records got from journal
		/// </summary>
		public int TotalRecords
		{
			get { return m_totalRecords; }
		}

		/// <summary>
		/// The processing state of progress
		/// </summary>
		public ProgressState State
		{
			get { return m_progressState; }
		}

		/// <summary>
		/// The problem type of progress
		/// </summary>
		public ProgressType EventType
		{
			get { return m_progressType; }
		}

		/// <summary>
		/// The service of the current progress
		/// </summary>
		public ServiceType Service
		{
			get { return m_service; }
		}

		private int		m_completedRecords;
		private int		m_totalRecords;
		private ProgressType	m_progressType;
		private ProgressState	m_progressState;
		private ServiceType	m_service;
	}

	/// <summary>
	/// Manages connection of some device for data synchronization.
	/// </summary>
	/// <remarks>
	/// Class is singleton (we always will have only one session). Please acquire instance
	/// through the Instance property.
	/// Object managing session with device, data synchronization is started in this class and
	/// notifies UI about progress through the ProgressUpdate event.
	///	<see cref="ProgressUpdate"/>.
	/// </remarks>
	public sealed class SyncSessionManager
	{
		/// <summary>
		/// Returns singleton.
		/// </summary>
		public static SyncSessionManager Instance
		{
			// Whichever of Instance or DirectInstance runs first fixes the connection mode for the
			// process; the other property then returns that same object.
			get
			{
				lock ( s_padlock )
				{
					if ( s_instance == null )
					{
						s_instance = new SyncSessionManager( false );

						LogService.Logger.DebugFormat( "[Torrora::Desktop::DataSync::SyncSessionManager::Instance::get] Create singleton", new object[0] );
					}

					return s_instance;
				}
			}
		}

		/// <summary>
		/// Returns singleton.
		/// </summary>
		public static SyncSessionManager DirectInstance
		{
			get
			{
				lock ( s_padlock )
				{
					if ( s_instance == null )
					{
						// Unlike Instance, creation here is not logged.
						s_instance = new SyncSessionManager( true );
					}

					return s_instance;
				}
			}
		}

		/// <summary>
		/// The event notifying UI about progress.
		/// </summary>
		public event EventHandler<SyncProgressEventArgs> ProgressUpdate;

		/// <summary>
		/// Call to make proterected raise event fo ProgressUpdate.
		/// </summary>
		/// <param name="completed">The records already pushed into the device db.</param>
		/// <param name="total">All the records got from journal</param>
		/// <param name="prType">The problem type of progress</param>
		/// <param name="prState">The processing state of progress</param>
		/// <param name="service">The service of the current progress</param>
		public void RaiseProgressUpdate( int completed, int total, pim_progress_type prType, pim_progress_state prState, pim_service service )
		{
			SyncProgressEventArgs args = new SyncProgressEventArgs( completed, total, prType, prState, service );
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot cause a null invocation.
			EventHandler<SyncProgressEventArgs> handler = ProgressUpdate;
			if ( handler != null )
			{
				// Handlers run on the caller's thread, and an exception from one propagates back
				// to the caller.
				handler( this, args );
			}
		}

		/// <summary>
		/// Grants access to particular device for one particular account for running data synchronization.
		/// </summary>
		/// <param name="device">The device for which we want to acquire access.</param>
		/// <param name="token">Access token that will be required for releasing acure to device by EndSession method.</param>
		/// <returns>true if access was granted False in opposite case.</returns>
		/// <remarks>
		/// The access is granted only if no other thread has access to some other device
		/// or to the same device. If the access to some device is granted the requires all access tokens for
		/// releasing the connection (EndSession) also with information on device.
		/// </remarks>
		public bool BeginSession( IDevice device, object token, string accountName )
		{
			// The account name is written before the lock is taken, so a concurrent reader can
			// briefly see the new name even when access is then refused.
			string oldAccountName = m_accountName;

			m_accountName = accountName;

			lock ( m_accessLock )
			{
				// Only one session at a time: any second call fails until EndSession clears the
				// device, even for the same device.
				if ( m_device == null )
				{
					m_accountName = accountName;
					m_device = device;
					m_deviceAccessToken = token;
					// Pin and version are never cleared by EndSession, so they keep the last
					// session's values after it ends.
					m_pin = device.sPIN;
					m_version = m_device.PlatformVersion;

					try
					{
						IDataSyncChannel dataSyncChannel = m_device.GetDataSyncChannel( m_deviceAccessToken );
						m_dataSyncChannel = dataSyncChannel;

						// A null channel returns false but leaves the device and token held, so
						// the caller must still call EndSession with the same token to free it.
						if ( dataSyncChannel == null )
						{
							LogService.Logger.ErrorFormat( "[Torrora::Desktop::DataSync::SyncSessionManager::BeginSession] Failed to acquire DataSyncChannel from device {0:X8}", m_device.PIN );
							return false;
						}

						LogService.Logger.DebugFormat( "[Torrora::Desktop::DataSync::SyncSessionManager::BeginSession] Granted access to device {0:X8}", m_device.PIN );

						return true;
					}
					catch ( Exception ex )
					{
						LogService.Logger.Error( "[Torrora::Desktop::DataSync::SyncSessionManager::BeginSession] Exception: ", ex );

						// EndSession takes the same lock again on this thread; Monitor locks are
						// reentrant, so this does not deadlock. It clears the account name and
						// falls through to restore the old one below.
						EndSession( device, token );
					}
				}

				// Reached when the device was already held or the channel threw; the previous
				// account name is put back.
				m_accountName = oldAccountName;

				LogService.Logger.ErrorFormat(
					"[Torrora::Desktop::DataSync::SyncSessionManager::BeginSession] Failed to grant access to device {0:X8} with access token {1}",
							( device != null ) ? device.PIN : 0u,
												( token != null ) ? token.GetHashCode() : 0
				);
			}

			return false;
		}

		/// <summary>
		/// Releases access to particular device for one particular account accessing particualr service.
		/// </summary>
		/// <param name="device">The device for which to release access.</param>
		/// <param name="token">Token previously acquired by call to BeginSession.</param>
		/// <returns>true if token and device matches granted access. False in oposite case.</returns>
		public bool EndSession( IDevice device, object token )
		{
			string oldAccountName = m_accountName;

			m_accountName = null;

			lock ( m_accessLock )
			{
				// Device and token are matched by reference, so the caller must pass the exact
				// objects given to BeginSession.
				if ( device == m_device && token == m_deviceAccessToken )
				{
					m_dataSyncChannel = null;
					m_device = null;
					m_deviceAccessToken = null;

					LogService.Logger.DebugFormat(
						"[Torrora::Desktop::DataSync::SyncSessionManager::EndSession] Removed access to device {0:X8} with access token {1}",
								( device != null ) ? device.PIN : 0u,
													( token != null ) ? token.GetHashCode() : 0
					);

					return true;
				}

				// On a mismatch the active session is left untouched and its account name is
				// restored.
				m_accountName = oldAccountName;

				LogService.Logger.ErrorFormat(
					"[Torrora::Desktop::DataSync::SyncSessionManager::EndSession] Failed to remove access to device {0:X8} with access token {1}",
							( device != null ) ? device.PIN : 0u,
												( token != null ) ? token.GetHashCode() : 0
				);

				return false;
			}
		}

		/// <summary>
		/// Returns PIN of device.
		/// </summary>
		public string Pin()
		{
			return m_pin;
		}

		/// <summary>
		/// Returns platform version of device.
		/// </summary>
		public string PlatformVersion()
		{
			return m_version;
		}

		/// <summary>
		/// Returns account name with which user is synchronizing data.
		/// </summary>
		public string AccountName()
		{
			return m_accountName;
		}

		/// <summary>
		/// Returns data sync channel to perform operations on the properly
		/// working service.
		/// </summary>
		public IDataSyncChannel AcquireDataSyncChannel()
		{
			// Returns null when no session is active or the channel could not be obtained.
			return m_dataSyncChannel;
		}

		/// <summary>
		/// Suports singleton pattern.
		/// </summary>
		private SyncSessionManager( bool isDirectConnection )
		{
			m_accessLock = new object();
			m_isDirectConnection = isDirectConnection;

			if( isDirectConnection )
			{
				// Native helpers are set up once, in the constructor, since the instance is never
				// replaced.
				BBNative.HelperMethodsClass.initHelperSyncDirectConnection();
			}
			else
			{
				BBNative.HelperMethodsClass.initHelperSync();
			}
		}

		private static SyncSessionManager s_instance = null;
		private static object	s_padlock = new object();

		private object m_accessLock;	///< Serializes access to object.

		private IDevice	m_device;
		private object		m_deviceAccessToken;
		private IDataSyncChannel m_dataSyncChannel;
		private string m_accountName;
		private string m_version;
		private string m_pin;
		private bool	m_isDirectConnection;
	}

}
