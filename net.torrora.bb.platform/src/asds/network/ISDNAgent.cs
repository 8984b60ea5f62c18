using System;
using net.torrora.bb.platform.asds.network;

namespace net.torrora.bb.platform.asds.network
{
	/// <summary>
	/// This is the abstract base class from which the client and server agents are derived.  It provides the
	/// event creation, marshalling, and dispatch functions on which both the client and server build.
	/// </summary>
	abstract public class ISDNAgent
	{
		/// <summary>
		/// System.Guid value used to differentiate the persistent stores for
		/// SDN client device applications.
		/// </summary>
		public static long GUID = -7791508568412803565L;

		/// <summary>
		/// Registers the specified service with the SDN.
		/// </summary>
		/// <param name="serviceClassName">
		/// A general class name given to a set of services provided by the application
		/// </param>
		/// <param name="serviceInstanceName">
		/// A specific name given to a service to uniquely identify a class implementation
		/// </param>
		public abstract void registerService(string serviceClassName, string serviceInstanceName, System.Collections.Hashtable properteis);

		/// <summary>
		/// Deregisters the specified service from the SDN.
		/// </summary>
		/// <param name="serviceName">
		/// Either the class or instance name, depending on what granularity will be used to represent
		/// the service
		/// </param>
		/// <param name="serviceInstanceName">
		/// If a 'truncatedName' is used, specifies a specific service instance name
		/// </param>
		public abstract void deregisterService(string serviceName, string serviceInstanceName);

		/// <summary>
		/// Registers an object for upcalls on arrival of events specified by the event interface
		/// </summary>
		/// <param name="listener">
		/// The object that provides the ISDNAgentEventListener interface
		/// </param>
		public abstract void registerListener(ISDNAgentEventListener listener);

		/// <summary>
		/// Returns the unique identifier of this server, used to differentiate multiple instances of the
		/// ASDS server, each writing to the statestore
		/// </summary>
		/// <returns>
		/// a uniquely generated string to identify this server object
		/// </returns>
		public abstract String getServerUID();

		/// <summary>
		/// Set the unique identifier of this server, used to differentiate multiple instances of the
		/// ASDS server, each writing to the statestore
		/// </summary>
		/// <param name="serverUID">
		/// The unique identifier of this server instance
		/// </param>
		public abstract void setServerUID(String serverUID);
	}
}
