/*
 * Builds two frozen placeholder thumbnails, one for video and one for pictures, from images
 * embedded in this assembly. They are kept in static fields, so every instance exposes the same
 * bitmaps. The constructor only builds a bitmap whose shared field is still null.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalneVio.Media
{
    /// <summary>
    /// Initializes Bitmap Images for generic thumbnails that will be used as default in library views that show
    /// thumbnails.
    /// </summary>
    public class GenericThumb
    {
        private static BitmapImage _videoBitmapImage;

        private static BitmapImage _pictureBitmapImage;

        public GenericThumb()
        {
            // Because the fields are static, the images are loaded on the first construction and
            // later instances reuse them.
            if (_videoBitmapImage == null)
            {
                CreateGenericVideoThumb();
            }

            if (_pictureBitmapImage == null)
            {
                CreateGenericPictureThumb();
            }
        }

        private void CreateGenericVideoThumb()
        {
            _videoBitmapImage = CreateBitmapImageForResource("Resources/GenericVideoFlat.png");
        }

        private void CreateGenericPictureThumb()
        {
            _pictureBitmapImage = CreateBitmapImageForResource("Resources/GenericPictureFlat.png");
        }

        private BitmapImage CreateBitmapImageForResource(string resourcePath)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            string assemblyShortName = GetType().Assembly.GetName().Name;

            // The pack URI uses this class's own assembly short name, so the path resolves to a
            // resource compiled into that assembly.
            string urlString = string.Format("pack://application:,,,/{0};component/{1}", assemblyShortName, resourcePath);
            Uri uriSource = new Uri(urlString);
            bitmapImage.UriSource = uriSource;
            // Decoding at 150 pixels wide keeps the cached image small. Only the width is set, so
            // the height scales to keep the aspect ratio.
            bitmapImage.DecodePixelWidth = 150;
            bitmapImage.CacheOption = BitmapCacheOption.Default;
            bitmapImage.CreateOptions = BitmapCreateOptions.DelayCreation;
            bitmapImage.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than its creator,
            // which suits bitmaps shared through static fields.
            bitmapImage.Freeze();

            return bitmapImage;
        }

        public BitmapImage DefaultVideoThumbnail
        {
            get { return _videoBitmapImage; }
        }

        public BitmapImage DefaultPictureThumbnail
        {
            get { return _pictureBitmapImage; }
        }
    }
}
