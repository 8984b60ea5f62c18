/*
 * Thumbnail whose WPF bitmap and orientation can be set directly or from a memory stream, with a
 * loaded flag, an update event and a cache read.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Torrora.Media
{
    public interface IThumbnail
    {
        BitmapSource Bitmap { get; set; }
        bool IsLoaded { get; }
        event EventHandler ThumbnailUpdated;
        void Set(MemoryStream thumbnail);
        int Orientation { get; set; }
        MemoryStream GetDirectlyFromDbCache();
    }
}
