/*
 * Media-item notification that also carries a transport status and the transfer's destination
 * path.
 */
namespace Torrora.Media.Transport
{
    #region usings

    using Torrora.Common.Filesystem;
    using Torrora.Media.Transport.Commands;

    #endregion

    public class DataTransportNotification : MediaItemNotificationMessage
    {
        public DataTransportStatus Status { get; set; }

        public IFullPath DestinationPath { get; set; }
    }
}
