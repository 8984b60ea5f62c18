/*
 * Supplies embedded info for video items. The result starts with defaults: a generic thumbnail and
 * a null date taken. The thumbnail is replaced only when the item is a Video and the Thumbnail
 * flag is requested. To convert the item's thumbnail, it is re-encoded as JPEG in memory and
 * loaded into a frozen WPF BitmapImage.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using CalneVio.Media.Controllers.Common;
using CalneVio.Media.Converters;
using Torrora.Media;
using Torrora.Media.IFsds;
using Torrora.Media.Source.Videos;
using Size = System.Drawing.Size;

namespace CalneVio.Media.Controllers.Videos
{
    public class VideoThumbProvider : IEmbeddedInfoProvider
    {
        #region Private Fields

        private readonly BitmapSource _genericThumb;

        #endregion

        #region Constructors

        public VideoThumbProvider()
        {
            _genericThumb = new GenericThumb().DefaultVideoThumbnail;
        }

        #endregion

        #region Public Methods

        public EmbeddedInfo GetEmbeddedInfo(IFsdsFileItem fileItem, EmbeddedInfoType infoType)
        {
            // Defaults are filled in even when the thumbnail is not requested, so the result
            // always carries a thumbnail.
            var info = new EmbeddedInfo(GetDefault(EmbeddedInfoType.Thumbnail), GetDefault(EmbeddedInfoType.DateTaken));

            // In case there's ever a non-video FsdsFile
            var video = fileItem as Video;
            if (video != null && EmbeddedInfoTypeExtensions.HasFlag(infoType, EmbeddedInfoType.Thumbnail))
            {
                info.Thumbnail = GetVideoThumbnail(video);
            }

            return info;
        }

        public object GetDefault(EmbeddedInfoType infoType)
        {
            // Only Thumbnail and DateTaken have defaults. Any other value throws
            // ArgumentOutOfRangeException.
            switch (infoType)
            {
                case EmbeddedInfoType.Thumbnail:
                    return _genericThumb;
                case EmbeddedInfoType.DateTaken:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("infoType");
            }
        }

        private BitmapSource GetVideoThumbnail(IFsdsFileItem video)
        {
            // An item with no thumbnail of its own gets the shared generic thumbnail.
            if (video.Thumbnail == null)
            {
                return _genericThumb;
            }

            var bmp = new System.Drawing.Bitmap(video.Thumbnail);

            var ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Jpeg);

            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The image reads from a fresh stream over a copy of the JPEG bytes.
            bitmapImage.StreamSource = new MemoryStream(ms.ToArray());
            bitmapImage.EndInit();
            // A frozen BitmapImage can be used from threads other than the one that created it.
            bitmapImage.Freeze();

            return bitmapImage;
        }

        #endregion
    }
}
