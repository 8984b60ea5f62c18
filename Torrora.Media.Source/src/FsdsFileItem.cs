/*
 * Represents one file in a filesystem library. The title is the file name and the location is the
 * given path. The five status fields start as normal source, not existing, untouched, destination
 * not supported and full transform not supported. `LastKnownStatus` combines them with
 * `TransformPolicy` through `MediaItemStatusResolver` on every read. The file size is read once
 * and then cached, and the thumbnail and EXIF data are plain settable slots.
 */
using System;
using System.Drawing;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Format.Exif;

namespace Torrora.Media.Source
{
    internal class FsdsFileItem :
        FsdsItemBase,
        IFsdsFileItem
    {
        private FenretoExifData _bbFileMetaData;
        private IFilePath _filePath;
        private long? _cachedFileSize;
        private string _title;
        private Image _thumbnail;
        private readonly ILibraryFolder _parentLibraryFolder;

        internal FsdsFileItem(IMediaItemProvider owner,
            IFilePath filePath,
            ILibraryFolder parentFolder,
            IntegerFsdsFileItemId id)
            : base(owner, id)
        {
            // The base constructor has already run, validating `id` and dereferencing `owner.Id`.
            Validate.AssertNotNull(id);
            // `filePath` is dereferenced here, so a null path fails during construction.
            _title = filePath.FileName;
            _filePath = filePath;
            _bbFileMetaData = new FenretoExifData();
            _parentLibraryFolder = parentFolder;
            InitializeStatusProperties();
        }

        /// <summary>
        /// Defaults for a new item. The existence status starts as `DoesNotExist` until something
        /// outside this class sets it.
        /// </summary>
        private void InitializeStatusProperties()
        {
            LastKnownSourceStatus = MediaItemStatusSource.Normal;
            LastKnownExistenceStatus = MediaItemStatusExistence.DoesNotExist;
            LastKnownTransformStatus = MediaItemStatusTransform.Untouched;
            LastKnownDestinationStatus = MediaItemStatusDestination.DestinationNotSupported;
            TransformPolicy = MediaItemStatusTransformPolicy.FullNotSupported;
        }

        #region Implementation of IFsdsFileItem

        public ILibraryFolder ParentLibraryFolder
        {
            get { return _parentLibraryFolder; }
        }

        public string Title
        {
            get { return _title; }
        }

        public IFilePath FilePath
        {
            get { return _filePath; }
        }

        public override IFilePath Location
        {
            get { return _filePath; }
        }

        public long CachedFileSize
        {
            get
            {
                // Read on first access only and never refreshed. The boolean result of
                // `TryGetFileSizeInBytes` is not checked, so whatever the out parameter holds is
                // cached and returned on every later read.
                if (!_cachedFileSize.HasValue)
                {
                    long fileSizeInBytes;
                    Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.OnlyIfNotCached, out fileSizeInBytes);
                    _cachedFileSize = fileSizeInBytes;
                }
                return _cachedFileSize.Value;
            }
        }

        /// <summary>
        /// The thumbnail associated with the image.
        /// Can be null.
        /// </summary>
        public Image Thumbnail
        {
            get { return _thumbnail; }
            set { _thumbnail = value; }
        }

        public FenretoExifData BbFileMetaData
        {
            get { return _bbFileMetaData; }
            set { _bbFileMetaData = value; }
        }

        public MediaItemStatus LastKnownStatus
        {
            get
            {
                // Resolved anew on each read, so changes to the status setters show up
                // immediately.
                return MediaItemStatusResolver.Resolve(this, TransformPolicy);
            }
        }

        public MediaItemStatusTransform LastKnownTransformStatus { get; set; }

        public MediaItemStatusSource LastKnownSourceStatus { get; set; }

        public MediaItemStatusDestination LastKnownDestinationStatus { get; set; }

        public MediaItemStatusExistence LastKnownExistenceStatus { get; set; }

        public String UnsupportedTransformReason { get; set; }

        /// <summary>
        /// Only this class and subclasses can change the policy after construction.
        /// </summary>
        public MediaItemStatusTransformPolicy TransformPolicy { get; protected set; }

        #endregion
    }
}
