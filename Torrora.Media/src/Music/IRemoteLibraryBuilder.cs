/*
 * Declares a disposable WCF service that is first initialized with a media source and then returns
 * tracks and playlists in batches. Each batch call reports through an out flag whether more
 * remain.
 */
using System;
using System.ServiceModel;

namespace Torrora.Media.Music
{
    [ServiceContract]
    public interface IRemoteLibraryBuilder : IDisposable
    {
        [OperationContract]
        long Initialize(MediaSource mediaSource);

        [OperationContract]
        SerializableMusicTrack[] GetTracks(out bool hasMoreTracks);

        [OperationContract]
        SerializablePlaylist[] GetPlaylists(out bool hasMorePlaylists);
    }
}
