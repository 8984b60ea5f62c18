/*
 * Declares a disposable thumbnail fetcher with explicit Start and Stop calls, and a disposable
 * resource that exposes a fetcher.
 */
using System;
using Torrora.Media;
using Torrora.Common.Utilities;
using Torrora.Media.Source;

namespace Torrora.Media.Source.Device
{
    #region Events

    public interface IDeviceThumbnailResource : IDisposable
    {
        IDeviceThumbnailFetcher ThumbnailFetcher { get; }
    }

    public interface IDeviceThumbnailFetcher : IDisposable
    {
        void Start();
        void Stop();
    }
    #endregion
}
