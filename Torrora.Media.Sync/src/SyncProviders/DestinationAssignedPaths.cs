/*
 * Assigns and caches the device path each media item will sync to, keyed by its media reference,
 * using one path assigner per supported media type. InitializeWithSupportedMediaTypes is the setup
 * step: it builds the assigners, clears the cache and seeds it with paths already recorded on the
 * device. Selection changes then pass items through AddOrUpdateAssignedPaths, which fills the
 * cache through GetAssignedPathForMediaItem. Playlists present on the device are reassigned there,
 * and their earlier paths are kept as orphans. GetAssignedPathWithCheckForRenames compares a
 * cached path with what the assigner would pick now, and GetRootFolderPaths reports the device
 * folders used by the media source.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;

namespace Torrora.Media.Sync.SyncProviders
{
    public class DestinationAssignedPaths : DisposableBase, IDestinationAssignedPaths, ISyncSelectionListener
    {
        protected readonly IDriveInfo _drive;

        protected readonly IDestinationContent _content;

        /// <summary>
        /// Holds entries keyed both by supported media types and by related id types, so several
        /// keys can point at one assigner instance.
        /// </summary>
        protected readonly IDictionary<Type, IPathAssigner> _pathAssigners;

        /// <summary>
        /// An entry is returned unchanged until it is removed or rewritten, so removing an entry is
        /// how a path gets recomputed.
        /// </summary>
        protected readonly Dictionary<IMediaRef, IFullPath> _assignedPaths;

        private readonly HashSet<IFolderPath> _distinctFolders;

        /// <summary>
        /// Keeps the first cached path of each item reassigned while present on the device.
        /// Initialize does not clear it, so entries survive a re-initialization.
        /// </summary>
        private readonly IDictionary<IMediaRef, IFullPath> _orphanedPathsOnDevice; 

        protected SupportedTypes _supportedMediaTypes;
        private readonly MediaSource _mediaSource;
        private readonly IntegerLibraryId _libraryId;
        private readonly ITransformBroker _transformBroker;


        internal DestinationAssignedPaths(IDriveInfo drive, IDestinationContent content, MediaSource mediaSource, IntegerLibraryId libraryId, ITransformBroker transformBroker)
        {
            Validate.ParamNotNull(drive, "drive");
            Validate.ParamNotNull(content, "content");

            _drive = drive;
            _content = content;
            _assignedPaths = new Dictionary<IMediaRef, IFullPath>();
            _distinctFolders = new HashSet<IFolderPath>();
            _orphanedPathsOnDevice = new Dictionary<IMediaRef, IFullPath>();
            _pathAssigners = new Dictionary<Type, IPathAssigner>();
            _supportedMediaTypes = new SupportedTypes();
            _mediaSource = mediaSource;
            _libraryId = libraryId;
            _transformBroker = transformBroker;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _pathAssigners.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the assigner of the first supported type, in enumeration order, that equals or
        /// is a base of the given type, and throws when none matches.
        /// </summary>
        public IPathAssigner GetPathAssigner(Type type)
        {
            Validate.NotDisposed(this);
            foreach (Type supportedMediaType in _supportedMediaTypes)
            {
                if (supportedMediaType.IsAssignableFrom(type))
                {
                    return _pathAssigners[supportedMediaType];
                }
            }

            throw new InvalidOperationException("No path assigner for type: " + type);
        }

        public virtual IFullPath GetAssignedPathForMediaItem(IMediaItem item)
        {
            return GetAssignedPathForMediaItem(item, false);
        }

        /// <summary>
        /// With containPathWithinCurrentRoot set, a cached path is passed through the assigner to
        /// bring it inside its root folder, and the result replaces the cache entry. For an item
        /// with no cached path the flag has no effect.
        /// </summary>
        public virtual IFullPath GetAssignedPathForMediaItem(IMediaItem item, bool containPathWithinCurrentRoot)
        {
            Validate.NotDisposed(this);
            Type supportedType = _supportedMediaTypes.FindSupportedBase(item.GetType());
            IFullPath path;
            if (_assignedPaths.TryGetValue(item.Id, out path))   //not very efficient
            {
                if (containPathWithinCurrentRoot)
                {
                    path = _pathAssigners[supportedType].GetPathWithinRootFolder(item, path);
                    _assignedPaths[item.Id] = path;
                    return path; //if the path is already contained within the root folder, FENRETO will allow them.
                }
                return path;
            }

            // On first assignment the assigner receives the path content already records for this
            // id, looked up with the id cast to IntegerMediaId, which is null if the id is not
            // that type. The result is cached.
            path = _pathAssigners[supportedType].GetPathOnDevice(item, _content.GetExistingPathForMedia(item.Id as IntegerMediaId), false);
            _assignedPaths[item.Id] = path;
            return path;
        }

        public IFullPath GetAssignedPathWithCheckForRenames(IMediaItem item)
        {
            IFullPath computedPath = GetAssignedPathForMediaItem(item);
            IFullPath existingPath = _content.GetExistingPathForMedia(item.Id as IntegerMediaId);
            // If nothing is on the device, or the cached path already differs from it, the cached
            // path stands without further checks.
            if (existingPath == null || !computedPath.Equals(existingPath))
            {
                return computedPath;
            }

            // this computed path will be the path used if the item needs to be synced
            //   it does not modify the members of this class so calling GetAssignedPathForMediaItem won't use
            //   this path - which is needed here
            // there may be a better approach to this seeing as how 99.9% of items will not need the
            //    path checked for a rename so calling GetPathOnDevice has overhead that isn't needed
            Type supportedType = this._supportedMediaTypes.FindSupportedBase(item.GetType());
            // Peek computes what the assigner would pick now without touching this class's cache,
            // so a rename can be detected before anything is committed.
            IFullPath computedPathOnDevice = this._pathAssigners[supportedType].PeekGetPathOnDevice(item, existingPath);
            if (computedPath.Equals(computedPathOnDevice))
            {
                return computedPath;
            }
            // if the item will be renamed, we need to add it to the SAP again so that no other
            //  files cause it to be renamed again
            // this should result in the same computedPath as above
            List<IMediaItem> inputList = new List<IMediaItem>();
            inputList.Add(item);
            // Reassigning removes the cached entry, recording the old path as orphaned, and then
            // recomputes it, so the cache ends up holding the renamed path. The assertion checks
            // that this matches the peeked path.
            AddOrUpdateAssignedPaths(inputList, true);
            Validate.AssertIsTrue<InvalidOperationException>(_assignedPaths[item.Id].Equals(computedPathOnDevice));
            return computedPathOnDevice;
        }

        public IDictionary<IMediaRef, IFullPath> GetOrphanedPathsOnDevice()
        {
            Validate.NotDisposed(this);
            // Returns the live dictionary, so callers also see entries added by later selection
            // changes.
            return _orphanedPathsOnDevice; 
        }

        /// <summary>
        /// Music, playlist-file and special-playlist sources share the music folder, and both video
        /// sources use the video folder. Music360 sources and any unlisted value throw.
        /// </summary>
        public IList<IFolderPath> GetRootFolderPaths(bool forAllDrives)
        {
            IList<IFolderPath> pathList = new List<IFolderPath>();
            IMediaPaths mediaPaths = _drive.MediaPaths;

            switch (_mediaSource)
            {
                case MediaSource.Import:
                    pathList = GetImportRootFolders(forAllDrives);
                    break;
                
                case MediaSource.Picture:
                    pathList.Add(mediaPaths.PictureFolderPath);
                    break;

                case MediaSource.Music:
                case MediaSource.PlaylistFile:
                case MediaSource.SpecialPlaylist:
                    pathList.Add(mediaPaths.MusicFolderPath);
                    break;
                
                case MediaSource.VideoForDevice:
                    pathList.Add(mediaPaths.VideoFolderPath);
                    break;
                
                case MediaSource.VideoForDesktop:
                    pathList.Add(mediaPaths.VideoFolderPath);
                    break;

                case MediaSource.Music360Music:
                case MediaSource.Music360Playlist:
                default:
                    throw new InvalidOperationException("No root folder for this media source");
            }

            return pathList;
        }

        /// <summary>
        /// Collects the assigned paths keyed by import folder ids; without forAllDrives, only those
        /// on the same volume as the default picture folder are kept. The default picture folder is
        /// appended unless some import folder's path equals it.
        /// </summary>
        private IList<IFolderPath> GetImportRootFolders(bool forAllDrives)
        {
            IList<IFolderPath> listOfPictures = new List<IFolderPath>();
            IFolderPath pictureDefaultRootForItem = _drive.MediaPaths.PictureFolderPath;
            bool defaultRootIsAlreadyIncluded = false;
            foreach (var kvp in _assignedPaths)
            {
                var folderId = kvp.Key as IntegerImportFolderId;
                if (folderId != null)
                {
                    if (pictureDefaultRootForItem.Equals(kvp.Value))
                    {
                        defaultRootIsAlreadyIncluded = true;
                    }
                    if (forAllDrives || kvp.Value.Volume.IsPartOfVolume(pictureDefaultRootForItem))
                    {
                        listOfPictures.Add(kvp.Value as IFolderPath);
                    }
                }
            }

            if (!defaultRootIsAlreadyIncluded)
            {
                listOfPictures.Add(pictureDefaultRootForItem);
            }
            return listOfPictures;
        }


        /// <summary>
        /// Does nothing once disposed. Selected items are handled before updated ones; within each
        /// group playlists go first, and they are the only kind reassigned. Other kinds keep any
        /// path already cached.
        /// </summary>
        void ISyncSelectionListener.OnSourceSelectionChanged(SelectionChangedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            AddOrUpdateAssignedPaths(args.SelectedItems<IMusicPlaylist>(), true);
            AddOrUpdateAssignedPaths(args.SelectedItems<IMusicTrack>(), false);
            AddOrUpdateAssignedPaths(args.SelectedItems<ILibraryFolder>(), false);
            AddOrUpdateAssignedPaths(args.SelectedItems<IFsdsList>(), false);
            AddOrUpdateAssignedPaths(args.SelectedItems<IFsdsFileItem>(), false);

            AddOrUpdateAssignedPaths(args.UpdatedItems<IMusicPlaylist>(), true);
            AddOrUpdateAssignedPaths(args.UpdatedItems<IMusicTrack>(), false);
            AddOrUpdateAssignedPaths(args.UpdatedItems<ILibraryFolder>(), false);
            AddOrUpdateAssignedPaths(args.UpdatedItems<IFsdsList>(), false);
            AddOrUpdateAssignedPaths(args.UpdatedItems<IFsdsFileItem>(), false);
        }

        /// <summary>
        /// Initializes this instance with supported media types.
        /// </summary>
        /// <param name="supportedTypes">The supported types.</param>
        public void InitializeWithSupportedMediaTypes(SupportedTypes supportedTypes)
        {
            // Order matters here. Initialize builds the assigners and clears the cache before
            // seeding, because InitializeExistingPath looks up an assigner for each existing id.
            Validate.NotDisposed(this);
            _supportedMediaTypes = supportedTypes;
            Initialize();
            InitializeExistingPath(_content.GetExistingMediaIds<IntegerMediaId>());
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            Validate.NotDisposed(this);
            InitializePathAssigners();
            _distinctFolders.Clear();
            _assignedPaths.Clear();
        }

        protected virtual void InitializePathAssigners()
        {
            bool enableAutoSubFolder = _mediaSource != MediaSource.Import && _mediaSource != MediaSource.VideoForDevice;
            IFolderPath rootFolder = null;
            IMediaPaths mediaPaths = _drive.MediaPaths;
            // The root folder is the picture folder for Import and Picture, the video folder for
            // both video sources, and stays null for the rest, such as music.
            if (_mediaSource == MediaSource.Import || _mediaSource == MediaSource.Picture)
            {
                rootFolder = mediaPaths.PictureFolderPath;
            }
            if (_mediaSource == MediaSource.VideoForDesktop || _mediaSource == MediaSource.VideoForDevice)
            {
                rootFolder = mediaPaths.VideoFolderPath;
            }

            foreach (Type supportedType in _supportedMediaTypes)
            {
                IFileIdentityDetector fileIdentityDetector;
                if (typeof(IMusicTrack).IsAssignableFrom(supportedType))
                {
                    // The drive is cast to IGallaViaDriveInfo for its unknown-folder setting. A
                    // supported track type therefore needs a drive that implements that interface,
                    // or the cast throws InvalidCastException.
                    _pathAssigners[supportedType] = new DeviceTrackPathAssigner(((IGallaViaDriveInfo)_drive).Settings.UnknownFolder, mediaPaths.MusicFolderPath, new MusicTrackFileIdentityDetector());
                    // Also registered under the track id type, so InitializeExistingPath can find
                    // this assigner from an id's runtime type.
                    _pathAssigners[typeof(IntegerTrackId)] = _pathAssigners[supportedType];
                }
                else if (typeof(IMusicPlaylist).IsAssignableFrom(supportedType))
                {
                    _pathAssigners[supportedType] = new DevicePlaylistPathAssigner(mediaPaths.MusicFolderPath, _libraryId, new FileExistsFileIdentityDetector());
                    _pathAssigners[typeof(IntegerPlaylistId)] = _pathAssigners[supportedType];
                }
                else if (typeof(IFsdsFileItem).IsAssignableFrom(supportedType) ||
                    typeof(IFsdsList).IsAssignableFrom(supportedType) ||
                    typeof(ILibraryFolder).IsAssignableFrom(supportedType))
                {
                    // Use file exists by default
                    bool useImportFolderId = false;
                    fileIdentityDetector = new FileExistsFileIdentityDetector();

                    // Unless the source is import (pc pictures) or video, in which case use the import identifier
                    if (_mediaSource == MediaSource.Import || _mediaSource == MediaSource.VideoForDevice)
                    {
                        useImportFolderId = true;
                        fileIdentityDetector = new ImportFileIdentityDetector();
                    }

                    // One assigner is shared by file items, lists, library folders and their id
                    // types. Each supported type reaching this branch creates a new assigner and
                    // re-points every alias key. With two such types, the aliases end up on the
                    // assigner made for the later one.
                    _pathAssigners[supportedType] = new FsdsPathAssigner(rootFolder, enableAutoSubFolder, _mediaSource, fileIdentityDetector, _transformBroker, useImportFolderId);
                    _pathAssigners[typeof(IFsdsFileItem)] = _pathAssigners[supportedType];
                    _pathAssigners[typeof(IntegerFsdsFileItemId)] = _pathAssigners[supportedType];
                    _pathAssigners[typeof(IntegerImportFolderId)] = _pathAssigners[supportedType];
                    _pathAssigners[typeof(IFsdsList)] = _pathAssigners[supportedType];
                    _pathAssigners[typeof(IntegerFsdsListId)] = _pathAssigners[supportedType];
                    _pathAssigners[typeof(ILibraryFolder)] = _pathAssigners[supportedType];
                    _pathAssigners[typeof(IntegerLibraryFolderId)] = _pathAssigners[supportedType];
                }
                else
                {
                    // Any supported type outside tracks, playlists and these folder kinds stops
                    // initialization with an exception. Assigners already added stay in the
                    // dictionary.
                    throw new InvalidOperationException("No path assigner created for media type: " + supportedType);
                }
            }
        }

        /// <summary>
        /// Ids with no existing path are skipped. Each found path is cached and marked as used on
        /// the assigner keyed by the id's runtime type, which must be one of the id keys registered
        /// above or the lookup throws KeyNotFoundException.
        /// </summary>
        private void InitializeExistingPath<T>(IEnumerable<T> itemIds) where T : IntegerMediaId
        {
            IFullPath path;
            foreach (T itemId in itemIds)
            {
                path = _content.GetExistingPathForMedia(itemId);
                if(path != null)
                {
                    _assignedPaths[itemId] = path;
                    _pathAssigners[itemId.GetType()].SetUsedPath(itemId, path);
                }
            }
        }

        /// <summary>
        /// Adds the or update assigned paths.
        /// </summary>
        /// <param name="elementsToAddOrUpdate">The elements to add or update.</param>
        /// <param name="reassignPath">if set to <c>true</c> [reassign path].</param>
        private void AddOrUpdateAssignedPaths<T>(IEnumerable<T> elementsToAddOrUpdate, bool reassignPath) where T : IMediaItem
        {
            foreach (T item in elementsToAddOrUpdate)
            {
                if (item is IMusicPlaylist && !_assignedPaths.ContainsKey(item.Id))
                {
                        // A playlist not yet cached gets its path computed first, so the reassign
                        // step below has a cached path to record as orphaned.
                        GetAssignedPathForMediaItem(item);
                }
                // Reassignment applies only to items that content reports as present on the
                // device; otherwise any cached path is kept.
                if (reassignPath && _content.IsMediaItemPresent(item.Id as IntegerMediaId))
                {
                    // Only the earliest recorded path is kept, so repeated reassignments of one
                    // item do not overwrite it.
                    if (!_orphanedPathsOnDevice.ContainsKey(item.Id))
                    {
                        _orphanedPathsOnDevice[item.Id] = _assignedPaths[item.Id];//save off playlists that need to be removed later, to avoid an extra pass through device
                    }
                    _assignedPaths.Remove(item.Id);
                }
                // Recomputes the removed entry. For items that were not reassigned, it fills the
                // cache only if no entry existed.
                GetAssignedPathForMediaItem(item);
            }
        }
    }
}
