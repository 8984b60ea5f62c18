/*
 * Extends the general data source contract with iTunes work: resolving read-only tracks by local
 * id and starting or cancelling album-art loading. It adds handler-shaped methods for art-cache
 * worker progress and completion, plus a bool-returning check on album-art import exceptions.
 */
using System;
using Torrora.Media.Music;
using CalneVio.Services.Tasks;
using Torrora.Media.Source.iTunes;

namespace Torrora.Media.Source.iTunes
{
    public interface IITunesDataSource : IDataSource
    {
        IIdResolver<IntegerTrackLocalId, IMusicTrack> GetXmlReadOnlyTracks();
        void BeginLoadingAlbumArt();
        void CancelLoadingAlbumArt();
        void ArtCacheWorkerReportProgress(object sender, CacheProgressUpdateArgs e);
        void ArtCacheWorkerComplete(object sender, CacheWorkerEventArgs e);
        void OnSyncArtCacheWorkerComplete(object sender, CacheWorkerEventArgs e);
        bool AlbumArtImportException(Exception exception);
    }
}
