namespace net.torrora.bb.platform.asds.asdp.elements {
	using net.torrora.bb.platform.utility.tle;


	/// <summary>
	/// Represents ASDP request/response messages which need to be TLE Serialized and sent over the network between SDNClient and SDNAgent.
	/// All request and response access points MUST have their respective classes extend this interface.
	/// </summary>
	public interface IMessage : TLEObject
	{
		/// <returns>The Transaction Id of the ASDP message.<br>This will be used by the transport layers to match the response messages with the original request messages (if any).</returns>
		int getTransactionId();

		/// <returns>true if this message is a request message, false if the message is a response.</returns>
		bool getIsRequest();
	
		/// <summary>
		/// Attach an response message after the ASDPMessage has been sent out.</br>
		/// This method will be called to attach response of a sent request by transports.</br>
		/// ASDPMessages normally create onResponseMessage() in response to sendMessage() in transports.</br>
		/// For a receive only transports, rarely messages will need to define an onResponseMessage().</br>
		/// @param message the returned ASDPMessage from response.</br>
		/// </summary>
		void onResponseMessage(IMessage message);

		/// <returns>the return ASDPMessage from the response; false if no response exists.</returns>
		IMessage getResponse();

		/// <summary>The thread that calls this method blocks until the response for this message becomes available. If a response is 
		/// already available then this method returns immediately.</br>
		/// This method will be implemented by classes common to all MessageInterface implementators. 
		/// </summary>
		void waitOnResponse();

	} // end public interface IMessage extends TLEObject 
}
