using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace CalneVio.Services.Device.AppLoader
{
	/// <summary>
	/// Provides a singleton to manage strict singleton instance constraints of the <see cref="LoaderClient"/>
	/// class.
	/// </summary>
	internal sealed class LoaderClientManager
	{
		#region Singleton Implementation
		static LoaderClientManager				s_instance = null;
		static object							s_padlock = new object();

		/// <summary>
		/// Gets access to the singleton instance of the class.
		/// </summary>
		/// <value>The singleton instance.</value>
		/// <seealso cref="RegisterDeviceAccess"/>
		/// <seealso cref="UnregisterDeviceAccess"/>
		public static LoaderClientManager Instance
		{
			get
			{
				// Locking on every access means concurrent first calls still create only one
				// instance.
				lock ( s_padlock )
				{
					if ( s_instance == null )
						s_instance = new LoaderClientManager();
					return s_instance;
				}
			}
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		LoaderClientManager()
		{
			// Keys are device Guid strings and values are LoaderClient references, so each device
			// has at most one registered client.
			m_LoaderClientsByDeviceGuid = new Hashtable();
			m_RegistrationLock = new object();
		}
		#endregion


		/// <summary>
		/// A collection of registered <see cref="LoaderClient"/> references;
		/// </summary>
		/// <remarks>
		/// <para>
		/// The hashtable map key must be the <see cref="IDevice.Guid"/>.
		/// </para>
		/// <para>
		/// The hashtable map value must be a <see cref="LoaderClient"/> reference.
		/// </para>
		/// </remarks>
		private Hashtable						m_LoaderClientsByDeviceGuid;
		/// <summary>
		/// The lock for the registration.
		/// </summary>
		private object							m_RegistrationLock;


		/// <summary>
		/// Registers a device access.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="loaderClient">The client interface.</param>
		/// <returns><b>true</b> if the access is registered. <b>false</b> otherwise.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean RegisterDeviceAccess(IDeviceInternal device, LoaderClient loaderClient)
		{
			String deviceGuid = null;
			LoaderClient registeredClient = null;

			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClientManager::RegisterDeviceAccess] RegisterDeviceAccess. Device: {0} LoaderClient: {1}", Module1.GetDeviceLogId(device), loaderClient.GetHashCode());
			// A null Guid would make the Hashtable lookup throw ArgumentNullException.
			deviceGuid = device.Guid;
			lock ( m_RegistrationLock )
			{
				// The Hashtable indexer returns null for a missing key instead of throwing.
				registeredClient = (LoaderClient)m_LoaderClientsByDeviceGuid[deviceGuid];
				if ( registeredClient != null )
				{
					// A different client already registered for the device has its session
					// invalidated, which disconnects it and raises SessionInvalidated, before it
					// is replaced. This happens under m_RegistrationLock. A client registering
					// again simply replaces its own entry.
					if ( object.ReferenceEquals(registeredClient, loaderClient) == false &&
						 registeredClient.InvalidateSession() == false )
						return false;

					// Removing first is required because Hashtable.Add throws ArgumentException on
					// a duplicate key.
					m_LoaderClientsByDeviceGuid.Remove(deviceGuid);
				}

				m_LoaderClientsByDeviceGuid.Add(deviceGuid, loaderClient);
				return true;
			}
		}

		/// <summary>
		/// Unregisters a device access.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="loaderClient">The client interface.</param>
		public void UnregisterDeviceAccess(IDeviceInternal device, LoaderClient loaderClient)
		{
			String deviceGuid = null;
			LoaderClient registeredClient = null;

			LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderClientManager::UnregisterDeviceAccess] UnregisterDeviceAccess. Device: {0} LoaderClient: {1}", Module1.GetDeviceLogId(device), loaderClient.GetHashCode());
			deviceGuid = device.Guid;
			lock ( m_RegistrationLock )
			{
				// An unknown device returns quietly.
				if ( m_LoaderClientsByDeviceGuid.Contains(deviceGuid) == false )
					return;

				registeredClient = (LoaderClient)m_LoaderClientsByDeviceGuid[deviceGuid];
				// Only the registered client can remove its entry, so a client that was replaced
				// cannot unregister the newer one.
				if ( object.ReferenceEquals(registeredClient, loaderClient) == true )
					m_LoaderClientsByDeviceGuid.Remove(deviceGuid);
			}
		}
	}
}
