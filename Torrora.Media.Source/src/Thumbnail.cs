/*
 * Holds one media item's thumbnail as a frozen WPF bitmap, with a lock around the bitmap field and
 * a ThumbnailUpdated notification after every assignment. Set decodes a stream into the bitmap or
 * clears it, except that a loaded thumbnail marked KeepInMemory ignores clearing.
 * GetDirectlyFromDbCache bypasses the bitmap and calls the delegate given at construction with
 * this Id.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Source
{
    public class Thumbnail : IThumbnail
    {
        private readonly Func<IMediaRef, MemoryStream> _getFromDbCache;
        private readonly object _bitmapLock = new object();

        private BitmapSource _bitmap;

        public Thumbnail(
            IMediaRef id,
            Func<IMediaRef, MemoryStream> getFromDbCache)
        {
            _getFromDbCache = getFromDbCache;
            Id = id;
        }

        public IMediaRef Id { get; private set; }

        public BitmapSource Bitmap
        {
            get
            {
                lock (_bitmapLock)
                {
                    return _bitmap;
                }
            }

            set
            {
                lock (_bitmapLock)
                {
                    _bitmap = value;
                }

                // Raised after the lock is released and on every assignment, including null.
                this.Raise(ThumbnailUpdated);
            }
        }

        public bool IsLoaded
        {
            get { return Bitmap != null; }
        }

        public MemoryStream GetDirectlyFromDbCache()
        {
            return _getFromDbCache(Id);
        }

        public bool KeepInMemory { get; set; }

        public long Length { get; private set; }

        public event EventHandler ThumbnailUpdated;

        public void Set(MemoryStream thumbnail)
        {
            if (thumbnail == null)
            {
                // A pinned thumbnail keeps its loaded bitmap; a pinned but unloaded one is still
                // reset.
                if (IsLoaded && KeepInMemory)
                {
                    return;
                }

                Bitmap = null;
                Length = 0;
            }
            else
            {
                Bitmap = GetBitmapSource(thumbnail);
                Length = thumbnail.Length;
            }
        }

        public int Orientation { get; set; }

        public static BitmapSource GetBitmapSource(MemoryStream stream)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // ToArray copies the whole buffer regardless of Position, and OnLoad reads it
                // fully at EndInit, so the caller's stream may be moved or disposed afterwards;
                // Freeze lets the image be used from other threads.
                image.StreamSource = new MemoryStream(stream.ToArray());
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();

                return image;
            }
            catch (NotSupportedException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }
            catch (FileFormatException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }

            return null;
        }
    }
}
