/*
 * Database failure with a message and an optional DatabaseError; the single-argument constructor
 * leaves DetailedError at the default value of DatabaseError.
 */
namespace CalneVio.Services.Device.DatabaseAPI
{
	public class DatabaseException : DeviceServiceException
    {
        public DatabaseException(string err)
            : base(err)
        {
        }

        public DatabaseException(string err, DatabaseError detailedError)
            : base(err)
        {
            m_detailedError = detailedError;
        }

        public DatabaseError DetailedError
        {
            get { return m_detailedError; }
        }


        private DatabaseError m_detailedError;
    }
}
