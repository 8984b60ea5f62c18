namespace net.torrora.bb.platform.asds.network
{
	/// <summary>
	/// Handles an event fired by an ISDNAgent. 
	/// </summary>
	public interface ISDNAgentEventListener
	{
		/// <summary>
		/// Method that is called by the SDN Agent on the occurence of an ISDNAgent.EVENT and forwarded to this object. 
		/// </summary>
		/// <Parameter>eventId - The event code which resulted in the invocation of onSDNAgentEvent().</Parameter>
		/// <Parameter>parameter - Parameter to the event code.</Parameter>
		void onSDNAgentEvent(int eventId, object parameter);
	}
}
