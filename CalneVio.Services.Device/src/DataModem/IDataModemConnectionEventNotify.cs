namespace CalneVio.Services.Device.DataModem
{ 
	/// <summary>
	/// Underlying cellular connections manager mechanism.
	/// </summary>
	public interface IDataModemConnectionEventNotify
    {
        /// <summary>
        /// The connection request by the caller requires the device to enter global roaming (GSM)
        /// GSM option, for networks require it. Return false if the request should not be retried.
        /// </summary>
        bool ConfirmGlobalRoamingConnectionRequest();
    }
}
