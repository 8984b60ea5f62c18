using System;
using System.Collections;


namespace net.torrora.bb.platform.utility.globalobjectregistry
{
	/// <summary>
	/// Allows applications that have publicly visible API to register a singleton object. This singleton object can
	/// then be fetched by the underlying message bus without requiring any static references.
	/// </summary>
	public interface IGlobalObjectRegistry 
	{
        /// <summary>
        /// Set a globel object storage for all the object registry in this JVM
        /// </summary>
        void setStore(Hashtable store);

		/// <summary>
		/// Associate an object with the specified id.
		/// </summary>
		/// <param name="id">The id to which the object will be associated. If id is UID.ALTERNATE_NETWORK_OPERATIONS_CENTER_PROXY_OBJECT_UID, the 
		/// class take special actions.</param>
		/// <param name="anObject">The object to be associated. The object cannot be null.</param>
		void put(long id, Object anObject);

		/// <summary>
		/// Obtain an associated with an id. This method returns null if an object is not previously associated with this id.
		/// </summary>
		/// <param name="id">The id of the object that needs to be obtained.</param>
		/// <param name="timeout">If an object is not currently associated with the id, wait for the object to be associated with this id at most
		/// this many milliseconds before returning back to the caller.</param>
		/// <returns>The object is returned to the caller if it was previously associated with the id, else null is returned.</returns>
		Object get(long id, long timeout);
	}
}
