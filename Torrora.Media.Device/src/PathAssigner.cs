/*
 * Base for choosing where a media item goes on the device while remembering which destination
 * paths are already taken. Subclasses implement the actual path choice. This class supplies the
 * used-path map, a PathNamer, a PathValidator wired to that namer and the given identity detector,
 * and the within-root check. The shorter GetPathOnDevice forwards with ensurePathWithinCurrentRoot
 * set to false.
 */
using System.Collections;
using System.Collections.Generic;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.Common;

namespace Torrora.Media.Device
{
    public abstract class PathAssigner : IPathAssigner
    {
        protected static readonly Hashtable __invalidChars;
        protected PathAssigner(IFolderPath mediaRootPath, IFileIdentityDetector fileIdentityDetector)
        {
            _mediaRootPath = mediaRootPath;
            _fileIdentityDetector = fileIdentityDetector;
            _usedPaths = new Dictionary<IFullPath, IMediaRef>();
            _pathNamer = new PathNamer();
            _pathValidator = new PathValidator(_pathNamer, _fileIdentityDetector);
        }

        static PathAssigner()
        {
            // Built once per process from the platform's invalid file-name characters, each stored
            // as both key and value.
            __invalidChars = new Hashtable();
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char c in invalidFileNameChars)
            {
                __invalidChars.Add(c, c);
            }
        }

        public IFullPath GetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath, bool avoidDiskChecks)
        {
            return this.GetPathOnDevice(mediaItem, existingPath, avoidDiskChecks, false);
        }

        public abstract IFullPath GetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath, bool avoidDiskChecks, bool ensurePathWithinCurrentRoot);

        public abstract IFullPath PeekGetPathOnDevice(IMediaItem mediaItem, IFullPath existingPath);

        public IFullPath GetPathWithinRootFolder(IMediaItem item, IFullPath currentPath)
        {
            // IsAncestor(currentPath, root) is true when currentPath lies under the media root.
            // Otherwise a new path is requested from the subclass with no existing path and the
            // within-root flag set.
            if (FolderPath.IsAncestor(currentPath, _mediaRootPath))
            {
                return currentPath;
            }
            return this.GetPathOnDevice(item, null, false, true);
        }

        public virtual void SetUsedPath(IMediaRef id, IFullPath existingPath)
        {
            try
            {
                if (existingPath != null)
                {
                    // Indexer assignment lets a later item take over a path already recorded. A
                    // null path is skipped, and a PathTooLongException is swallowed, leaving the
                    // path unrecorded.
                    _usedPaths[existingPath] = id;
                }
            }
            catch (System.IO.PathTooLongException)
            {
            }
        }

        public bool IsPathUsed(IFullPath path)
        {
            return _usedPaths.ContainsKey(path);
        }

        /// <summary>
        /// 256 minus the three characters of ".$$", so 253.
        /// </summary>
        protected int _maxPathLengthOnDeviceForCopying = 256 - ".$$".Length;
		
        private readonly IFileIdentityDetector _fileIdentityDetector;
        protected readonly IFolderPath _mediaRootPath;	
        
        protected readonly IDictionary<IFullPath, IMediaRef> _usedPaths;
        protected IPathNamer _pathNamer;		
        protected PathValidator _pathValidator;
    }
}
