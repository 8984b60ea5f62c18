using System;

namespace CalneVio.Services.Device.DataModem
{
	/// <summary>
	/// Represents connectivity to the device over a communications (data modem) channel. Allows the client to 
	/// retrieve the current state, and be notified on a change of state.
	/// </summary>
	public interface IDataModemConnection
	{
		/// <summary>
		/// Get the data modems state value
		/// </summary>
		/// <returns>The current value of the state property</returns>
		DataModemConnectionStatus Status
		{
			// The current state. Subscribe to EventConnection to follow changes.
			get;
		}

		/// <summary>
		/// Gets the assocaited statistics.
		/// </summary>
		IDataModemConnectionStatistics Statistics
		{
			// Counters for the current connection.
			get;
		}

		/// <summary>
		/// Terminates any active connection
		/// </summary>
		void Disconnect();

        /// <summary>
        /// Event notification that the connection has changed state
        /// </summary>
        /// <remarks>This is typically a private event though exposed for those objects
        /// that need to forward the event to others</remarks>
        event EventHandler<ConnectionEventArgs> EventConnection;
    }
}
