/*
 * Declares a DriveNotReadyException subtype that has only a parameterless constructor.
 */
namespace Torrora.Common.Filesystem
{
    public class NetworkNameNotAvailableException : DriveNotReadyException
    {
        public NetworkNameNotAvailableException() : base()
        {
            return;
        }
    }
}
