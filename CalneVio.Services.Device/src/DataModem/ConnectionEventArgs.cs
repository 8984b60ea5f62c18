/*
 * Immutable event payload that pairs a data modem connection status with its DataModemException,
 * both fixed at construction and read by EventConnection subscribers.
 */
using System;

namespace CalneVio.Services.Device.DataModem
{
	public class ConnectionEventArgs : EventArgs
	{
		private DataModemException m_exception;
		private DataModemConnectionStatus m_status;
		
		public ConnectionEventArgs(DataModemConnectionStatus status, DataModemException error)
		{
			m_status = status;
			m_exception = error;
		}
		
		public DataModemException ConnectionException
		{
			get
			{
				return m_exception;
			}
		}
		
		public DataModemConnectionStatus Status
		{
			get
			{
				return m_status;
			}
		}
	}
}
