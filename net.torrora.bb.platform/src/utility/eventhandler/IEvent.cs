namespace net.torrora.bb.platform.utility.eventhandler
{
	using System.Collections.Generic;
	/// <summary>
    /// Each event will carry all the information required by the event handler to invoke an action on the target.
	/// Actions include dispatch to a fan-in queue; dispatch to a blocking queue; callback methods on the other end.
	/// </summary>
	public interface IEvent
	{
		/// <summary>
		/// This method is called by the serialized event handler on the thread that dispatched the event.
		/// </summary>
		/// <param name="queue">Current event queue state. The queue includes all events pending dispatch for all callers of this method.
		/// These events will be handled in the specified sequence. The invocation of this method can result in modifications to the state of 
		/// the queue prior to the event being placed in the queue.</param>
		/// <returns>true if this event should be serialized on the queue, false if the event should be dispatched directly without 
		/// queuing.</returns>
		bool OnBeforeAddingEvent(IList<IEvent> queue);

		/// <summary>
		/// This method is invoked by the eventHandler on its own thread.
		/// </summary>
		void OnExecute();
	}
}
