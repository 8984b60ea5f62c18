/*
 * Builds a device path for a music track by placing the track's root-relative path under the
 * current music import folder, then lets a path validator settle on a usable path; any other item
 * yields null. SetCurrentMediaPaths must have been called first.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Device.PathAssignment
{
    public class DesktopMusicTrackPathAssigner : IPathAssigner
    {
        private readonly PathValidator _pathValidator;
        private IMediaPaths _currentMediaPaths;

        public DesktopMusicTrackPathAssigner()
        {
            _pathValidator = new PathValidator(new PathNamer(), new ImportFileIdentityDetector());
        }

        public IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks,
                                         IFolderPath preferredParentFolder)
        {
            IMusicTrack track = mediaItem as IMusicTrack;
            if (track != null)
            {
                var relativePath = track.FilePath.PathRelativeToRoot;
                // Example: import folder Music\Import and relative path Artist\Song.mp3 give the
                // candidate Music\Import\Artist\Song.mp3.
                var trackPath = new FilePath(_currentMediaPaths.MusicImportPath.NativePath + @"\" + relativePath);
                return _pathValidator.FindValidPath(track.FilePath, trackPath, null);
            }
            return null;
        }

        /// <summary>
        /// Tracks need no record of used paths, so this does nothing.
        /// </summary>
        public void SetUsedPath(IMediaItem item, IFullPath existingPath)
        {
        }

        public void SetCurrentMediaPaths(IMediaPaths currentMediaPaths)
        {
            _currentMediaPaths = currentMediaPaths;
        }
    }
}
