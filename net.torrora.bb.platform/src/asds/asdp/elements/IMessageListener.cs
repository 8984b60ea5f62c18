using net.torrora.bb.platform.asds.network;

namespace net.torrora.bb.platform.asds.asdp.elements
{
	/// <summary>
	/// An interface used by ASDP amessage senders to receive the response to ASDP messages sent to the remote
	/// service controller
	/// </summary>
	abstract public class IMessageListener
	{
		/// <summary>
		/// Event identifier passed when the response to an asdpMessage has been received
		/// </summary>
		public const int RESPONSE_RECEIVED = 1;
		public abstract void onASDPMessageEvent(int @event, IMessage request, IMessage response);
	}
}
