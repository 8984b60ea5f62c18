using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Maintains a set of sources and targets that are available to the sync engine.
    /// </summary>
    internal class MediaSourceRegistry
    {
        private readonly HashSet<MediaSource> _registeredSources = new HashSet<MediaSource>();
        private readonly HashSet<MediaSource> _registeredTargets = new HashSet<MediaSource>();

        public void RegisterSource(MediaSource source)
        {
            // Some of the media source type can be derived from another.
            if (source == MediaSource.Pictures || source == MediaSource.Videos)
            {
                // A pictures or videos source also makes the camera roll available as a source,
                // and clearing the sources removes it again.
                _registeredSources.Add(MediaSource.CameraRoll);
            }
            _registeredSources.Add(source);
        }

        public void RegisterTarget(MediaSource source)
        {
            _registeredTargets.Add(source);
        }

        public void ClearRegisteredTargets()
        {
            _registeredTargets.Clear();
        }

        public void ClearRegisteredSources()
        {
            _registeredSources.Clear();
        }

        public bool AreSourceAndTargetRegistered(MediaSource source, MediaSource target)
        {
            // A pair counts only when both sides are registered; registering one side alone never
            // enables it.
            return _registeredSources.Contains(source) && _registeredTargets.Contains(target);
        }
    }
}
