/*
 * WCF service contract with two operations, one taking a media source and one taking
 * album-art-added event arguments.
 */
using System.ServiceModel;

namespace Torrora.Media
{
    [ServiceContract]
    public interface IMusicChannelCallbackServer
    {
        [OperationContract]
        void NotifyLibraryChanged(MediaSource mediaSource);

        [OperationContract]
        void NotifyAlbumArtAdded(AlbumArtAddedEventArgs eventArgs);
    }
}
