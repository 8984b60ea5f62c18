/*
 * Converts image streams or bitmaps into 109 by 109 PNG thumbnails. The stream overload decodes
 * with GDI+, letterboxes images under 109 pixels in either dimension and crops the rest to fill,
 * then re-encodes as PNG. It disposes the input stream in every case past the null check, and on
 * any failure it logs and returns null. The bitmap overload writes the bitmap to an in-memory PNG
 * and passes it through the stream overload.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Source
{
    internal static class ThumbnailCacheUtilities
    {
        internal static MemoryStream GetFormattedThumbnail(this Stream stream)
        {
            // Null input returns null without logging.
            if (stream == null)
            {
                return null;
            }

            Bitmap originalBitmap = null;
            Bitmap formattedBitmap = null;
            MemoryStream formattedStream;
            try
            {
                originalBitmap = new Bitmap(stream);
                // For example, 200 by 80 is letterboxed because its height is under 109, while 300
                // by 200 is cropped to fill.
                formattedBitmap = originalBitmap.Width < 109 ||
                                  originalBitmap.Height < 109
                                      ? GetLetterboxedThumbnail(originalBitmap)
                                      : GetCroppedThumbnail(originalBitmap);
                formattedStream = new MemoryStream();
                // The returned stream is left positioned after the written PNG; readers such as
                // Thumbnail.GetBitmapSource use ToArray and are unaffected.
                formattedBitmap.Save(formattedStream, ImageFormat.Png);
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_THUMBNAILGENERATION);
                return null;
            }
            finally
            {
                // The caller's stream is always disposed here, so callers must not use it after
                // this call.
                stream.Dispose();
                if (originalBitmap != null)
                {
                    originalBitmap.Dispose();
                }

                if (formattedBitmap != null)
                {
                    formattedBitmap.Dispose();
                }
            }

            return formattedStream;
        }

        /// <summary>
        /// Converts the provided image to the default size and format for thumbnails.
        /// </summary>
        /// <param name="originalBitmap">
        /// The original bitmap.
        /// </param>
        /// <returns>
        /// The <see cref="MemoryStream"/>.
        /// </returns>
        internal static MemoryStream GetFormattedThumbnail(this Bitmap originalBitmap)
        {
            var thumbnailStream = new MemoryStream();

            originalBitmap.Save(thumbnailStream, ImageFormat.Png);
            // Rewound so the decoder in the stream overload reads from the first byte.
            thumbnailStream.Position = 0;

            return thumbnailStream.GetFormattedThumbnail();
        }

        /// <summary>
        /// Performs letterboxing on the image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <returns>
        /// The <see cref="Image"/>.
        /// </returns>
        private static Bitmap GetLetterboxedThumbnail(Image image)
        {
            Image thumbnail = Media.Images.ImageUtilities.GetThumbnailWithBoxBackground(
                image,
                109,
                109,
                true,
                true);

            // A cast failure here is raised inside the caller's try block, so it is logged and
            // yields null.
            return (Bitmap)thumbnail;
        }

        /// <summary>
        /// Crops and resizes the image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <returns>
        /// The <see cref="Image"/>.
        /// </returns>
        private static Bitmap GetCroppedThumbnail(Image image)
        {
            Bitmap thumbnail = Media.Images.ImageUtilities.GetScaledImageCroppedToFill(
                image,
                109,
                109);
            return thumbnail;
        }
    }
}
