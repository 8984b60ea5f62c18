/*
 * Declares a media item with pixel dimensions, creation and taken dates, a settable owning
 * provider, and a LoadMetaData call.
 */
using System;

namespace Torrora.Media
{
    public interface IVisualMediaItem : IDiscreteMediaItem, IFileMediaItem, IMediaItem, IMatchableMediaItem
    {
        IMediaItemProvider Owner { get; set; }

        void LoadMetaData();

        int Width { get; }

        int Height { get; }

        DateTime DateCreated { get; }

        DateTime DateTaken { get; }
    }
}
