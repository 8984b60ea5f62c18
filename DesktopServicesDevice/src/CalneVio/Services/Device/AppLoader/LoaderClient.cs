using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using CalneVio.Services.Device;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Device.SoftwareLoading;
using Microsoft.Win32;

using CalneVio.Services.Device.AppLoader;
using log4net;

namespace CalneVio.Services.Device.AppLoader
{
	/// <summary>
	/// Provides access to the managed AppLoader layer.
	/// </summary>
	/// <remarks>
	/// The LoaderClient class directly wraps the native AppLoader client infrastructure.
	/// </remarks>
	internal partial class LoaderClient: ILoaderClient
	{
		/// <summary>
		/// A handler of the SessionInvalidated notification.
		/// </summary>
		public virtual event Invalidated		SessionInvalidated;


		/// <summary>
		/// The HWND of the window that will be the parent to dialog boxes.
		/// </summary>
		protected Int32							m_ulParentWndHandle;
		/// <summary>
		/// The LoaderClientEvent callback handle with an implementation interface to handle events from the 
		/// AppLoader infrastructure.
		/// </summary>
		protected ILoaderClientEventHandler		m_ClientEventHandler;
		/// <summary>
		/// The pointer to the AppLoader data services that provide the file and resource data streams to
		/// write to the device.
		/// </summary>
		protected unsafe LoaderDataServicesImpl*	m_pDataServices;
		/// <summary>
		/// The pointer to the AppLoader presenter interface that displays user interface based on requests from logic.
		/// </summary>
		protected unsafe LoaderPresenterImpl*		m_pPresenter;
		/// <summary>
		/// The pointer to the native AppLoader client model.
		/// </summary>
		protected unsafe LoaderClientModel*		m_pClientModel;
		/// <summary>
		/// The device associated with the loading session.
		/// </summary>
		protected IDeviceInternal				m_Device;
		/// <summary>
		/// The device service validator for the acquired request.
		/// </summary>
		protected IDeviceServiceValidator		m_DeviceServiceValidator;
		/// <summary>
		/// The connect options container for the last connected device.
		/// </summary>
		protected unsafe LoaderConnectOptions*	m_pLastConnectedDeviceOptions;
		/// <summary>
		/// Indicates if the instance has a valid running session.
		/// </summary>
		protected bool							m_bSessionValid;
		/// <summary>
		/// The lock for the running session.
		/// </summary>
		protected object						m_SessionLock;


		#region Control
		/// <summary>
		/// Runs only when Dispose() was never called, because Dispose suppresses finalization. It
		/// still reaches Uninitialize.
		/// </summary>
		~LoaderClient()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Keeps the finalizer from running Uninitialize a second time after explicit disposal.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
		{
			// Both branches call Uninitialize. They differ only in the log tag: ~ for explicit
			// disposal, ! for the finalizer.
			if ( disposing )
			{
				LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::~LoaderClient:{0}] ~LoaderClient. {1}", Module1.GetDeviceLogId(m_Device), this.GetHashCode());
				Uninitialize();
			}
			else
			{
				LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::!LoaderClient:{0}] !LoaderClient. {1}", Module1.GetDeviceLogId(m_Device), this.GetHashCode());
				Uninitialize();
			}
		}
		#endregion


		/// <summary>
		/// Raises the SessionInvalidated notification.
		/// </summary>
		protected virtual void raise_SessionInvalidated()
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// between the null check and the call cannot leave a null to invoke.
			Invalidated handler = SessionInvalidated;
			if ( handler != null )
				handler();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected Boolean IsSessionValid([MarshalAs(UnmanagedType.U1)] Boolean canThrowException)
		{
			// Takes no lock, so callers must hold m_SessionLock. With canThrowException true, an
			// invalidated session throws DEVICE_OPERATION_NOT_ALLOWED instead of returning false.
			if ( m_bSessionValid == true )
				return true;
			else if ( canThrowException == false )
				return false;
			else
				throw new LoaderClientException("The running session for this ILoaderClient instance has been invalidated. " +
											"Dispose this ILoaderClient instance and create a new one to operate.", 
											LoaderClientErrorCode.DEVICE_OPERATION_NOT_ALLOWED);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual Boolean IsSessionValid()
		{
			lock ( m_SessionLock )
				return IsSessionValid(false);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected Boolean HasDeviceAccess([MarshalAs(UnmanagedType.U1)] Boolean canThrowException)
		{
			// Access needs all three: a device, a validator, and IsValid true on that validator. A
			// null validator counts as no access.
			if ( m_Device != null &&
				 m_DeviceServiceValidator != null && m_DeviceServiceValidator.IsValid == true )
			{
				return true;
			}
			else if ( canThrowException == false )
				return false;
			else
				throw new LoaderClientException("The operation must be run within an IDevice.AcquireDeviceRequest session. " +
											"Call IDevice.ValidateDeviceAccess with a new token and operate again.",
											LoaderClientErrorCode.DEVICE_OPERATION_NOT_ALLOWED);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual Boolean HasDeviceAccess()
		{
			lock ( m_SessionLock )
				return HasDeviceAccess(false);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe Boolean CancelOperation()
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::CancelOperation:{0}] Operation cancelled", Module1.GetDeviceLogId(m_Device));
			// Runs without m_SessionLock, so it does not wait for a thread that holds it.
			if ( m_pClientModel != null )
				Module1.LoaderClientModel_CancelOperation(m_pClientModel); 
			return false;
		}

		
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual Boolean ConnectDevice()
		{
			return ConnectDevice(false);
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe Boolean DisconnectDevice()
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::DisconnectDevice:{0}] Enter", Module1.GetDeviceLogId(m_Device));
			// Monitor locks are re-entrant, so InvalidateSession can call this while already
			// holding m_SessionLock. Returns true only when a native client model exists.
			lock ( m_SessionLock )
			{
				if ( m_pClientModel != null )
				{
					Module1.LoaderClientModel_DisconnectDevice(m_pClientModel);
					return true;
				}
				else
					return false;
			}
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual Boolean SendUpdateStatus()
		{
			return false;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe Boolean ValidateDeviceAccess(DeviceInternal device, IDeviceServiceValidator validator)
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::ValidateDeviceAccess:{0}]. InputDevice: {1}", Module1.GetDeviceLogId(m_Device), Module1.GetDeviceLogId(device));
			lock ( m_SessionLock )
			{
				// The device and validator are replaced before the check, so a failed validation
				// still leaves them overwritten.
				m_Device = device;
				if ( m_pDataServices != null )
					Module1.InitDataServices(m_pDataServices, m_Device);
				m_DeviceServiceValidator = validator;
				// Re-enters m_SessionLock, which is already held here; re-entry does not block.
				if ( HasDeviceAccess() )
					return true;
				else
				{
					LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::ValidateDeviceAccess:{0}]  Device access validation failed.", Module1.GetDeviceLogId(m_Device));
					return false;
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean InvalidateSession()
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::InvalidateSession:{0}]  Invalidate running session.", Module1.GetDeviceLogId(m_Device));
			lock ( m_SessionLock )
			{
				// The flag is cleared first, so IsSessionValid already reports false during the
				// disconnect and inside SessionInvalidated handlers. Handlers run with
				// m_SessionLock held.
				m_bSessionValid = false;
				DisconnectDevice();
				raise_SessionInvalidated();
				// Always returns true, so the manager's false branch after InvalidateSession is
				// never taken.
				return true;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected Boolean RegisterDeviceAccess()
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::RegisterDeviceAccess:{0}] Enter.", Module1.GetDeviceLogId(m_Device));
			// With no device, nothing is released and the manager is not touched.
			if ( m_Device == null )
				return false;

			// Force other threads, which do not use the AppLoader infrastructure,
			// to release their desktop channel interfaces and release the channel
			// to permit the AppLoader USB port driver to enter the picture.
			m_Device.ForceDesktopChannelInterfaceRelease(this);

			// Registration happens only after the channel release above has been requested.
			LoaderClientManager manager = LoaderClientManager.Instance;
			return manager.RegisterDeviceAccess(m_Device, this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected Boolean UnregisterDeviceAccess()
		{
			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClient::UnregisterDeviceAccess:{0}] Enter.", Module1.GetDeviceLogId(m_Device));
			if ( m_Device == null )
				return false;

			LoaderClientManager manager = LoaderClientManager.Instance;
			// Returns true whenever a device is set, even if the manager holds a different client
			// for it and leaves that one in place.
			manager.UnregisterDeviceAccess(m_Device, this);
			return true;
		}
	}
}
