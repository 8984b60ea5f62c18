/*
 * Wraps one visual media item for display. The public constructor loads the item's metadata, reads
 * its bitmap from a shared thumbnail store keyed by item id, and subscribes to that entry so later
 * loads refresh Thumbnail. Until a bitmap exists, Thumbnail falls back to the default image.
 * Dispose removes the subscription with the same id lookup and disposes any sync relationship. The
 * temporary factory builds a lighter instance with no thumbnail store and no strings.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Converters;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.VisualMedia;
using Torrora.Media;

namespace CalneVio.Media.ViewModel.VisualMedia
{
    public sealed class VisualMediaItemViewModel : ViewModelBase,
                                                   IUpdateable<VisualMediaItemViewModel>, IMediaItemViewModel,
                                                   ISelectableMediaViewModel
    {
        private readonly object _thumbnailLock = new object();
        private readonly FullPathToFileTypeConverter _fullPathToFileTypeConverter = new FullPathToFileTypeConverter();
        private bool _isSelected;
        private IVisualMediaItem _mediaItem;
        private readonly BitmapImage _defaultThumb;
        private readonly IThumbnailAccess _thumbnailAccess;
        private object _thumbnail;
        private string _fileTypeDescription;

        internal VisualMediaItemViewModel(IVisualMediaItem mediaItem, BitmapImage defaultThumb,
                                          IVisualMediaStrings language, IThumbnailAccess thumbnailAccess)
        {
            _mediaItem = mediaItem;
            FsdsStrings = language;
            mediaItem.LoadMetaData();

            // When instantiated in the controller, the item is not yet part of a collection model a category
            // we can use it to find the relevant relationship
            SyncRelationship = null;

            _defaultThumb = defaultThumb;
            _thumbnailAccess = thumbnailAccess;
            // Subscribes to this item's thumbnail entry so later bitmap loads refresh the view;
            // the handler is removed again in Dispose.
            _thumbnailAccess.Thumbnails[_mediaItem.Id].ThumbnailUpdated += OnThumbnailUpdated;
            // Pulls the current bitmap at once, so a thumbnail already loaded shows without
            // waiting for an event.
            UpdateThumbnail();
        }

        /// <summary>
        /// With _thumbnailAccess left null, no subscription is made, Thumbnail stays on the default
        /// image, and Dispose skips the unsubscribe.
        /// </summary>
        private VisualMediaItemViewModel(IVisualMediaItem mediaItem, BitmapImage defaultThumb)
        {
            _mediaItem = mediaItem;
            SyncRelationship = null;
            _defaultThumb = defaultThumb;
        }

        public static VisualMediaItemViewModel GetTemporaryVisualMediaItemViewModel(
            IVisualMediaItem mediaItem, SyncRelationshipViewModel syncRelationship, bool isOnDestination,
            BitmapImage defaultThumb)
        {
            // FsdsStrings stays null on instances built here.
            return new VisualMediaItemViewModel(mediaItem, defaultThumb);
        }

        public BitmapSource GenericThumb
        {
            get { return _defaultThumb; }
        }

        public IVisualMediaStrings FsdsStrings { get; private set; }

        public IMediaItem MediaItem
        {
            get { return _mediaItem; }
            set
            {
                // A value that is not an IVisualMediaItem is ignored silently, with no change
                // notification.
                if (value is IVisualMediaItem)
                {
                    _mediaItem = (IVisualMediaItem) value;
                    OnPropertyChanged("MediaItem");
                }
            }
        }

        public IFullPath FullPathForMediaItem
        {
            get { return _mediaItem.FilePath; }
        }

        public string FileTypeDescription
        {
            get
            {
                // Note this gets called a lot when we have many items selected. Caching it to not 
                // execute files system query needlessly
                return _fileTypeDescription ?? (_fileTypeDescription = (string) _fullPathToFileTypeConverter.Convert(
                    FullPathForMediaItem, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture));
            }
        }

        public object Thumbnail
        {
            get
            {
                lock(_thumbnailLock)
                {
                    // A null bitmap reads as the generic default image.
                    return _thumbnail ?? GenericThumb;
                }
            }

            set
            {
                var changed = false;

                lock(_thumbnailLock)
                {
                    // The value counts as changed when it goes from null to non-null, or from
                    // non-null to anything unequal, including null. Setting null over null raises
                    // nothing.
                    if(_thumbnail == null && value != null || _thumbnail != null && !_thumbnail.Equals(value))
                    {
                        _thumbnail = value;
                        changed = true;
                    }
                }
                
                // The notification is raised outside the lock, so handlers that read Thumbnail do
                // not run while the lock is held.
                if(changed)
                {
                    OnPropertyChanged("Thumbnail");
                }
            }
        }

        private void OnThumbnailUpdated(object sender, EventArgs e)
        {
            UpdateThumbnail();
        }

        private void UpdateThumbnail()
        {
            Thumbnail = _thumbnailAccess.Thumbnails[_mediaItem.Id].Bitmap;
        }

        public IFolderPath MediaListFolderPath
        {
            get
            {
                // File items resolve to their library's top-level folder, discrete items to their
                // file's parent, and anything else to the parent of its location path.
                if (MediaItem is IFsdsFileItem)
                {
                    var fsdsFileItem = MediaItem as IFsdsFileItem;
                    return fsdsFileItem.ParentLibraryFolder.GetTopLevelFolder();
                }
                else if (MediaItem is IDiscreteMediaItem)
                {
                    var discreteMediaItem = MediaItem as IDiscreteMediaItem;
                    return discreteMediaItem.FilePath.Parent;
                }
                else
                {
                    return MediaItem.Location.FullPath.Parent;
                }
            }
        }

        public SyncRelationshipViewModel SyncRelationship { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if(_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool? IsFilteredOut { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as VisualMediaItemViewModel;

            if (other == null) return false;

            // Equality and hashing both go through MediaItem, so two view models over the same
            // item are interchangeable in sets and lookups.
            return other.MediaItem.Equals(MediaItem);
        }

        public override int GetHashCode()
        {
            return MediaItem.GetHashCode();
        }

        public void Update(VisualMediaItemViewModel updatedViewModel)
        {
            // Copies the public properties of updatedViewModel onto this instance.
            ObjectUpdater.UpdatePublicProperties(this, updatedViewModel);
        }

        public override string ToString()
        {
            // Needed for logging in controller
            return string.Format(Language.___MediaItemNameFormat2, MediaItem.Name,
                SyncRelationship == null ? string.Empty : SyncRelationship.TaggedForSyncState);
        }

        protected override void Dispose(bool isDisposing)
        {
            if(isDisposing)
            {
                if (_thumbnailAccess != null)
                    _thumbnailAccess.Thumbnails[_mediaItem.Id].ThumbnailUpdated -= OnThumbnailUpdated;

                if (SyncRelationship != null)
                    SyncRelationship.Dispose();
            }
            base.Dispose(isDisposing);
        }
    }
}
