using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Torrora.Media.Images.Utilities
{
    /// <summary>
    /// This class contains the utility methods for reading and writing JPEG images.
    /// </summary>
    public static class ImageIOUtil
    {

        /// <summary>
        /// The QUALITY
        /// </summary>	
        public const float QUALITY = 90.0f;
        /// <summary>
        /// The QUALITY_DECREMENT
        /// </summary>	
        public const float QUALITY_DECREMENT = 10.0f;
        /// <summary>
        /// The MIN_QUALITY
        /// </summary>	
        public const float MIN_QUALITY = 40.0f;
        /// <summary>
        /// The JPEG_MIMETYPE
        /// </summary>
        public const string JPEG_MIMETYPE = "image/jpeg";
        /// <summary>
        /// The JPEG_EXTENSION
        /// </summary>	
        public const string JPEG_EXTENSION = ".jpg";

        /// <summary>
        /// Writes the JPEG image to the path specified until this image is less than or equal to the specified file size limit.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        public static MemoryStream WriteJPEGImageUnderLimit(Image image, int limit)
        {
            ImageCodecInfo jpegCodec = null;
            foreach (ImageCodecInfo curCodec in ImageCodecInfo.GetImageEncoders())
            {
                if (curCodec.MimeType == ImageIOUtil.JPEG_MIMETYPE)
                {
                    jpegCodec = curCodec;
                    break;
                }
            }

            MemoryStream stream = new MemoryStream();

            if (jpegCodec == null)
            {
                return stream;
            }

            EncoderParameters codecParams = new EncoderParameters(1);

            // Tries quality 90, 80, 70 and 60; 40 is never reached, because the loop needs quality
            // to be above MIN_QUALITY.
            for (float quality = ImageIOUtil.QUALITY; quality > ImageIOUtil.MIN_QUALITY; quality -= ImageIOUtil.QUALITY_DECREMENT)
            {
                stream = new MemoryStream();

                codecParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);

                image.Save(stream, jpegCodec, codecParams);

                long size = stream.Length;

                // Strictly less than the limit. If no quality fits, the quality 60 stream is
                // returned anyway, so callers must check its length.
                if (size < limit)
                {
                    return stream;
                }
            }

            // The returned stream is positioned at its end; rewind it before reading.
            return stream;
        }

        #region Static methods

        /// <summary>
        /// Saves the JPEG image.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="img">The img.</param>
        /// <param name="quality">The quality.</param>
        public static void SaveJPEGImage(string path, Bitmap img, long quality)
        {
            

            using (EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
            {
 
                ImageCodecInfo jpegCodec = null;
                // Get image codecs for all image formats 
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

                // Find the correct image codec 
                for (int i = 0; i < codecs.Length; i++)
                    if (codecs[i].MimeType == JPEG_MIMETYPE)
                    {
                        jpegCodec = codecs[i];
                        break;
                    }

                // If we didn't find the codec, we can't do the save 
                if (jpegCodec == null)
                    return;

                // The extension is forced to .jpg whatever the caller passed, so the file on disk
                // may be named differently from the path given.
                path = Path.ChangeExtension(path, JPEG_EXTENSION);

                // The target directory is created first, because GDI+ Save fails with a generic
                // error when the folder is missing.
                CreateDirectoryPath(path);

                // Create a collection of parameters and add the quality parameter to it 
                EncoderParameters encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = qualityParam;

                // Save the bitmap as a JPEG file with the specified quality level 
                img.Save(path, jpegCodec, encoderParams);

            }
        }

        /// <summary>
        /// Saves the JPEG image to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="img">The img.</param>
        /// <param name="quality">The quality.</param>
        public static void SaveJPEGtoStream(MemoryStream stream, Image img, long quality)
        {
            

            using (EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality))
            {
 
                ImageCodecInfo jpegCodec = null;
                // Get image codecs for all image formats 
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

                // Find the correct image codec 
                for (int i = 0; i < codecs.Length; i++)
                    if (codecs[i].MimeType == JPEG_MIMETYPE)
                    {
                        jpegCodec = codecs[i];
                        break;
                    }

                // If we didn't find the codec, we can't do the save 
                if (jpegCodec == null)
                    return;

                // Create a collection of parameters and add the quality parameter to it 
                EncoderParameters encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = qualityParam;

                // Save the bitmap as a JPEG with the specified quality level 
                img.Save(stream, jpegCodec, encoderParams);

            }
        }

        private static void CreateDirectoryPath(string filePath)
        {
            String directoryPath = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(directoryPath))
            {
                return;
            }
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            if (!directory.Exists)
            {
                directory.Create();
            }
        }

        /// <summary>
        /// Images to byte array.
        /// </summary>
        /// <param name="img">The img.</param>
        /// <param name="imgFormat">The img format.</param>
        /// <returns></returns>
        public static byte[] ImageToByteArray(this Image img, ImageFormat imgFormat)
        {

            byte[] data;

            using (MemoryStream memStream = new MemoryStream())
            {

                img.Save(memStream, imgFormat);

                data = memStream.ToArray();

            }


            return data;
        }

        #endregion
    }
}
