/*
 * Estimates how large a picture will be once it is scaled to fit the device's primary screen,
 * using the source file size and the image's pixel dimensions. Dimensions come from the context's
 * recent-info cache when one is present. On a cache miss they are read from the image and then
 * added to the cache, so sizing the same file again does not reopen the image.
 */
using System.Drawing;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Common;
using Torrora.Media.Images.Utilities;

namespace Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize
{
    public class CompressedPictureFileSizeCalculator : IFileSizeCalculator
    {
        private readonly IImageInfo _imageInfo;

        public CompressedPictureFileSizeCalculator(IImageInfo imageInfo)
        {
            _imageInfo = imageInfo;
        }

        public long SizeOf(IMediaItem item, ISyncSetContext context)
        {
            IFilePath filePath = item.Location.AsFilePath();

            long fileSizeInBytes;
            filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseCacheOrFileSystem, out fileSizeInBytes);
            
            Size imageDimensions = GetPictureDimensions(context.SizeInfoCache, item, filePath, fileSizeInBytes);
            // The device's primary screen size bounds the scaled image, so this estimate needs
            // context.Capability to be set.
            int maximumWidth = context.Capability.PrimaryScreenDimensions.Width;
            int maximumHeight = context.Capability.PrimaryScreenDimensions.Height;
            Size maximumDimensions = new Size(maximumWidth, maximumHeight);

            long estimatedSize = _imageInfo.EstimateScaledImageSize(filePath, fileSizeInBytes, imageDimensions, maximumDimensions);
            return estimatedSize;
        }

        private Size GetPictureDimensions(IRecentInfoCache cache, IMediaItem item, IFilePath filePath, long fileSizeInBytes)
        {
            if (cache == null)
            {
                return _imageInfo.GetImageDimension(filePath);
            }

            IRecentInfo result;
            // The lookup passes the file size along with the item id, and a hit is expected to
            // carry a Size in its Data.
            if (cache.TryGetInfo(item.Id, out result, fileSizeInBytes))
            {
                return (Size)result.Data;
            }

            Size dimension = _imageInfo.GetImageDimension(filePath);
            cache.Add(item.Id, new PictureSelectionInfo((long)(IntegerMediaId)(IntegerFsdsFileItemId)item.Id, fileSizeInBytes, dimension.Width, dimension.Height));
            return dimension;
        }
    }
}
