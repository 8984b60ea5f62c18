using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Torrora.Media.Images.Editor;
using Torrora.Media.Images.Utilities;
using Torrora.Common.Utilities;
namespace Torrora.Media.Images.Editor
{
    /// <summary>
    /// Class contains static helper methods to use different Image Utilities 
    /// </summary>
    public class ImageEditor
    {
        /// <summary>
        /// Flag to indicate resizing by stretching srouceimage to target WxH
        /// </summary>
        public const int STRETCH_TO_FILL = 0;
        /// <summary>
        /// Flag to indicate resizing by cropping all of sourceimage to target WxH ratio
        /// </summary>
        public const int CROP_TO_FILL = 1;        

        /// <summary>
        /// Helper method to create a rectangle thumbnail from a source image
        /// </summary>
        public static Image GetThumbnail( Image img, int width, int height )
        {
            return GetThumbnail( img, width, height, true );
        }

        /// <summary>
        /// Helper method to create a rectangle thumbnail stream from a source image
        /// </summary>
        public static MemoryStream GetThumbnailStream(Image img, int width, int height)
        {
            using (Image scaledImage = GetThumbnail(img, width, height))
            {
                MemoryStream stream = new MemoryStream();
                scaledImage.Save(stream, ImageFormat.Jpeg);
                return stream;
            }
        }

        /// <summary>
        /// Helper method to create a rectangle thumbnail from a source image
        /// </summary>
        public static Image GetThumbnail( Image img, int width, int height, bool iterative )
        {
            // Scaling needs a non-null source; the scaled image is a new object that the caller
            // owns and must dispose.
            Scale scale = new Scale( img, width, height );

            scale.SetIterativeScaling( iterative );

            return scale.Perform();
        }

        /// <summary>
        /// Helper method to create a formatted thumbnail from a source image file
        /// </summary>
        public static Image GetFormattedThumbnail(FileInfo file, int width, int height, int formattingType)
        {
            // Image.FromFile keeps the file locked until the loaded image is disposed, which
            // happens here once the thumbnail has been made.
            using (Image source = Image.FromFile(file.FullName))
            {
                return GetFormattedThumbnail(source, width, height, formattingType);
            }
        }

        /// <summary>
        /// Gets the formatted thumbnail.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="formattingType">Type of the formatting.</param>
        /// <returns></returns>
        public static Image GetFormattedThumbnail(Image img, int width, int height, int formattingType)
        {
            if (img == null)
            {
                throw new ArgumentNullException("img == null");
            }

            Image resizedImage;

            // Logs the requested size to the console on every call.
            System.Console.WriteLine(" Target width: [" + width + "] target height: [" + height + "]");

            // Zero passes this check, and with CROP_TO_FILL a height of zero makes the target
            // ratio infinite or NaN.
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Target width [" + width + "] or height [" + height + "] cannot be negative");
            }

            resizedImage = null;

            // Handle the default cases
            // The default scale type is CROP_TO_FILL
            switch (formattingType)
            {

                /*
                 * STRETCH_TO_FILL type
                 */
                case STRETCH_TO_FILL:

                    // GetThumbnailImage stretches to exactly width x height and ignores the aspect
                    // ratio.
                    resizedImage = img.GetThumbnailImage(width, height, null, IntPtr.Zero);

                    break;
                /*
                 * CROP_TO_FILL
                 */
                case CROP_TO_FILL:
                // Any unknown formatting value falls through to cropping.
                default:

                    // Crops to the target aspect ratio first, so the scale that follows doesn't
                    // distort. For example, 200x100 asks for a 2.0 ratio crop.
                    Bitmap cropped = (Bitmap)new Crop(img, (double)width / height).Perform();

                    Scale scale = new Scale(cropped, width, height);

                    scale.SetIterativeScaling(true);

                    resizedImage = scale.Perform();

                    // The crop is a temporary copy and is freed here; the source image stays with
                    // the caller.
                    cropped.Dispose();

                    break;

            }

            return resizedImage;
        }

        /// <summary>
        /// Gets the formatted thumbnail data.
        /// </summary>
        /// <param name="img">The img.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="formattingType">Type of the formatting.</param>
        /// <returns></returns>
        public static byte[] GetFormattedThumbnailData(Image img, int width, int height, int formattingType)
        {
            // The thumbnail made here is not disposed after it is encoded.
            Image thumbImage = GetFormattedThumbnail(img, width, height, formattingType);
            return ImageIOUtil.ImageToByteArray(thumbImage, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Helper method to create a rectangle resized image from a source image
        /// </summary>
        public static Image GetScaledImage( Image img, int width, int height, bool iterative )
        {
            Scale scale = new Scale( img, width, height );

            scale.SetIterativeScaling( iterative );

            return scale.Perform();
        }

        /// <summary>
        /// Helper method to create a rectangle resized image from a source image
        /// </summary>
        public static Image GetScaledImage( Image img, int width, int height )
        {
            return GetScaledImage( img, width, height, true );
        }

        /// <summary>
        /// Helper method to create a rectangle resized image from a source image
        /// </summary>
        public static MemoryStream GetScaledImageStream(Image img, int width, int height)
        {
            // Unlike GetThumbnailStream, the scaled image is not disposed here. The stream comes
            // back positioned at its end, so callers must rewind before reading.
            Image scaledImage = GetScaledImage(img, width, height);
            
            MemoryStream stream = new MemoryStream();

            scaledImage.Save(stream, ImageFormat.Jpeg);

            return stream;
        }
        /// <summary>
        /// Helper method to create the collage.
        /// </summary>
        public static Image CreateCollage( string[] filePaths, int width, int height )
        {
            // The collage loads the given file paths itself; the caller only passes paths and the
            // output size.
            Collage collage = new Collage( filePaths, width, height );

            return collage.Perform();
        }
    }
}
