/*
 * Represents one media file on disk for the media library. The constructor stores the file path
 * and parent library folder and sets default statuses. LoadMetaData must be called to fill in the
 * creation and modification dates from the file system. Location, size and match signature are
 * derived on demand from the stored path. LastModified feeds DateTaken and the match signature.
 */
using System;

using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using CalneVio.Common.Extensions;

namespace Torrora.Media.FileSystem
{
    /// <summary>
    /// A media item backed by a physical file.
    /// </summary>
    public class FsdsFileItem : FsdsItemBase, IFsdsFileItem
    {
        private IFilePath _filePath;
        private readonly ILibraryFolder _parentLibraryFolder;
        private ILocation _fileLocation;

        /// <summary>The thumbnail associated with the item; can be null.</summary>
        public System.Drawing.Image Thumbnail { get; set; }

        /// <summary>
        /// Only the id is asserted non-null; filePath and parentFolder are stored as given, and
        /// later members such as FileSize, Location and LoadMetaData dereference the path.
        /// </summary>
        public FsdsFileItem(IMediaItemProvider owner, IFilePath filePath, ILibraryFolder parentFolder, IntegerFsdsFileItemId id) :
            base(owner, id)
        {
            Torrora.Common.Utilities.Validate.AssertNotNull(id);

            this._filePath = filePath;
            this._parentLibraryFolder = parentFolder;

            InitializeStatusProperties();
        }

        private void InitializeStatusProperties()
        {
            // A new item starts out as supported and found, with its destination unknown until
            // something else updates these properties.
            LastKnownSourceStatus = MediaItemStatusSource.Supported;
            LastKnownExistenceStatus = MediaItemStatusExistence.Found;
            LastKnownDestinationStatus = MediaItemStatusDestination.Unknown;
        }

        public void LoadMetaData()
        {
            LoadDateMetaData();
        }

        private void LoadDateMetaData()
        {
            try
            {
                // Reading FileSystemInfo or its times can throw; that is why the whole block sits
                // inside the try.
                IFileSystemInfo fileSystemInfo = this.FilePath.FileSystemInfo;

                DateTime createdDateTime = fileSystemInfo.CreationTime;
                DateTime modifiedDateTime = fileSystemInfo.LastWriteTime;
                
                // DateCreated takes the earlier of the two times, because a copied file can have a
                // creation time later than its last write. For example, a file created at 10:05
                // and last written at 09:00 gets DateCreated 09:00.
                this.DateCreated = createdDateTime < modifiedDateTime ? createdDateTime : modifiedDateTime;
                LastModified = modifiedDateTime;
            }
            catch (UnauthorizedAccessException)
            {
                // On access or I/O failure only DateCreated is reset to DateTime.MinValue;
                // LastModified keeps its previous value (the DateTime default if never loaded).
                DateCreated = DateTime.MinValue;
            }
            catch (System.IO.IOException)
            {
                DateCreated = DateTime.MinValue;
            }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public DateTime LastModified { get; set; }

        public DateTime DateCreated { get; private set; }

        public DateTime DateTaken
        {
            // DateTaken is not read from the file; it is the file's last write time.
            get { return LastModified; }
        }

        public ILibraryFolder ParentLibraryFolder
        {
            get { return this._parentLibraryFolder; }
        }

        public IFilePath FilePath
        {
            get { return this._filePath; }
        }

        public override ILocation Location
        {
            get
            {
                // Location is created on first read and reused by every later read.
                if (this._fileLocation == null)
                {
                    this._fileLocation = new FileLocation(this.FilePath);
                }

                return this._fileLocation;
            }
        }

        public long FileSize
        {
            get
            {
                long fileSize;
                // FileInfoRefreshPolicy.None asks for the size without forcing a refresh of the
                // file information. The Boolean result of the call is not checked, so the property
                // returns whatever the call wrote to fileSize.
                this.FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.None, out fileSize);
                return fileSize;
            }
        }

        // The name the media lists (CalneVio.Media) bind and sort the size column by.
        public long CachedFileSize { get { return FileSize; } }

        /// <summary>
        /// Status is recomputed by MediaItemStatusResolver on every read from the individual
        /// LastKnown properties below.
        /// </summary>
        public MediaItemStatus LastKnownStatus { get { return MediaItemStatusResolver.Resolve(this); } }
        public MediaItemStatusTransformPolicy TransformPolicy { get; set; }
        public MediaItemStatusTransform LastKnownTransformStatus { get; set; }
        public MediaItemStatusSource LastKnownSourceStatus { get; set; }
        public MediaItemStatusDestination LastKnownDestinationStatus { get; set; }
        public MediaItemStatusExistence LastKnownExistenceStatus { get; set; }

        public string UnsupportedTransformReason { get; set; }

        public IMatchSignature MatchSignature
        {
            get
            {
                //Use LastModified and round off the date/time to the nearest second (avoids possible false negatives due to truncated digits, which appears to occur sometimes between a file copy on Windows)
                string signature = string.Format("{0}__{1}__{2}", this.Name.ToUpperInvariant(), this.LastModified.UtcRoundedToNearestSecond().Ticks, this.FileSize);
                // The signature text has the form NAME__TICKS__SIZE; for a file "photo.jpg" of
                // 2048 bytes it is "PHOTO.JPG__" followed by the rounded UTC ticks, then "__2048",
                // so case differences in the name do not change the match.
                return new VisualMediaSignature(signature);
            }
        }
    }
}
