/*
 * Contract for a media item that reports when it was last modified.
 */
using System;

namespace Torrora.Media
{
    public interface IFileMediaItem : IMediaItem
    {
        DateTime LastModified { get; }
    }
}
