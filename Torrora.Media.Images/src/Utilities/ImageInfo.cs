/*
 * Reads pixel dimensions straight from image file headers and uses them to estimate the byte size
 * of a scaled JPEG. One of three formulas is chosen: proportional to the source file size for JPEG
 * sources, pixel-count based for other formats, or target-only when the source dimensions are
 * unknown or outside 300 to 5000. A header reader that catches a read failure returns 0x0, which
 * forces the target-only formula. The JPEG reader walks marker segments through GetDataType,
 * GetDataLength and GetByte, which all advance the same stream.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Images.Utilities
{
    /// <summary>
    /// information of size (JPG/PNG/TIFF/GIF) image
    /// </summary>
    public class ImageInfo : IImageInfo
    {
        /// <summary>
        /// JPEG estimates keep this fraction of the source's bytes per pixel; the other estimates
        /// divide the pixel count by SizeReductionFactor.
        /// </summary>
        private const double JpegSizeReductionFactor = 0.7;
        private const double SizeReductionFactor = 3.8;

        /// <summary>
        /// Reads the source file's byte size and header dimensions, then passes them to the
        /// overload below with the target wrapped in a Size.
        /// </summary>
        public long EstimateScaledImageSize(IFilePath filePath, int width, int height)
        {
            long sizeInBytes;
            filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.RefreshCacheOnException, out sizeInBytes);

            Size imageDimension = this.GetImageDimension(filePath);
            Size targetDimension = new Size(width, height);
            
            return this.EstimateScaledImageSize(filePath, sizeInBytes, imageDimension, targetDimension);
        }

        /// <summary>
        /// Example: a 4000x2000 JPEG of 2,000,000 bytes scaled to 800x600 gives 56000. A PNG of the
        /// same dimensions gives 84210. A source reported as 0x0 or 6000x4000 gives 800*600/3.8 =
        /// 126315.
        /// </summary>
        public long EstimateScaledImageSize(IFilePath filePath, long sourceSizeInBytes, Size sourceDimensions, Size targetDimensions)
        {
            if (this.IsValidSourceDimension(sourceDimensions))
            {
                if (this.IsJpgFile(filePath))
                {
                    return this.EstimateJpegImageSize(sourceSizeInBytes, sourceDimensions.Width, sourceDimensions.Height, targetDimensions.Width, targetDimensions.Height);
                }
                else
                {
                    // assuming target image would be resized to jpeg file
                    return this.EstimateJpegImageSize(sourceDimensions.Width, sourceDimensions.Height, targetDimensions.Width, targetDimensions.Height);
                }
            }

            // assuming target image would be resized to jpeg file
            return this.EstimateJpegImageSize(targetDimensions.Width, targetDimensions.Height);
        }

        /// <summary>
        /// Extensions are compared as exact, case-sensitive strings with no leading dot. Any other
        /// value, "tiff" included, returns 0x0, which the estimates treat as an invalid source.
        /// </summary>
        public Size GetImageDimension(IFilePath filePath)
        {
            switch (filePath.FileExtension)
            {
                case "jpg":
                case "jpeg":
                    {
                        return this.ReadJpegDimension(filePath);
                    }
                case "png":
                    {
                        return this.ReadPngDimension(filePath);
                    }
                case "bmp":
                    {
                        return this.ReadBmpDimension(filePath);
                    }
                case "gif":
                    {
                        return this.ReadGifDimension(filePath);
                    }
                default:
                    {
                        break;
                    }
            }

            return new Size(0, 0);
        }

        public bool IsJpgFile(IFilePath filePath)
        {
            string fileExt = filePath.FileExtension;
            return fileExt == "jpg" || fileExt == "jpeg";
        }

        /// <summary>
        /// If the source is smaller than the target in either direction, the target-only estimate
        /// is used instead.
        /// </summary>
        private long EstimateJpegImageSize(long srcSize, int srcWidth, int srcHeight, int targetWidth, int targetHeight)
        {
            if (srcWidth < targetWidth || srcHeight < targetHeight)
            {
                return this.EstimateJpegImageSize(targetWidth, targetHeight);
            }
            else
            {
                Size scaledDimension = this.CalculateScaledDimension(srcWidth, srcHeight, targetWidth, targetHeight);

                // Multiplies the source's bytes per pixel, scaled by JpegSizeReductionFactor, by
                // the scaled pixel count: 800*400 * (2,000,000*0.7) / (4000*2000) = 56000.
                return (long)((scaledDimension.Width * scaledDimension.Height) * (srcSize * JpegSizeReductionFactor) / (srcWidth * srcHeight));
            }
        }

        private long EstimateJpegImageSize(int srcWidth, int srcHeight, int targetWidth, int targetHeight)
        {
            Size scaledDimension = this.CalculateScaledDimension(srcWidth, srcHeight, targetWidth, targetHeight);
            return (long)((scaledDimension.Width * scaledDimension.Height) / SizeReductionFactor);
        }

        private long EstimateJpegImageSize(int width, int height)
        {
            return (long)((width * height) / SizeReductionFactor);
        }

        /// <summary>
        /// Fits the source aspect ratio inside the target box. Example: 4000x2000 (ratio 2) into
        /// 800x600 (ratio 1.33) keeps the width 800 and sets the height to (int)(800/2) = 400.
        /// 1000x2000 into 800x600 keeps the height 600 and sets the width to 300.
        /// </summary>
        private Size CalculateScaledDimension(int srcWidth, int srcHeight, int targetWidth, int targetHeight)
        {
            double targetRatio = (double)targetWidth / (double)targetHeight;
            double srcRatio = (double)srcWidth / (double)srcHeight;

            Size scaledDimension = new Size( targetWidth, targetHeight);

            if (targetRatio < srcRatio)
            {
                scaledDimension.Height = (int)(targetWidth / srcRatio);
            }
            else
            {
                scaledDimension.Width = (int)(targetHeight * srcRatio);
            }

            return scaledDimension;
        }

        public Size ReadGifDimension(IFilePath filePath)
        {
            try
            {
                using (Stream stream = filePath.OpenRead())
                {
                    byte[] header = new byte[10]; //Gets the first 10 bytes from the GIF file

                    stream.Read(header, 0, 10);

                    // GIF stores the logical screen width and height as little-endian 16-bit
                    // values at bytes 6-7 and 8-9, so the bytes 0x20 0x03 give 800.
                    int width = header[6] | (header[7] << 8);
                    int height = header[8] | (header[9] << 8);

                    return new Size(width, height);
                }
            }
            catch (IOException ioEx)
            {
                // Read failures are logged and returned as 0x0. Only IOException is caught here,
                // so other exceptions reach the caller.
                LogManager.FENRETOLogger.WriteExceptionToLog(ioEx, LogConstants.LOG_ID_IMAGE_UTILTY_ERROR);

                return new Size(0, 0);
            }
        }

        public Size ReadPngDimension(IFilePath filePath)
        {
            try
            {
                using (Stream stream = filePath.OpenRead())
                {
                    byte[] header = new byte[24]; //Gets the first 24 bytes from the PNG file

                    stream.Read(header, 0, 24);

                    // PNG stores the IHDR width and height as big-endian 32-bit values at bytes
                    // 16-19 and 20-23. Each step shifts left a byte and ORs in the next, so 00 00
                    // 03 20 gives 800.
                    int width = 0;
                    width |= header[16];
                    width = width << 8 | header[17];
                    width = width << 8 | header[18];
                    width = width << 8 | header[19];
                
                    int height = 0;
                    height |= header[20];
                    height = height << 8 | header[21];
                    height = height << 8 | header[22];
                    height = height << 8 | header[23];

                    return new Size(width, height);
                }
            }
            catch (IOException ioEx)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ioEx, LogConstants.LOG_ID_IMAGE_UTILTY_ERROR);

                return new Size(0, 0);
            }
        }

        public Size ReadJpegDimension(IFilePath filePath)
        {
            try
            {
                using (Stream stream = filePath.OpenRead())
                {
                    int width = 0, height = 0;
                    bool extractSize = false;

                    while (!extractSize) //Seeks through the file until it finds SOF marker
                    {
                        int length = 0;

                        byte type;

                        if (!GetDataType(stream, out type))
                        {
                            break;
                        }

                        // 0xDA is the start-of-scan marker; past it the data is no longer a run of
                        // length-prefixed segments. The walk therefore stops there, as it also
                        // does on a 0xFF type byte, leaving 0x0.
                        if (type == 0xFF || type == 0xDA)
                        {
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_IMAGE_UTILTY_ERROR, "Failed to read image size" );
                            break;
                        }

                        // Start (0xD8) and end (0xD9) of image have no length field. Every other
                        // marker has its two length bytes consumed here.
                        switch (type)
                        {
                            case 0xD8: { break; } //Doesn't have length
                            case 0xD9: { break; } //Doesn't have length
                            default: { length = GetDataLength(stream); break; }
                        }

                        if (type == 0xD9)
                        {
                            break;
                        }

                        // A length of 0 or less means the length bytes could not be read or the
                        // field held 2 or less. In that case nothing is skipped and the loop reads
                        // the next marker.
                        if (length > 0)
                        {
                            // These are the start-of-frame markers, 0xC0 to 0xCF without 0xC4,
                            // 0xC8 and 0xCC. Their segments carry the frame dimensions.
                            if (type == 0xC0 || type == 0xC1 || type == 0xC2 ||
                                type == 0xC3 || type == 0xC5 || type == 0xC6 ||
                                type == 0xC7 || type == 0xC9 || type == 0xCA ||
                                type == 0xCB || type == 0xCD || type == 0xCE ||
                                type == 0xCF)
                            {
                                byte[] header = new byte[length];

                                for (int i = 0; i < length; i++)
                                {
                                    header[i] = BinaryHelpers.ReadByteNoEof(stream);
                                }

                                // Segment byte 0 is the sample precision; height and then width
                                // follow as big-endian 16-bit values. So 08 02 58 03 20 gives
                                // height 600 and width 800.
                                height = (header[1] << 8) | header[2];
                                width = (header[3] << 8) | header[4];
                                extractSize = true;
                            }
                            else
                            {
                                // Skips unnecessary data.
                                if ((stream.Position + length) >= stream.Length)
                                {
                                    // A segment that reaches or passes the end of the stream stops
                                    // the walk, leaving 0x0.
                                    break;
                                }

                                // Skips the payload only, because GetDataLength has already
                                // consumed the two length bytes and excluded them from the length.
                                stream.Seek(length, SeekOrigin.Current);
                            }
                        }
                    }

                    return new Size(width, height);
                }
            }
            catch (IOException ioEx)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ioEx, LogConstants.LOG_ID_IMAGE_UTILTY_ERROR);

                return new Size(0, 0);            
            }
            catch (UnauthorizedAccessException uaex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(uaex, LogConstants.LOG_ID_FILE_ACCESS_COMMANDS_READ_ERROR);

                return new Size(0, 0); 
            }
        }

        public Size ReadBmpDimension(IFilePath filePath)
        {
            try
            {
                using (Stream stream = filePath.OpenRead())
                {
                    byte[] header = new byte[26]; //Gets the first 26 bytes from the BMP file

                    stream.Read(header, 0, 26);

                    // BMP stores width and height as little-endian 32-bit values at bytes 18-21
                    // and 22-25, so each value is built from its high byte down. A top-down
                    // bitmap's negative height comes through as a negative Height.
                    int width = 0;
                    width |= header[21];
                    width = width << 8 | header[20];
                    width = width << 8 | header[19];
                    width = width << 8 | header[18];

                    int height = 0;
                    height |= header[25];
                    height = height << 8 | header[24];
                    height = height << 8 | header[23];
                    height = height << 8 | header[22];

                    return new Size(width, height);
                }
            }
            catch (IOException ioEx)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ioEx, LogConstants.LOG_ID_IMAGE_UTILTY_ERROR);

                return new Size(0, 0);
            }
        }

        public Size ReadTiffDimension(IFilePath filePath)
        {
            return new Size(0, 0);
        }

        /// <summary>
        /// Both sides must lie in 300..5000 inclusive, so the 0x0 from a failed read always falls
        /// back to the target-only estimate.
        /// </summary>
        private bool IsValidSourceDimension(Size dim)
        {
            if (dim.Width < 300  || dim.Width > 5000 ||
                dim.Height < 300 || dim.Height > 5000)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads two bytes and returns the second as the marker type. The first byte is discarded
        /// without being compared to 0xFF.
        /// </summary>
        private static bool GetDataType(Stream stream, out byte type)
        {
            if (!GetByte(stream, out type))
            {
                return false;
            }

            if (GetByte(stream, out type))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The big-endian length counts its own two bytes, so 2 is subtracted: 00 11 gives 15
        /// payload bytes. If either byte is unavailable, the result is 0.
        /// </summary>
        private static int GetDataLength(Stream stream)
        {
            byte lngByte, shtByte;
            int length = 0;

            if (GetByte(stream, out lngByte) && GetByte(stream, out shtByte))
            {
                length = (lngByte << 8) | shtByte;
                length -= 2;
            }

            return length;
        }

        /// <summary>
        /// Reads a byte only when Position + 1 &lt; Length, that is, when at least two bytes
        /// remain. Otherwise it returns false with the byte set to 0.
        /// </summary>
        private static bool GetByte(Stream stream, out byte @byte)
        {
            @byte = 0;

            if (stream.Position + 1 < stream.Length)
            {
                @byte = BinaryHelpers.ReadByteNoEof(stream);

                return true;
            }

            return false;
        }
    }
}
