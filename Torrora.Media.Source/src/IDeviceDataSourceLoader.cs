/*
 * Declares a device data source loader: Initialize returns a library given a thumbnail loader
 * client, LoadLibrary loads a library under a cancellation token, LoadLibraryAndWait returns a
 * bool and hands the library back through its out parameter, and thumbnail loading is started and
 * stopped separately.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Media.FileSystem;
using Torrora.Media.Library;
using System.Threading;
using Torrora.Application.Utilities;
using Torrora.Media.Source.Device;

namespace Torrora.Media.Source
{
    public interface IDeviceDataSourceLoader : IDataSourceLoader
    {
        event EventHandler<LibraryStructureChangeEventArgs> LibraryStructureChanged;

        IMediaLibrary Initialize(IThumbnailLoaderClient thumbnailLoaderClient);
        void LoadLibrary(IMediaLibrary library, CancellationToken token);
        bool LoadLibraryAndWait(CancellationToken cancellationToken, out IMediaLibrary mediaItemProvider);

        void StartLoadingThumbnails();
        void StopLoadingThumbnails();
    }
}
