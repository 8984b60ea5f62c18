/*
 * Shrinks a picture to the device screen size, multiplied by a registry factor, before it is sent,
 * and sends the untouched file instead when scaling would make it bigger. The constructor fixes
 * the target width and height once. GetScaledFileSize estimates the size at those same dimensions,
 * and Transform produces the bytes and appends them to the caller's stream builder.
 */
using System;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Device;
using Torrora.Media.Images;
using Torrora.Media.Images.Utilities;
using Torrora.Media.Transport;
using Torrora.Media.Transport.ContentPreparer;

namespace Torrora.Media.Sync
{
    public class PictureTransformer : IFileTransformer
    {
        private readonly bool _isScaledBitmapSupported;
        private readonly int _scaledHeight;
        private readonly int _scaledWidth;

        public PictureTransformer(DeviceScreenDimensions deviceScreenDimensions, bool isScaledBitmapSupported)
        {
            int pictureOptimizationFactor = RegistryManagerMediaSync.GetPictureOptimizationFactor();

            // Example: a 480 by 800 screen with factor 2 gives a 960 by 1600 target.
            _scaledWidth = deviceScreenDimensions.Width * pictureOptimizationFactor;
            _scaledHeight = deviceScreenDimensions.Height * pictureOptimizationFactor;
            _isScaledBitmapSupported = isScaledBitmapSupported;
        }

        #region IFileTransformer Members

        public bool CancelTransform()
        {
            // Cancellation is not supported, so callers always get false.
            return false;
        }

        public long GetScaledFileSize(IFsdsFileItem fileItem)
        {
            var imageInfo = new ImageInfo();
            var estimatedSize = imageInfo.EstimateScaledImageSize(fileItem.FilePath, _scaledWidth, _scaledHeight);

            return estimatedSize;
        }

        public void Transform(IFilePath sourceFilePath, StreamBuilder streamBuilder)
        {
            bool disposeScaledStream = false;
            MemoryStream scaledImageStream = null;

            try
            {
                scaledImageStream = ImageUtilities.GetScaledImageStream(sourceFilePath, _scaledWidth, _scaledHeight,
                    true, _isScaledBitmapSupported);

                // Rewinds so that the stream is read from its start when it is appended.
                scaledImageStream.Seek(0, SeekOrigin.Begin);

                long originalFileSize;
                sourceFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.EnsureAttributes, out originalFileSize);

                Stream chosenStream;

                // Example: a 300 KB scaled image made from a 200 KB original sends the original
                // file instead. Equal sizes keep the scaled stream.
                if (scaledImageStream.Length > originalFileSize)
                {
                    try
                    {
                        chosenStream = sourceFilePath.OpenRead();
                        // Marks the scaled stream as unused so that the finally block disposes it.
                        // When the scaled stream is appended, it is left open.
                        disposeScaledStream = true;
                    }
                    catch (Exception ex)
                    {
                        // If the original cannot be opened, the larger scaled image is sent rather
                        // than failing.
                        LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                        chosenStream = scaledImageStream;
                    }
                }
                else
                {
                    chosenStream = scaledImageStream;
                }
                
                streamBuilder.AppendStream(sourceFilePath, chosenStream, 12 * 1024 * 1024);
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ALWAYS_LOG);
                // Any failure, including one from scaling or appending, is logged and rethrown as
                // a FileTransformException that carries the original exception.
                throw new FileTransformException(ex.Message, ex);
            }
            finally
            {
                if (scaledImageStream != null)
                {
                    if (disposeScaledStream)
                    {
                        scaledImageStream.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
