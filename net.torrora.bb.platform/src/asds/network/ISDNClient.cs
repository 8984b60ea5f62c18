using System;
using System.Collections;

namespace net.torrora.bb.platform.asds.network {
	using net.torrora.bb.platform.asds.asdp.elements;

	/// <summary>
	/// This interface needs to be implemented by any client application that intends to provide its services
	/// using SDN. The ISDNClient represents a handle to the client application.
	/// </summary>
	public interface ISDNClient 
	{
		/// <summary>
		/// This method registers the client application with the ISDNClient. The ISDNClientEventListener will
		/// receive an event for each status change for the client application.
		/// </summary>
		/// <param name="listener">- Client application's listener that wants to be informed of status changes
		/// for the ISDNClient. This cannot be null.</param>
		void registerListener(ISDNClientEventListener listener);

		/// <summary>
		/// This client registers services it hopes to provide to other SDNClients through the SDN Agent
		/// </summary>
		/// <param name="serviceName">The client defined name if its facility.</param>
		/// <param name="instanceName">The client defined name of a specific instance of the service.</param>
		/// <param name="properties">Properties or attributes the particular instance of the service has.</param>
		void registerServiceProperties(String serviceName, String instanceName, Hashtable properties);

		/// <returns>true if the client application is paired with some SDNA, false otherwise.</returns>
		bool isPairedWithSDNAgent();

		/// <returns>the client application name.</returns>
		String getClientName();
	} 
}
