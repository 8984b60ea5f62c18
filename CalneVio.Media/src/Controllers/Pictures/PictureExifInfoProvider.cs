/*
 * Reads a picture's thumbnail and date taken from its image metadata for file items. Each request
 * starts from defaults: the generic picture thumbnail and the "not available" text. The defaults
 * are returned unchanged when nothing is requested, when the path is missing or a UNC path, or
 * when the format cannot be decoded. Otherwise the file is opened once as a BitmapFrame and each
 * requested part is read from it. Failures while reading fall back to the defaults rather than
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.Common;
using CalneVio.Media.Converters;
using Torrora.Media;
using Torrora.Media.Sync;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;

namespace CalneVio.Media.Controllers.Pictures
{
    public class PictureExifInfoProvider : IEmbeddedInfoProvider
    {
        private readonly BitmapImage _genericThumb;

        public PictureExifInfoProvider()
        {
            var genericThumb = new GenericThumb();
            _genericThumb = genericThumb.DefaultPictureThumbnail;
        }

        /// <summary>
        /// Throws only for a null item. A part that was not requested in infoType is set to null,
        /// not left at its default.
        /// </summary>
        public EmbeddedInfo GetEmbeddedInfo(IFsdsFileItem fileItem, EmbeddedInfoType infoType)
        {
            Validate.ParamNotNull(fileItem, "fileItem");

            var info = new EmbeddedInfo(GetDefault(EmbeddedInfoType.Thumbnail), GetDefault(EmbeddedInfoType.DateTaken));

            IFilePath filePath = fileItem.FilePath;
            if (infoType == EmbeddedInfoType.None || filePath == null || filePath.PathType == PathType.UncPath)
            {
                return info;
            }

            BitmapFrame bitmapFrame;
            try
            {
                bitmapFrame = GetBitmapFrame(filePath);
            }
            catch (NotSupportedException)
            {
                return info;
            }

            info.DateTaken = EmbeddedInfoTypeExtensions.HasFlag(infoType, EmbeddedInfoType.DateTaken) ? GetDateTaken(bitmapFrame) : null;
            info.Thumbnail = EmbeddedInfoTypeExtensions.HasFlag(infoType, EmbeddedInfoType.Thumbnail) ? GetPictureThumbnail(fileItem.FilePath, bitmapFrame) : null;
            return info;
        }

        /// <summary>
        /// Accepts only Thumbnail or DateTaken. None or any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public object GetDefault(EmbeddedInfoType infoType)
        {            
            switch (infoType)
            {
                case EmbeddedInfoType.Thumbnail:
                    return _genericThumb;
                case EmbeddedInfoType.DateTaken:
                    return Language.NotAvailable;
                default:
                    throw new ArgumentOutOfRangeException("infoType");
            }            
        }

        /// <summary>
        /// Uses the embedded thumbnail only if it is at least 150 by 100 pixels. For example,
        /// 160×120 is kept, but 120×90 is replaced by a 150-pixel-wide decode of the whole file.
        /// With no frame, the file is decoded directly, and any failure returns the generic
        /// thumbnail.
        /// </summary>
        private BitmapSource GetPictureThumbnail(IFilePath filePath, BitmapFrame bitmapFrame)
        {
            if (bitmapFrame != null)
            {
                try
                {
                    BitmapSource thumbnail = bitmapFrame.Thumbnail;
                    if ((thumbnail == null) || (thumbnail.PixelWidth < 150) || (thumbnail.PixelHeight < 100))
                    {
                        thumbnail = GetBitmapSource(filePath);
                    }

                    return thumbnail;
                }
                catch (COMException)
                {
                    return _genericThumb;
                }
            }

            try
            {
                return GetBitmapSource(filePath);
            }
            catch (Exception)
            {
                return _genericThumb;
            }
        }

        /// <summary>
        /// A missing frame, missing metadata, an empty value or any of the four listed exceptions
        /// all give the same "not available" text.
        /// </summary>
        private string GetDateTaken(BitmapFrame bitmapFrame)
        {
            if (bitmapFrame == null)
            {
                return Language.NotAvailable;
            }

            var metadata = (BitmapMetadata)bitmapFrame.Metadata;
            if (metadata == null)
            {
                return Language.NotAvailable;
            }

            try
            {
                var dateTaken = metadata.DateTaken;
                if (!String.IsNullOrEmpty(dateTaken))
                {
                    return dateTaken;
                }
            }
            catch (ArgumentException)
            {
                return Language.NotAvailable;
            }
            catch (COMException)
            {
                return Language.NotAvailable;
            }
            catch (NotSupportedException)
            {
                return Language.NotAvailable;
            }
            catch (InvalidOperationException)
            {
                return Language.NotAvailable;
            }

            return Language.NotAvailable;
        }

        /// <summary>
        /// NotSupportedException is rethrown so that GetEmbeddedInfo returns the defaults. Any
        /// other error yields null, which the two readers treat as "no frame".
        /// </summary>
        private BitmapFrame GetBitmapFrame(IFilePath filePath)
        {
            try
            {
                return BitmapFrame.Create(new Uri(filePath.NativePath), BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Setting only DecodePixelWidth decodes at 150 pixels wide and keeps the aspect ratio.
        /// OnLoad reads the file during EndInit, and Freeze makes the image usable from other
        /// threads.
        /// </summary>
        private BitmapSource GetBitmapSource(IFilePath filePath)
        {
            var bitmapFrame = new BitmapImage();
            bitmapFrame.BeginInit();
            bitmapFrame.UriSource = new Uri(filePath.NativePath);
            bitmapFrame.DecodePixelWidth = 150;
            bitmapFrame.CacheOption = BitmapCacheOption.OnLoad;
            bitmapFrame.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmapFrame.EndInit();
            bitmapFrame.Freeze();

            return bitmapFrame;
        }
    }
}
