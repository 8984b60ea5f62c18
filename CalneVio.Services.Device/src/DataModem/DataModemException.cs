/*
 * Data modem failure that carries a DataModemErrorCode and, from the three-argument constructor,
 * an operating system error message. ErrorString returns that message, which stays null when the
 * two-argument constructor is used.
 */
namespace CalneVio.Services.Device.DataModem
{
	public class DataModemException : DeviceServiceException
    {
        private DataModemErrorCode m_modemErrorCode;
        private string m_osErrorMessage;
        private string m_errorString;

        public DataModemException(string msg, DataModemErrorCode error)
            : base(msg)
        {
            m_modemErrorCode = error;
        }

        public DataModemException(string msg, DataModemErrorCode error, string osErrorMessage)
            : base(msg)
        {
            m_modemErrorCode = error;
            m_osErrorMessage = osErrorMessage;
        }

        public DataModemErrorCode ErrorCode
        {
            get { return m_modemErrorCode; }
        }

        public string ErrorString
        {
            get { return m_osErrorMessage; }
        }
    }
}
