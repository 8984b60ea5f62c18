using net.torrora.bb.platform.asds.network;

namespace net.torrora.bb.platform.asds.network
{
	/// <summary>
	/// Receives client-side discovery events; the PAIRING_EVENT constants are the event identifiers
	/// a subclass can expect.
	/// </summary>
	public abstract class ISDNClientEventListener
	{
		/// <summary>
		/// Indicates that the pairing request is still being processed
		/// </summary>
		public const int PAIRING_EVENT_STARTED = 1;

		/// <summary>
		/// Indicates that a message has been sent to complete the pairing
		/// </summary>
		public const int PAIRING_EVENT_IN_PROGRESS = 2;

		/// <summary>
		/// The previous pairing request completed with either success or failure
		/// </summary>
		public const int PAIRING_EVENT_COMPLETED = 3;

		/// <summary>
		/// The request to unpair the client was successfully received
		/// </summary>
		public const int PAIRING_EVENT_UNPAIRED = 4;

		/// <summary>
		/// The meaning of parameters depends on eventId, so an implementation has to check the
		/// identifier before casting it.
		/// </summary>
		public abstract void onServiceDiscoveryEvent(int eventId, object parameters);
	}
}
