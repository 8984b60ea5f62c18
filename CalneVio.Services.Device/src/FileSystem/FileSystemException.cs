/*
 * File system failure that carries a FileSystemErrorCode and a FileSystemDetailedErrorCode, both
 * fixed at construction.
 */
namespace CalneVio.Services.Device.FileSystem
{
	public class FileSystemException : DeviceServiceException
    {
        FileSystemErrorCode m_errorCode;
		FileSystemDetailedErrorCode m_detailedErrorCode;
        
		/// <summary>
		/// The two-argument form sets DetailedError to FileSystemDetailedErrorCode.None, so callers
		/// can test for None to see that no detail was given.
		/// </summary>
		public FileSystemException(string err, FileSystemErrorCode error) : base(err)
        {
            m_errorCode = error;
			m_detailedErrorCode = FileSystemDetailedErrorCode.None;
        }
		
		public FileSystemException(string err, FileSystemErrorCode error, FileSystemDetailedErrorCode detailedError) : base(err)
		{
			m_errorCode = error;
			m_detailedErrorCode = detailedError;
		}
		
		
        public FileSystemErrorCode Error
        {
            get { return m_errorCode; }
        }
		
		public FileSystemDetailedErrorCode DetailedError
		{
			get { return m_detailedErrorCode; }
		}
    }
}
