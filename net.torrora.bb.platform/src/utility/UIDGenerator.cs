using System;
using System.Threading;

namespace net.torrora.bb.platform.utility
{
	using net.torrora.bb.platform.utility.globalobjectregistry;

	/// <summary>
	/// Generates a sequential long value that can be used to assign message ids such that the message id uniquely identifies the 
	/// ASDP message sent from an SDNClient. The default implementation is a singleton that is registered by the ClientEngine. Register 
	/// a new implementor if a global uniqueness constraint is desired instead of the counter sequence.
	/// </summary>
	public class UIDGenerator 
	{
		private const long GUID = 5552206859338945859L;
		/// <summary>
		/// The seed is only the millisecond part of the current time (0 to 999), not a full
		/// timestamp.
		/// </summary>
		private long _uid = DateTime.Now.Millisecond;
		private int _intSeqUid = 0;

		/// <summary>
		/// Register the default implementor with the object registry singleton.
		/// </summary>
		public static void register() 
		{
			// The constructor registers the instance in the global registry; the static getters
			// fail if register was never called.
			new UIDGenerator();
		}

		private UIDGenerator() 
		{
			GlobalObjectRegistry.getInstance().put(GUID, this);
		}
	
		private long getLongUIDPrivate() 
		{
			long lUID;
			lock(this) 
			{
				lUID = _uid++;
			}
			return lUID;
		}
		private int getIntUIDPrivate()
		{
			int iUID;
			lock(this) 
			{
				_intSeqUid++;
				// On overflow the counter wraps to 1, so int ids are always positive and 0 is
				// never handed out.
				if (_intSeqUid <= 0)
				{
					_intSeqUid = 1;
				}
				iUID = _intSeqUid;
			}
			return iUID;
		}
		/// <summary>
		/// Thread safe method.
		/// </summary>
		/// <returns>A long value representing a UID.</returns>
		public static long getLongUID() 
		{
			// A timeout of 0 means no waiting. Without registration the lookup returns null and
			// the next call throws.
			UIDGenerator uid = (UIDGenerator) GlobalObjectRegistry.getInstance().get(GUID, 0);
			return uid.getLongUIDPrivate();
		}	
		/// <summary>
		/// Thread safe method.
		/// </summary>
		/// <returns>An int value representing a UID.</returns>
		public static int getIntUID() 
		{
			UIDGenerator uid = (UIDGenerator) GlobalObjectRegistry.getInstance().get(UIDGenerator.GUID, 0);
			return uid.getIntUIDPrivate();
		}	


		// --- For compat between Java and Compact NetFramework
		public static void stop() {}
	}
}
