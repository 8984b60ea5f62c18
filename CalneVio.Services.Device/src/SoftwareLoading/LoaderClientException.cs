/*
 * Loader client failure whose LoaderClientErrorCode is set once in the constructor; the private
 * setter keeps it read-only to callers.
 */
namespace CalneVio.Services.Device.SoftwareLoading
{
	/// <summary>
	/// Exceptions from Loader Client
	/// </summary>
	public class LoaderClientException : DeviceServiceException
    {
        public LoaderClientErrorCode ErrorCode
        {
            get;
            private set;
        }

        public LoaderClientException(string err, LoaderClientErrorCode error) :
            base(err)
        {
            ErrorCode = error;
        }
    }
}
