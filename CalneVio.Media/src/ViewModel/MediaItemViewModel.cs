/*
 * Wraps one file item for display in a media list. It exposes check, selection, support, enabled
 * and destination state as change-notifying properties, plus a thumbnail that is loaded lazily on
 * a shared runner pool. Reading ThumbnailBitmap returns the cached image when there is one.
 * Otherwise it schedules a load task that stores the result under _thumbnailLock and raises a
 * change, so bindings read the property again. The cached image is dropped when the memory manager
 * runs the release action registered in the constructor, and marked stale by UpdateMediaItem;
 * either way the next read reloads it. Equality and hashing follow the wrapped file item.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Composite;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.Common;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.Utils;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Runner;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// View model for a media item that shows a thumbnail.
    /// </summary>
    public sealed class MediaItemViewModel : ViewModelBase, ISelectableMediaViewModel, IUpdateable<MediaItemViewModel>
    {
        private bool _isSelected;
        private bool _isChecked;
        /// <summary>
        /// Localized text that mirrors _isChecked; the Checked setter keeps it in step.
        /// </summary>
        private string _checkedState;
        private MediaItemStatus _supportStatus;
        private bool _isEnabled;
        private TransformRequired _isTransformRequired;
        private bool _isOnDestination;

        private IFsdsFileItem _mediaItem;
        private readonly IEmbeddedInfoProvider _embeddedInfoProvider;
        private readonly MediaItemController _controller;
        private readonly RunnerPool _loadThumbnailActionPool;
        private readonly ThumbnailMemoryManager _thumbnailMemoryManager;

        /// <summary>
        /// Guards _thumbnail and _newThumbnailPending. Three paths write them: the loader task on a
        /// pool thread, the memory manager's release action and UpdateMediaItem, while the getter
        /// may run on the UI thread.
        /// </summary>
        private readonly object _thumbnailLock = new object();
        /// <summary>
        /// Null until the first load finishes, or after the memory manager releases it. After a
        /// load it holds either the embedded thumbnail or the generic placeholder.
        /// </summary>
        private object _thumbnail;
        private DateTime _dateTaken;
        /// <summary>
        /// Set by UpdateMediaItem so the next ThumbnailBitmap read reloads even though a cached
        /// image exists. It is cleared as soon as that reload is scheduled.
        /// </summary>
        private bool _newThumbnailPending;

        internal MediaItemViewModel(IFsdsFileItem mediaItem,
                                    bool isChecked,
                                    bool isOnDestination,
                                    IFsdsService service,
                                    IEmbeddedInfoProvider embeddedInfoProvider,
                                    IFsdsStrings language,
                                    RunnerPool loadThumbnailActionPool,
                                    ThumbnailMemoryManager thumbnailMemoryManager)
        {
            _mediaItem = mediaItem;
            // Assigning through the setter also fills CheckedState. The setter recomputes it even
            // when the value is unchanged, so isChecked = false still yields the unchecked text.
            Checked = isChecked;
            _isOnDestination = isOnDestination;

            FsdsStrings = language;
            // SetDateTaken reads _mediaItem, so it must run after the assignment above.
            SetDateTaken();

            _controller = new MediaItemController(this, service);
            // The command parameter is expected to be this view model; anything else reaches the
            // controller as null. The can-execute predicate reads IsEnabled, which starts false,
            // so the checkbox command is disabled until IsEnabled is set.
            MediaCheckedCommand = new CommandBase(arg => _controller.OnMediaSelectionChanged(arg as MediaItemViewModel), arg => IsEnabled);
            DeleteMediaItemCommand = new CommandBase(arg => _controller.DeleteMediaItem(arg as MediaItemViewModel));

            _embeddedInfoProvider = embeddedInfoProvider;
            _loadThumbnailActionPool = loadThumbnailActionPool;
            _thumbnailMemoryManager = thumbnailMemoryManager;
            // The release action only clears the cached image under the lock. The next
            // ThumbnailBitmap read finds null and schedules a reload. The action is keyed by the
            // Id of the item held at construction time.
            _thumbnailMemoryManager.RegisterReleaseAction(_mediaItem.Id,
                                                          () => { lock (_thumbnailLock) { _thumbnail = null;} });
        }

        /// <summary>
        /// Uses the earlier of the creation and last-write times, e.g. creation at 10:00 and last
        /// write at 09:00 gives 09:00. Access or I/O failures give DateTime.MinValue instead of
        /// escaping from the constructor.
        /// </summary>
        private void SetDateTaken()
        {
            try
            {
                IFileSystemInfo systemInfo = _mediaItem.FilePath.FileSystemInfo;
                DateTime creationTime = systemInfo.CreationTime;
                DateTime modifiedTime = systemInfo.LastWriteTime;
                
                DateTaken = (creationTime < modifiedTime) ? creationTime : modifiedTime;
            }
            catch (UnauthorizedAccessException)
            {
                DateTaken = DateTime.MinValue;
            }
            catch (IOException)
            {
                DateTaken = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Placeholder image taken from the provider's default thumbnail; it is null if that
        /// default is not a BitmapSource.
        /// </summary>
        public BitmapSource GenericThumb
        {
            get
            {
                return _embeddedInfoProvider.GetDefault(EmbeddedInfoType.Thumbnail) as BitmapSource;
            }
        }

        public IFsdsStrings FsdsStrings { get; private set; }

        /// <summary>
        /// Gets the MediaCheckedCommand command.
        /// This is the command that is bound to the associated checkbox in this media item.
        /// </summary>
        public ICommand MediaCheckedCommand { get; private set; }

        public ICommand DeleteMediaItemCommand { get; private set; }

        public IFsdsFileItem MediaItem
        {
            get { return _mediaItem; }
        }

        public DateTime DateTaken
        {
            get
            {
                return _dateTaken;
            }
            set
            {
                if(!_dateTaken.Equals(value))
                {
                    _dateTaken = value;
                    OnPropertyChanged("DateTaken");
                }
            }
        }

        /// <summary>
        /// Fetches the thumbnail on the calling thread, bypassing the cache, the memory manager and
        /// the runner pool.
        /// </summary>
        public object ThumbnailBitmapSynchronous
        {
            get { return _embeddedInfoProvider.GetEmbeddedInfo(_mediaItem, EmbeddedInfoType.Thumbnail).Thumbnail; }
        }

        /// <summary>
        /// Gets the bitmap to use as the thumbnail image
        /// </summary>
        public object ThumbnailBitmap
        {
            get
            {
                lock (_thumbnailLock)
                {
                    if ((_thumbnail != null) && !_newThumbnailPending)
                    {
                        // A cache hit reports the item to the memory manager as recently used
                        // before the image is returned.
                        _thumbnailMemoryManager.TouchItem(_mediaItem.Id);
                        return _thumbnail;
                    }

                    // Only this read treats the cached image as stale. A read that arrives before
                    // the task finishes returns the old cached image.
                    _newThumbnailPending = false;
                }

                // One task is created for each load, with verbose logging turned off.
                Task task = new Task("LoadThumbnailTask");
                task.IsVerboseLoggingEnabled = false;
                task.AddOperation(new Operation(() =>
                    {
                        // The date is requested along with the thumbnail, but only the thumbnail
                        // is stored here.
                        EmbeddedInfoType infoType = EmbeddedInfoType.Thumbnail | EmbeddedInfoType.DateTaken;
                        EmbeddedInfo embeddedInfo = _embeddedInfoProvider.GetEmbeddedInfo(_mediaItem, infoType);

                        lock (_thumbnailLock)
                        {
                            // Falls back to the generic image when the file has no embedded
                            // thumbnail. The cache is therefore non-null after any completed load,
                            // and later reads hit it instead of scheduling another task.
                            _thumbnail = (object)embeddedInfo.Thumbnail ?? GenericThumb;
                        }

                        // Raised from the pool thread after the lock is released; the re-read that
                        // follows returns the cached image.
                        OnPropertyChanged("ThumbnailBitmap");
                    }));
                _loadThumbnailActionPool.Schedule(task);

                // Returns the placeholder at once while the load runs, even if a stale image is
                // still cached.
                return GenericThumb;
            }
        }

        public IFolderPath MediaListFolderPath
        {
            get { return MediaItem.ParentLibraryFolder.GetTopLevelFolder(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is checked (marked for sync).
        /// </summary>
        public bool Checked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("Checked");
                }
                // Recomputed on every assignment, even when Checked did not change.
                CheckedState = _isChecked ? Language.___Checked : Language.___Unchecked;
            }
        }

        public string CheckedState
        {
            get { return _checkedState; }
            set
            {
                if (_checkedState != value)
                {
                    _checkedState = value;
                    OnPropertyChanged("CheckedState");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets supported status.
        /// </summary>
        public MediaItemStatus SupportStatus
        {
            get
            {
                return _supportStatus;
            }
            set
            {
                if (_supportStatus != value)
                {
                    _supportStatus = value;
                    OnPropertyChanged("SupportStatus");
                }
            }
        }

        public TransformRequired IsTransformRequired
        {
            get { return _isTransformRequired; }
            set
            {
                if (_isTransformRequired != value)
                {
                    _isTransformRequired = value;
                    OnPropertyChanged("IsTransformRequired");
                }
            }
        }

        public bool IsOnDestination
        {
            get { return _isOnDestination; }
            set
            {
                if (_isOnDestination != value)
                {
                    _isOnDestination = value;
                    OnPropertyChanged("IsOnDestination");                    
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            internal set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Plain property; setting it raises no change notification.
        /// </summary>
        public bool? IsFilteredOut { get; set; }

        /// <summary>
        /// Two view models are equal when their wrapped items are equal, whatever their check or
        /// selection state. GetHashCode uses the same item, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            MediaItemViewModel item = obj as MediaItemViewModel;
            return (item != null) && (item.MediaItem.Equals(MediaItem));
        }

        public override int GetHashCode()
        {
            return MediaItem.GetHashCode();
        }

        public void Update(MediaItemViewModel updatedViewModel)
        {
            // Passes this instance and the updated one to ObjectUpdater.UpdatePublicProperties.
            ObjectUpdater.UpdatePublicProperties(this, updatedViewModel);
        }

        /// <summary>
        /// Swaps in the new item and marks the thumbnail stale. The ThumbnailBitmap change that
        /// follows makes bindings read the property, which shows the placeholder and schedules a
        /// load for the new item.
        /// </summary>
        public void UpdateMediaItem(IFsdsFileItem mediaItem)
        {
            _mediaItem = mediaItem;
            OnPropertyChanged("MediaItem");

            lock (_thumbnailLock)
            {
                _newThumbnailPending = true;
            }
            OnPropertyChanged("ThumbnailBitmap");
        }

        /// <summary>
        /// Returns the name of this media item.
        /// </summary>
        /// <returns>Name of this media item.</returns>
        public override string ToString()
        {
            // Fills the localized format with the file name and the current checked-state text.
            return string.Format(Language.___MediaItemNameFormat2, MediaItem.FilePath.FileName, CheckedState);
        }
   }
}
