/*
 * Routes path requests to a per-kind assigner: visual items and lists of visual items go to the
 * visual media assigner, music tracks to the music track assigner, and anything else gets null or
 * no action. The current media paths are stored here and pushed into the chosen assigner on every
 * lookup, so it always uses the latest value set.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Device.PathAssignment
{
    public class DesktopPathAssigner : IPathAssigner
    {
        private readonly DesktopMusicTrackPathAssigner _desktopMusicTrackPathAssigner;
        private readonly DesktopVisualMediaPathAssigner _visualMediaItemPathAssigner;
        private IMediaPaths _currentMediaPaths;

        public DesktopPathAssigner()
        {
            _visualMediaItemPathAssigner = new DesktopVisualMediaPathAssigner();
            _desktopMusicTrackPathAssigner = new DesktopMusicTrackPathAssigner();
        }

        public IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks,
                                         IFolderPath preferredParentFolder)
        {
            IPathAssigner pathAssigner = GetPathAssignerForMediaItem(mediaItem);
            if (pathAssigner == null)
            {
                return null;
            }
            // Both flags are passed through unchanged; the music track assigner ignores them.
            return pathAssigner.GetPathOnDevice(mediaItem, avoidDiskChecks, preferredParentFolder);
        }

        public void SetUsedPath(IMediaItem item, IFullPath existingPath)
        {
            // An item of an unhandled type has no assigner, so there is nothing to record.
            IPathAssigner pathAssigner = GetPathAssignerForMediaItem(item);
            if (pathAssigner == null)
            {
                return;
            }
            pathAssigner.SetUsedPath(item, existingPath);
        }

        /// <summary>
        /// The new paths reach the sub-assigners only at their next lookup through
        /// GetPathAssignerForMediaItem.
        /// </summary>
        public void SetCurrentMediaPaths(IMediaPaths mediaPaths)
        {
            _currentMediaPaths = mediaPaths;
        }

        /// <summary>
        /// Checks run in order, visual item, then visual item list, then music track, so an item of
        /// more than one kind goes to the first match.
        /// </summary>
        private IPathAssigner GetPathAssignerForMediaItem(IMediaItem mediaItem)
        {
            if (mediaItem is IVisualMediaItem)
            {
                _visualMediaItemPathAssigner.SetCurrentMediaPaths(_currentMediaPaths);
                return _visualMediaItemPathAssigner;
            }
            if (mediaItem is IMediaItemList<IVisualMediaItem>)
            {
                _visualMediaItemPathAssigner.SetCurrentMediaPaths(_currentMediaPaths);
                return _visualMediaItemPathAssigner;
            }
            if (mediaItem is IMusicTrack)
            {
                _desktopMusicTrackPathAssigner.SetCurrentMediaPaths(_currentMediaPaths);
                return _desktopMusicTrackPathAssigner;
            }
            return null;
        }
    }
}
