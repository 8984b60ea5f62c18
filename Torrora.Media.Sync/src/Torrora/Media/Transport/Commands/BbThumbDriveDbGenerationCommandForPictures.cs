namespace Torrora.Media.Transport.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.IO;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Common.Utilities;
    using Torrora.Media.Device;
    using Torrora.Media.Format.BbThumbsDriveDb;
    using Torrora.Media.Images;
    using Image = System.Drawing.Image;
    using File = System.IO.File;
    using FileMode = System.IO.FileMode;

    /// <summary>
    /// Command which generates the BBT files on the target.
    /// </summary>
    public class BbThumbDriveDbGenerationCommandForPictures : DataCommand, IProgressDefinition
    {
        /// <summary>
        /// These EXIF property type codes are written onto PropertyItems for the thumbnail.
        /// </summary>
        private const short ExifTagPropertyTypeUInt32 = 4;
        private const short ExifTagPropertyTypeInt32Array = 7;
        /// <summary>
        /// The byte length written for a 4-byte integer value, which is what
        /// BitConverter.GetBytes(int) produces.
        /// </summary>
        private const short ExifTagPropertyUInt32Len = 4;

        private readonly IFolderPath _deviceBbThumbsFolderPath;
        private readonly bool _entriesUseTimeOffsets;
        private readonly bool _useDestinationToCreateThumb;
        private readonly IDictionary<IFsdsFileItem, IFilePath> _selectedPictures;
        private readonly IDictionary<string, HashSet<string>> _deSelectedPictures;
        private readonly DeviceScreenDimensions[] _thumbDimensions;
        /// <summary>
        /// This cache of first-pass thumbnails is keyed by picture. Later dimensions read the
        /// original size from it, and the cache owns and disposes each image.
        /// </summary>
        private IDictionary<IFsdsFileItem, Image> _fullScreenImages;

        /// <summary>
        /// Initializes a new instance of the <see cref="BbThumbDriveDbGenerationCommandForPictures"/> class.
        /// </summary>
        /// <param name="deviceBbThumbsDbFolder">The device thumb nails folder path.</param>
        /// <param name="entriesUseTimeOffsets">A value indicating whether the db entries use timeOffsets rather than last modified date.</param>
        /// <param name="selectedPictures">A dictionary of selected pictures.  The key is the picture and
        /// the value is the file path on the device.</param>
        /// <param name="deselectedPictures">A dictionary of deselected pictures.  The key is the picture and
        /// the value is the file path on the device.</param>
        /// <param name="dimensions">The thumb dimensions to create dbs for.</param>
        /// <param name="connectionManager">The connection manager.</param>
        /// <param name="useDestinationToCreateThumb">A value indicating whether the thumb should be created from the source or the target.</param>
        /// <param name="copyType"></param>
        /// <param name="progressTickRate"></param>
        /// <param name="transformTicks"></param>
        public BbThumbDriveDbGenerationCommandForPictures(
            IFolderPath deviceBbThumbsDbFolder,
            bool entriesUseTimeOffsets,
            IDictionary<IFsdsFileItem, IFilePath> selectedPictures,
            IDictionary<IntegerFsdsFileItemId, IFilePath> deselectedPictures,
            DeviceScreenDimensions[] dimensions,
            DataTransportConnectionManager connectionManager,
            bool useDestinationToCreateThumb,
            CopyEventArgs.CopyType copyType,
            int progressTickRate,
            int transformTicks
            )
            : base((IMediaRef)null, connectionManager)
        {
            if (this._fullScreenImages == null)
            {
                this._fullScreenImages = new Dictionary<IFsdsFileItem, Image>();
            }

            Validate.ParamNotNull(selectedPictures, "selectedPictures");
            Validate.ParamNotNull(deselectedPictures, "deSelectedPictures");

            this.ProgressType = copyType;
            this.ProgressTicks = progressTickRate;
            this.TransformTicks = transformTicks;
            this._deviceBbThumbsFolderPath = deviceBbThumbsDbFolder;
            this._entriesUseTimeOffsets = entriesUseTimeOffsets;
            this._selectedPictures = selectedPictures;
            // Deselected paths are grouped as upper-cased parent URI mapped to a set of
            // upper-cased file names. CleanThumbDb uses this for case-insensitive matching.
            this._deSelectedPictures = GetEncodedPictures(deselectedPictures);
            this._thumbDimensions = dimensions;
            this._useDestinationToCreateThumb = useDestinationToCreateThumb;
        }

        /// <summary>
        /// Gets the destination file location.
        /// </summary>
        /// <value>The destination file location.</value>
        public override ILocation LocationA
        {
            // Both locations point at the same database file on the device.
            get { return LocationB; }
        }

        /// <summary>
        /// Gets the destination file location.
        /// </summary>
        /// <value>The destination file location.</value>
        public override ILocation LocationB
        {
            get { return new FileLocation(this._deviceBbThumbsFolderPath.Combine<IFilePath>("BbThumbs50Db.dB")); }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override DataTransportStatus Execute()
        {
            bool createFullScreenImages = true;
            // Only the first dimension runs with createFullScreenImages set to true. That pass
            // fills the cache and any later passes reuse it.
            foreach (DeviceScreenDimensions dimension in this._thumbDimensions)
            {
                BbThumbsDriveDb thumbsDriveDb = new BbThumbsDriveDb(this._deviceBbThumbsFolderPath, dimension.Width, dimension.Height);
                DataTransportStatus dtsResult;
                try
                {
                    dtsResult = this.WriteThumbDb(thumbsDriveDb, createFullScreenImages);
                    
                }
                catch (ExternalException ee)
                {
                    /*Trapping external exceptions that can't be caught any other way during conversion of source images. The database will
                      not written to device in this event since failures are expected to be media source files that are not found. Or files that could not allocate memory.
                      Playback on device will simply fall back to full screen thumbs*/
                    LogManager.FENRETOLogger.WriteExceptionToLog(ee, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    // An ExternalException stops all remaining dimensions, yet Execute still
                    // returns an OK status after disposing the cache.
                    break;
                }
                catch (Exception e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    throw;
                }
                if (!dtsResult.IsStatusOk())
                {
                    this.DisposeOfFullScreenImageCache();
                    return dtsResult;
                }
                // From here on, passes only read the cache and do not rebuild it.
                createFullScreenImages = false;
            }
            this.DisposeOfFullScreenImageCache();
            return new DataTransportStatus();
        }

        /// <summary>
        /// Returns the encoded file name by removing unwanted characters.
        /// </summary>
        /// <param name="unencodedPictures">The unencoded file path.</param>
        /// <returns></returns>
        private static IDictionary<string, HashSet<string>> GetEncodedPictures(IDictionary<IntegerFsdsFileItemId, IFilePath> unencodedPictures)
        {
            IDictionary<string, HashSet<string>> encodedPictures = new Dictionary<string, HashSet<string>>();
            foreach (IntegerFsdsFileItemId filePath in unencodedPictures.Keys)
            {
                IFilePath unencodedMetaFilePath = unencodedPictures[filePath];
                // The key is built the same way as the thumb database keys (Java URI form of the
                // parent, upper-cased), so that CleanThumbDb can find matches.
                string encodedParent = unencodedMetaFilePath.Parent.GetJavaUri(JavaStringUtilities.JavaUriString.Uri).ToUpperInvariant();
                if (!encodedPictures.ContainsKey(encodedParent))
                {
                    encodedPictures.Add(encodedParent, new HashSet<string>());
                }
                encodedPictures[encodedParent].Add(unencodedMetaFilePath.FileName.ToUpperInvariant());
            }
            return encodedPictures;
        }

        /// <summary>
        /// Removes records for deselected pictures from the loaded database before new records are
        /// added. The keys are copied to lists first so entries can be removed while iterating.
        /// </summary>
        private void CleanThumbDb(IDictionary<string, IDictionary<string, ThumbRecord>> dbThumbs)
        {
            IList<string> encodedParentDirectories = new List<string>(dbThumbs.Keys);
            foreach (string encodedParentDir in encodedParentDirectories)
            {
                IList<string> encodedMetaFileNames = new List<string>(dbThumbs[encodedParentDir].Keys);
                foreach (string encodedMetaFileName in encodedMetaFileNames)
                {
                    if (this._deSelectedPictures.ContainsKey(encodedParentDir.ToUpperInvariant()) &&
                        this._deSelectedPictures[encodedParentDir.ToUpperInvariant()].Contains(encodedMetaFileName.ToUpperInvariant()))
                    {
                        dbThumbs[encodedParentDir].Remove(encodedMetaFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the thumb DB.
        /// </summary>
        /// <param name="thumbsDriveDb">The thumbs drive db.</param>
        /// <param name="createFullScreenImages">True if all images in selectedImages diectory are to be considered, false if only videos with thumbs are to be considered.</param>
        private DataTransportStatus WriteThumbDb(BbThumbsDriveDb thumbsDriveDb, bool createFullScreenImages)
        {
            if (createFullScreenImages)
            {
                this.InitializeFullScreenImages();
            }

            IDictionary<string, IDictionary<string, ThumbRecord>> dbThumbs;
            try
            {
                dbThumbs = thumbsDriveDb.GetThumbnails();
                this.CleanThumbDb(dbThumbs);
            }
            catch (NotSupportedException nse)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(nse, LogConstants.LOG_ID_GENERAL_ERROR);
                // A database format that is not supported skips this dimension without error, and
                // Execute moves on to the next one.
                return new DataTransportStatus();
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                throw;
            }

            foreach (KeyValuePair<IFsdsFileItem, IFilePath> kpv in this._selectedPictures)
            {
                IFsdsFileItem directoryItem = kpv.Key;
                IFilePath unencodedBbThumbPath = kpv.Value;

                // Pictures whose device file does not exist are skipped, so no record is written
                // for them.
                if (!unencodedBbThumbPath.Exists)
                {
                    continue;
                }

                byte[] saveImageBytes;
                // An existing thumbnail that already matches the target size is re-encoded as JPEG
                // without resizing.
                if (directoryItem.Thumbnail != null && directoryItem.Thumbnail.Width == thumbsDriveDb.ThumbWidth && directoryItem.Thumbnail.Height == thumbsDriveDb.ThumbHeight)
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        directoryItem.Thumbnail.Save(memStream, ImageFormat.Jpeg);
                        saveImageBytes = memStream.ToArray();
                        memStream.Close();
                    }
                }
                else
                {
                    IFilePath originalThumbPath;
                    if (this._useDestinationToCreateThumb)
                    {
                        originalThumbPath = unencodedBbThumbPath;
                    }
                    else
                    {
                        originalThumbPath = directoryItem.FilePath;
                    }

                    int imageWidth;
                    int imageHeight;

                    Image originalImage;
                    if (this._fullScreenImages.TryGetValue(directoryItem, out originalImage))
                    {
                        // Cached thumbnails carry the original dimensions in EXIF tags 256 and
                        // 257, written by SetExifData. These tags are read back here because the
                        // cached image itself is thumbnail-sized.
                        imageWidth = BitConverter.ToInt32(originalImage.GetPropertyItem(256).Value, 0);
                        imageHeight = BitConverter.ToInt32(originalImage.GetPropertyItem(257).Value, 0);
                    }
                    else
                    {
                        try
                        {
                            // Bitmap throws OutOfMemoryException or ArgumentException for files it
                            // cannot decode. In those cases the picture is skipped.
                            originalImage = new Bitmap(originalThumbPath.OpenRead());
                        }
                        catch (OutOfMemoryException oom)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(oom, LogConstants.LOG_ID_GENERAL_ERROR);
                            continue;
                        }
                        catch (ArgumentException ae)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(ae, LogConstants.LOG_ID_GENERAL_ERROR);
                            continue;
                        }

                        imageWidth = originalImage.Width;
                        imageHeight = originalImage.Height;
                    }

                    if (createFullScreenImages) //Generate thumbs from the full screen images that can be saved on local disk
                    {
                        Image fullScreenThumb = ImageUtilities.GetThumbnail(originalThumbPath, thumbsDriveDb.ThumbWidth, thumbsDriveDb.ThumbHeight, true);
                        if (fullScreenThumb == null)
                        {
                            //Trapping external exceptions that can't be traped any other way from the source images
                            continue;
                        }

                        this._fullScreenImages[directoryItem] = fullScreenThumb;
                        // The cached thumbnail is rotated in place, so later dimensions reuse it
                        // already rotated. Only this first pass applies the orientation.
                        this.RotateImage(this._fullScreenImages[directoryItem], originalImage);
                        this.SetExifData(originalImage, imageWidth, imageHeight, this._fullScreenImages[directoryItem]);
                        saveImageBytes = this.GetThumbBytesFromImage(this._fullScreenImages[directoryItem]);
                        // Only this branch disposes originalImage. In the other branches the
                        // original, or the cached entry, is left open.
                        originalImage.Dispose();
                    }
                    else if (imageWidth < thumbsDriveDb.ThumbWidth || imageHeight < thumbsDriveDb.ThumbHeight)
                    {
                        Image thumb = ImageUtilities.GetThumbnail(originalThumbPath, thumbsDriveDb.ThumbWidth, thumbsDriveDb.ThumbHeight, false);
                        if (thumb == null)
                        {
                            //Trapping external exceptions that can't be traped any other way from the source images
                            continue;
                        }
                        this.SetExifData(originalImage, imageWidth, imageHeight, thumb);
                        saveImageBytes = this.GetThumbBytesFromImage(thumb);
                        thumb.Dispose();
                    }
                    else
                    {
                        Image thumb = ImageUtilities.GetScaledImageCroppedToFill(originalImage, thumbsDriveDb.ThumbWidth, thumbsDriveDb.ThumbHeight);
                        if (thumb == null)
                        {
                            //Trapping external exceptions that can't be traped any other way from the source images
                            continue;
                        }
                        this.SetExifData(originalImage, imageWidth, imageHeight, thumb);
                        saveImageBytes = this.GetThumbBytesFromImage(thumb);
                        thumb.Dispose();
                    }
                }

                ThumbRecord thumbRecord = new ThumbRecord(unencodedBbThumbPath, saveImageBytes, this._entriesUseTimeOffsets);
                BbThumbsDriveDb.AddRecordToDictionary(dbThumbs, thumbRecord);
            }

            // If saving fails, both database files are deleted so the device is not left with a
            // partial database, and the failure is reported as storage being full.
            if (!thumbsDriveDb.SaveThumbNails(dbThumbs))
            {
                DeleteDbFile(thumbsDriveDb.KeyFilePath);
                DeleteDbFile(thumbsDriveDb.DatFilePath);
                return new DataTransportStatus(DataTransportStatus.StatusMessage.FileSpaceFull);
            }
            return new DataTransportStatus();
        }

        private void RotateImage(Image thumb, Image originalImage)
        {
            // EXIF tag 274 is Orientation, type SHORT. No new item is created here, so if the tag
            // is missing the image is not rotated.
            PropertyItem propIdOrientation = this.GetExifPropertyItem(originalImage, 274, 3, false);
            if (propIdOrientation != null)
            {
                //Only the first 16 bits of the Orientation tag are used.
                short orientation = BitConverter.ToInt16(propIdOrientation.Value, 0);
                switch (orientation)
                {
                    //normal position so no rotation
                    case 1:
                        break;
                    case 2:
                        thumb.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;
                    case 3:
                        thumb.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 4:
                        thumb.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                    case 5:
                        thumb.RotateFlip(RotateFlipType.Rotate270FlipX);
                        break;
                    case 6:
                        thumb.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 7:
                        thumb.RotateFlip(RotateFlipType.Rotate90FlipX);
                        break;
                    case 8:
                        thumb.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
            }
        }

        private void SetExifData(Image originalImage, int originalWidth, int originalHeight, Image thumb)
        {
            // The original pixel size is written into the thumbnail's EXIF tags 256 and 257, so
            // its full-size dimensions are kept. For example, a 3264x2448 source stores 3264 and
            // 2448 as 4-byte little-endian values.
            PropertyItem propIdWidth = this.GetExifPropertyItem(originalImage, 256, ExifTagPropertyTypeUInt32, true);
            if (propIdWidth != null)
            {
                propIdWidth.Len = ExifTagPropertyUInt32Len;
                propIdWidth.Value = BitConverter.GetBytes(originalWidth);
                thumb.SetPropertyItem(propIdWidth);
            }

            PropertyItem propIdHeight = this.GetExifPropertyItem(originalImage, 257, ExifTagPropertyTypeUInt32, true);
            if (propIdHeight != null)
            {
                propIdHeight.Len = ExifTagPropertyUInt32Len;
                propIdHeight.Value = BitConverter.GetBytes(originalHeight);
                thumb.SetPropertyItem(propIdHeight);
            }

            //Write out theCameraBbThumbMaker Note Data (even if its empty). If it exists and doesn't meet our media format its overwritten
            PropertyItem propIdMakerData = this.GetExifPropertyItem(originalImage, 37500, ExifTagPropertyTypeInt32Array, true);
            if (propIdMakerData != null)
            {
                //If we're not going to write our own embedded data, overwrite whatever data existed with our properties.
                if (!this.IsBbThumbMakerNote(propIdMakerData.Value))
                {
                    string animatedValue = this.IsAnimatedGif(originalImage) ? "1" : "0";
                    // For example, a still image of 640x480 produces "v1a0w640h480", which is 12
                    // bytes. This fits the 8–17 byte range that IsBbThumbMakerNote accepts.
                    byte[] byteAnimated = System.Text.Encoding.ASCII.GetBytes(string.Format("v1a{0}w{1}h{2}", animatedValue, originalWidth, originalHeight));
                    propIdMakerData.Type = ExifTagPropertyTypeInt32Array;
                    propIdMakerData.Value = byteAnimated;
                    propIdMakerData.Len = byteAnimated.Length;
                }

                thumb.SetPropertyItem(propIdMakerData);
            }

            // Tag 2 is GPSLatitude. When it is present, GPS tags 0 through 30 are copied as they
            // are; tags missing from the source are skipped.
            if (this.GetExifPropertyItem(originalImage, 2, 0, false) != null)
            {
                for (int i = 0; i <= 30; ++i)
                {
                    PropertyItem pi = this.GetExifPropertyItem(originalImage, i, 0, false);
                    if (pi != null)
                    {
                        thumb.SetPropertyItem(pi);
                    }
                }
            }
        }

        private PropertyItem GetExifPropertyItem(Image image, int propertyId, short propertyType, bool createNewItem)
        {
            PropertyItem propertyItem = null;
            // Checking PropertyIdList first avoids an exception for a missing tag. GetPropertyItem
            // can still throw, and that case is treated as missing.
            if (ArrayContains(image.PropertyIdList, propertyId))
            {
                try
                {
                    propertyItem = image.GetPropertyItem(propertyId);
                }
                catch (ExternalException)
                {
                    //Even though we're checking for an array of the property Ids there's still a chance for an ExternalException
                }
            }

            if (propertyItem == null)
            {
                propertyItem = this.CreateNewExifPropertyItem(propertyId, createNewItem, propertyType);
            }

            return propertyItem;
        }

        private bool ArrayContains<T>(T[] array, T findValue) where T: struct
        {
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Equals(findValue))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private PropertyItem CreateNewExifPropertyItem(int propertyId, bool createNewItem, short propertyType)
        {
            PropertyItem propertyItem = null;
            if (createNewItem)
            {
                propertyItem = ImageUtilities.ConstructPropertyItem();
                propertyItem.Id = propertyId;
                propertyItem.Type = propertyType;
            }
            return propertyItem;
        }

        private bool IsBbThumbMakerNote(byte[] makerNote)
        {
            if (makerNote == null)
            {
                return false;
            }

            //At this point we know that makernote exists so let's check the data against our known test data for whether its valid or not
            //Valid data must be: ASCII string "v1a"; "0" for a not animated image; "1" for an animated image; ASCII string "w" followed by the width; ASCII string "h" followed by the height

            if ((makerNote.Length < 8) || (makerNote.Length > 17))
            {
                return false;
            }

            // The bytes being checked are ASCII 'v', '1', 'a', then '0' or '1', then 'w'.
            if (makerNote[0] != 118)
            {
                return false; //not v ascii
            }

            if (makerNote[1] != 49)
            {
                return false; //not 1 ascii
            }

            if (makerNote[2] != 97)
            {
                return false; //not a ascii
            }

            if ((makerNote[3] != 48) && (makerNote[3] != 49)) //char after v1a
            {
                return false;
            }

            if (makerNote[4] != 119)
            {
                return false; //not w ascii
            }

            return true;
        }

        private bool IsAnimatedGif(Image image)
        {
            if (!image.RawFormat.Equals(ImageFormat.Gif))
            {
                return false;
            }
            //This only works with a gif
            FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);
            int frameCount = image.GetFrameCount(dimension);
            return frameCount > 1;
        }

        private void InitializeFullScreenImages()
        {
            if (this._fullScreenImages == null)
            {
                this._fullScreenImages = new Dictionary<IFsdsFileItem, Image>();
            }
            else
            {
                // Disposes and clears any thumbnails cached by an earlier Execute before the cache
                // is rebuilt.
                this.DisposeOfFullScreenImageCache();
            }
        }

        private byte[] GetThumbBytesFromImage(Image image)
        {
            MemoryStream fullScreenStream = new MemoryStream();
            image.Save(fullScreenStream, ImageFormat.Jpeg);
            byte[] fullScreenBytes = new byte[fullScreenStream.Length];
            fullScreenStream.Position = 0;
            // Stream.Read may return fewer bytes than requested. A MemoryStream returns its full
            // length here.
            fullScreenStream.Read(fullScreenBytes, 0, (int)fullScreenStream.Length);
            return fullScreenBytes;
        }

        private void DisposeOfFullScreenImageCache()
        {
            foreach (Image image in this._fullScreenImages.Values)
            {
                image.Dispose();
            }

            this._fullScreenImages.Clear();
        }

        private static void DeleteDbFile(IFilePath filePath)
        {
            // If a failed database cannot be removed, an IOException is thrown instead of leaving
            // partial files without notice.
            if (!filePath.TryDelete())
            {
                throw new IOException(string.Format("Deletion of file BbThumb file {0} failed.", filePath.OriginalPath));
            }
        }
        #region IProgressDefinition Members

        /// <summary>
        /// Gets or sets the type of the progress.
        /// </summary>
        /// <value>The type of the progress.</value>
        public CopyEventArgs.CopyType ProgressType { get; set; }

        /// <summary>
        /// Gets or sets the progress ticks.
        /// </summary>
        /// <value>The progress ticks.</value>
        public int ProgressTicks { get; set; }

        /// <summary>
        /// Gets or sets the transform ticks.
        /// </summary>
        /// <value>The transform ticks.</value>
        public int TransformTicks { get; set; }

        #endregion
    }
}
