/*
 * Declares a WCF service contract that imports music tracks and device playlists from a media
 * source, and a separate call that fetches album art.
 */
using System.ServiceModel;

namespace Torrora.Media.Music
{
    [ServiceContract]
    public interface IMusicImportServer
    {
        [OperationContract]
        MusicImportResult ImportMusic(MediaSource mediaSource, SerializableMusicTrack[] musicTracks, DeviceImportedPlaylist[] toArray);

        [OperationContract]
        void FetchAlbumArt();
    }
}
